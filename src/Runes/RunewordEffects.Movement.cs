/*
 * Drives the runewords that move or restrain the player: Jotunbani's airborne anchor, Lævateinn's
 * shadow realm with its daggers and hop back, Valkyrja's leap, Canto de Gunnar's spin and pull,
 * and Tyrfing's eyes in the dark. Harmony patches read the controls, block equipment changes and
 * attacks at the wrong moments, and report each attack the local player starts. GuidedMotionPatch
 * moves the body in every physics step from whichever state is active, checking anchor, leap, hop
 * and spin in that order. TickMovement, called from Tick, ends or advances those states, runs the
 * per-word ticks and mirrors the dagger, shadow and Ymir flags into the player's ZDO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Utils;
using RunasDeYggdrasil.Text;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace RunasDeYggdrasil.Runes
{
    static partial class RunewordEffects
    {
        /// <summary>
        /// The realm lasts 10 s and has a 60 s cooldown. AnchorBlend is the time to move onto the
        /// anchor point, and an anchor is released after AnchorMaxTime at most.
        /// </summary>
        private const float RealmTime = 10f, RealmCooldown = 60f, AnchorBlend = 0.25f, AnchorMaxTime = 20f;
        /// <summary>
        /// Valkyrja leap: rise, glide and dive times in seconds, a peak 15 m above the higher end,
        /// a range of at most 30 m, and a 5 s impale.
        /// </summary>
        private const float ValkRange = 30f, ValkHeight = 15f, ValkRise = 0.7f, ValkGlide = 2f, ValkDive = 0.35f, ValkRadius = 5f, ValkImpale = 5f, ValkCooldown = 60f;
        /// <summary>
        /// Each spin turn takes SpinTime seconds and costs SpinStamina. Movement while spinning is
        /// 10% of normal speed.
        /// </summary>
        private const float SpinTime = 0.55f, SpinStamina = 10f, SpinMove = 0.1f;
        private const int SpinMax = 10;
        /// <summary>
        /// Canto pull: every 0.5 s, targets within 10 m are pulled toward a 2 m ring around the
        /// player. A hit during the spin keeps its target eligible for 1.5 s.
        /// </summary>
        private const float SongPullRadius = 10f, SongReach = 2f, SongStun = 1.5f, SongPulse = 0.5f;
        private static float _spinStart, _spinYaw;
        private static bool _spinning;
        private static int _spins;
        private static float _songNextPulse;
        private static Attack _spinAttack;
        /// <summary>
        /// Colour grading that ShadowWorld saves before darkening the view and restores when the
        /// realm ends.
        /// </summary>
        private static ColorGradingModel.Settings _gradingSaved;
        private static bool _gradingWasEnabled;
        private static bool _gradingOn;
        private static ColorGradingModel _grading;
        /// <summary>
        /// Targets hit during the current spin, each with the time its pull eligibility ends.
        /// </summary>
        private static readonly Dictionary<Character, float> SongStunned = new Dictionary<Character, float>();

        /// <summary>
        /// Each time controls are set, copies the local player's secondary button state and move
        /// direction: _middleHeld for Valkyrja aiming and _moveInput for spin movement.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
        static class ControlsPatch
        {
            static void Prefix(Player __instance, Vector3 movedir, bool secondaryAttack, bool secondaryAttackHold)
            {
                if (__instance != Player.m_localPlayer)
                {
                    return;
                }
                _middleHeld = secondaryAttack || secondaryAttackHold;
                _moveInput = movedir;
            }
        }

        /// <summary>
        /// While the realm is open, equipping any hand item on the local player is refused with a
        /// false result, so the held weapon cannot be swapped.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
        static class RealmEquipPatch
        {
            static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (!_realm || __instance != Player.m_localPlayer || !IsHandItem(item))
                {
                    return true;
                }
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
        static class RealmUnequipPatch
        {
            /// <summary>
            /// Unequipping hand items is also refused in the realm, unless the player is dead.
            /// </summary>
            static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
            {
                return !_realm || __instance != Player.m_localPlayer || !IsHandItem(item) || __instance.IsDead();
            }
        }

        // Durante saltos guiados e com a lança de Geirskogul no ar nenhum ataque começa; cada
        // ataque iniciado alimenta a âncora.
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
        static class MovementAttackPatch
        {
            static bool Prefix(Humanoid __instance)
            {
                return __instance != Player.m_localPlayer ||
                       (_leap == null && _hop == null && (!_geirFlying || !Is(WordOf(__instance.GetCurrentWeapon()), "Geirskogul")));
            }

            /// <summary>
            /// Exceptions from the runeword code are caught and logged instead of propagating out
            /// of StartAttack.
            /// </summary>
            static void Postfix(Humanoid __instance, bool __result)
            {
                if (!__result || __instance != Player.m_localPlayer)
                {
                    return;
                }

                try
                {
                    OnAttackStarted((Player)__instance);
                }
                catch (Exception error)
                {
                    Jotunn.Logger.LogWarning($"Palavra rúnica (ataque): {error.Message}");
                }
            }
        }

        [HarmonyPatch(typeof(Character), "CustomFixedUpdate")]
        static class GuidedMotionPatch
        {
            /// <summary>
            /// Runs after the character's physics step. Anchor, leap and hop set the position
            /// directly, zero the velocity and reset the recorded fall height every step. The spin
            /// sets only rotation and horizontal velocity. With none of these active, only the fall
            /// protection is updated.
            /// </summary>
            static void Postfix(Character __instance, float dt)
            {
                if (__instance != Player.m_localPlayer || !(__instance is Player player))
                {
                    return;
                }

                try
                {
                    float now = Time.time;
                    Rigidbody body = player.m_body;
                    Vector3 position;
                    Vector3 face;
                    if (_anchor != null && _anchor.Target != null && !_anchor.Target.IsDead())
                    {
                        position = AnchorPoint(_anchor, out face);
                        bool middle = _anchor.Word == "Laevateinn";
                        // blend runs from 0 to 1 over 0.25 s, or 0.6 s for Lævateinn. The path
                        // eases out with blend*(2-blend) and arcs upward by sin(π·blend) times 0.8
                        // m, or 1.8 m for Lævateinn. At blend 0.5 the player is 75% of the way
                        // there and at the full arc height.
                        float blend = Mathf.Clamp01((now - _anchor.Since) / (middle ? LaevEntryTime : AnchorBlend));
                        if (blend < 1f)
                        {
                            position = Vector3.Lerp(_anchor.From, position, blend * (2f - blend)) + Vector3.up * Mathf.Sin(blend * Mathf.PI) * (middle ? LaevEntryHeight : 0.8f);
                        }
                    }
                    else if (_leap != null)
                    {
                        position = LeapPosition(_leap, now - _leap.Start, out face);
                    }
                    else if (_hop != null)
                    {
                        float step = Mathf.Clamp01((now - _hop.Start) / _hop.Duration);
                        position = Vector3.Lerp(_hop.From, _hop.To, step) + Vector3.up * Mathf.Sin(step * Mathf.PI) * _hop.Height;
                        face = _hop.Face;
                    }
                    else
                    {
                        if (_spinning)
                        {
                            // Yaw drops by 360° per SpinTime, scaled by dt, so a full turn takes
                            // 0.55 s whatever the frame rate.
                            _spinYaw -= 360f / SpinTime * dt;
                            Quaternion turn = Quaternion.Euler(0f, _spinYaw, 0f);
                            player.transform.rotation = turn;
                            body.rotation = turn;

                            // O canto anda na velocidade normal do jogador, reduzida durante o giro.
                            float step = (player.m_run ? player.m_runSpeed : player.m_speed) * Mathf.Clamp01(1f + player.GetEquipmentMovementModifier()) * SpinMove;
                            Vector3 move = Vector3.ProjectOnPlane(_moveInput, Vector3.up);
                            // Input longer than 1, such as a diagonal, is normalized so that it
                            // does not move faster.
                            if (move.sqrMagnitude > 1f)
                            {
                                move.Normalize();
                            }
                            // Vertical velocity is kept so that gravity still acts.
                            body.linearVelocity = move * step + Vector3.up * body.linearVelocity.y;
                            // Returning here skips the fall-protection update below for as long as
                            // the spin lasts.
                            return;
                        }

                        // Fall protection resets m_maxAirAltitude to the current height every
                        // step, so the fall measured from it stays near zero. It ends on touching
                        // ground or once _noFallUntil has passed.
                        if (_noFall)
                        {
                            player.m_maxAirAltitude = player.transform.position.y;
                            if (player.IsOnGround() || now > _noFallUntil)
                            {
                                _noFall = false;
                            }
                        }
                        return;
                    }

                    // Body and transform are both set, so the rigidbody and the visible model
                    // agree in this step.
                    body.position = position;
                    player.transform.position = position;
                    body.linearVelocity = Vector3.zero;
                    player.m_maxAirAltitude = position.y;
                    // Rotation follows face only when face has a usable horizontal direction.
                    if (face.sqrMagnitude > 0.001f)
                    {
                        Quaternion turn = Quaternion.LookRotation(Vector3.ProjectOnPlane(face, Vector3.up));
                        player.transform.rotation = turn;
                        body.rotation = turn;
                    }
                }
                catch (Exception error)
                {
                    // Movimentação guiada: rede de segurança, nunca deixa o personagem preso.
                    Jotunn.Logger.LogWarning($"Movimento da palavra rúnica: {error.Message}");
                    _anchor = null;
                    _leap = null;
                    _hop = null;
                    _spinning = false;
                }
            }
        }

        /// <summary>
        /// While anchored, the local player's melee swings are aimed from the attack's origin joint
        /// at the target's center, instead of wherever the player faces.
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.GetMeleeAttackDir))]
        static class AnchorAimPatch
        {
            static void Postfix(Attack __instance, ref Transform originJoint, ref Vector3 attackDir)
            {
                if (_anchor == null || _anchor.Target == null || __instance.m_character != Player.m_localPlayer || originJoint == null)
                {
                    return;
                }

                Vector3 to = _anchor.Target.GetCenterPoint() - originJoint.position;
                if (to.sqrMagnitude > 0.01f)
                {
                    attackDir = to.normalized;
                }
            }
        }

        /// <summary>
        /// Attacks cost no stamina while a Lævateinn anchor is active.
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackStamina))]
        static class LaevStaminaPatch
        {
            static void Postfix(Attack __instance, ref float __result)
            {
                if (_anchor != null && _anchor.Word == "Laevateinn" && __instance.m_character == Player.m_localPlayer)
                {
                    __result = 0f;
                }
            }
        }

        /// <summary>
        /// Fallback damage for an anchored attack. When that attack triggers, a deferred action
        /// deals the weapon's damage times the attack's multiplier to the anchor target. It does
        /// nothing if CurrentHit shows the attack has already struck. OnHitMovement sets CurrentHit
        /// on a real hit and the action sets it as well, so each attack counts at most once.
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
        static class AnchorHitPatch
        {
            static void Postfix(Attack __instance)
            {
                // The anchor is copied into a local so that the deferred action keeps using this
                // anchor even if _anchor changes before it runs.
                Anchor anchor = _anchor;
                if (anchor == null || __instance != anchor.Current || anchor.Target == null)
                {
                    return;
                }

                ItemDrop.ItemData weapon = __instance.m_weapon;
                float multiplier = __instance.m_damageMultiplier;
                Later(() =>
                {
                    if (anchor.CurrentHit || anchor.Target == null || anchor.Target.IsDead() || weapon == null)
                    {
                        return;
                    }
                    anchor.CurrentHit = true;
                    HitData.DamageTypes damage = weapon.GetDamage();
                    damage.Modify(multiplier);
                    Mark(anchor.Target, anchor.Word);
                    Deal(anchor.Target, damage);
                });
            }
        }

        /// <summary>
        /// Patches the static BaseAI sight and hearing checks that take a Character. A positive
        /// answer becomes false when any argument is a player whose ZDO carries the shadow flag.
        /// The flag lives in the player's ZDO, so it applies to any player whose ZDO has it set.
        /// </summary>
        [HarmonyPatch]
        static class ShadowSensePatch
        {
            static IEnumerable<System.Reflection.MethodBase> TargetMethods()
            {
                return typeof(BaseAI).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .Where(m => (m.Name == "CanSeeTarget" || m.Name == "CanHearTarget") && m.GetParameters().Any(p => p.ParameterType == typeof(Character)));
            }

            static void Postfix(object[] __args, ref bool __result)
            {
                if (!__result)
                {
                    return;
                }
                foreach (object arg in __args)
                {
                    if (arg is Player player && player.m_nview != null && player.m_nview.GetZDO() != null && player.m_nview.GetZDO().GetBool(KeyShadow))
                    {
                        __result = false;
                        return;
                    }
                }
            }
        }

        // O giro congela o animador do jogador local enquanto o corpo roda.
        [HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate")]
        static class SpinPausePatch
        {
            /// <summary>
            /// The speed is set again in every fixed step, which keeps the animator frozen for as
            /// long as the spin lasts.
            /// </summary>
            static void Postfix(CharacterAnimEvent __instance)
            {
                if (_spinning && __instance.m_character == Player.m_localPlayer && __instance.m_animator != null)
                {
                    __instance.m_animator.speed = 0f;
                }
            }
        }

        /// <summary>
        /// Registers the pull RPC when the game starts. ReceivePull handles the calls routed to the
        /// owner of the creature being pulled.
        /// </summary>
        [HarmonyPatch(typeof(Game), nameof(Game.Start))]
        static class PullRpcPatch
        {
            static void Postfix()
            {
                // O puxão só é aplicado pelo dono do alvo: os demais encaminham pelo RPC (ver Pull).
                ZRoutedRpc.instance?.Register<ZDOID, Vector3, float>(RpcPull, ReceivePull);
            }
        }

        public static Dictionary<string, string> MovementTextsEn() => new Dictionary<string, string>
        {
            ["runas_msg_realm_on"] = "Lævateinn: realm of shadows",
            ["runas_msg_realm_off"] = "The world regains its colors",
            ["runas_msg_no_daggers"] = "Lævateinn: no daggers (hit enemies to gather them)"
        };

        public static Dictionary<string, string> MovementTextsPt() => new Dictionary<string, string>
        {
            ["runas_msg_realm_on"] = "Lævateinn: reino das sombras",
            ["runas_msg_realm_off"] = "O mundo recupera as cores",
            ["runas_msg_no_daggers"] = "Lævateinn: sem adagas (acerte inimigos para juntá-las)"
        };

        /// <summary>
        /// Handles the secondary button for Valkyrja and Lævateinn, which have no middle attack.
        /// Valkyrja only switches into aiming; TickValkyrja then follows the held button and starts
        /// the leap on release. Lævateinn opens the realm when it is not already open, no hop is
        /// running, the cooldown has passed and at least one dagger is held.
        /// </summary>
        private static void MiddleMovement(Player player, string word)
        {
            float now = Time.time;
            // Toques repetidos em menos de 0,3 s não repetem o aviso de recarga.
            bool notify = now - _middleLastCall > 0.3f;
            _middleLastCall = now;

            if (word == "Valkyrja")
            {
                // Ignored, with no message, while a leap or an anchor is already running.
                if (_leap != null || _anchor != null)
                {
                    return;
                }
                if (now < _valkReady)
                {
                    if (notify)
                    {
                        Cooldown(player, "Valkyrja", _valkReady - now);
                    }
                    return;
                }
                _valkAiming = true;
                return;
            }

            // Lævateinn: com adagas e fora da recarga, abre o reino das sombras.
            if (_realm || _hop != null)
            {
                return;
            }
            if (now < _realmReady)
            {
                if (notify)
                {
                    Cooldown(player, "Lævateinn", _realmReady - now);
                }
                return;
            }
            if (_daggers == 0)
            {
                if (notify)
                {
                    player.Message(MessageHud.MessageType.TopLeft, Texts.T("runas_msg_no_daggers"));
                }
                return;
            }
            StartRealm(player);
        }

        /// <summary>
        /// The item types held in the hands. The realm patches lock only these and leave the other
        /// slots free.
        /// </summary>
        private static bool IsHandItem(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return false;
            }

            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.Tool:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs after each attack the local player starts. During an anchor every attack counts:
        /// the Jotunbani attack that reaches Max deals double damage, and each Lævateinn attack
        /// uses up the oldest dagger. Without an anchor, a Jotunbani attack started in the air
        /// looks for the nearest enemy in reach and anchors to it.
        /// </summary>
        private static void OnAttackStarted(Player player)
        {
            string word = WordOf(player.GetCurrentWeapon());
            float now = Time.time;
            if (_anchor != null)
            {
                _anchor.Attacks++;
                _anchor.LastAttack = now;
                _anchor.Current = player.m_currentAttack;
                _anchor.CurrentHit = false;
                // With Max 3 the third attack is doubled. The opening attack counts as the first
                // (see below).
                if (_anchor.Word == "Jotunbani" && _anchor.Attacks == _anchor.Max && player.m_currentAttack != null)
                {
                    player.m_currentAttack.m_damageMultiplier *= JotunLast;
                }
                if (_anchor.Word == "Laevateinn" && Daggers.Count > 0)
                {
                    Daggers.RemoveAt(0);
                }
                return;
            }

            if (!Is(word, "Jotunbani") || player.IsOnGround())
            {
                return;
            }
            // Reach is measured horizontally to the enemy's edge. The search radius is widened by
            // 3 m, then the flat distance minus half the collider width must be at most 3.5 m. A 2
            // m wide enemy at a flat distance of 4.3 m qualifies, since 4.3 - 1 = 3.3.
            Character target = EnemiesNear(player.transform.position, JotunReach + 3f, null)
                .Where(c => FlatDistance(c.transform.position, player.transform.position) - Width(c) * 0.5f <= JotunReach)
                .OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).FirstOrDefault();
            if (target == null)
            {
                return;
            }
            // The cooldown message only appears when there is an enemy to anchor to.
            if (now < _jotunReady)
            {
                Cooldown(player, "Jötunbani", _jotunReady - now);
                return;
            }
            StartAnchor(player, target, "Jotunbani", JotunAttacks, false);
            // The attack that opened the anchor already counts as the first of the three.
            _anchor.Attacks = 1;
            _anchor.Current = player.m_currentAttack;
        }

        private static float FlatDistance(Vector3 a, Vector3 b)
        {
            return Vector3.ProjectOnPlane(a - b, Vector3.up).magnitude;
        }

        /// <summary>
        /// Starts an anchor that pins the player beside target. The side is the direction from the
        /// target to the player, or the target's back when behind is set or the two overlap. It is
        /// stored in the target's local space, so the anchor point turns with the target.
        /// Collisions between the player's capsule and every collider under the target are turned
        /// off until ReleaseAnchor.
        /// </summary>
        private static void StartAnchor(Player player, Character target, string word, int max, bool behind)
        {
            Vector3 side = Vector3.ProjectOnPlane(player.transform.position - target.transform.position, Vector3.up);
            if (behind || side.sqrMagnitude < 0.01f)
            {
                side = -target.transform.forward;
            }

            float now = Time.time;
            _anchor = new Anchor
            {
                Target = target,
                Word = word,
                Max = max,
                Since = now,
                LastAttack = now,
                From = player.transform.position,
                LocalSide = target.transform.InverseTransformDirection(side.normalized)
            };

            CapsuleCollider mine = player.m_collider;
            _anchor.Ignored = target.GetComponentsInChildren<Collider>();
            if (mine != null)
            {
                foreach (Collider other in _anchor.Ignored)
                {
                    if (other != null)
                    {
                        Physics.IgnoreCollision(mine, other, true);
                    }
                }
            }
            RuneFx.Play(RuneFx.Kind.Leap, player.transform.position, Vector3.up, 0f);
            if (behind)
            {
                RuneFx.Flip(player, LaevEntryTime, true);
            }
        }

        /// <summary>
        /// Ends the anchor. _anchor is cleared first, then the collisions that StartAnchor turned
        /// off are restored, even when the player is dead. A living player is then pushed away from
        /// the target with fall protection: Jotunbani jumps off (4 away, 7 up) and starts its 60 s
        /// cooldown, while Lævateinn closes the realm and hops back.
        /// </summary>
        private static void ReleaseAnchor(Player player)
        {
            Anchor anchor = _anchor;
            _anchor = null;
            if (anchor == null)
            {
                return;
            }

            CapsuleCollider mine = player != null ? player.m_collider : null;
            if (mine != null && anchor.Ignored != null)
            {
                foreach (Collider other in anchor.Ignored)
                {
                    if (other != null)
                    {
                        Physics.IgnoreCollision(mine, other, false);
                    }
                }
            }

            if (player == null || player.IsDead())
            {
                return;
            }

            Character target = anchor.Target;
            Vector3 away = target != null ? Vector3.ProjectOnPlane(player.transform.position - target.transform.position, Vector3.up) : -player.transform.forward;
            away = away.sqrMagnitude > 0.01f ? away.normalized : -player.transform.forward;
            ProtectFall();
            if (anchor.Word == "Jotunbani")
            {
                _jotunReady = Time.time + JotunCooldown;
                player.ForceJump(away * 4f + Vector3.up * 7f, true);
                RuneFx.Flip(player, 0.7f, false);
                return;
            }

            // Lævateinn: o reino acaba e o jogador salta 3 m para trás, terminando ajoelhado.
            EndRealm(player);
            // The landing spot is half the target's width plus 3 m from its center, along the away
            // direction. A ray from 4 m above that spot, reaching 12 m down, moves it onto the
            // ground; if nothing is hit, the flat point is kept.
            Vector3 to = (target != null ? target.transform.position : player.transform.position) + away * ((target != null ? Width(target) * 0.5f : 0f) + LaevHopBack);
            int mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
            if (Physics.Raycast(to + Vector3.up * 4f, Vector3.down, out RaycastHit below, 12f, mask))
            {
                to = below.point;
            }
            _hop = new Hop
            {
                From = player.transform.position,
                To = to,
                Face = -away,
                Start = Time.time,
                Duration = LaevHopTime,
                Height = 1.6f,
                Kneel = true
            };
            player.ForceJump(Vector3.up * 2f, true);
            RuneFx.Flip(player, 0.7f, false);
        }

        /// <summary>
        /// Valkyrja flight path at time t after take-off, facing the horizontal from-to direction
        /// throughout. During the first 0.7 s, horizontal position moves linearly toward the apex
        /// while height eases out as 1 - (1-s)^2. For the next ValkGlide seconds it follows a
        /// straight line to GlideEnd. Over the last ValkDive seconds it eases in quadratically to 5
        /// cm above the landing point. At t = 0.35, s = 0.5: halfway horizontally and 75% of the
        /// climb.
        /// </summary>
        private static Vector3 LeapPosition(Leap leap, float t, out Vector3 face)
        {
            face = Vector3.ProjectOnPlane(leap.To - leap.From, Vector3.up);
            if (t < 0.7f)
            {
                float step = t / 0.7f;
                Vector3 rise = Vector3.Lerp(leap.From, leap.Apex, step);
                rise.y = Mathf.Lerp(leap.From.y, leap.Apex.y, 1f - (1f - step) * (1f - step));
                return rise;
            }
            if (t < 0.7f + ValkGlide)
            {
                return Vector3.Lerp(leap.Apex, leap.GlideEnd, (t - 0.7f) / ValkGlide);
            }
            float drop = Mathf.Clamp01((t - 0.7f - ValkGlide) / ValkDive);
            return Vector3.Lerp(leap.GlideEnd, leap.To + Vector3.up * 0.05f, drop * drop);
        }

        /// <summary>
        /// Plays the screech once when the dive begins. After the full 0.7 + 2 + 0.35 s it clears
        /// the leap and lands. Dying mid-flight cancels the leap without a landing.
        /// </summary>
        private static void TickLeap(Player player, float now)
        {
            Leap leap = _leap;
            if (leap == null)
            {
                return;
            }
            if (player.IsDead())
            {
                _leap = null;
                return;
            }
            float t = now - leap.Start;
            if (!leap.Dived && t >= ValkRise + ValkGlide)
            {
                leap.Dived = true;
                RuneFx.Play(RuneFx.Kind.Screech, leap.To, Vector3.zero, 0f);
            }
            if (t < ValkRise + ValkGlide + ValkDive)
            {
                return;
            }
            _leap = null;
            ProtectFall(); // o pouso não causa dano de queda
            Land(player, leap);
        }

        /// <summary>
        /// Landing strike within ValkRadius. The enemy nearest the landing point takes the weapon
        /// total as pierce and is held; every other enemy in the radius is staggered away from the
        /// point.
        /// </summary>
        private static void Land(Player player, Leap leap)
        {
            Vector3 at = leap.To;
            RuneFx.Play(RuneFx.Kind.Tremor, at, Vector3.zero, ValkRadius);
            List<Character> around = EnemiesNear(at, ValkRadius, null).ToList();
            Character target = around.OrderBy(c => (c.transform.position - at).sqrMagnitude).FirstOrDefault();
            // As demais vítimas cambaleiam para longe, sem receber o golpe da lança.
            foreach (Character other in around)
            {
                if (other == target)
                {
                    continue;
                }
                Vector3 away = Vector3.ProjectOnPlane(other.transform.position - at, Vector3.up);
                if (away.sqrMagnitude < 0.01f)
                {
                    away = player.transform.forward;
                }
                other.Stagger(away.normalized);
            }
            if (target == null)
            {
                return;
            }
            Mark(target, "Valkyrja");
            Deal(target, new HitData.DamageTypes { m_pierce = WeaponTotal(leap.Weapon) });
            SE_RdYHold.Apply(target, false, ValkImpale); // a lança fica no corpo e o alvo trava por 5 s...
            RuneFx.GoldenSpear(PrefabOf(leap.Weapon), target, ValkImpale); // ...como se uma lança dourada o atravessasse
        }

        /// <summary>
        /// Opens the realm for 10 s. It sets the shadow flag in the player's ZDO, which
        /// ShadowSensePatch reads, plays smoke and darkens the view.
        /// </summary>
        private static void StartRealm(Player player)
        {
            _realm = true;
            _realmUntil = Time.time + RealmTime;
            player.m_nview.GetZDO()?.Set(KeyShadow, true);
            RuneFx.Play(RuneFx.Kind.ShadowSmoke, player.transform.position + Vector3.up, Vector3.up, 0f);
            ShadowWorld(true);
            player.Message(MessageHud.MessageType.TopLeft, Texts.T("runas_msg_realm_on"));
        }

        /// <summary>
        /// Closes the realm only if it is open, and the 60 s cooldown counts from here. Colours are
        /// restored even without a player; the flag and the message need one.
        /// </summary>
        private static void EndRealm(Player player)
        {
            if (!_realm)
            {
                return;
            }
            _realm = false;
            _realmReady = Time.time + RealmCooldown;
            ShadowWorld(false);
            if (player == null)
            {
                return;
            }
            player.m_nview.GetZDO()?.Set(KeyShadow, false);
            RuneFx.Play(RuneFx.Kind.ShadowSmoke, player.transform.position + Vector3.up, Vector3.up, 0f);
            player.Message(MessageHud.MessageType.TopLeft, Texts.T("runas_msg_realm_off"));
        }

        /// <summary>
        /// Switches the camera's colour grading. _gradingOn guards both directions, so a second
        /// "on" cannot overwrite the saved settings with the darkened ones. On: the current
        /// settings and enabled flag are saved, then saturation goes to 0, temperature to -55,
        /// contrast to 1.35 and exposure 0.3 lower. Off: the saved values are written back. Errors
        /// are logged and go no further.
        /// </summary>
        private static void ShadowWorld(bool on)
        {
            try
            {
                if (on == _gradingOn)
                {
                    return;
                }
                if (on)
                {
                    PostProcessingBehaviour behaviour = CameraEffects.instance != null ? CameraEffects.instance.m_postProcessing : null;
                    _grading = behaviour != null && behaviour.profile != null ? behaviour.profile.colorGrading : null;
                    if (_grading == null)
                    {
                        return;
                    }
                    _gradingSaved = _grading.settings;
                    _gradingWasEnabled = _grading.enabled;
                    ColorGradingModel.Settings target = _gradingSaved;
                    target.basic.saturation = 0f;
                    target.basic.temperature = -55f;
                    target.basic.contrast = 1.35f;
                    target.basic.postExposure = _gradingSaved.basic.postExposure - 0.3f;
                    _grading.settings = target;
                    _grading.enabled = true;
                    _gradingOn = true;
                }
                else
                {
                    _gradingOn = false;
                    // _gradingOn is cleared even when no grading model was found.
                    if (_grading == null)
                    {
                        return;
                    }
                    _grading.settings = _gradingSaved;
                    _grading.enabled = _gradingWasEnabled;
                }
            }
            catch (Exception error)
            {
                Jotunn.Logger.LogWarning($"Reino das sombras (cores): {error.Message}");
            }
        }

        /// <summary>
        /// Per-tick Lævateinn logic. During a Lævateinn anchor, once the entry delay has passed, it
        /// requests a new attack every tick until the count reaches Max, so the combo runs by
        /// itself. Daggers are cleared while another weapon is held, and they expire with age only
        /// outside the realm. Expiry times are appended in increasing order, so checking the front
        /// of the list is enough.
        /// </summary>
        private static void TickLaevateinn(Player player, string word, float now)
        {
            if (_anchor != null && _anchor.Word == "Laevateinn" && _anchor.Attacks < _anchor.Max && now - _anchor.Since >= LaevStartDelay)
            {
                player.StartAttack(null, false);
            }
            if (_realm)
            {
                // Sem âncora, o reino acaba no fim do tempo, na morte ou ao trocar de arma.
                if (_anchor == null && (now > _realmUntil || player.IsDead() || !Is(word, "Laevateinn")))
                {
                    EndRealm(player);
                }
            }
            if (!Is(word, "Laevateinn"))
            {
                Daggers.Clear();
                return;
            }
            if (!_realm)
            {
                while (Daggers.Count > 0 && now >= Daggers[0])
                {
                    Daggers.RemoveAt(0);
                }
            }
        }

        // Canto de Gunnar: o jogador gira andando, golpeia a cada volta gastando vigor e puxa
        // para perto os inimigos atordoados ou cambaleando.
        private static void StartSpin(Player player, Attack attack)
        {
            // _spins starts at 1, for the turn opened by the attack itself.
            _spinning = true;
            _spins = 1;
            _spinStart = Time.time;
            _spinYaw = player.transform.eulerAngles.y;
            _spinAttack = attack;
            _songNextPulse = Time.time + SongPulse;
            SongStunned.Clear();
            if (player.m_animator != null)
            {
                player.m_animator.speed = 0f;
            }
        }

        /// <summary>
        /// Restores normal animator speed and forgets the marked targets.
        /// </summary>
        private static void EndSpin(Player player)
        {
            if (!_spinning)
            {
                return;
            }
            _spinning = false;
            _spinAttack = null;
            SongStunned.Clear();
            if (player != null && player.m_animator != null)
            {
                player.m_animator.speed = 1f;
            }
        }

        /// <summary>
        /// Ends the spin on death, a weapon change or a stagger, or when another attack replaces
        /// the spin attack. A new turn begins each time the elapsed time passes another multiple of
        /// 0.55 s. At 0.55 s the floor is 1, equal to _spins, so the second turn costs 10 stamina
        /// and repeats the melee hit. At most 10 turns are taken.
        /// </summary>
        private static void TickSong(Player player, string word, float now)
        {
            if (!_spinning)
            {
                return;
            }
            if (player.IsDead() || !Is(word, "CantoGunnar") || player.m_currentAttack != _spinAttack || player.IsStaggering())
            {
                EndSpin(player);
                return;
            }
            if (Mathf.FloorToInt((now - _spinStart) / SpinTime) >= _spins)
            {
                // Cada volta gasta vigor; sem vigor ou no limite de voltas, o canto acaba.
                if (_spins >= SpinMax || player.GetStamina() < SpinStamina)
                {
                    EndSpin(player);
                    return;
                }
                player.UseStamina(SpinStamina);
                _spins++;
                try
                {
                    // Cada volta repete o golpe corpo a corpo do ataque do canto.
                    _spinAttack.DoMeleeAttack();
                }
                catch (Exception error)
                {
                    Jotunn.Logger.LogWarning($"Canto de Gunnar: {error.Message}");
                    EndSpin(player);
                    return;
                }
            }
            // A atração: alvos cambaleando ou atordoados pelo canto são puxados para o centro.
            if (now < _songNextPulse)
            {
                return;
            }
            _songNextPulse = now + SongPulse;
            foreach (Character target in EnemiesNear(player.transform.position, SongPullRadius, null))
            {
                // A target qualifies if it is staggering now, or was hit by the spin within the
                // last 1.5 s.
                if (target.IsStaggering() || SongStunned.TryGetValue(target, out float until) && now < until)
                {
                    Pull(target, player.transform.position, SongReach);
                }
            }
        }

        // Impulso físico até o anel de alcance do golpe, como se o alvo fosse puxado pelo centro.
        private static void Pull(Character target, Vector3 center, float reach)
        {
            // Only the horizontal gap counts, and a gap of 0.3 m or less beyond the ring does
            // nothing. force = sqrt(2 * 100 * min(gap, 8)) * mass / 2.5. A 50 kg target 4 m away
            // has a gap of 2 and gets sqrt(400) * 20 = 400; gaps over 8 m are capped.
            Vector3 to = Vector3.ProjectOnPlane(center - target.transform.position, Vector3.up);
            float gap = to.magnitude - reach;
            if (gap <= 0.3f)
            {
                return;
            }
            // Without a rigidbody, a mass of 50 is assumed.
            float mass = target.m_body != null ? target.m_body.mass : 50f;
            float force = Mathf.Sqrt(2f * 100f * Mathf.Min(gap, 8f)) * mass / 2.5f;
            Vector3 dir = to.normalized;
            if (target.m_nview == null || !target.m_nview.IsValid())
            {
                return;
            }
            // Pushback is applied directly only by the owner of the creature's ZDO. Otherwise the
            // push is sent to that owner by routed RPC.
            if (target.m_nview.IsOwner())
            {
                target.ApplyPushback(dir, force);
                return;
            }
            ZRoutedRpc.instance?.InvokeRoutedRPC(target.m_nview.GetZDO().GetOwner(), RpcPull, target.GetZDOID(), dir, force);
        }

        /// <summary>
        /// RPC handler: finds the instance by its ZDOID and applies the push only if this client
        /// owns it at that moment. A creature that has changed owner or is not loaded is skipped.
        /// </summary>
        private static void ReceivePull(long sender, ZDOID id, Vector3 dir, float force)
        {
            GameObject instance = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(id) : null;
            Character target = instance != null ? instance.GetComponent<Character>() : null;
            if (target != null && target.m_nview != null && target.m_nview.IsOwner())
            {
                target.ApplyPushback(dir, force);
            }
        }

        /// <summary>
        /// Eyes appear between 12 and 24 m away, with at most 3 pairs at once.
        /// </summary>
        private const float EyesMinDistance = 12f, EyesMaxDistance = 24f;
        private const int EyesMaxPairs = 3;

        // Tyrfing — olhos no escuro: a cada 4 a 9 s, à noite ou em lugar escuro, um par de olhos
        // surge no chão entre 12 e 24 m e some após alguns segundos. Só efeito local.
        private static void TickTyrfing(Player player, string word, float now)
        {
            if (!Is(word, "Tyrfing") || now < _eyesNext)
            {
                return;
            }
            // The next attempt is scheduled before the checks, so failed attempts also wait 4 to 9
            // s.
            _eyesNext = now + UnityEngine.Random.Range(4f, 9f);
            if (RuneFx.EyePairs >= EyesMaxPairs || !IsDark(player))
            {
                return;
            }
            int mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
            Vector3 eye = player.GetEyePoint();
            // Up to six random directions are tried. A wall closer than the chosen distance pulls
            // the point back to 0.6 m in front of it, and a point closer than 12 m is rejected. An
            // accepted point is dropped onto the ground from 2 m above, searching 10 m down.
            for (int tries = 0; tries < 6; tries++)
            {
                Vector3 dir = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                float distance = UnityEngine.Random.Range(EyesMinDistance, EyesMaxDistance);
                if (Physics.Raycast(eye, dir, out RaycastHit cover, distance, mask))
                {
                    distance = cover.distance - 0.6f; // olhos não aparecem do outro lado de uma parede
                }
                if (distance < EyesMinDistance)
                {
                    continue;
                }
                Vector3 point = eye + dir * distance + Vector3.up * 2f;
                if (Physics.Raycast(point, Vector3.down, out RaycastHit ground, 10f, mask))
                {
                    RuneFx.Eyes(ground.point + Vector3.up * UnityEngine.Random.Range(0.9f, 1.7f), UnityEngine.Random.Range(4f, 7f));
                    return;
                }
            }
        }

        /// <summary>
        /// Dark means an interior, night, or ambient light whose weighted brightness (0.3 R + 0.59
        /// G + 0.11 B) is below 0.22.
        /// </summary>
        private static bool IsDark(Player player)
        {
            if (player.InInterior() || EnvMan.instance != null && EnvMan.IsNight())
            {
                return true;
            }
            Color ambient = RenderSettings.ambientLight;
            return ambient.r * 0.3f + ambient.g * 0.59f + ambient.b * 0.11f < 0.22f;
        }

        /// <summary>
        /// Per-tick movement update. With no local player, every state is dropped and the view
        /// restored. Otherwise it releases anchors, finishes hops, ends kneels, runs the word ticks
        /// and then syncs the ZDO flags.
        /// </summary>
        private static void TickMovement(float now)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                _anchor = null;
                _leap = null;
                _hop = null;
                _spinning = false;
                ShadowWorld(false);
                _realm = false;
                return;
            }

            string word = WordOf(player.GetCurrentWeapon());
            if (_anchor != null)
            {
                Anchor anchor = _anchor;
                // A âncora solta após o último golpe, ou se o alvo some, o jogador esquiva,
                // passa do tempo máximo ou troca de arma.
                if (anchor.Attacks >= anchor.Max && now - anchor.LastAttack > 0.3f && !player.InAttack() || anchor.Target == null || anchor.Target.IsDead() || player.IsDead() || player.InDodge() || now - anchor.Since > AnchorMaxTime || !Is(word, anchor.Word))
                {
                    ReleaseAnchor(player);
                }
            }

            if (_hop != null)
            {
                if (now - _hop.Start >= _hop.Duration || player.IsDead())
                {
                    // A finished Lævateinn hop ends in a 1.2 s kneel if the emote starts.
                    if (_hop.Kneel && !player.IsDead() && player.StartEmote("kneel", false))
                    {
                        _kneelUntil = now + LaevKneelTime;
                    }
                    _hop = null;
                    ProtectFall();
                }
            }

            if (_kneelUntil > 0f && now >= _kneelUntil)
            {
                _kneelUntil = 0f;
                if (player.InEmote())
                {
                    player.StopEmote();
                }
            }
            TickSpear(now);
            TickValkyrja(player, word, now);
            TickLeap(player, now);
            TickLaevateinn(player, word, now);
            TickSong(player, word, now);
            TickTyrfing(player, word, now);

            // Values are written only when they differ from what the ZDO already holds.
            ZDO zdo = player.m_nview != null ? player.m_nview.GetZDO() : null;
            if (zdo != null)
            {
                bool ymir = Is(word, "Ymir");
                if (zdo.GetBool(KeyYmir) != ymir)
                {
                    zdo.Set(KeyYmir, ymir);
                }
                if (zdo.GetInt(KeyDaggers, 0) != _daggers)
                {
                    zdo.Set(KeyDaggers, _daggers);
                }
                if (zdo.GetBool(KeyShadow) != _realm)
                {
                    zdo.Set(KeyShadow, _realm);
                }
            }
        }
    }
}
