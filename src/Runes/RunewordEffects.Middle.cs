/*
 * Implements the secondary-button abilities and projectile tricks of several runewords.
 * AbilityAttack builds the attack that SecondaryPatch swaps in. When that attack triggers,
 * TriggerPatch calls ThrowMjollnir, ThrowKnives, Tremor or another ability body, where the flying
 * weapon is only a visual and the damage comes from timed At callbacks. Geirskogul follows the
 * real spear projectile through patches on Projectile.Setup and OnHit and flies it back to the
 * hand. Vindold's fan spans three patches: FullDrawPatch prepares the shot, SetupPatch records
 * each projectile the bow creates, and the finalizer copies those projectiles into a spread before
 * restoring the attack.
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
        /// <summary>
        /// Mjollnir flies at 25 m/s, deals 30% on the return pass and costs 20 stamina per throw.
        /// </summary>
        private const float MjolRange = 20f, MjolSpeed = 25f, MjolReturnShare = 0.3f, MjolStamina = 20f;
        /// <summary>
        /// Each LinguaLoki knife deals half the weapon damage. The weapon hand stays empty, and new
        /// throws are refused, for LokiCooldown seconds.
        /// </summary>
        private const float LokiShare = 0.5f, LokiRange = 20f, LokiSpeed = 30f, LokiCooldown = 1f, LokiStamina = 15f;
        private const int LokiKnives = 3;
        private const float TremorRadius = 5f, TremorStun = 3f, TremorBonus = 0.25f, TremorLaunch = 700f;
        private const float GeirPierceRange = 12f, GeirReturnSpeed = 22f;
        private const int GeirPierce = 2;
        /// <summary>
        /// A Vindold shot drawn less than VindQuick is a quick shot dealing VindQuickDamage of
        /// normal damage. The fan narrows from VindWide to VindNarrow degrees.
        /// </summary>
        private const float VindQuick = 0.5f, VindQuickDamage = 0.5f, VindWide = 20f, VindNarrow = 5f;

        /// <summary>
        /// Words whose secondary button SecondaryPatch takes over. Other words keep the weapon's
        /// own secondary attack.
        /// </summary>
        private static readonly HashSet<string> MiddleWords = new HashSet<string>
        {
            "Mjollnir", "LinguaLoki", "Hrungnir", "Kvasir", "Draugr", "Niflhel",
            "Valkyrja", "Laevateinn", "CantoGunnar"
        };

        /// <summary>
        /// _special is the swapped-in ability attack waiting for its trigger, and _specialWord is
        /// the word it belongs to. TriggerPatch consumes both.
        /// </summary>
        private static Attack _special;
        private static string _specialWord;
        /// <summary>
        /// True from a Mjollnir throw until the hammer is back in hand. SecondaryPatch refuses
        /// another throw in the meantime.
        /// </summary>
        private static bool _mjolFlying;
        private static float _lokiBack;
        private static string _throwAnimation;
        /// <summary>
        /// Geirskogul state. _geirFlying is set while the thrown spear is away and _geirReturning
        /// once its flight back has started. _geirLast is the spear's last seen position and
        /// _geirSince the time it was set up.
        /// </summary>
        private static bool _geirFlying, _geirReturning;
        private static Projectile _geirProjectile;
        private static Vector3 _geirLast;
        private static float _geirSince;
        private static string _geirPrefab;
        /// <summary>
        /// _fan is the number of arrows in the current Vindold shot (0 or 1 means no fan) and
        /// _fanAngle the total spread in degrees. _fanCopying stops recording while FireFan creates
        /// the copies.
        /// </summary>
        private static int _fan;
        private static float _fanAngle;
        private static System.Reflection.MethodBase _setupMethod;
        private static bool _fanCopying;
        private static readonly List<KeyValuePair<Projectile, object[]>> _fanShots = new List<KeyValuePair<Projectile, object[]>>();

        /// <summary>
        /// Builds the ability attack as a clone, and SecondaryPatch swaps it in for one StartAttack
        /// call only. Apart from CantoGunnar, the clone keeps a single chain level so the ability
        /// is one swing. Returning null lets the weapon's normal secondary attack run instead.
        /// </summary>
        private static Attack AbilityAttack(ItemDrop.ItemData weapon, string word)
        {
            if (word == "CantoGunnar")
            {
                // O canto usa o ataque secundário da própria arma, a 10 de vigor.
                Attack song = weapon.m_shared.m_secondaryAttack?.Clone();
                if (song != null)
                {
                    song.m_attackStamina = 10f;
                }

                return song;
            }

            Attack original = weapon.m_shared.m_attack;
            if (original == null)
            {
                return null;
            }

            Attack attack = original.Clone();
            attack.m_attackChainLevels = 1;
            if (word == "Hrungnir")
            {
                return attack; // martelo: o golpe normal, com o tremor no gatilho
            }

            if (word == "Draugr" || word == "Niflhel")
            {
                // Habilidades puras: o ataque em si não golpeia e só gasta eitr.
                attack.m_attackType = Attack.AttackType.None;
                attack.m_attackEitr = word == "Draugr" ? DraugrEitr : NiflEitr;
                attack.m_attackHealth = attack.m_attackHealthPercentage = 0f;
                attack.m_attackHealthLowBlockUse = false;
                attack.m_attackStamina = attack.m_attackAdrenaline = 0f;
                attack.m_requiresReload = false;
                attack.m_reloadEitrDrain = 0f;
                attack.m_drawDurationMin = attack.m_drawStaminaDrain = 0f;
                return attack;
            }

            // Arremessos: o golpe normal com a animação de arremesso; o dano vem do voo da arma.
            string animation = ThrowAnimation();
            if (string.IsNullOrEmpty(animation))
            {
                return null;
            }

            attack.m_attackAnimation = animation;
            attack.m_attackType = Attack.AttackType.None;
            attack.m_attackStamina = word == "Mjollnir" ? MjolStamina : LokiStamina;
            return attack;
        }

        // O arremesso usa a animação das bombas ou, na falta delas, a da lança.
        private static string ThrowAnimation()
        {
            // The result is cached after the first success. Before ObjectDB exists nothing is
            // searched, and the cached value, possibly null, is returned.
            if (!string.IsNullOrEmpty(_throwAnimation) || ObjectDB.instance == null)
            {
                return _throwAnimation;
            }

            foreach (string prefab in new[] { "BombOoze", "BombBile", "SpearFlint" })
            {
                ItemDrop.ItemData.SharedData shared = ObjectDB.instance.GetItemPrefab(prefab)?.GetComponent<ItemDrop>()?.m_itemData.m_shared;
                // For the spear the throw is its secondary attack; for the bombs it is the primary
                // attack.
                Attack original = prefab.StartsWith("Spear") ? shared?.m_secondaryAttack : shared?.m_attack;
                if (!string.IsNullOrEmpty(original?.m_attackAnimation))
                {
                    _throwAnimation = original.m_attackAnimation;
                    break;
                }
            }
            Jotunn.Logger.LogInfo($"Palavras rúnicas: animação de arremesso '{_throwAnimation}'.");
            return _throwAnimation;
        }

        /// <summary>
        /// Aims along the look direction from the hand. It locks onto the first enemy within 1 m of
        /// that line, up to 20 m or to where the line meets scenery, and hides the weapon while a
        /// visual copy flies. Flight time is distance over 25 m/s, so 10 m takes 0.4 s. On arrival,
        /// a target still alive takes the weapon total as lightning.
        /// </summary>
        private static void ThrowMjollnir(Player player, ItemDrop.ItemData weapon)
        {
            Vector3 from = HandPosition(player);
            Vector3 dir = player.GetLookDir().normalized;
            Character target = FirstEnemyOnLine(from, dir, MjolRange, player);
            Vector3 end = target != null ? target.GetCenterPoint() : GroundOrMax(from, dir, MjolRange);
            float outbound = Vector3.Distance(from, end) / MjolSpeed;
            float total = WeaponTotal(weapon);
            string prefab = PrefabOf(weapon);

            _mjolFlying = true;
            SetHandVisible(player, false);
            RuneFx.Flight(prefab, from, end, outbound, RuneFx.FlightStyle.HeadFirst, 0f, true);
            At(outbound, () =>
            {
                if (target != null && !target.IsDead())
                {
                    RuneFx.Play(RuneFx.Kind.Klang, end, -dir, 0f);
                    Mark(target, "Mjollnir");
                    Deal(target, new HitData.DamageTypes { m_lightning = total });
                }

                // The return path starts from the end point and aims at the hand's position when
                // the outbound flight finishes, so it follows a player who has moved. Enemies
                // within 1.2 m of that path take 30%, and the hand reappears after the return
                // time.
                Vector3 back = HandPosition(player);
                float inbound = Vector3.Distance(end, back) / MjolSpeed;
                RuneFx.Flight(prefab, end, back, inbound, RuneFx.FlightStyle.HeadFirst, 0f, true);
                foreach (Character shocked in EnemiesOnSegment(end, back, 1.2f))
                {
                    Mark(shocked, "Mjollnir");
                    Deal(shocked, new HitData.DamageTypes { m_lightning = total * MjolReturnShare });
                }

                At(inbound, () =>
                {
                    _mjolFlying = false;
                    SetHandVisible(player, true);
                });
            });
        }

        /// <summary>
        /// Picks up to three enemies within 20 m that lie within 60° of the horizontal look
        /// direction, nearest first. Knife i goes to targets[i % count], so with two targets the
        /// nearest one is hit twice. With no targets, the three knives fan out at -12°, 0° and +12°
        /// and hit nothing. A knife with a target deals its damage after its flight time at 30 m/s,
        /// if the target still lives.
        /// </summary>
        private static void ThrowKnives(Player player, ItemDrop.ItemData weapon)
        {
            Vector3 from = HandPosition(player);
            Vector3 dir = player.GetLookDir().normalized;
            List<Character> targets = EnemiesNear(player.transform.position, LokiRange, null)
                .Where(c => Vector3.Angle(Vector3.ProjectOnPlane(dir, Vector3.up),
                    Vector3.ProjectOnPlane(c.transform.position - player.transform.position, Vector3.up)) <= 60f)
                .OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).Take(LokiKnives).ToList();

            string prefab = PrefabOf(weapon);
            // The weapon's damage is kept per type and halved, not summed.
            HitData.DamageTypes damage = weapon.GetDamage();
            damage.Modify(LokiShare);
            _lokiBack = Time.time + LokiCooldown;
            SetHandVisible(player, false);
            At(LokiCooldown, () =>
            {
                SetHandVisible(player, true);
                RuneFx.Play(RuneFx.Kind.Sparks, HandPosition(player), Vector3.up, 0f);
            });
            for (int i = 0; i < LokiKnives; i++)
            {
                Character target = targets.Count > 0 ? targets[i % targets.Count] : null;
                Vector3 end = target != null ? target.GetCenterPoint() : GroundOrMax(from, Quaternion.Euler(0f, (i - 1) * 12f, 0f) * dir, LokiRange);
                float time = Vector3.Distance(from, end) / LokiSpeed;
                RuneFx.Flight(prefab, from, end, time, RuneFx.FlightStyle.Tumble, (i - 1) * 1.5f, false);
                if (target != null)
                {
                    At(time, () =>
                    {
                        if (target == null || target.IsDead())
                        {
                            return;
                        }

                        Mark(target, "LinguaLoki");
                        Deal(target, damage);
                    });
                }
            }
        }

        /// <summary>
        /// Hrungnir's ground strike, centred 1.5 m ahead of the player. Every enemy within 5 m is
        /// held for 3 s and marked for the 25% Hrungnir bonus. Non-boss enemies shorter than the
        /// player are also thrown away and slightly upward. The force is 700, scaled from 1 at the
        /// centre to 0.5 at the edge, so an enemy 2.5 m from the centre gets 525.
        /// </summary>
        private static void Tremor(Player player)
        {
            Vector3 center = player.transform.position + Vector3.ProjectOnPlane(player.transform.forward, Vector3.up).normalized * 1.5f;
            RuneFx.Play(RuneFx.Kind.Tremor, center, Vector3.zero, TremorRadius);
            float until = Time.time + TremorStun;
            float mine = Height(player);
            foreach (Character target in EnemiesNear(center, TremorRadius, null))
            {
                if (!target.IsBoss() && Height(target) < mine)
                {
                    // Os menores que o jogador são lançados, mais forte perto do centro.
                    Vector3 away = Vector3.ProjectOnPlane(target.transform.position - center, Vector3.up);
                    // Exactly at the centre there is no outward direction, so the player's facing
                    // is used.
                    if (away.sqrMagnitude < 0.01f)
                    {
                        away = player.transform.forward;
                    }

                    float reach = 1f - Mathf.Clamp01(Vector3.Distance(target.transform.position, center) / TremorRadius) * 0.5f;
                    Mark(target, "Hrungnir");
                    Deal(target, new HitData.DamageTypes { m_blunt = 1f }, away.normalized + Vector3.up * 0.6f, TremorLaunch * reach);
                }

                SE_RdYHold.Apply(target, false, TremorStun);
                State(target).TremorUntil = until;
            }
        }

        /// <summary>A lança de Geirskogul volta voando até a mão, que reaparece na chegada.</summary>
        private static void SpearReturn(Vector3 from)
        {
            Player player = Player.m_localPlayer;
            // _geirReturning blocks a second call from TickSpear or OnHit while a return is
            // already running.
            if (_geirReturning || player == null)
            {
                return;
            }

            _geirReturning = true;
            _geirProjectile = null;
            Vector3 back = HandPosition(player);
            // The return takes distance over 22 m/s, but never less than 0.35 s.
            float dive = Mathf.Max(0.35f, Vector3.Distance(from, back) / GeirReturnSpeed);
            RuneFx.Flight(_geirPrefab, from, back, dive, RuneFx.FlightStyle.Upright, 2.5f, true);
            At(dive, () =>
            {
                _geirFlying = false;
                _geirReturning = false;
                SetHandVisible(Player.m_localPlayer, true);
            });
        }

        /// <summary>Se o projétil da lança sumiu ou voa há 10 s, começa o retorno.</summary>
        private static void TickSpear(float now)
        {
            if (!_geirFlying || _geirReturning)
            {
                return;
            }

            // A destroyed projectile compares equal to null under Unity's rules. That also starts
            // the return, from the last recorded position.
            if (_geirProjectile != null && now - _geirSince < 10f)
            {
                _geirLast = _geirProjectile.transform.position;
                return;
            }

            SpearReturn(_geirLast);
        }

        /// <summary>
        /// Geirskogul piercing. Along 12 m from the hit point in the spear's direction, up to two
        /// more enemies within 1.2 m of the line, nearest first and excluding the one struck, take
        /// the projectile's damage on the next tick. ToList builds the list at once, so positions
        /// are read now.
        /// </summary>
        private static void Pierce(Player player, Character first, Vector3 from, Vector3 dir, HitData.DamageTypes damage)
        {
            foreach (Character target in EnemiesOnSegment(from, from + dir * GeirPierceRange, 1.2f)
                .Where(c => c != first).OrderBy(c => (c.transform.position - from).sqrMagnitude).Take(GeirPierce).ToList())
            {
                Later(() =>
                {
                    Mark(target, "Geirskogul");
                    Deal(target, damage);
                });
            }
        }

        // Leque de Vindöld: abaixo de metade da puxada sai um tiro rápido, certeiro e com metade
        // do dano; acima disso, um leque de 3 a 5 projéteis que se fecha de 20° para 5° conforme
        // a puxada se completa.
        private static float[] VindoldShot(Attack attack, Player player)
        {
            // Returns the attack values from before any change, in a fixed order: velocity
            // minimum, damage multiplier, projectile count, accuracy, accuracy minimum.
            // RestoreShot reads them back by index.
            float draw = ((Humanoid)player).GetAttackDrawPercentage();
            float[] saved = { attack.m_projectileVelMin, attack.m_damageMultiplier, attack.m_projectiles, attack.m_projectileAccuracy, attack.m_projectileAccuracyMin };
            _fan = 0;
            // Quick shot: the minimum velocity and accuracy are raised to their full values, so a
            // weak draw still flies fast and straight.
            if (draw < VindQuick)
            {
                attack.m_projectileVelMin = attack.m_projectileVel;
                attack.m_projectileAccuracyMin = attack.m_projectileAccuracy;
                attack.m_damageMultiplier *= VindQuickDamage;
                return saved;
            }

            // Above half draw there are 3 arrows at 50%, 4 at 75% and 5 at full draw, and the
            // spread is 12.5° at 75% and 5° at full draw. _fanShots is cleared so that SetupPatch
            // collects only this shot's projectiles.
            _fan = 3 + Mathf.RoundToInt(Mathf.InverseLerp(0.5f, 1f, draw) * 2f);
            _fanAngle = Mathf.Lerp(VindWide, VindNarrow, Mathf.InverseLerp(0.5f, 1f, draw));
            _fanShots.Clear();
            return saved;
        }

        // O arco dispara o tiro central; as flechas dos lados são cópias do mesmo Setup,
        // abrindo em leque no yaw.
        private static void FireFan()
        {
            // The fan state is read and cleared before anything is spawned, so an exception or
            // early return leaves no fan pending for the next shot.
            if (_fan <= 1 || _fanShots.Count == 0)
            {
                _fan = 0;
                return;
            }

            List<KeyValuePair<Projectile, object[]>> shots = _fanShots.ToList();
            _fanShots.Clear();
            int count = _fan;
            _fan = 0;
            System.Reflection.MethodBase setup = _setupMethod;
            if (setup == null)
            {
                return;
            }

            _fanCopying = true;
            try
            {
                foreach (KeyValuePair<Projectile, object[]> item in shots)
                {
                    Projectile center = item.Key;
                    if (center == null)
                    {
                        continue;
                    }

                    // The first Vector3 argument of the recorded Setup call is taken as the
                    // velocity. A call without one is skipped.
                    int velocityIndex = Array.FindIndex(item.Value, a => a is Vector3);
                    if (velocityIndex < 0)
                    {
                        continue;
                    }

                    Vector3 aim = (Vector3)item.Value[velocityIndex];
                    GameObject prefab = ZNetScene.instance.GetPrefab(Utils.GetPrefabName((center.gameObject)));
                    if (prefab == null)
                    {
                        continue;
                    }

                    // Arrow i gets a yaw between -angle/2 and +angle/2 in equal steps. With 3
                    // arrows and 20° that is -10°, 0° and +10°. With 4 arrows and 12.5° it is
                    // about -6.25°, -2.08°, +2.08° and +6.25°, and index count/2 (the third)
                    // re-aims the bow's own arrow to +2.08°.
                    for (int i = 0; i < count; i++)
                    {
                        Vector3 direction = Quaternion.AngleAxis(count == 1 ? 0f : Mathf.Lerp(-_fanAngle * 0.5f, _fanAngle * 0.5f, i / (float)(count - 1)), Vector3.up) * aim;
                        if (i == count / 2)
                        {
                            // a flecha central já foi disparada pelo arco; apenas acerta o yaw
                            center.m_vel = direction;
                            center.transform.rotation = Quaternion.LookRotation(direction);
                            continue;
                        }

                        // Each copy is a new instance of the same network prefab at the center
                        // arrow's position. It is set up with a cloned argument list in which only
                        // the velocity is replaced.
                        GameObject instance = UnityEngine.Object.Instantiate(prefab, center.transform.position, Quaternion.LookRotation(direction));
                        object[] args = (object[])item.Value.Clone();
                        args[velocityIndex] = direction;
                        setup.Invoke(instance.GetComponent<Projectile>(), args);
                    }
                }
            }
            catch (Exception error)
            {
                Jotunn.Logger.LogWarning($"Leque da Vindöld: {error.Message}");
            }
            finally
            {
                _fanCopying = false;
            }
        }

        /// <summary>
        /// Fires the fan first, while _fan is still set, then writes the saved values back. The
        /// projectile count was stored as a float and is cast back to int.
        /// </summary>
        private static void RestoreShot(Attack attack, float[] saved)
        {
            FireFan();
            attack.m_projectileVelMin = saved[0];
            attack.m_damageMultiplier = saved[1];
            attack.m_projectiles = (int)saved[2];
            attack.m_projectileAccuracy = saved[3];
            attack.m_projectileAccuracyMin = saved[4];
        }

        /// <summary>
        /// Multiplies the weapon's loading time: ForjaSindri by 0.75, which is faster, and Volundr
        /// by 2, which is slower.
        /// </summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeaponLoadingTime))]
        static class ReloadPatch
        {
            static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                string word = WordOf(__instance);
                if (Is(word, "ForjaSindri"))
                {
                    __result *= SindriReload;
                }
                else if (Is(word, "Volundr"))
                {
                    __result *= VolundrReload;
                }
            }
        }

        // Os valores do ataque são copiados antes do disparo e restaurados depois: o dano
        // dobrado da puxada completa nunca fica para o próximo tiro.
        [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
        static class FullDrawPatch
        {
            /// <summary>
            /// __state stays null when nothing was changed, which tells the finalizer to leave the
            /// attack alone.
            /// </summary>
            static void Prefix(Attack __instance, out float[] __state)
            {
                __state = null;
                Player player = __instance.m_character as Player;
                if (player == null || player != Player.m_localPlayer)
                {
                    return;
                }

                string word = WordOf(__instance.m_weapon);
                if (Is(word, "Vindold"))
                {
                    __state = VindoldShot(__instance, player);
                    return;
                }

                // Ullr only changes shots drawn to at least 99%. The damage multiplier is doubled,
                // and the time is stored in _ullrShot, which BeforeCritical uses to flag targets
                // hit by full draws.
                if (!Is(word, "Ullr") || player.GetAttackDrawPercentage() < UllrFullDraw)
                {
                    return;
                }

                __state = new float[] { __instance.m_projectileVelMin, __instance.m_damageMultiplier, __instance.m_projectiles, __instance.m_projectileAccuracy, __instance.m_projectileAccuracyMin };
                __instance.m_damageMultiplier *= 2f;
                _ullrShot = Time.time;
            }

            /// <summary>
            /// A Harmony finalizer runs even when FireProjectileBurst throws, so the attack values
            /// are restored, and the fan fired or cleared, in that case too.
            /// </summary>
            static void Finalizer(Attack __instance, float[] __state)
            {
                if (__state != null)
                {
                    RestoreShot(__instance, __state);
                }
            }
        }

        /// <summary>
        /// Patches every Setup overload declared on Projectile. When the local player's Geirskogul
        /// projectile is set up, the item spawn on impact is removed, the projectile becomes the
        /// tracked spear and the weapon in hand is hidden, until SpearReturn shows it again.
        /// </summary>
        [HarmonyPatch]
        static class SpearSetupPatch
        {
            static IEnumerable<System.Reflection.MethodBase> TargetMethods()
            {
                return typeof(Projectile).GetMethods(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                    .Where(m => m.Name == "Setup");
            }

            static void Postfix(Projectile __instance)
            {
                Player player = __instance.m_owner as Player;
                // The cast to object makes this a plain reference null test.
                if ((object)player == null || player != Player.m_localPlayer || !Is(WordOf(__instance.m_weapon), "Geirskogul"))
                {
                    return;
                }

                __instance.m_spawnItem = null;
                _geirProjectile = __instance;
                _geirPrefab = PrefabOf(__instance.m_weapon);
                _geirLast = __instance.transform.position;
                _geirSince = Time.time;
                _geirFlying = true;
                _geirReturning = false;
                SetHandVisible(player, false);
            }
        }

        /// <summary>
        /// The prefix runs before the game resolves the hit: on the spear's first contact with a
        /// non-player character it queues Pierce. The postfix starts the return from the hit point
        /// once the game has marked the projectile as having hit.
        /// </summary>
        [HarmonyPatch(typeof(Projectile), "OnHit")]
        static class SpearPatch
        {
            static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint)
            {
                if (__instance.m_didHit || __instance != _geirProjectile || !(__instance.m_owner is Player player))
                {
                    return;
                }

                Character first = collider != null ? collider.GetComponentInParent<Character>() : null;
                if (first != null && !first.IsPlayer())
                {
                    Pierce(player, first, hitPoint, __instance.m_vel.normalized, __instance.m_damage);
                }
            }

            static void Postfix(Projectile __instance, Vector3 hitPoint)
            {
                if (__instance != _geirProjectile || !__instance.m_didHit)
                {
                    return;
                }

                SpearReturn(hitPoint);
            }
        }

        /// <summary>
        /// While a Vindold fan is pending, records each Setup call the bow makes, with a copy of
        /// its argument array and the method called, so that FireFan can replay the calls with new
        /// directions. The copies FireFan itself creates are skipped through _fanCopying.
        /// </summary>
        [HarmonyPatch]
        static class SetupPatch
        {
            static IEnumerable<System.Reflection.MethodBase> TargetMethods()
            {
                return typeof(Projectile).GetMethods(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                    .Where(m => m.Name == "Setup" && m.GetParameters().Any(p => p.ParameterType == typeof(Vector3)));
            }

            static void Postfix(Projectile __instance, object[] __args, System.Reflection.MethodBase __originalMethod)
            {
                if (_fan <= 1 || _fanCopying)
                {
                    return;
                }

                _setupMethod = __originalMethod;
                _fanShots.Add(new KeyValuePair<Projectile, object[]>(__instance, (object[])__args.Clone()));
            }
        }
    }
}
