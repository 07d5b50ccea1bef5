/*
 * Holds the shared state of the movement runewords: the active anchor, leap or hop, the cooldown
 * clocks, the dagger list and the ZDO keys. Anchor, leap and hop each live in one static
 * reference, so at most one of each exists, and GuidedMotionPatch reads them every physics step.
 * OnHitMovement links real hits to these states, and TickValkyrja with StartLeap turns the held
 * button into a leap. RicochetPatch bounces Dvergr projectiles off scenery toward an enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Utils;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    static partial class RunewordEffects
    {
        private const float JotunReach = 3.5f, JotunCooldown = 60f, JotunLast = 2f;
        private const int JotunAttacks = 3;
        /// <summary>
        /// Each held dagger adds LaevCrit to the critical bonus, with up to ten held. A dagger
        /// expires LaevDaggerTime seconds after it was gathered.
        /// </summary>
        private const int LaevMaxDaggers = 10;
        private const float LaevCrit = 10f, LaevDaggerTime = 10f, LaevEntryTime = 0.6f, LaevEntryHeight = 1.8f;
        private const float LaevHopBack = 3f, LaevHopTime = 0.7f, LaevKneelTime = 1.2f, LaevStartDelay = 0.70000005f;
        /// <summary>
        /// ZDO keys shared with other clients, and the name of the custom RPC.
        /// </summary>
        public const string KeyYmir = "RdY_Ymir";
        public const string KeyShadow = "RdY_Sombra";
        public const string KeyDaggers = "RdY_Adagas";
        private const string RpcPull = "RdY_Puxao";

        private static Anchor _anchor;
        private static Leap _leap;
        private static Hop _hop;
        /// <summary>
        /// Times on the Time.time clock at which each ability becomes ready or each state ends.
        /// </summary>
        private static float _jotunReady, _realmReady, _realmUntil, _valkReady, _eyesNext, _noFallUntil, _kneelUntil;
        private static bool _realm, _valkAiming, _middleHeld, _noFall;
        private static Vector3 _valkAim, _moveInput;
        private static bool _valkAimValid;
        private static Attack _laevCounted;
        private static float _middleLastCall = -10f;
        /// <summary>
        /// Expiry time of each held dagger, oldest first. The list's count is the dagger total.
        /// </summary>
        private static readonly List<float> Daggers = new List<float>();

        private static int _daggers => Daggers.Count;

        /// <summary>
        /// Marker component: a projectile carrying it has already ricocheted once.
        /// </summary>
        private sealed class Ricocheted : MonoBehaviour { }

        /// <summary>
        /// Attacks counts the attacks made while anchored, up to Max. LocalSide is the anchor
        /// direction in the target's local space, and From is where the player stood when the
        /// anchor began, used for the entry blend. Current and CurrentHit track whether the current
        /// attack has struck. Ignored lists the target colliders whose collisions with the player
        /// were turned off.
        /// </summary>
        private sealed class Anchor
        {
            public Character Target;
            public string Word;
            public int Attacks, Max;
            public Vector3 LocalSide;
            public float Since, LastAttack;
            public Vector3 From;
            public Attack Current;
            public bool CurrentHit;
            public Collider[] Ignored;
        }

        /// <summary>
        /// Key points of a Valkyrja flight, its start time, whether the dive has begun, and the
        /// weapon used for the landing damage.
        /// </summary>
        private sealed class Leap
        {
            public Vector3 From, To, Apex, GlideEnd;
            public float Start;
            public bool Dived;
            public ItemDrop.ItemData Weapon;
        }

        /// <summary>
        /// A timed arc from From to To that peaks Height metres up, faces Face, and can end in a
        /// kneel.
        /// </summary>
        private sealed class Hop
        {
            public Vector3 From, To, Face;
            public float Start, Duration, Height;
            public bool Kneel;
        }

        // Dvergr: o projétil que bate no cenário ricocheteia uma vez para o inimigo mais próximo.
        [HarmonyPatch(typeof(Projectile), "OnHit")]
        static class RicochetPatch
        {
            /// <summary>
            /// Leaves the hit to the game unless all of these hold: the projectile is the local
            /// player's, it is Dvergr, it has not bounced yet, it hit scenery rather than a
            /// character, and an enemy is within 20 m of the hit. In that case the projectile is
            /// marked and moved just off the surface. It is turned toward the nearest enemy's
            /// center and sent on at its current speed, but at least 25 m/s, and the original hit
            /// is skipped.
            /// </summary>
            static bool Prefix(Projectile __instance, Collider collider, Vector3 hitPoint, Vector3 normal)
            {
                if (__instance.m_didHit || !(__instance.m_owner is Player player) || player != Player.m_localPlayer)
                {
                    return true;
                }

                if (!Is(WordOf(__instance.m_weapon), "Dvergr") || __instance.GetComponent<Ricocheted>() != null)
                {
                    return true;
                }

                if (collider != null && collider.GetComponentInParent<Character>() != null)
                {
                    return true;
                }

                Character target = EnemiesNear(hitPoint, DvergrRange, null)
                    .OrderBy(c => (c.transform.position - hitPoint).sqrMagnitude).FirstOrDefault();
                if (target == null)
                {
                    return true;
                }

                __instance.gameObject.AddComponent<Ricocheted>();
                Vector3 dir = (target.GetCenterPoint() - hitPoint).normalized;
                __instance.transform.position = hitPoint + normal * 0.15f + dir * 0.1f;
                __instance.transform.rotation = Quaternion.LookRotation(dir);
                __instance.m_vel = dir * Mathf.Max(25f, __instance.m_vel.magnitude);
                RuneFx.Play(RuneFx.Kind.Sparks, hitPoint, normal, 0f);
                return false;
            }
        }

        /// <summary>
        /// Protects against fall damage for the next 8 s, or until the player touches ground (see
        /// GuidedMotionPatch).
        /// </summary>
        private static void ProtectFall()
        {
            _noFall = true;
            _noFallUntil = Time.time + 8f;
        }

        /// <summary>
        /// Anchor point beside the target: the stored side is turned back into world space and
        /// flattened, with the target's back as a fallback. The player stands half the width plus
        /// 0.35 m out (0.3 of the width for Lævateinn) and is raised for tall targets. Example: for
        /// a target 3 m tall and 2 m wide, Jotunbani stands 1.35 m out and 0.55 m up, Lævateinn
        /// 0.95 m out and 1.06 m up.
        /// </summary>
        private static Vector3 AnchorPoint(Anchor anchor, out Vector3 face)
        {
            Transform target = anchor.Target.transform;
            Vector3 side = Vector3.ProjectOnPlane(target.TransformDirection(anchor.LocalSide), Vector3.up);
            side = side.sqrMagnitude > 0.001f ? side.normalized : -target.forward;
            float height = Height(anchor.Target);
            float width = Width(anchor.Target);
            bool middle = anchor.Word == "Laevateinn";
            float lift = Mathf.Max(0f, height * (middle ? 0.72f : 0.55f) - 1.1f);
            face = -side;
            return target.position + side * (width * (middle ? 0.3f : 0.5f) + 0.35f) + Vector3.up * lift;
        }

        /// <summary>
        /// A hit on the anchor target marks the current anchored attack as landed. Inside the
        /// realm, a Lævateinn hit anchors behind the target with one attack per held dagger.
        /// Outside it, each attack gathers at most one dagger however many enemies it hits,
        /// dropping the oldest once ten are held. Canto hits during a spin mark the target for the
        /// pull and, on the next tick, hold it for 1.5 s.
        /// </summary>
        private static void OnHitMovement(Player player, string word, Character target)
        {
            float now = Time.time;
            if (_anchor != null && target == _anchor.Target)
            {
                _anchor.CurrentHit = true;
            }

            if (word == "Laevateinn")
            {
                // No reino, o golpe prende o jogador às costas do alvo; fora dele, cada ataque junta uma adaga.
                if (_realm)
                {
                    if (_anchor == null && _leap == null && _hop == null && Daggers.Count > 0)
                    {
                        StartAnchor(player, target, "Laevateinn", Daggers.Count, true);
                    }

                    return;
                }

                if (player.m_currentAttack == null || player.m_currentAttack == _laevCounted)
                {
                    return;
                }

                _laevCounted = player.m_currentAttack;
                if (Daggers.Count >= LaevMaxDaggers)
                {
                    Daggers.RemoveAt(0);
                }
                Daggers.Add(now + LaevDaggerTime);
            }
            else if (word == "CantoGunnar" && _spinning)
            {
                SongStunned[target] = now + SongStun;
                Later(() => SE_RdYHold.Apply(target, false, SongStun));
            }
        }

        // Valkyrja: segurar o botão mostra a mira; ao soltar, o salto parte para o ponto mirado.
        private static void TickValkyrja(Player player, string word, float now)
        {
            // Runs while aiming: the ring follows AimPoint every tick and turns off when aiming
            // ends. Releasing the button starts the leap if the point is valid. Switching weapons,
            // dying or an active leap cancels the aim.
            if (!_valkAiming)
            {
                return;
            }

            if (!Is(word, "Valkyrja") || player.IsDead() || _leap != null)
            {
                _valkAiming = false;
                RuneFx.Ring(Vector3.zero, 0f, false);
                return;
            }

            _valkAimValid = AimPoint(player, out _valkAim);
            RuneFx.Ring(_valkAim, ValkRadius, _valkAimValid);
            if (_middleHeld)
            {
                return;
            }

            _valkAiming = false;
            RuneFx.Ring(Vector3.zero, 0f, false);
            if (_valkAimValid)
            {
                StartLeap(player, _valkAim);
            }
        }

        /// <summary>
        /// The aim target is where the camera ray hits within 80 m, or the ray's end. Its
        /// horizontal offset is clamped to 30 m, then a ray from 40 m above that point, reaching 80
        /// m down, finds the ground. Returns false without a camera or without ground.
        /// </summary>
        private static bool AimPoint(Player player, out Vector3 point)
        {
            point = player.transform.position;
            Transform camera = GameCamera.instance != null ? GameCamera.instance.transform : null;
            if (camera == null)
            {
                return false;
            }

            int mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
            Vector3 aimed = Physics.Raycast(new Ray(camera.position, camera.forward), out RaycastHit hit, 80f, mask)
                ? hit.point
                : camera.position + camera.forward * 80f;
            Vector3 flat = Vector3.ProjectOnPlane(aimed - player.transform.position, Vector3.up);
            if (flat.magnitude > ValkRange)
            {
                flat = flat.normalized * ValkRange;
            }

            if (!Physics.Raycast(player.transform.position + flat + Vector3.up * 40f, Vector3.down, out RaycastHit ground, 80f, mask))
            {
                return false;
            }

            point = ground.point;
            return true;
        }

        /// <summary>
        /// The apex sits 20% of the way along, 15 m above the higher end, and the glide ends 90%
        /// along, 3 m lower. The cooldown starts at take-off and includes the 3.05 s flight, so the
        /// next leap is ready 63.05 s later.
        /// </summary>
        private static void StartLeap(Player player, Vector3 to)
        {
            Vector3 from = player.transform.position;
            float top = Mathf.Max(from.y, to.y) + ValkHeight;
            Vector3 apex = Vector3.Lerp(from, to, 0.2f);
            apex.y = top;
            Vector3 glideEnd = Vector3.Lerp(from, to, 0.9f);
            glideEnd.y = top - 3f;
            _leap = new Leap
            {
                From = from,
                To = to,
                Apex = apex,
                GlideEnd = glideEnd,
                Start = Time.time,
                Weapon = player.GetCurrentWeapon()
            };
            _valkReady = Time.time + ValkCooldown + ValkRise + ValkGlide + ValkDive;
            player.ForceJump(Vector3.up * 2f, true);
            RuneFx.Play(RuneFx.Kind.Leap, from, Vector3.up, 0f);
        }
    }
}
