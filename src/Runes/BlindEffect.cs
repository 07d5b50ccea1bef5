/*
 * Blinds non-player, non-boss creatures by chance and changes their AI through Harmony patches for
 * as long as the effect lasts. TryBlind adds a timed status effect that Register creates, and
 * every patch detects blindness by that effect's hash on the creature's status manager. Sight,
 * taking a new target and the AI's aimed attack are blocked for the whole effect. Hearing is
 * blocked only while the effect's elapsed time is under DeafDuration. On the instance owner, the
 * UpdateAI postfix copies the state to BlindIcon, staggers the creature once when blindness
 * begins, and then tries a swing with a random inventory weapon in a random direction every
 * 0.9–1.6 s.
 */
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Cegueira: a criatura cega não enxerga, nos primeiros segundos também não ouve, não assume
    /// alvo nem faz o ataque dirigido da IA, e passa a golpear a esmo.
    /// </summary>
    internal static class BlindEffect
    {
        /// <summary>
        /// Serves as the status effect's object name, and the identical literal below is the source
        /// of Hash; if the two strings differ, lookups by Hash no longer find the effect.
        /// </summary>
        public const string Name = "RdY_Cegueira";
        /// <summary>
        /// Becomes the effect's m_ttl, so blindness, and with it every patch below, ends after this
        /// many seconds.
        /// </summary>
        public const float Duration = 10f;

        /// <summary>Segundos iniciais da cegueira em que a criatura também fica surda.</summary>
        public const float DeafDuration = 5f;

        public static readonly int Hash = ("RdY_Cegueira").GetStableHashCode();

        // Golpe ao acaso (só praticado no dono da instância):
        private const float FlailMin = 0.9f;    // intervalo entre golpes ao acaso
        /// <summary>
        /// Each random swing schedules the next one a uniform 0.9 to 1.6 seconds later.
        /// </summary>
        private const float FlailMax = 1.6f;
        /// <summary>
        /// These are thresholds on one roll: below 0.4 prefers area weapons, below 0.55 (0.4 +
        /// 0.15) prefers thrown ones, and anything else prefers melee.
        /// </summary>
        private const float AreaAttackShare = 0.4f;   // 40% dos golpes ao acaso são de área
        private const float ThrownShare = 0.15f;      // mais 15% são arremessos

        /// <summary>
        /// TryBlind adds the effect only by Hash, so it depends on an effect with this name having
        /// been registered here first.
        /// </summary>
        public static void Register()
        {
            var effect = UnityEngine.ScriptableObject.CreateInstance<StatusEffect>();
            effect.name = Name;
            effect.m_name = "$runas_se_blind";
            effect.m_ttl = Duration;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, fixReference: false));
        }

        /// <summary>
        /// The chance is a percentage: Random.value is scaled to 0–100 and must fall below
        /// chancePercent, so a chance of 25 blinds on a roll of 0.2 (20) but not on 0.3 (30). A
        /// null target, players, bosses and a chance of zero or less are rejected before any roll.
        /// Returns true only when the effect was added.
        /// </summary>
        public static bool TryBlind(Character target, float chancePercent)
        {
            if (target == null || target.IsPlayer() || target.IsBoss() || chancePercent <= 0)
            {
                return false;
            }

            if (UnityEngine.Random.value * 100f >= chancePercent)
            {
                return false;
            }

            target.GetSEMan().AddStatusEffect(Hash, true);
            return true;
        }

        private static bool IsBlind(Character c)
        {
            return c != null && c.GetSEMan() != null && c.GetSEMan().HaveStatusEffect(Hash);
        }

        /// <summary>
        /// Deafness is not a separate effect. It compares the blindness effect's elapsed m_time
        /// with DeafDuration, so a creature blinded 3 s ago is deaf and one blinded 6 s ago is only
        /// blind. Without the effect it returns false.
        /// </summary>
        private static bool IsDeaf(Character c)
        {
            StatusEffect se = c?.GetSEMan()?.GetStatusEffect(Hash);
            return se != null && se.m_time < DeafDuration;
        }

        /// <summary>Cego não enxerga.</summary>
        [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.CanSeeTarget),
            new System.Type[]
            {
                typeof(UnityEngine.Transform), typeof(UnityEngine.Vector3), typeof(float), typeof(float),
                typeof(bool), typeof(bool), typeof(Character),
            })]
        private static class SightPatch
        {
            // When this prefix returns false, Harmony skips the original CanSeeTarget and the
            // caller gets the false __result. For a sighted creature or a missing transform it
            // returns true and the original runs.
            private static bool Prefix(UnityEngine.Transform me, ref bool __result)
            {
                if (me == null || !IsBlind(me.GetComponent<Character>()))
                {
                    return true;
                }

                __result = false;
                return false;
            }
        }

        /// <summary>Cego não ouve.</summary>
        [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.CanHearTarget),
            new System.Type[] { typeof(UnityEngine.Transform), typeof(float), typeof(Character) })]
        private static class HearingPatch
        {
            // Uses the same skip-and-override as the sight patch but is gated on IsDeaf, so
            // hearing comes back after the first DeafDuration seconds of blindness.
            private static bool Prefix(UnityEngine.Transform me, ref bool __result)
            {
                if (me == null || !IsDeaf(me.GetComponent<Character>()))
                {
                    return true;
                }

                __result = false;
                return false;
            }
        }

        /// <summary>Cego não assume um novo alvo.</summary>
        [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.SetTarget))]
        private static class NoRevealPatch
        {
            /// <summary>
            /// Returning false skips SetTarget entirely, so while blind the AI cannot take a new
            /// target; clearing the current target is left to the deaf window in FlailPatch.
            /// </summary>
            private static bool Prefix(MonsterAI __instance)
            {
                return !IsBlind(__instance.m_character);
            }
        }

        /// <summary>Cego não faz o ataque dirigido da IA.</summary>
        [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.DoAttack))]
        private static class NoAimedAttackPatch
        {
            /// <summary>
            /// Reports that no attack was made and skips the original, which leaves all attacking
            /// to the random swings in FlailPatch.
            /// </summary>
            private static bool Prefix(MonsterAI __instance, ref bool __result)
            {
                if (!IsBlind(__instance.m_character))
                {
                    return true;
                }

                __result = false;
                return false;
            }
        }

        /// <summary>
        /// Cego golpeia ao acaso: a cada 0,9–1,6 s escolhe uma arma do próprio inventário (área,
        /// arremesso ou corpo a corpo), vira para uma direção qualquer e ataca.
        /// </summary>
        [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.UpdateAI))]
        private static class FlailPatch
        {
            /// <summary>
            /// Maps each AI to the time of its next random swing. An entry exists only while that
            /// creature is blind on this owner, and a missing entry marks the first blind update,
            /// which triggers the stagger.
            /// </summary>
            private static readonly System.Collections.Generic.Dictionary<MonsterAI, float> NextAttack
                = new System.Collections.Generic.Dictionary<MonsterAI, float>();

            private static void Postfix(MonsterAI __instance)
            {
                Character c = __instance.m_character;
                // Only the instance owner drives the creature, so on other machines this postfix
                // neither attacks nor writes the blindness flag.
                if (c == null || __instance.m_nview == null || !__instance.m_nview.IsOwner())
                {
                    return;
                }

                bool blind = IsBlind(c);
                // This call runs on every owner update, blind or not, so the shared flag read by
                // other players' HUDs is also cleared when the effect ends.
                BlindIcon.SyncState(c, blind);
                if (!blind)
                {
                    // Dropping the entry makes the next blindness count as new, so the creature
                    // staggers again.
                    NextAttack.Remove(__instance);
                    return;
                }

                // The current target is cleared on every update while deaf. After DeafDuration any
                // target remains, but SetTarget stays blocked.
                if (IsDeaf(c))
                {
                    // surda nos segundos iniciais da cegueira: perde o alvo
                    __instance.m_targetCreature = null;
                }

                bool first = !NextAttack.ContainsKey(__instance);
                if (first)
                {
                    // Ao ficar cega, cambaleia para trás.
                    c.Stagger(-c.transform.forward);
                }

                // Sem corpo de humanoide, cambaleando ou já atacando: espera.
                if (!(c is Humanoid h) || c.IsStaggering() || h.InAttack())
                {
                    // A creature that cannot swing still gets a schedule on its first blind
                    // update; otherwise first would stay true and the stagger would repeat on
                    // every update.
                    if (first)
                    {
                        NextAttack[__instance] = UnityEngine.Time.time + UnityEngine.Random.Range(FlailMin, FlailMax);
                    }

                    return;
                }

                // This branch runs only while no schedule exists yet, that is, when the first
                // blind update finds a humanoid free to act. It then just sets the first swing
                // time, so the first random attack comes 0.9–1.6 s after blindness begins.
                if (!NextAttack.TryGetValue(__instance, out float next))
                {
                    if (Plugin.Settings.LogsDetalhados.Value)
                    {
                        // Diagnóstico: as armas da criatura e o tipo de ataque de cada uma.
                        var arsenal = new System.Collections.Generic.List<string>();
                        foreach (ItemDrop.ItemData w in h.GetInventory().GetAllItems())
                        {
                            if (w.IsWeapon() && w.m_shared.m_attack != null)
                            {
                                arsenal.Add($"{w.m_shared.m_name} ({w.m_shared.m_attack.m_attackType}, " +
                                            $"alcance {w.m_shared.m_aiAttackRange:0.#})");
                            }
                        }

                        Jotunn.Logger.LogInfo($"Fúria cega: golpes de {c.m_name}: " +
                                              string.Join("; ", arsenal));
                    }

                    NextAttack[__instance] = UnityEngine.Time.time + UnityEngine.Random.Range(FlailMin, FlailMax);
                    return;
                }

                if (UnityEngine.Time.time < next)
                {
                    return;
                }

                // The next swing is scheduled before a weapon is chosen, so an update with no
                // usable weapon or a failed attack still waits a full interval.
                NextAttack[__instance] = UnityEngine.Time.time + UnityEngine.Random.Range(FlailMin, FlailMax);

                var area = new System.Collections.Generic.List<ItemDrop.ItemData>();
                var thrown = new System.Collections.Generic.List<ItemDrop.ItemData>();
                var melee = new System.Collections.Generic.List<ItemDrop.ItemData>();

                // Every weapon the AI can use goes into one of three pools by attack type;
                // vertical attacks count as area.
                foreach (ItemDrop.ItemData w in h.GetInventory().GetAllItems())
                {
                    if (w.IsWeapon() && w.m_shared.m_attack != null && __instance.CanUseAttack(w))
                    {
                        switch (w.m_shared.m_attack.m_attackType)
                        {
                            case Attack.AttackType.Vertical:
                            case Attack.AttackType.Area:
                                area.Add(w);
                                break;
                            case Attack.AttackType.Projectile:
                            case Attack.AttackType.TriggerProjectile:
                                thrown.Add(w);
                                break;
                            default:
                                melee.Add(w);
                                break;
                        }
                    }
                }

                // Proporções do ataque ao acaso; na falta do sorteado, o que houver.
                float roll = UnityEngine.Random.value;
                // Takes the pool the roll chose and otherwise falls back to melee, then area, then
                // thrown. For example, a roll of 0.5 with no thrown weapon fails the area test
                // (0.5 ≥ 0.4) and the thrown test, so it picks melee; a roll of 0.3 with no area
                // weapon takes thrown if there is one.
                var pool = (roll < AreaAttackShare && area.Count > 0) ? area
                    : (roll < AreaAttackShare + ThrownShare && thrown.Count > 0) ? thrown
                    : (melee.Count > 0) ? melee
                    : area.Count > 0 ? area
                    : thrown;

                // Reached only when all three pools are empty.
                if (pool.Count == 0)
                {
                    return;
                }

                ItemDrop.ItemData weapon = pool[UnityEngine.Random.Range(0, pool.Count)];
                // Equips the chosen weapon first so that it is the one held when StartAttack runs.
                if (!h.IsItemEquiped(weapon))
                {
                    h.EquipItem(weapon, false);
                }

                // Direção qualquer, para o ataque sair a esmo.
                var dir = UnityEngine.Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0)
                          * UnityEngine.Vector3.forward;
                // The look direction is set just before the attack so the swing goes toward a
                // random heading rather than toward any target.
                c.SetLookDir(dir, 0.1f);

                // No target is passed, so the attack is aimed at no one; the result is used only
                // for the log.
                bool attacked = h.StartAttack(null, false);
                if (Plugin.Settings.LogsDetalhados.Value)
                {
                    Jotunn.Logger.LogInfo($"Fúria cega: {c.m_name} ataca a esmo com " +
                                          $"{Localization.instance.Localize(weapon.m_shared.m_name)}" +
                                          $" ({weapon.m_shared.m_attack.m_attackType}): {(attacked ? "atacou" : "não conseguiu atacar")}");
                }
            }
        }
    }
}
