/*
 * Implements the blood-staff and summoning runewords: Ulfhedinn's wolf after a run of hits, Beijo
 * de Hel's shadow backstab on weakened targets, Niflhel's skeletons, Draugr's damaging mist and
 * Kvasir's toggled healing aura. The hit handlers queue their work with Later and At. The staff
 * abilities pass through BloodStaffMiddle before SecondaryPatch lets the attack start, and
 * TriggerPatch runs them. TickKvasir, called from Tick, charges health each second while the aura
 * is on.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Utils;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    static partial class RunewordEffects
    {
        private const int UlfHits = 10;
        private const float UlfShare = 0.5f, UlfTime = 10f;
        private const int NiflCount = 3;
        private const float NiflTime = 30f, NiflCooldown = 120f;
        private const float HelThreshold = 0.3f, HelCooldown = 30f, HelPoison = 1f;
        public const float DraugrEitr = 20f, NiflEitr = 40f;
        private const float DraugrRange = 20f, DraugrRadius = 5f, DraugrTime = 15f, DraugrCooldown = 15f, DraugrShare = 0.2f, UlfReset = 10f, KvasirCost = 5f, KvasirHeal = 5f, KvasirRadius = 10f, KvasirMinHealth = 0.1f, KvasirPress = 0.3f;
        private static int _ulfHits;
        private static float _ulfLast;
        private static float _kvasirLastCall = -10f, _niflReady, _helReady, _draugrReady, _kvasirNext;
        private static bool _kvasirOn;

        /// <summary>
        /// Counts Ulfhedinn hits, and a pause longer than 10 s restarts the count. Every tenth hit
        /// resets it and summons a wolf for 10 s with damage equal to half the weapon total, so 40
        /// for an 80-damage weapon.
        /// </summary>
        private static void UlfhedinnHit(Player player, ItemDrop.ItemData weapon)
        {
            if (Time.time - _ulfLast > UlfReset)
            {
                _ulfHits = 0;
            }
            _ulfLast = Time.time;
            if (++_ulfHits < UlfHits) { return; }
            _ulfHits = 0;
            float damage = WeaponTotal(weapon) * UlfShare;
            Later(() =>
            {
                RuneFx.Play(RuneFx.Kind.Howl, player.transform.position, Vector3.zero, 0f);
                // O lobo surge atrás do jogador, um pouco à direita.
                Vector3 at = player.transform.position - player.transform.forward * 1.5f + player.transform.right * 1f;
                Summons.Spawn("RdY_LoboEspectral", at, player, UlfTime, damage, false);
            });
        }

        private static void HelKissCheck(Player player, ItemDrop.ItemData weapon, Character target)
        {
            // Abaixo de 30% de vida, uma cópia de sombra apunhala o alvo pelas costas e o
            // envenena; a recarga é de 30 s.
            if (Time.time < _helReady)
            {
                return;
            }
            // Health is checked inside the deferred action. The cooldown is tested again there
            // because several hits can queue actions before the first of them starts the cooldown.
            Later(() =>
            {
                if (target == null || target.IsDead() || Time.time < _helReady)
                {
                    return;
                }
                if (target.GetHealthPercentage() > HelThreshold)
                {
                    return;
                }
                _helReady = Time.time + HelCooldown;
                Vector3 away = Vector3.ProjectOnPlane(target.transform.forward, Vector3.up).normalized;
                // The shadow copy appears half the target's width plus 1 m behind its back.
                Vector3 at = target.transform.position - away * (Width(target) * 0.5f + 1f);
                RuneFx.ShadowCopy(player, at, target.transform.position);
                // The stab is the weapon's damage times its backstab bonus, with a minimum factor
                // of 1. The poison equals the weapon total. Both land 0.35 s after the copy
                // appears, if the target is still alive.
                HitData.DamageTypes stab = weapon.GetDamage();
                stab.Modify(Mathf.Max(1f, weapon.m_shared.m_backstabBonus));
                float poison = WeaponTotal(weapon) * HelPoison;
                At(0.35f, () =>
                {
                    if (target == null || target.IsDead())
                    {
                        return;
                    }
                    Mark(target, "BeijoHel");
                    Deal(target, stab);
                    Deal(target, new HitData.DamageTypes { m_poison = poison });
                });
            });
        }

        /// <summary>
        /// Gate for blood-staff secondaries; returning false stops the attack. Kvasir never
        /// attacks: a call toggles the aura. Calls within 0.3 s of the previous one are ignored but
        /// still refresh the timestamp, so a stream of repeated calls toggles only once. Draugr and
        /// Niflhel show their cooldown and stop while it is running.
        /// </summary>
        private static bool BloodStaffMiddle(Player player, string word)
        {
            float now = Time.time;
            if (word == "Kvasir")
            {
                bool notify = now - _kvasirLastCall > KvasirPress;
                _kvasirLastCall = now;
                if (!notify)
                {
                    return false;
                }
                _kvasirOn = !_kvasirOn;
                _kvasirNext = now;
                player.Message(MessageHud.MessageType.TopLeft, Texts.T(_kvasirOn ? "runas_msg_kvasir_on" : "runas_msg_kvasir_off"));
                return false;
            }

            if (word == "Draugr" && now < _draugrReady)
            {
                Cooldown(player, "Draugr", _draugrReady - now);
                return false;
            }

            if (word == "Niflhel" && now < _niflReady)
            {
                Cooldown(player, "Niflhel", _niflReady - now);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the remaining time rounded up to whole seconds, so 2.1 s left shows as 3.
        /// </summary>
        private static void Cooldown(Player player, string name, float seconds)
        {
            player.Message(MessageHud.MessageType.TopLeft, Texts.T("runas_msg_cooldown", name, Mathf.CeilToInt(seconds)));
        }

        /// <summary>
        /// The cooldown starts when the ability triggers. Three skeletons appear 2.2 m from the
        /// player at -60°, 0° and +60° from its facing, each lasting 30 s.
        /// </summary>
        private static void SummonSkeletons(Player player)
        {
            _niflReady = Time.time + NiflCooldown;
            RuneFx.Play(RuneFx.Kind.Sparks, player.transform.position + Vector3.up, Vector3.up, 0f);
            for (int i = 0; i < NiflCount; i++)
            {
                Vector3 side = Quaternion.Euler(0f, -60f + i * 60f, 0f) * player.transform.forward * 2.2f;
                Summons.Spawn("RdY_EsqueletoNegro", player.transform.position + side, player, NiflTime, 0f, true);
            }
        }

        /// <summary>
        /// The mist lands where the look ray meets scenery within 20 m, or at the ray's end, and is
        /// then moved to the terrain height there. Every second for 15 s, enemies within 5 m take
        /// spirit damage equal to the larger of the blood magic base and 20% of the weapon total.
        /// </summary>
        private static void SpreadMist(Player player, ItemDrop.ItemData weapon)
        {
            _draugrReady = Time.time + DraugrCooldown;
            Vector3 center = GroundOrMax(player.GetEyePoint(), player.GetLookDir().normalized, DraugrRange);
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(center, out float height))
            {
                center.y = height;
            }
            RuneFx.Play(RuneFx.Kind.Mist, center, Vector3.zero, DraugrTime);
            float dps = Mathf.Max(BloodBase(player), WeaponTotal(weapon) * DraugrShare);
            Auras.Add(new Aura
            {
                Center = null,
                Position = center,
                Until = Time.time + DraugrTime,
                Next = Time.time + 1f,
                Interval = 1f,
                PulseAt = at =>
                {
                    foreach (Character target in EnemiesNear(at, DraugrRadius, null))
                    {
                        Mark(target, "Draugr");
                        Deal(target, new HitData.DamageTypes { m_spirit = dps });
                    }
                }
            });
        }

        /// <summary>
        /// 6 plus 0.4 per blood magic level, so level 50 gives 26.
        /// </summary>
        private static float BloodBase(Player player)
        {
            return 6f + 0.4f * player.GetSkillLevel(Skills.SkillType.BloodMagic);
        }

        /// <summary>
        /// While Kvasir's aura is on, each second costs the player 5 health, never going below 1,
        /// and heals each other living player within 10 m by 5. The aura switches off with a
        /// message when the player is gone or dead, holds another weapon, or is at or below 10%
        /// health.
        /// </summary>
        private static void TickKvasir(float now)
        {
            if (!_kvasirOn)
            {
                return;
            }
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead() || !Is(WordOf(player.GetCurrentWeapon()), "Kvasir") || player.GetHealthPercentage() <= KvasirMinHealth)
            {
                _kvasirOn = false;
                if (player != null)
                {
                    player.Message(MessageHud.MessageType.TopLeft, Texts.T("runas_msg_kvasir_off"));
                }
                return;
            }
            if (now < _kvasirNext)
            {
                return;
            }
            _kvasirNext = now + 1f;
            player.SetHealth(Mathf.Max(1f, player.GetHealth() - KvasirCost));
            foreach (Player other in Player.GetAllPlayers())
            {
                if (other != null && other != player && !other.IsDead() && Vector3.Distance(other.transform.position, player.transform.position) <= KvasirRadius)
                {
                    other.Heal(KvasirHeal, true);
                }
            }
            RuneFx.OnTarget(RuneFx.TargetFx.HealAura, player, 1.3f);
        }

        public static Dictionary<string, string> SummonTextsEn() => new Dictionary<string, string>
        {
            ["runas_msg_cooldown"] = "{0}: ready in {1} s",
            ["runas_msg_kvasir_on"] = "Kvasir: healing aura on",
            ["runas_msg_kvasir_off"] = "Kvasir: healing aura off",
            ["runas_summon_wolf"] = "Spectral wolf",
            ["runas_summon_skeleton"] = "Black skeleton"
        };

        public static Dictionary<string, string> SummonTextsPt() => new Dictionary<string, string>
        {
            ["runas_msg_cooldown"] = "{0}: pronta em {1} s",
            ["runas_msg_kvasir_on"] = "Kvasir: aura de cura ligada",
            ["runas_msg_kvasir_off"] = "Kvasir: aura de cura desligada",
            ["runas_summon_wolf"] = "Lobo espectral",
            ["runas_summon_skeleton"] = "Esqueleto negro"
        };
    }
}
