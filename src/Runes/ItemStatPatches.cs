using HarmonyLib;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Sockets;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Acrescenta isto ao que já existia: a velocidade de ataque, o alcance e a força do
    /// golpe, o peso do item e a sua durabilidade.
    /// </summary>
    internal static class ItemStatPatches
    {
        /// <summary>O bônus de Geir do último arremesso.</summary>
        public static float LastThrownGeir;
        /// <summary>
        /// Starts far below any Time.time value. Every spear attack sets it, with or without Geir.
        /// </summary>
        public static float LastThrownTime = -999f;
        /// <summary>A própria arma do último arremesso.</summary>
        public static ItemDrop.ItemData LastThrownItem;

        private static float V(ItemDrop.ItemData item, string id) => RuneEffects.Value(item, id);

        private static bool IsLocal(Character c)
            => c != null && c == Player.m_localPlayer;

        /// <summary>
        /// A velocidade aplica-se só durante o ataque: fora dele a marca é desfeita, e dentro dele o
        /// animador só é acelerado enquanto a sua velocidade ainda não for a que se aplicou.
        /// </summary>
        [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.CustomFixedUpdate))]
        static class AttackSpeedPatch
        {
            /// <summary>
            /// Speed last written to the animator in this attack; -1 means nothing has been applied
            /// yet.
            /// </summary>
            static float _applied = -1f;

            /// <summary>
            /// Runs every fixed update, so one attack goes through here many times. The compare
            /// below stops the bonus from compounding. Example: speed 1, total 20 gives 1.2; the
            /// next tick still reads 1.2 and is skipped. If the game resets the speed to 1, it is
            /// raised to 1.2 again.
            /// </summary>
            static void Postfix(CharacterAnimEvent __instance)
            {
                Character character = __instance.m_character;
                if (!IsLocal(character) || __instance.m_animator == null)
                {
                    return;
                }
                // Clearing the mark outside an attack lets the next attack apply fresh.
                if (!character.InAttack())
                {
                    _applied = -1f;
                    return;
                }
                ItemDrop.ItemData weapon = ((Humanoid)character).GetCurrentWeapon();
                // All three sources are percentages and add up. Example: 10 + 5 + 5 = 20%.
                float total = V(weapon, "Hra")
                    + RunewordEffects.AttackSpeedBonus((Player)character, weapon)
                    + RunasDeYggdrasil.Items.EnhancementEffects.AttackSpeedBonus(weapon);
                // A zero or negative total never slows the animator; it is left untouched.
                if (total <= 0f)
                {
                    return;
                }
                float speed = __instance.m_animator.speed;
                // Approximate float compare, because the animator may not hand back exactly the
                // value written.
                if (Mathf.Approximately(speed, _applied))
                {
                    return; // já aplicada neste ataque
                }
                _applied = speed * (1f + total / 100f);
                __instance.m_animator.speed = _applied;
            }
        }

        /// <summary>
        /// No início do ataque: a lança fica guardada como último arremesso, Svip alarga o alcance e o
        /// dano do ataque secundário da alabarda, e Geir acelera o projétil da lança.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
        static class AttackSetupPatch
        {
            static void Postfix(Humanoid __instance, bool __result)
            {
                // Only attacks that actually started, and only for the local player.
                if (!__result || !IsLocal(__instance))
                {
                    return;
                }
                Attack attack = __instance.m_currentAttack;
                ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
                // Weapons without sockets skip everything below, including the runeword start.
                if (attack == null || weapon == null || SocketData.GetSocketCount(weapon) == 0)
                {
                    return;
                }
                Skills.SkillType skillType = weapon.m_shared.m_skillType;
                if (skillType == Skills.SkillType.Spears)
                {
                    LastThrownItem = weapon;
                    LastThrownTime = Time.time;
                }
                RunewordEffects.OnAttackStart(
                    (Player)__instance, weapon, attack, __instance.m_currentAttackIsSecondary);
                float wave = V(weapon, "Svip");
                // Range and damage share one factor. Example: Svip 25 makes both ×1.25. This
                // changes only this swing's Attack object.
                if (wave > 0f && skillType == Skills.SkillType.Polearms && __instance.m_currentAttackIsSecondary)
                {
                    attack.m_attackRange *= 1f + wave / 100f;
                    attack.m_damageMultiplier *= 1f + wave / 100f;
                }

                float aim = V(weapon, "Geir");
                if (aim > 0f && skillType == Skills.SkillType.Spears)
                {
                    LastThrownGeir = aim;
                    LastThrownTime = Time.time;
                    // Max and min velocity are scaled alike, so their ratio is kept. Example: Geir
                    // 10 makes both ×1.1.
                    attack.m_projectileVel *= 1f + aim / 100f;
                    attack.m_projectileVelMin *= 1f + aim / 100f;
                }
            }
        }

        /// <summary>Lett torna o item mais leve.</summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeight), new[] { typeof(int) })]
        static class WeightPatch
        {
            static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                float lighter = V(__instance, "Lett");
                if (lighter > 0f)
                {
                    // Clamped at 0, so Lett of 100 or more gives zero weight, never negative.
                    // Example: Lett 30 gives ×0.7.
                    __result *= Mathf.Max(0f, 1f - lighter / 100f);
                }
            }
        }

        /// <summary>Smid aumenta a durabilidade máxima do item.</summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetMaxDurability), new[] { typeof(int) })]
        static class MaxDurabilityPatch
        {
            static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                float tougher = V(__instance, "Smid");
                if (tougher > 0f)
                {
                    // There is no upper cap. Example: Smid 50 gives ×1.5 durability.
                    __result *= 1f + tougher / 100f;
                }
            }
        }
    }
}
