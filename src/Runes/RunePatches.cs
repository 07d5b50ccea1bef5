/*
 * Harmony patches feed rune values from items into the game's damage, armor, block and
 * incoming-damage calculations. Postfixes on ItemData getters scale the damage, armor and block
 * power the game has already computed. A prefix on Character.Damage changes the local player's
 * outgoing hits and applies slow, critical, blind and heal. A prefix and finalizer pair on
 * Humanoid.BlockAttack changes the parry bonus and block stamina for one block, then restores
 * them. A prefix on RPC_Damage reduces the local player's incoming elemental and blunt damage
 * using equipped resistance runes. Every rune number comes through V and is read as a percentage.
 */
using System;
using HarmonyLib;
using RunasDeYggdrasil.Sockets;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    // Liga as runas ao motor de combate: dano, armadura, bloqueio e resistências do jogador.
    internal static class RunePatches
    {
        /// <summary>
        /// Forwards to RuneEffects.Value; every patch reads rune strength through here, and a value
        /// of 20 means 20 percent throughout.
        /// </summary>
        private static float V(ItemDrop.ItemData item, string id) => RuneEffects.Value(item, id);

        // Dano do item.
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage),
            new[] { typeof(int), typeof(float) })]
        private static class WeaponDamagePatch
        {
            // Postfix on this GetDamage overload: it edits the DamageTypes the game has already
            // computed instead of replacing the calculation.
            private static void Postfix(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result)
            {
                // Items with no sockets keep the game's damage unchanged.
                if (SocketData.GetSocketCount(__instance) == 0) return;

                // The total is captured before any rune change, so the elemental and runeword
                // additions are based on the unmodified damage. Example: total 50, Tyr 20, Bal 10
                // → slash ×1.2, and fire gains 5 taken from the original 50.
                float basePhys = __result.GetTotalDamage();

                // Físicos por categoria de dano
                float tyr = V(__instance, "Tyr");   // Cortante
                float gung = V(__instance, "Gung"); // Estocante
                float mjo = V(__instance, "Mjo");   // Contundente
                if (tyr > 0f)
                    __result.m_slash  *= 1f + tyr / 100f;
                if (gung > 0f)
                    __result.m_pierce *= 1f + gung / 100f;
                if (mjo > 0f)
                    __result.m_blunt  *= 1f + mjo / 100f;

                // Elementais — percentagens sobre o dano total base
                __result.m_fire      += basePhys * V(__instance, "Bal") / 100f;  // Fogo
                __result.m_frost     += basePhys * V(__instance, "Is") / 100f;   // Gelo
                __result.m_lightning += basePhys * V(__instance, "Thrym") / 100f; // Raio
                __result.m_poison    += basePhys * V(__instance, "Eit") / 100f;  // Veneno
                __result.m_spirit    += basePhys * V(__instance, "Ond") / 100f;  // Espírito
                __result.m_blunt     += basePhys * V(__instance, "Jor") / 100f;  // Terra

                // Dano de palavra rúnica
                RunewordEffects.AddWeaponDamage(__instance, basePhys, ref __result);

                // Geir — Arremesso (só para lanças)
                float geir = V(__instance, "Geir");
                // Geir, Svip and Vig scale the whole result, including the elemental and runeword
                // parts added above, so they come last. Geir needs an item whose skill is Spears.
                if (geir > 0f && __instance.m_shared.m_skillType == Skills.SkillType.Spears)
                    __result.Modify(1f + geir / 100f);

                // Svip — Golpe Circular (só para atgeirs)
                float svip = V(__instance, "Svip");
                // Svip counts at half strength here: Svip 40 gives ×1.2. It applies only to
                // Polearms.
                if (svip > 0f && __instance.m_shared.m_skillType == Skills.SkillType.Polearms)
                    __result.Modify(1f + svip / 200f);

                // Vig — Caça Maior
                float vig = V(__instance, "Vig");
                // Vig applies to any socketed weapon and multiplies on top of Geir and Svip: Geir
                // 10 with Vig 10 on a spear gives ×1.21.
                if (vig > 0f)
                    __result.Modify(1f + vig / 100f);
            }
        }

        // Ham — percentagem sobre a armadura do item (tooltip e jogo).
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetArmor),
            new[] { typeof(int), typeof(float) })]
        private static class ArmorPatch
        {
            // Ham 15 turns 40 armor into 46.
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                float ham = V(__instance, "Ham");
                if (ham > 0f)
                    __result *= 1f + ham / 100f;
            }
        }

        // Golpes do jogador local com arma rúnica: lentidão, furtivo, atordoamento, empurrão,
        // crítico, cegueira e cura.
        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        private static class OutgoingHitPatch
        {
            /// <summary>
            /// The prefix runs before Character.Damage applies the hit, so changes to hit fields
            /// reach the target. Only hits by the local player on another character are handled.
            /// </summary>
            private static void Prefix(Character __instance, HitData hit)
            {
                Player player = Player.m_localPlayer;
                if (player == null || hit == null || __instance == player) return;
                if (hit.GetAttacker() != player) return;
                // Hits made while RunewordEffects.InternalHit is set get no rune processing here.
                if (RunewordEffects.InternalHit) return;
                ItemDrop.ItemData weapon = ((Humanoid)player).GetCurrentWeapon();
                // Arremesso: ainda em voo a arma já lá não está — usa-se a lança lançada nos últimos 10 s.
                if (hit.m_skill == Skills.SkillType.Spears && (weapon == null || weapon.m_shared.m_skillType != Skills.SkillType.Spears))
                {
                    // The fallback is used only if the last throw was less than 10 seconds ago and
                    // an item was recorded.
                    if (Time.time - ItemStatPatches.LastThrownTime < 10f && ItemStatPatches.LastThrownItem != null)
                        weapon = ItemStatPatches.LastThrownItem;
                }
                // Alvo lento: Geir (só para golpes de lança).
                if (hit.m_skill == Skills.SkillType.Spears)
                {
                    // Slow strength comes from the equipped spear if there is one, otherwise from
                    // the Geir recorded at a throw within 10 s, otherwise 0. Apply is called on
                    // every spear hit, even with 0, and before the socket check below.
                    float geirSlow = (weapon != null && weapon.m_shared.m_skillType == Skills.SkillType.Spears)
                        ? V(weapon, "Geir")
                        : (Time.time - ItemStatPatches.LastThrownTime < 10f ? ItemStatPatches.LastThrownGeir : 0f);
                    SE_RdYSlow.Apply(__instance, geirSlow);
                }

                // Everything below needs a weapon with sockets; the slow above does not.
                if (weapon == null || SocketData.GetSocketCount(weapon) == 0) return;

                // Estado do golpe antes dos bónus
                float backBefore = hit.m_backstabBonus;
                // These snapshots are used only by the detailed log.
                float staggerBefore = hit.m_staggerMultiplier;
                float pushBefore = hit.m_pushForce;
                float dmgBefore = hit.GetTotalDamage();

                // Nid — Furtivo: multiplica o bónus de ataque furtivo (backstabBonus)
                float nid = V(weapon, "Nid");
                if (nid > 0f)
                    hit.m_backstabBonus *= 1f + nid / 100f;

                // Jor — Terra e Ragn — Desaba: multiplicam o atordoamento aplicado
                float staggerBonus = V(weapon, "Jor") + V(weapon, "Ragn");
                // Jor and Ragn are summed before scaling: 10 + 15 gives stagger ×1.25.
                if (staggerBonus > 0f)
                    hit.m_staggerMultiplier *= 1f + staggerBonus / 100f;

                // Rok — Arruína: multiplica a força de empurrão + Svip — Golpe Circular (ataque secundário do atgeir)
                float rok = V(weapon, "Rok");
                if (rok > 0f)
                    hit.m_pushForce *= 1f + rok / 100f;
                // Rok and Svip stack multiplicatively on push force. Svip counts only on a
                // polearm's secondary attack, and at full strength here, unlike in GetDamage.
                float svip = V(weapon, "Svip");
                if (svip > 0f && weapon.m_shared.m_skillType == Skills.SkillType.Polearms && player.m_currentAttackIsSecondary)
                    hit.m_pushForce *= 1f + svip / 100f;

                // Efeitos de runeword antes do crítico
                RunewordEffects.BeforeCritical(player, weapon, __instance, hit);

                // Odd — Ódio: chance de dano dobrado (runa no item + bónus de runeword)
                bool critico = false;
                // The chance is in percent and includes the runeword bonus, so 25 crits about one
                // hit in four. The critical falls between BeforeCritical and AfterCritical, and
                // that order decides which runeword effects see doubled damage.
                float odd = V(weapon, "Odd") + RunewordEffects.CriticalBonus(weapon);
                if (odd > 0f && UnityEngine.Random.value * 100f < odd)
                {
                    critico = true;
                    // Doubles every damage type of the hit.
                    hit.m_damage.Modify(2f);
                    DamageText.instance?.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 0.6f, Text.Texts.T("runas_msg_critical"));
                }

                // Efeitos de runeword depois do crítico
                RunewordEffects.AfterCritical(player, weapon, __instance, hit);

                // Run — Pesadelos: cegueira; aviso no impacto
                bool cego = BlindEffect.TryBlind(__instance, V(weapon, "Run"));
                // The text appears only when TryBlind reports success. It sits higher than the
                // critical text so both can show on one hit.
                if (cego)
                    DamageText.instance?.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 1.1f, Text.Texts.T("runas_msg_blind"));

                // The detailed log compares the snapshots with the modified hit.
                if (Plugin.Settings.LogsDetalhados.Value)
                {
                    Jotunn.Logger.LogInfo(
                        $"Golpe enviado com {Localization.instance.Localize(weapon.m_shared.m_name)}: " +
                        $"dano {dmgBefore:0.##} → {hit.GetTotalDamage():0.##}{(critico ? " (CRÍTICO)" : "")}, " +
                        $"furtivo ×{backBefore:0.##} → ×{hit.m_backstabBonus:0.##}, " +
                        $"atordoamento ×{staggerBefore:0.##} → ×{hit.m_staggerMultiplier:0.##}, " +
                        $"empurrão {pushBefore:0.##} → {hit.m_pushForce:0.##}" +
                        $"{(cego ? ", ALVO CEGO" : "")}");
                }

                // Ulf — Ulfhednar: cura com parte do dano do golpe
                float ulf = V(weapon, "Ulf");
                if (ulf > 0f)
                {
                    // The heal uses the final damage, after the critical and runeword effects: 80
                    // damage with Ulf 5 heals 4. Heals below 0.1 are skipped.
                    float cura = hit.GetTotalDamage() * ulf / 100f;
                    if (cura >= 0.1f)
                        player.Heal(cura);
                }
            }
        }

        // Skj — poder de bloqueio do escudo (jogo e tooltip).
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower),
            new[] { typeof(int), typeof(float) })]
        private static class BlockPowerPatch
        {
            // Uses the same Skj scaling as the tooltip patch below, so displayed and real block
            // power agree: Skj 20 turns 30 into 36.
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                float skj = V(__instance, "Skj");
                if (skj > 0f)
                    __result *= 1f + skj / 100f;
            }
        }

        /// <summary>
        /// Tooltip version of the Skj patch; its scaling must stay identical to BlockPowerPatch.
        /// </summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPowerTooltip),
            new[] { typeof(int) })]
        private static class BlockPowerTooltipPatch
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                float skj = V(__instance, "Skj");
                if (skj > 0f)
                    __result *= 1f + skj / 100f;
            }
        }

        // Val aumenta o bónus de aparar e Þol reduz o vigor gasto ao bloquear; os valores
        // originais são repostos depois do bloqueio.
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
        private static class BlockAttackPatch
        {
            /// <summary>
            /// Holds the values from before the block. Shared keeps the exact data object that was
            /// changed, so the same object is restored even if the current blocker changes during
            /// the block.
            /// </summary>
            private struct Saved
            {
                public ItemDrop.ItemData.SharedData Shared;
                public float TimedBlockBonus;
                public float BlockStamina;
                public float PerfectBlockStamina;
                /// <summary>
                /// False means nothing was changed and the Finalizer must restore nothing.
                /// </summary>
                public bool Active;
            }

            /// <summary>
            /// Only the local player's block with a blocker carrying Val or Thol is changed; in
            /// every other case __state stays default with Active false.
            /// </summary>
            private static void Prefix(Humanoid __instance, out Saved __state)
            {
                __state = default;
                if (__instance != Player.m_localPlayer) return;
                ItemDrop.ItemData shield = __instance.GetCurrentBlocker();
                if (shield == null) return;

                float val = V(shield, "Val");
                float thol = V(shield, "Thol");
                // Without Val or Thol nothing is modified, though the detailed log still reports
                // the unchanged block values.
                if (val <= 0f && thol <= 0f)
                {
                    if (Plugin.Settings.LogsDetalhados.Value)
                    {
                        float power = shield.GetBlockPower(__instance.GetSkillFactor(Skills.SkillType.Blocking));
                        Jotunn.Logger.LogInfo(
                            $"Bloqueio com {Localization.instance.Localize(shield.m_shared.m_name)} " +
                            $"({shield.m_crafterName}): poder {power:0.##}, aparar ×{shield.m_shared.m_timedBlockBonus:0.##}, " +
                            $"vigor {__instance.m_blockStaminaDrain:0.##} (sem Val/Þol)");
                    }
                    return;
                }

                // The values are saved before being modified, because the Finalizer restores from
                // this copy.
                __state = new Saved
                {
                    Shared = shield.m_shared,
                    TimedBlockBonus = shield.m_shared.m_timedBlockBonus,
                    BlockStamina = __instance.m_blockStaminaDrain,
                    PerfectBlockStamina = __instance.m_perfectBlockStaminaDrain,
                    Active = true
                };

                // Val scales the parry bonus in place on the shield's shared data: Val 50 turns ×2
                // into ×3.
                if (val > 0f) shield.m_shared.m_timedBlockBonus *= 1f + val / 100f;
                if (thol > 0f)
                {
                    // Clamped at 0, so Thol of 100 or more removes the block stamina cost instead
                    // of making it negative. Thol 25 gives ×0.75 for both normal and perfect block
                    // drain.
                    float staminaScale = Mathf.Max(0f, 1f - thol / 100f);
                    __instance.m_blockStaminaDrain *= staminaScale;
                    __instance.m_perfectBlockStaminaDrain *= staminaScale;
                }

                if (Plugin.Settings.LogsDetalhados.Value)
                {
                    float power = shield.GetBlockPower(__instance.GetSkillFactor(Skills.SkillType.Blocking));
                    Jotunn.Logger.LogInfo(
                        $"Bloqueio com {Localization.instance.Localize(shield.m_shared.m_name)} " +
                        $"({shield.m_crafterName}): poder {power:0.##}, " +
                        $"aparar ×{__state.TimedBlockBonus:0.##} → ×{shield.m_shared.m_timedBlockBonus:0.##}, " +
                        $"vigor {__state.BlockStamina:0.##} → {__instance.m_blockStaminaDrain:0.##}");
                }
            }

            /// <summary>
            /// A Harmony finalizer runs after BlockAttack even when it throws, so the temporary
            /// changes never outlast the call.
            /// </summary>
            private static void Finalizer(Humanoid __instance, Saved __state)
            {
                if (!__state.Active) return;
                __state.Shared.m_timedBlockBonus = __state.TimedBlockBonus;
                __instance.m_blockStaminaDrain = __state.BlockStamina;
                __instance.m_perfectBlockStaminaDrain = __state.PerfectBlockStamina;
            }
        }

        // Sur / Hrim / Sky / Lyf / Berg / Sal: resistências do jogador local, aplicadas antes do dano.
        // Com o teto global ligado, soma-se o valor de todos os equipados e aplica-se o limite uma vez.
        [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
        private static class IncomingDamagePatch
        {
            /// <summary>
            /// Runs before RPC_Damage handles a hit, and only for the local player.
            /// RunewordEffects.OnLocalDamaged sees the damage before the resistances cut it. Slash
            /// and pierce are never reduced.
            /// </summary>
            private static void Prefix(Character __instance, HitData hit)
            {
                Player player = Player.m_localPlayer;
                if (player == null || __instance != player || hit == null) return;
                RunewordEffects.OnLocalDamaged(player, hit);

                // Every equipped item is checked, not only armor, so a resistance rune on any
                // equipped item counts.
                var equipped = ((Humanoid)player).GetInventory().GetEquippedItems();
                HitData.DamageTypes before = hit.m_damage;
                hit.m_damage.m_fire *= Multiplier(equipped, "Sur");
                hit.m_damage.m_frost *= Multiplier(equipped, "Hrim");
                hit.m_damage.m_lightning *= Multiplier(equipped, "Sky");
                hit.m_damage.m_poison *= Multiplier(equipped, "Lyf");
                hit.m_damage.m_blunt *= Multiplier(equipped, "Berg");
                hit.m_damage.m_spirit *= Multiplier(equipped, "Sal");

                if (Plugin.Settings.LogsDetalhados.Value)
                {
                    Jotunn.Logger.LogInfo(
                        $"Dano recebido (antes → depois das resistências rúnicas): " +
                        $"fogo {before.m_fire:0.##} → {hit.m_damage.m_fire:0.##}, " +
                        $"gelo {before.m_frost:0.##} → {hit.m_damage.m_frost:0.##}, " +
                        $"raio {before.m_lightning:0.##} → {hit.m_damage.m_lightning:0.##}, " +
                        $"veneno {before.m_poison:0.##} → {hit.m_damage.m_poison:0.##}, " +
                        $"contundente {before.m_blunt:0.##} → {hit.m_damage.m_blunt:0.##}, " +
                        $"cortante {before.m_slash:0.##}, perfurante {before.m_pierce:0.##}, " +
                        $"espírito {before.m_spirit:0.##} → {hit.m_damage.m_spirit:0.##}");
                }
            }

            /// <summary>
            /// Returns the damage factor for one rune id. With the global cap on, the values of all
            /// equipped items are summed, limited by RuneEffects.Cap and 0–100, and applied once:
            /// 30 and 40 with cap 50 give 0.5. With it off, each item reduces damage separately:
            /// (1−0.3)×(1−0.4) = 0.42, so the factor reaches zero only when one item has 100.
            /// </summary>
            private static float Multiplier(System.Collections.Generic.List<ItemDrop.ItemData> equipped, string id)
            {
                if (Plugin.Settings.TetoGlobalAtivado.Value)
                {
                    // Teto GLOBAL: somar a rúnica de cada equipado e capar UMA vez.
                    float soma = 0f;
                    foreach (var it in equipped) soma += RuneEffects.LocalValue(it, id);
                    return 1f - (Mathf.Clamp(Math.Min(soma, RuneEffects.Cap(id)), 0f, 100f) / 100f);
                }
                // Desligado: produto multiplicativo POR item.
                float multiplier = 1f;
                foreach (var it in equipped)
                    multiplier *= 1f - (Mathf.Clamp(RuneEffects.LocalValue(it, id), 0f, 100f) / 100f);
                return multiplier;
            }
        }
    }
}
