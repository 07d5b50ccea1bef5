/*
 * Implements the per-hit runeword effects and the small scheduler they run on. OnAttackStart
 * records the attack that just began, so the hit handlers can tell finishers and armed attacks
 * apart. BeforeCritical and AfterCritical in the main file call OnHitWords and AfterHitWords for
 * each real hit. Extra damage is not dealt inside the hit itself: it is queued with Later or At
 * and run from TickHitWords on the next tick, together with bleeds (Dots) and pulsing areas
 * (Auras). Deal raises InternalHit around each synthetic hit so those hits do not trigger the
 * words again, and a Harmony patch on blocking fills the Skalmold bonus pool.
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
        /// Shares are fractions (0.2 is 20%), times are in seconds and radii in metres. BleedShare
        /// applies to the weapon's total damage, and the result is dealt once per second.
        /// </summary>
        private const float BleedShare = 0.2f, BleedTime = 5f, LargeHeight = 2.3f, AllyRadius = 10f;
        private const float NjalFire = 0.2f, NjalRange = 5f, NjalHalfAngle = 15f, NjalAllySpeed = 5f;
        /// <summary>
        /// Ragnarok's fire and shock shares scale the damage of the hit that triggered them, not
        /// the weapon total.
        /// </summary>
        private const float RagnFire = 0.5f, RagnFireRadius = 3f, RagnShock = 0.5f, RagnChainRadius = 6f, RagnStun = 5f;
        private const int RagnChain = 3;
        /// <summary>
        /// SkadiGap is the longest pause between bow hits on one target that still continues the
        /// freeze count, and SkadiFreezeShot is the count at which a hit freezes.
        /// </summary>
        private const float SkadiSlow = 50f, SkadiFreeze = 5f, SkadiShatterRadius = 3f, SkadiGap = 6f;
        private const int SkadiFreezeShot = 4;
        /// <summary>
        /// VolundrPush multiplies the push force of crossbow hits. VolundrReload multiplies the
        /// loading time in ReloadPatch, so 2 doubles it.
        /// </summary>
        private const float VolundrChance = 0.2f, VolundrShare = 0.5f, VolundrBehind = 2f, VolundrPush = 0.05f, VolundrReload = 2f;
        private const int VolundrBolts = 5;
        private const float DvergrRange = 20f;
        /// <summary>
        /// GramrHit means every third chained hit may bleed. RagnEvery means every third Ragnarok
        /// attack is armed.
        /// </summary>
        private const int GramrHit = 3, RagnEvery = 3;
        private const float GungnirDelay = 0.5f;
        private const float GinnFreeze = 4f, GinnFire = 0.2f, GinnRadius = 4f, GinnSlow = 50f, GinnBurn = 5f;

        /// <summary>
        /// Set only while Deal is inside target.Damage. BeforeCritical and AfterCritical return
        /// early while it is true, so effect damage does not re-trigger runewords.
        /// </summary>
        public static bool InternalHit;
        /// <summary>
        /// The last attack started with a runeword weapon. _finisher says whether that attack
        /// closes its combo, and IsFinisherHit compares the player's current attack against it.
        /// </summary>
        private static Attack _attack;
        private static Attack _ragnAttack;
        private static Attack _njalAttack;
        private static bool _finisher;
        /// <summary>
        /// Flips on each armed Ragnarok hit, so the effects alternate between fire, lightning, fire
        /// and so on, starting with fire.
        /// </summary>
        private static bool _ragnFire;
        /// <summary>
        /// Set on every third Ragnarok attack and cleared by its first hit, so one armed attack
        /// triggers at most once.
        /// </summary>
        private static bool _ragnArmed;
        private static int _ragnCount;
        /// <summary>
        /// Stays at -1 until the first Thorsdrapa finisher. After that it cycles 0 to 4, one step
        /// per finisher, and selects the element OnHitWords adds.
        /// </summary>
        private static int _thorElement = -1;
        private static readonly List<Dot> Dots = new List<Dot>();
        private static readonly List<Aura> Auras = new List<Aura>();
        /// <summary>
        /// Pending holds actions to run on the next TickHitWords. Delayed pairs a due time on the
        /// Time.time clock with an action and feeds Pending once that time arrives.
        /// </summary>
        private static readonly List<Action> Pending = new List<Action>();
        private static readonly List<KeyValuePair<float, Action>> Delayed = new List<KeyValuePair<float, Action>>();

        /// <summary>
        /// One bleed on one target. Dps is dealt once per second from Next until Until. When
        /// HealAllies is set, each tick also heals nearby players by the same amount.
        /// </summary>
        private sealed class Dot
        {
            public Character Target;
            public float Dps;
            public float Until;
            public float Next;
            public bool HealAllies;
        }

        /// <summary>
        /// A repeating effect that fires every Interval seconds until Until. Either Pulse runs on a
        /// living Center character, or, when PulseAt is set, PulseAt runs at the fixed Position and
        /// Center is ignored.
        /// </summary>
        private sealed class Aura
        {
            public Character Center;
            public Vector3 Position;
            public float Until;
            public float Next;
            public float Interval;
            public Action<Character> Pulse;
            public Action<Vector3> PulseAt;
        }

        /// <summary>
        /// Called when a runeword weapon starts an attack. The attack counts as a finisher when the
        /// weapon has no combo (chain levels 1 or less), or when the next chain level wraps to 0,
        /// which makes this the last swing of the chain.
        /// </summary>
        public static void OnAttackStart(Player player, ItemDrop.ItemData weapon, Attack attack, bool secondary)
        {
            string word = WordOf(weapon);
            if (word == null || attack == null)
            {
                return;
            }

            _attack = attack;
            _finisher = attack.m_attackChainLevels <= 1 || attack.m_nextAttackChainLevel == 0;
            bool projectile = attack.m_attackType == Attack.AttackType.Projectile;
            switch (word)
            {
                case "Thorsdrapa":
                    if (_finisher)
                    {
                        _thorElement = (_thorElement + 1) % 5;
                    }

                    break;
                case "Volundr":
                    // Volundr turns this projectile attack into a burst of five bolts fired 0.08 s
                    // apart, with resources not charged per burst.
                    if (projectile)
                    {
                        attack.m_projectileBursts = VolundrBolts;
                        attack.m_burstInterval = 0.08f;
                        attack.m_perBurstResourceUsage = false;
                    }

                    break;
                case "Ragnarok":
                    // Counts every Ragnarok attack, not just attacks that hit. The 3rd, 6th and
                    // 9th attacks are armed even if earlier swings missed.
                    _ragnCount++;
                    _ragnArmed = _ragnCount % RagnEvery == 0;
                    _ragnAttack = attack;
                    break;
            }
        }

        /// <summary>
        /// True only for hits of the attack recorded by OnAttackStart, and only when that attack
        /// was a finisher. A hit that arrives after a newer attack has started fails the identity
        /// check.
        /// </summary>
        private static bool IsFinisherHit(Player player)
        {
            return _finisher && player.m_currentAttack != null && player.m_currentAttack == _attack;
        }

        /// <summary>
        /// Njalsbrenna's flame cone, with the weapon tip as its apex and the player's facing
        /// flattened onto the ground plane. It deals 20% of the weapon total as fire to each enemy
        /// within 5 m whose horizontal direction from the tip lies within 15° of that facing, a 30°
        /// cone. An enemy closer than 0.1 m to the tip horizontally is hit regardless of angle,
        /// because its direction has no usable angle.
        /// </summary>
        private static void FlameCone(Player player, ItemDrop.ItemData weapon)
        {
            Vector3 tip = WeaponTip(player);
            Vector3 forward = Vector3.ProjectOnPlane(player.transform.forward, Vector3.up).normalized;
            RuneFx.Play(RuneFx.Kind.Flames, tip - Vector3.up, forward, 0f);
            float fire = WeaponTotal(weapon) * NjalFire;
            foreach (Character target in EnemiesNear(tip, NjalRange, null))
            {
                Vector3 to = Vector3.ProjectOnPlane(target.transform.position - tip, Vector3.up);
                if (to.sqrMagnitude < 0.01f || Vector3.Angle(forward, to) <= NjalHalfAngle)
                {
                    Deal(target, new HitData.DamageTypes { m_fire = fire });
                }
            }
        }

        /// <summary>
        /// Per-word handlers for one real hit, run from BeforeCritical before the hit is applied,
        /// so changes to hit.m_damage alter this hit. Anything that deals extra damage goes through
        /// Later or At, so it runs from the next Tick and not inside the damage call in progress.
        /// </summary>
        private static void OnHitWords(Player player, ItemDrop.ItemData weapon, string word, Character target, HitData hit, TargetState state, float now)
        {
            switch (word)
            {
                case "Ulfhedinn":
                    UlfhedinnHit(player, weapon);
                    return;
                case "BeijoHel":
                    HelKissCheck(player, weapon, target);
                    return;
                case "Hrungnir":
                    // Hrungnir hits on a target still inside the window set by Tremor deal 25%
                    // more. For example, 80 damage becomes 100.
                    if (now < state.TremorUntil)
                    {
                        hit.m_damage.Modify(1f + TremorBonus);
                    }

                    return;
                case "Gramr":
                    // A hit within ChainGap (3 s) of the previous hit on this target continues the
                    // chain; otherwise the count restarts at 1. With hits at 0, 2 and 4 s, the
                    // third hit reaches 3. On a boss, or on a target at least 2.3 m tall, it then
                    // starts a bleed of 20% of the weapon total per second.
                    state.Gramr = now - state.LastHit <= ChainGap ? state.Gramr + 1 : 1;
                    if (state.Gramr % GramrHit == 0 && IsLarge(target))
                    {
                        Later(() => Bleed(target, WeaponTotal(weapon) * BleedShare, false));
                    }

                    return;
                case "Dainsleif":
                    // Dainsleif bleeds on every hit and applies the wound status. A new bleed
                    // while one is running only refreshes it (see Bleed).
                    Later(() =>
                    {
                        Bleed(target, WeaponTotal(weapon) * BleedShare, false);
                        SE_RdYWound.Apply(target);
                    });
                    return;
                case "AtgeirGunnar":
                    // The true flag keeps this bleed in a separate Dot from any Gramr or Dainsleif
                    // bleed on the same target. Its ticks also heal nearby players.
                    Later(() => Bleed(target, WeaponTotal(weapon) * BleedShare, true));
                    return;
                case "Thorsdrapa":
                {
                    // Only the finisher hit of a Thorsdrapa combo is changed. It also needs at
                    // least one earlier finisher, so that _thorElement is in the range 0 to 4.
                    if (!IsFinisherHit(player) || _thorElement < 0)
                    {
                        return;
                    }

                    // The chosen element gets the hit's whole current total on top of the damage
                    // already there, which doubles the nominal total. A 60-damage finisher with
                    // element 0 gains 60 fire.
                    float total = hit.GetTotalDamage();
                    switch (_thorElement)
                    {
                        case 0:
                            hit.m_damage.m_fire += total;
                            break;
                        case 1:
                            hit.m_damage.m_frost += total;
                            break;
                        case 2:
                            hit.m_damage.m_lightning += total;
                            break;
                        case 3:
                            hit.m_damage.m_poison += total;
                            break;
                        default:
                            hit.m_damage.m_spirit += total;
                            break;
                    }

                    return;
                }
                case "Ragnarok":
                {
                    // Only hits of the armed attack count, and the flag is cleared at once. A
                    // swing that hits three enemies therefore triggers only on the first of them.
                    if (!_ragnArmed || player.m_currentAttack != _ragnAttack)
                    {
                        return;
                    }

                    _ragnArmed = false;
                    _ragnFire = !_ragnFire;
                    // The total is read at hit time and captured in the closure. The queued blast
                    // uses half of it.
                    float total = hit.GetTotalDamage();
                    if (_ragnFire)
                    {
                        Later(() => RagnarokFire(target, total));
                        return;
                    }

                    Later(() => RagnarokLightning(target, total));
                    return;
                }
                case "Skadi":
                {
                    // Skadi reacts only to bow hits. Hits from other skills leave the freeze count
                    // untouched.
                    if (hit.m_skill != Skills.SkillType.Bows)
                    {
                        return;
                    }

                    // The counter continues when bow hits land within 6 s of the previous hit on
                    // this target. A longer pause restarts it at 1.
                    state.Skadi = now - state.LastHit <= SkadiGap ? state.Skadi + 1 : 1;
                    // A target frozen for at least 0.6 s shatters. The freeze and the counter are
                    // cleared before the Shatter is queued, so a second hit in the same frame
                    // finds the target no longer frozen and queues no second Shatter.
                    if (CanShatter(state, now))
                    {
                        state.FrozenUntil = 0f;
                        state.Skadi = 0;
                        float total = hit.GetTotalDamage();
                        Later(() => Shatter(target, total));
                        return;
                    }

                    // Every bow hit that does not shatter also slows. The fourth chained hit, or
                    // any hit on a creature whose AI is not alerted yet, freezes the target for 5
                    // s. A target without BaseAI never counts as unaware.
                    SE_RdYSlow.Apply(target, SkadiSlow);
                    BaseAI ai = target.GetComponent<BaseAI>();
                    bool unaware = ai != null && !ai.IsAlerted();
                    if (state.Skadi >= SkadiFreezeShot || unaware)
                    {
                        Freeze(target, state, SkadiFreeze);
                    }

                    return;
                }
                case "Njalsbrenna":
                    // Njalsbrenna fires one cone per primary attack. Secondary attacks are
                    // ignored, and _njalAttack remembers the attack that already fired, so further
                    // hits of the same swing add nothing.
                    if (player.m_currentAttackIsSecondary || player.m_currentAttack == null || player.m_currentAttack == _njalAttack)
                    {
                        return;
                    }

                    _njalAttack = player.m_currentAttack;
                    Later(() => FlameCone(player, weapon));
                    return;
                case "Volundr":
                {
                    // Every crossbow hit keeps only 5% of its push. The fragment roll below also
                    // needs a crossbow hit, with a 20% chance per hit.
                    if (hit.m_skill == Skills.SkillType.Crossbows)
                    {
                        hit.m_pushForce *= VolundrPush;
                    }

                    if (hit.m_skill != Skills.SkillType.Crossbows || !(UnityEngine.Random.value < VolundrChance))
                    {
                        return;
                    }

                    // The fragment carries half of this hit's damage of each type. It continues
                    // from the target in the bolt's horizontal direction.
                    HitData.DamageTypes shard = hit.m_damage;
                    shard.Modify(VolundrShare);
                    Vector3 dir = Vector3.ProjectOnPlane(hit.m_dir, Vector3.up).normalized;
                    Later(() => Fragment(target, dir, shard));
                    return;
                }
                case "Ginnungagap":
                {
                    // Ginnungagap tests in this order. A target frozen for 0.6 s or more shatters.
                    // A frost hit on a target that is not frozen freezes it. Otherwise a fire hit
                    // starts the slowing burn. A hit carrying both frost and fire on an unfrozen
                    // target only freezes.
                    if (CanShatter(state, now))
                    {
                        state.FrozenUntil = 0f;
                        float total = hit.GetTotalDamage();
                        Later(() => Shatter(target, total));
                        return;
                    }

                    if (hit.m_damage.m_frost > 0f && now >= state.FrozenUntil)
                    {
                        Freeze(target, state, GinnFreeze);
                        Later(() => GinnungagapAura(target, weapon));
                        return;
                    }

                    if (hit.m_damage.m_fire > 0f)
                    {
                        Later(() => GinnungagapBurn(target));
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Runs after the hit, from AfterCritical. For Gungnir, the hit's total is captured now,
        /// and 0.5 s later the same amount is dealt again as lightning if the target is still
        /// alive.
        /// </summary>
        private static void AfterHitWords(string word, Character target, HitData hit)
        {
            if (word != "Gungnir")
            {
                return;
            }

            float total = hit.GetTotalDamage();
            At(GungnirDelay, () =>
            {
                if (target == null || target.IsDead())
                {
                    return;
                }

                RuneFx.Play(RuneFx.Kind.Lightning, target.transform.position, Vector3.zero, 0f);
                Deal(target, new HitData.DamageTypes { m_lightning = total });
            });
        }

        /// <summary>
        /// Fire blast: half of the triggering hit's total, as fire, to every enemy within 3 m of
        /// the target. The target is appended and Distinct removes the duplicate, so the target is
        /// hit exactly once even when EnemiesNear already listed it.
        /// </summary>
        private static void RagnarokFire(Character target, float total)
        {
            if (target == null)
            {
                return;
            }

            Vector3 at = target.transform.position;
            RuneFx.Play(RuneFx.Kind.Fireball, at, Vector3.zero, 0f);
            foreach (Character burned in EnemiesNear(at, RagnFireRadius, null).Concat(new[] { target }).Distinct())
            {
                Deal(burned, new HitData.DamageTypes { m_fire = total * RagnFire });
            }
        }

        /// <summary>
        /// Lightning chain: up to three other enemies within 6 m, nearest first, each get a chain
        /// effect from the target. Those enemies and the target then take half the hit's total as
        /// lightning and are held for 5 s. With only two enemies in range, those two and the target
        /// are struck.
        /// </summary>
        private static void RagnarokLightning(Character target, float total)
        {
            if (target == null)
            {
                return;
            }

            Vector3 at = target.transform.position;
            RuneFx.Play(RuneFx.Kind.Lightning, at, Vector3.zero, 0f);
            List<Character> chained = EnemiesNear(at, RagnChainRadius, target)
                .OrderBy(c => (c.transform.position - at).sqrMagnitude).Take(RagnChain).ToList();
            foreach (Character other in chained)
            {
                RuneFx.Play(RuneFx.Kind.Chain, target.GetCenterPoint(), other.GetCenterPoint(), 0f);
            }

            foreach (Character shocked in chained.Concat(new[] { target }))
            {
                Deal(shocked, new HitData.DamageTypes { m_lightning = total * RagnShock });
                SE_RdYHold.Apply(shocked, false, RagnStun);
            }
        }

        /// <summary>
        /// Deals frost equal to the triggering hit's total to the target and to each enemy within 3
        /// m, once each.
        /// </summary>
        private static void Shatter(Character target, float total)
        {
            if (target == null)
            {
                return;
            }

            Vector3 at = target.transform.position;
            SE_RdYHold.Apply(target, true, 0.05f);
            RuneFx.Play(RuneFx.Kind.Shatter, at, Vector3.zero, 0f);
            foreach (Character hit in EnemiesNear(at, SkadiShatterRadius, null).Concat(new[] { target }).Distinct())
            {
                Deal(hit, new HitData.DamageTypes { m_frost = total });
            }
        }

        /// <summary>
        /// Volundr fragment. Enemies other than the target qualify when they are within 2.5 m of it
        /// horizontally and ahead along the bolt's path: a dot product above 0.3, roughly within
        /// 72° of the flight direction. They receive the shard damage. The 3 m EnemiesNear radius
        /// is a wider first filter, measured in 3D.
        /// </summary>
        private static void Fragment(Character target, Vector3 dir, HitData.DamageTypes shard)
        {
            if (target == null)
            {
                return;
            }

            Vector3 at = target.transform.position;
            RuneFx.Play(RuneFx.Kind.Sparks, target.GetCenterPoint(), dir, 0f);
            foreach (Character other in EnemiesNear(at, 3f, target))
            {
                Vector3 to = Vector3.ProjectOnPlane(other.transform.position - at, Vector3.up);
                if (to.magnitude <= 2.5f && Vector3.Dot(to.normalized, dir) > 0.3f)
                {
                    Deal(other, shard);
                }
            }
        }

        /// <summary>
        /// Records when the freeze began and when it ends; CanShatter needs both. The crystal
        /// effect is sized from the target's collider height and width.
        /// </summary>
        private static void Freeze(Character target, TargetState state, float seconds)
        {
            state.FrozenAt = Time.time;
            state.FrozenUntil = Time.time + seconds;
            SE_RdYHold.Apply(target, true, seconds);
            RuneFx.Play(RuneFx.Kind.Crystal, target.transform.position, new Vector3(Height(target), Width(target), 0f), seconds);
        }

        /// <summary>
        /// A target can shatter only while it is frozen and only once 0.6 s have passed since the
        /// freeze, so the hit that froze it, and hits just after, do not shatter it. Example:
        /// frozen at 10.0 for 4 s, a hit at 10.3 does not shatter and a hit at 10.8 does.
        /// </summary>
        private static bool CanShatter(TargetState state, float now)
        {
            return now < state.FrozenUntil && now - state.FrozenAt >= 0.6f;
        }

        /// <summary>
        /// After a Ginnungagap freeze, the frozen target burns its neighbours. Every second for 4
        /// s, each other enemy within 4 m of it takes 20% of the weapon total as fire. The fire
        /// amount is fixed when the aura starts.
        /// </summary>
        private static void GinnungagapAura(Character target, ItemDrop.ItemData weapon)
        {
            if (target == null || target.IsDead())
            {
                return;
            }

            float fire = WeaponTotal(weapon) * GinnFire;
            AddAura(target, GinnFreeze, 1f, center =>
            {
                foreach (Character other in EnemiesNear(center.transform.position, GinnRadius, center))
                {
                    Deal(other, new HitData.DamageTypes { m_fire = fire });
                }
            });
        }

        /// <summary>
        /// After a Ginnungagap fire hit, each other enemy within 4 m of the target is slowed every
        /// 0.5 s for 5 s.
        /// </summary>
        private static void GinnungagapBurn(Character target)
        {
            if (target == null || target.IsDead())
            {
                return;
            }

            AddAura(target, GinnBurn, 0.5f, center =>
            {
                foreach (Character other in EnemiesNear(center.transform.position, GinnRadius, center))
                {
                    SE_RdYSlow.Apply(other, GinnSlow);
                }
            });
        }

        /// <summary>
        /// Starts or refreshes a bleed; there is one Dot per target and heal flag. A refresh keeps
        /// the larger dps and restarts the 5 s duration, but not the tick clock. Example: a 20 dps
        /// bleed started at t=0 ticks at 1, 2, 3 and so on. A 15 dps refresh at t=3 keeps 20 dps
        /// and extends the end to t=8.
        /// </summary>
        private static void Bleed(Character target, float dps, bool healAllies)
        {
            if (target == null || target.IsDead() || dps <= 0f)
            {
                return;
            }

            float now = Time.time;
            Dot dot = Dots.FirstOrDefault(d => d.Target == target && d.HealAllies == healAllies);
            if (dot == null)
            {
                dot = new Dot { Target = target, HealAllies = healAllies, Next = now + 1f };
                Dots.Add(dot);
            }

            dot.Dps = Mathf.Max(dot.Dps, dps);
            dot.Until = now + BleedTime;
        }

        /// <summary>
        /// The first pulse comes one interval after the aura starts, not immediately.
        /// </summary>
        private static void AddAura(Character center, float duration, float interval, Action<Character> pulse)
        {
            float now = Time.time;
            Auras.Add(new Aura { Center = center, Until = now + duration, Next = now + interval, Interval = interval, Pulse = pulse });
        }

        /// <summary>
        /// Runs once per Tick. Due entries in Delayed move into Pending. Pending is copied and
        /// cleared before its actions run, so any action those actions queue waits for the next
        /// tick. An exception in one action is logged and the rest still run. Bleeds and auras are
        /// then ticked, iterating backwards so RemoveAt keeps the indices valid.
        /// </summary>
        private static void TickHitWords(float now)
        {
            for (int i = Delayed.Count - 1; i >= 0; i--)
            {
                if (now >= Delayed[i].Key)
                {
                    Pending.Add(Delayed[i].Value);
                    Delayed.RemoveAt(i);
                }
            }

            if (Pending.Count > 0)
            {
                List<Action> actions = Pending.ToList();
                Pending.Clear();
                foreach (Action action in actions)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception error)
                    {
                        Jotunn.Logger.LogWarning($"Palavra rúnica: {error.Message}");
                    }
                }
            }

            for (int i = Dots.Count - 1; i >= 0; i--)
            {
                Dot dot = Dots[i];
                // A dot ends when its target is gone or dead, or 0.05 s after Until, so a tick
                // that falls exactly on Until still happens.
                if (dot.Target == null || dot.Target.IsDead() || now > dot.Until + 0.05f)
                {
                    Dots.RemoveAt(i);
                }
                else if (now >= dot.Next)
                {
                    // Next advances by exactly one second instead of to now + 1, which keeps ticks
                    // on a fixed one-second grid. After a long frame, the missed ticks are dealt
                    // one per frame until the dot expires.
                    dot.Next++;
                    RuneFx.Play(RuneFx.Kind.Blood, dot.Target.GetCenterPoint(), Vector3.zero, 0f);
                    RuneFx.Bleeding(dot.Target, 1.3f);
                    Deal(dot.Target, new HitData.DamageTypes { m_damage = dot.Dps });
                    if (dot.HealAllies)
                    {
                        HealAllies(dot.Dps);
                    }
                }
            }

            for (int i = Auras.Count - 1; i >= 0; i--)
            {
                Aura aura = Auras[i];
                bool atPoint = aura.PulseAt != null;
                // Because && binds tighter than ||, this reads as: a character aura whose center
                // is gone, or any aura past Until. Point auras never depend on Center.
                if (!atPoint && aura.Center == null || now > aura.Until)
                {
                    Auras.RemoveAt(i);
                }
                else if (now >= aura.Next)
                {
                    // Next steps by Interval, so the pulse rhythm does not drift with frame
                    // timing.
                    aura.Next += aura.Interval;
                    if (atPoint)
                    {
                        aura.PulseAt(aura.Position);
                    }
                    else
                    {
                        aura.Pulse(aura.Center);
                    }
                }
            }
        }

        /// <summary>
        /// Heals every living player within 10 m of the local player by amount, the local player
        /// included.
        /// </summary>
        private static void HealAllies(float amount)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            foreach (Player other in Player.GetAllPlayers())
            {
                if (other != null && !other.IsDead() && Vector3.Distance(other.transform.position, player.transform.position) <= AllyRadius)
                {
                    other.Heal(amount, true);
                }
            }
        }

        /// <summary>
        /// Queues an action for the next TickHitWords. Hit handlers use it so that their extra
        /// damage runs outside the damage call that triggered them.
        /// </summary>
        private static void Later(Action action)
        {
            Pending.Add(action);
        }

        /// <summary>
        /// Schedules an action delay seconds from now. It moves to Pending in the first
        /// TickHitWords at or after that time and runs in that same tick.
        /// </summary>
        private static void At(float delay, Action action)
        {
            Delayed.Add(new KeyValuePair<float, Action>(Time.time + delay, action));
        }

        /// <summary>
        /// Finds the far end of the weapon. It checks the eight corners of each renderer's world
        /// bounds under the right-hand item and keeps the corner farthest from the grip. Renderers
        /// whose names start with RdY_ are skipped, so the mod's own attached visuals do not
        /// stretch the result. With no visible right-hand item, it falls back to 2 m in front of
        /// the player's center.
        /// </summary>
        private static Vector3 WeaponTip(Player player)
        {
            GameObject hand = player.m_visEquipment != null ? player.m_visEquipment.m_rightItemInstance : null;
            if (hand == null)
            {
                return player.GetCenterPoint() + player.transform.forward * 2f;
            }

            Vector3 grip = hand.transform.position;
            Vector3 tip = grip;
            float farthest = 0f;
            foreach (Renderer renderer in hand.GetComponentsInChildren<Renderer>())
            {
                if (renderer.name.StartsWith("RdY_"))
                {
                    continue;
                }

                Bounds bounds = renderer.bounds;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        (i & 1) == 0 ? bounds.min.x : bounds.max.x,
                        (i & 2) == 0 ? bounds.min.y : bounds.max.y,
                        (i & 4) == 0 ? bounds.min.z : bounds.max.z);
                    float distance = (corner - grip).sqrMagnitude;
                    if (distance > farthest)
                    {
                        farthest = distance;
                        tip = corner;
                    }
                }
            }

            return tip;
        }

        /// <summary>
        /// Deals damage without any push.
        /// </summary>
        private static void Deal(Character target, HitData.DamageTypes damage)
        {
            Deal(target, damage, Vector3.zero, 0f);
        }

        /// <summary>
        /// Applies effect damage as a hit from the local player: no stagger, not dodgeable or
        /// blockable, flagged as ranged and aimed at the target's center. Nothing happens without a
        /// local player, or when the target is null or dead. InternalHit is raised only around the
        /// Damage call and is cleared in finally even if that call throws.
        /// </summary>
        private static void Deal(Character target, HitData.DamageTypes damage, Vector3 pushDirection, float pushForce)
        {
            Player player = Player.m_localPlayer;
            if (target == null || player == null || target.IsDead())
            {
                return;
            }

            HitData hit = new HitData
            {
                m_damage = damage,
                m_point = target.GetCenterPoint(),
                m_dir = pushDirection,
                m_pushForce = pushForce,
                m_staggerMultiplier = 0f,
                m_dodgeable = false,
                m_blockable = false,
                m_ranged = true
            };
            hit.SetAttacker(player);
            InternalHit = true;
            try
            {
                target.Damage(hit);
            }
            finally
            {
                InternalHit = false;
            }
        }

        /// <summary>
        /// Lazy sequence of living, untamed non-player characters within radius of position (3D
        /// distance), skipping except. It is evaluated as it is enumerated, so callers that sort or
        /// Take read positions at that moment.
        /// </summary>
        private static IEnumerable<Character> EnemiesNear(Vector3 position, float radius, Character except)
        {
            foreach (Character target in Character.GetAllCharacters())
            {
                if (target != null && target != except && !target.IsPlayer() && !target.IsTamed() && !target.IsDead() &&
                    Vector3.Distance(target.transform.position, position) <= radius)
                {
                    yield return target;
                }
            }
        }

        /// <summary>
        /// Counts the other living players within 10 m. Njalsbrenna gives 5 attack speed per ally.
        /// </summary>
        private static int AlliesNear(Player player)
        {
            return Player.GetAllPlayers().Count(p => p != null && p != player && !p.IsDead() &&
                Vector3.Distance(p.transform.position, player.transform.position) <= AllyRadius);
        }

        /// <summary>
        /// Sum of the weapon's current damage types. It is 0 without a weapon, so any share of it
        /// is 0 as well.
        /// </summary>
        private static float WeaponTotal(ItemDrop.ItemData weapon)
        {
            if (weapon == null)
            {
                return 0f;
            }

            return weapon.GetDamage().GetTotalDamage();
        }

        /// <summary>
        /// Collider height, or 2 m when the character's own object has no collider.
        /// </summary>
        private static float Height(Character c)
        {
            Collider collider = c != null ? c.GetComponent<Collider>() : null;
            if (collider == null)
            {
                return 2f;
            }

            return collider.bounds.size.y;
        }

        /// <summary>
        /// Larger horizontal extent of the collider, or 1 m when there is none.
        /// </summary>
        private static float Width(Character c)
        {
            Collider collider = c != null ? c.GetComponent<Collider>() : null;
            if (collider == null)
            {
                return 1f;
            }

            return Mathf.Max(collider.bounds.size.x, collider.bounds.size.z);
        }

        /// <summary>
        /// Bosses count as large at any size. Other characters need a collider at least 2.3 m tall.
        /// </summary>
        private static bool IsLarge(Character c)
        {
            return c.IsBoss() || Height(c) >= LargeHeight;
        }

        /// <summary>
        /// Skalmold: a successful shield block by the local player holding a Skalmold weapon stores
        /// 10% of the damage it absorbed. SkalmoldBonus adds the stored amounts as slash to hits
        /// for the next 6 s, and only the three latest blocks are kept. Example: absorbing 120 and
        /// then 80 gives 12 + 8 = 20 extra slash until each entry ages out.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
        static class SkalmoldBlockPatch
        {
            // O dano total do golpe é medido antes do bloqueio; a diferença depois é o que o
            // escudo segurou.
            static void Prefix(Humanoid __instance, HitData hit, out float __state)
            {
                // -1 marks a call the postfix must ignore: another character, or no hit.
                __state = __instance == Player.m_localPlayer && hit != null
                    ? hit.GetTotalDamage() : -1f;
            }

            static void Postfix(Humanoid __instance, HitData hit, bool __result, float __state)
            {
                if (!__result || __state < 0f || hit == null)
                {
                    return;
                }

                // The cast cannot fail here, because a non-negative state is only produced for the
                // local player.
                Player player = (Player)__instance;
                ItemDrop.ItemData shield = player.m_leftItem;
                if (shield == null || shield.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield ||
                    !Is(WordOf(player.m_rightItem), "Skalmold"))
                {
                    return;
                }

                float blocked = __state - hit.GetTotalDamage();
                if (blocked <= 0f)
                {
                    return;
                }

                float now = Time.time;
                // Called first to drop entries older than the window, so the count limit below
                // only trims live entries.
                SkalmoldBonus(now);
                SkalmoldBlocks.Add(new KeyValuePair<float, float>(now, blocked * SkalmoldShare));
                // The oldest entries are at the front, so trimming keeps the three newest.
                while (SkalmoldBlocks.Count > SkalmoldStacks)
                {
                    SkalmoldBlocks.RemoveAt(0);
                }
            }
        }
    }
}
