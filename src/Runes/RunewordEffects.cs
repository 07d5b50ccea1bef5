/*
 * Holds the entry points the rest of the mod calls for runeword combat. WordOf resolves an item's
 * active runeword. AddWeaponDamage, CriticalBonus and AttackSpeedBonus adjust weapon stats,
 * BeforeCritical and AfterCritical handle each real hit, OnLocalDamaged and OnKill react to damage
 * taken and to kills, and Tick drives every timed effect. Per-target memory lives in TargetState,
 * keyed by the target's ZDOID, and links hits to kill rewards. SecondaryPatch and TriggerPatch
 * swap an ability attack in for the secondary attack and run the ability when it triggers.
 */
using System;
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
    /// <summary>
    /// Palavras rúnicas que só se revelam no combate: marcas em quem bate
    /// (Tyrfing, Hrotti, Skegg, Varg, Malho-Brokkr), bônus de crítico (Hofud) e dano
    /// de elemento na própria arma (Forja de Sindri).
    /// </summary>
    static partial class RunewordEffects
    {
        /// <summary>
        /// Skalmold keeps 10% of each block for 6 s, from at most three blocks. Hofud gives 5
        /// critical bonus per stack, up to 25.
        /// </summary>
        private const float SkalmoldShare = 0.1f, SkalmoldWindow = 6f;
        private const int SkalmoldStacks = 3;
        private const float HofudStep = 5f, HofudMax = 25f;
        private const float HrottiChance = 0.1f;
        private const float TyrfingCost = 0.1f, TyrfingHeal = 0.5f;
        /// <summary>
        /// ChainGap is the longest pause between hits on one target that still continues the Skegg
        /// and Gramr chains.
        /// </summary>
        private const float SkeggStep = 0.05f, ChainGap = 3f;
        private const int SkeggMaxStacks = 5;
        /// <summary>
        /// Vargold gives 2 attack speed per stack, up to 20 stacks, all lost after 5 s without a
        /// hit.
        /// </summary>
        private const float VargStep = 2f, VargDecay = 5f;
        private const int VargMaxStacks = 20;
        private const float BrokkrStep = 0.1f, BrokkrFire = 0.15f, BrokkrDecay = 10f;
        private const int BrokkrMaxStacks = 10;
        private const float YmirFrost = 0.4f, YmirSlow = 10f, YmirRadius = 4f;
        private const float BjarkiChance = 0.05f;
        /// <summary>
        /// Berserksgangr has one stack per percent of missing health, up to 90. Each stack gives
        /// +1% damage, +0.25 attack speed and 0.5% less damage taken.
        /// </summary>
        private const float BerserkDamage = 1f, BerserkSpeed = 0.25f, BerserkResist = 0.5f, BerserkMax = 90f;
        private const float UllrFullDraw = 0.99f;
        private const float SindriFire = 0.5f, SindriReload = 0.75f;

        private static int _hofud;
        private static int _varg;
        private static float _vargLast;
        private static Light _aura;
        /// <summary>
        /// Per-target memory keyed by ZDOID. OnKill removes entries, and Tick prunes stale ones
        /// once there are more than 64.
        /// </summary>
        private static readonly Dictionary<ZDOID, TargetState> Targets = new Dictionary<ZDOID, TargetState>();
        private static readonly List<KeyValuePair<float, float>> SkalmoldBlocks = new List<KeyValuePair<float, float>>();
        /// <summary>
        /// Time of the last Ullr full-draw shot. The starting value lies far enough in the past
        /// that no hit counts as a full draw until one has been fired.
        /// </summary>
        private static float _ullrShot = -100f;

        /// <summary>
        /// Word and LastHit hold the runeword that last hit the target and when, which decides the
        /// kill reward. The counters hold each word's chain, and the flags remember a Bjarki strike
        /// or an Ullr full draw for OnKill.
        /// </summary>
        private sealed class TargetState
        {
            public float LastHit;
            public string Word;
            public int Skegg;
            public int Brokkr;
            public int Gramr;
            public float FrozenUntil;
            public float FrozenAt;
            public float TremorUntil;
            public int Skadi;
            public float TyrfingDamage;
            public bool UllrFull;
            public bool Bjarki;
        }

        /// <summary>
        /// Credits a target to a word for effect damage, so that a kill by an ability still pays
        /// that word's reward.
        /// </summary>
        private static void Mark(Character target, string word)
        {
            if (target == null)
            {
                return;
            }

            TargetState state = State(target);
            state.Word = word;
            state.LastHit = Time.time;
        }

        /// <summary>
        /// Position of the right-hand item, or 0.3 m to the right of the player's center when there
        /// is none.
        /// </summary>
        private static Vector3 HandPosition(Player player)
        {
            GameObject hand = player.m_visEquipment != null ? player.m_visEquipment.m_rightItemInstance : null;
            if (hand == null)
            {
                return player.GetCenterPoint() + player.transform.right * 0.3f;
            }

            return hand.transform.position;
        }

        private static void SetHandVisible(Player player, bool visible)
        {
            GameObject hand = player != null && player.m_visEquipment != null ? player.m_visEquipment.m_rightItemInstance : null;
            if (hand != null)
            {
                hand.SetActive(visible);
            }
        }

        /// <summary>
        /// Name of the item's drop prefab, used by the flight visuals. It is empty when the item
        /// has none.
        /// </summary>
        private static string PrefabOf(ItemDrop.ItemData item)
        {
            if (item?.m_dropPrefab == null)
            {
                return "";
            }

            return item.m_dropPrefab.name;
        }

        /// <summary>
        /// Nearest enemy within 1 m, plus half its width, of the line from from to the first
        /// scenery hit or the range end.
        /// </summary>
        private static Character FirstEnemyOnLine(Vector3 from, Vector3 dir, float range, Character except)
        {
            Vector3 end = GroundOrMax(from, dir, range);
            return EnemiesOnSegment(from, end, 1f)
                .Where(c => c != except)
                .OrderBy(c => (c.transform.position - from).sqrMagnitude)
                .FirstOrDefault();
        }

        /// <summary>
        /// The point where the ray first hits the listed scenery layers, or the point at full
        /// range.
        /// </summary>
        private static Vector3 GroundOrMax(Vector3 from, Vector3 dir, float range)
        {
            int mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
            if (!Physics.Raycast(from, dir, out RaycastHit hit, range, mask))
            {
                return from + dir * range;
            }

            return hit.point;
        }

        /// <summary>
        /// Enemies near the segment from a to b. A sphere around the midpoint that reaches both
        /// ends plus 2 m gathers candidates. Each candidate then needs its center within radius
        /// plus half its width of the closest point on the segment. A segment shorter than 1 cm
        /// yields nothing.
        /// </summary>
        private static IEnumerable<Character> EnemiesOnSegment(Vector3 a, Vector3 b, float radius)
        {
            Vector3 delta = b - a;
            float length = delta.magnitude;
            if (length < 0.01f)
            {
                yield break;
            }

            Vector3 dir = delta / length;
            foreach (Character target in EnemiesNear((a + b) * 0.5f, length * 0.5f + radius + 2f, null))
            {
                Vector3 center = target.GetCenterPoint();
                float along = Mathf.Clamp(Vector3.Dot(center - a, dir), 0f, length);
                if (Vector3.Distance(a + dir * along, center) <= radius + Width(target) * 0.5f)
                {
                    yield return target;
                }
            }
        }

        /// <summary>
        /// Id of the item's runeword if its definition exists and is enabled, otherwise null. Every
        /// effect treats null as "no word".
        /// </summary>
        public static string WordOf(ItemDrop.ItemData item)
        {
            string id = item != null ? RuneInsertion.GetRuneword(item) : null;
            RunewordDefinition definition = id != null ? RunewordCatalog.Find(id) : null;
            if (definition == null || !definition.Enabled)
            {
                return null;
            }

            return definition.Id;
        }

        /// <summary>
        /// Case-insensitive match, while the switch statements in this class compare ids exactly.
        /// </summary>
        private static bool Is(string word, string id)
        {
            return string.Equals(word, id, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the target's state, creating it on first use.
        /// </summary>
        private static TargetState State(Character target)
        {
            ZDOID id = target.GetZDOID();
            if (!Targets.TryGetValue(id, out TargetState state))
            {
                Targets[id] = state = new TargetState();
            }

            return state;
        }

        /// <summary>
        /// Adds element damage to a weapon: ForjaSindri adds 50% of baseTotal as fire, Ymir adds
        /// 40% as frost. A weapon carries one word, so at most one of them applies.
        /// </summary>
        public static void AddWeaponDamage(ItemDrop.ItemData item, float baseTotal, ref HitData.DamageTypes damage)
        {
            string word = WordOf(item);
            if (Is(word, "ForjaSindri"))
            {
                damage.m_fire += baseTotal * SindriFire;
                return;
            }

            if (Is(word, "Ymir"))
            {
                damage.m_frost += baseTotal * YmirFrost;
            }
        }

        /// <summary>
        /// Critical bonus. Hofud gives 5 per stack, up to 25. Lævateinn gives 10 per held dagger,
        /// so 10 daggers give 100.
        /// </summary>
        public static float CriticalBonus(ItemDrop.ItemData weapon)
        {
            string word = WordOf(weapon);
            if (Is(word, "Hofud"))
            {
                return Mathf.Min(HofudMax, _hofud * HofudStep);
            }

            if (Is(word, "Laevateinn"))
            {
                return _daggers * LaevCrit;
            }

            return 0f;
        }

        /// <summary>
        /// Runs for each real hit by the local player's runeword weapon, before the hit is applied.
        /// Effect hits from Deal return at once through InternalHit.
        /// </summary>
        public static void BeforeCritical(Player player, ItemDrop.ItemData weapon, Character target, HitData hit)
        {
            string word = WordOf(weapon);
            if (InternalHit || word == null || target == null)
            {
                return;
            }

            float now = Time.time;
            TargetState state = State(target);
            // Skegg stacks are lost after more than 3 s without a hit on this target.
            if (now - state.LastHit > ChainGap)
            {
                state.Skegg = 0;
            }

            // OnHitMovement runs before the word switch. It flags an anchored attack as connected
            // and counts Lævateinn daggers even for words not handled below.
            OnHitMovement(player, word, target);
            switch (word)
            {
                case "Skalmold":
                {
                    // Adds the sum of the stored block shares as slash while any stored entry is
                    // younger than 6 s.
                    float bonus = SkalmoldBonus(now);
                    if (bonus > 0f)
                    {
                        hit.m_damage.m_slash += bonus;
                    }

                    break;
                }
                case "Skeggold":
                    // The multiplier uses the stacks from before this hit: the first hit is ×1,
                    // the second ×1.05, and the sixth and later ×1.25.
                    hit.m_damage.Modify(1f + SkeggStep * state.Skegg);
                    state.Skegg = Mathf.Min(SkeggMaxStacks, state.Skegg + 1);
                    break;
                // Vargold stacks belong to the player, not the target. Any hit within 5 s of the
                // previous one adds a stack, up to 20.
                case "Vargold":
                    if (now - _vargLast > VargDecay)
                    {
                        _varg = 0;
                    }

                    _varg = Mathf.Min(VargMaxStacks, _varg + 1);
                    _vargLast = now;
                    break;
                case "MalhoBrokkr":
                {
                    // Brokkr stacks reset after more than 10 s without a hit on this target. The
                    // fire bonus uses the total from before the multiplier, so at 10 stacks a
                    // 50-damage hit becomes 100 plus 7.5 fire.
                    if (now - state.LastHit > BrokkrDecay)
                    {
                        state.Brokkr = 0;
                    }

                    float total = hit.GetTotalDamage();
                    hit.m_damage.Modify(1f + BrokkrStep * state.Brokkr);
                    if (state.Brokkr >= BrokkrMaxStacks)
                    {
                        hit.m_damage.m_fire += total * BrokkrFire;
                    }

                    state.Brokkr = Mathf.Min(BrokkrMaxStacks, state.Brokkr + 1);
                    break;
                }
                case "Ymir":
                    // Slows every living, untamed non-player character within 4 m of the target,
                    // the target included.
                    foreach (Character other in Character.GetAllCharacters())
                    {
                        if (other != null && other != player && !other.IsPlayer() && !other.IsTamed() && !other.IsDead() &&
                            Vector3.Distance(other.transform.position, target.transform.position) <= YmirRadius)
                        {
                            SE_RdYSlow.Apply(other, YmirSlow);
                        }
                    }

                    break;
                case "Berserksgangr":
                    // At 40% health there are 60 stacks, so damage is multiplied by 1.6.
                    hit.m_damage.Modify(1f + BerserkStacks(player) * BerserkDamage / 100f);
                    break;
                case "Bjarki":
                    // 5% chance on creatures that are not bosses, players or tamed: raw damage
                    // equal to ten times the target's maximum health is added, and the strike is
                    // remembered for the trophy on kill.
                    if (target.IsBoss() || target.IsPlayer() || target.IsTamed() || !(UnityEngine.Random.value < BjarkiChance))
                    {
                        break;
                    }

                    hit.m_damage.m_damage += target.GetMaxHealth() * 10f;
                    state.Bjarki = true;
                    DamageText.instance?.ShowText(DamageText.TextType.Bonus, hit.m_point + Vector3.up * 1.4f, "Bjarki!", false);
                    break;
                case "Ullr":
                    // Flags the target when a bow hit lands within 4 s of a full-draw Ullr shot. A
                    // later bow hit outside that window clears the flag.
                    if (hit.m_skill == Skills.SkillType.Bows)
                    {
                        state.UllrFull = now - _ullrShot < 4f;
                    }

                    break;
                case "Voluspa":
                    ConvertToRandomElement(hit);
                    break;
            }

            // Word and LastHit are written only after the handlers above and in OnHitWords. The
            // chain checks for Skegg, Brokkr, Gramr and Skadi therefore still see the time of the
            // previous hit on this target.
            OnHitWords(player, weapon, word, target, hit, state, now);
            state.Word = word;
            state.LastHit = now;
        }

        /// <summary>
        /// Runs after a real hit. Tyrfing stores the hit's damage on the target for the heal on
        /// kill and costs 10% of it as health, never going below 1. Hofud gains one stack, up to 5.
        /// </summary>
        public static void AfterCritical(Player player, ItemDrop.ItemData weapon, Character target, HitData hit)
        {
            string word = WordOf(weapon);
            if (InternalHit || word == null || target == null)
            {
                return;
            }

            AfterHitWords(word, target, hit);
            float total = hit.GetTotalDamage();
            if (Is(word, "Tyrfing"))
            {
                State(target).TyrfingDamage += total;
                float cost = total * TyrfingCost;
                if (cost > 0f)
                {
                    player.SetHealth(Mathf.Max(1f, player.GetHealth() - cost));
                }
            }
            else if (Is(word, "Hofud"))
            {
                _hofud = Mathf.Min((int)(HofudMax / HofudStep), _hofud + 1);
            }
        }

        /// <summary>
        /// Sums all nine damage types, clears them, and puts the sum into one of fire, frost,
        /// lightning, poison or spirit, each with a 1 in 5 chance; integer Random.Range excludes 5.
        /// A hit with no damage is left alone.
        /// </summary>
        private static void ConvertToRandomElement(HitData hit)
        {
            ref HitData.DamageTypes damage = ref hit.m_damage;
            float total = damage.m_damage + damage.m_blunt + damage.m_slash + damage.m_pierce + damage.m_fire +
                          damage.m_frost + damage.m_lightning + damage.m_poison + damage.m_spirit;
            if (total <= 0f)
            {
                return;
            }

            damage.m_damage = damage.m_blunt = damage.m_slash = damage.m_pierce = damage.m_fire =
                damage.m_frost = damage.m_lightning = damage.m_poison = damage.m_spirit = 0f;
            switch (UnityEngine.Random.Range(0, 5))
            {
                case 0:
                    damage.m_fire = total;
                    break;
                case 1:
                    damage.m_frost = total;
                    break;
                case 2:
                    damage.m_lightning = total;
                    break;
                case 3:
                    damage.m_poison = total;
                    break;
                default:
                    damage.m_spirit = total;
                    break;
            }
        }

        /// <summary>
        /// Drops blocks older than 6 s and returns the sum of the rest.
        /// </summary>
        private static float SkalmoldBonus(float now)
        {
            SkalmoldBlocks.RemoveAll(b => now - b.Key > SkalmoldWindow);
            return SkalmoldBlocks.Sum(b => b.Value);
        }

        private static float BerserkStacks(Player player)
        {
            // Missing health in percent, clamped to 0 to 90.
            return Mathf.Clamp((1f - player.GetHealthPercentage()) * 100f, 0f, BerserkMax);
        }

        /// <summary>
        /// Attack speed bonus for the held weapon. Vargold: 2 per stack while the stacks are fresh.
        /// Berserksgangr: 0.25 per stack. Njalsbrenna: 5 per nearby ally. Lævateinn during its
        /// anchor: rises linearly from 0 on the first attack to 100 on the last, so with Max 5 the
        /// third attack gets 50.
        /// </summary>
        public static float AttackSpeedBonus(Player player, ItemDrop.ItemData weapon)
        {
            string word = WordOf(weapon);
            if (Is(word, "Vargold"))
            {
                if (Time.time - _vargLast > VargDecay)
                {
                    return 0f;
                }

                return _varg * VargStep;
            }

            if (Is(word, "Berserksgangr"))
            {
                return BerserkStacks(player) * BerserkSpeed;
            }

            if (Is(word, "Njalsbrenna"))
            {
                return AlliesNear(player) * NjalAllySpeed;
            }

            if (Is(word, "Laevateinn") && _anchor != null && _anchor.Word == "Laevateinn")
            {
                if (_anchor.Max <= 1)
                {
                    return 0f;
                }

                return 100f * Mathf.Clamp01((float)(_anchor.Attacks - 1) / (_anchor.Max - 1));
            }

            return 0f;
        }

        /// <summary>
        /// Any damage taken resets the Hofud stacks. Berserksgangr reduces the damage by 0.5% per
        /// stack, for example ×0.7 at 60 stacks.
        /// </summary>
        public static void OnLocalDamaged(Player player, HitData hit)
        {
            if (hit.GetTotalDamage() <= 0f)
            {
                return;
            }

            _hofud = 0;
            if (Is(WordOf(player.GetCurrentWeapon()), "Berserksgangr"))
            {
                hit.m_damage.Modify(1f - BerserkStacks(player) * BerserkResist / 100f);
            }
        }

        /// <summary>
        /// Pays the reward of the word that last hit the killed target. The state is removed first,
        /// and nothing is paid if that hit is more than 60 s old or no word was recorded.
        /// </summary>
        public static void OnKill(KillFeed.Kill kill)
        {
            Player player = Player.m_localPlayer;
            if (player == null || !Targets.TryGetValue(kill.Target, out TargetState state))
            {
                return;
            }

            Targets.Remove(kill.Target);
            if (Time.time - state.LastHit > 60f || state.Word == null)
            {
                return;
            }

            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(kill.Prefab) : null;
            switch (state.Word)
            {
                case "Tyrfing":
                    if (state.TyrfingDamage > 0f)
                    {
                        player.Heal(state.TyrfingDamage * TyrfingHeal, true);
                    }

                    break;
                case "Hrotti":
                    if (UnityEngine.Random.value < HrottiChance)
                    {
                        // Hrotti: a 10% chance for one gem, chosen by the biome where the kill
                        // happened.
                        Spawn(Gem(kill.Position), 1, kill.Position);
                    }

                    break;
                case "Seidr":
                    Spawn("RdY_OrbeEitr", 1, kill.Position);
                    break;
                case "LinguaLoki":
                    // LinguaLoki: between 1 coin and the biome's coin cap.
                    Spawn("Coins", UnityEngine.Random.Range(1, CoinCap(kill.Position) + 1), kill.Position);
                    break;
                case "Bjarki":
                    if (state.Bjarki && prefab != null)
                    {
                        // Bjarki: only after its instant strike, one copy of the first trophy in
                        // the creature's drop table.
                        CharacterDrop.Drop trophy = Drops(prefab).FirstOrDefault(d => IsTrophy(d.m_prefab));
                        if (trophy != null)
                        {
                            Spawn(trophy.m_prefab, 1, kill.Position);
                        }
                    }

                    break;
                case "Ullr":
                    // Ullr: a full-draw kill of an AnimalsVeg creature rolls its non-trophy drops
                    // once more, with each drop's own chance and amount range, scaled by level
                    // when the drop asks for it.
                    if (state.UllrFull && kill.Faction == Character.Faction.AnimalsVeg && prefab != null)
                    {
                        foreach (CharacterDrop.Drop drop in Drops(prefab))
                        {
                            if (drop.m_prefab == null || IsTrophy(drop.m_prefab) || UnityEngine.Random.value > drop.m_chance)
                            {
                                continue;
                            }

                            int amount = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
                            if (drop.m_levelMultiplier)
                            {
                                amount *= Mathf.Max(1, kill.Level);
                            }

                            if (amount > 0)
                            {
                                Spawn(drop.m_prefab, amount, kill.Position);
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The prefab's drop table, or an empty list when it has none.
        /// </summary>
        private static IEnumerable<CharacterDrop.Drop> Drops(GameObject prefab)
        {
            return prefab.GetComponent<CharacterDrop>()?.m_drops ?? new List<CharacterDrop.Drop>();
        }

        private static bool IsTrophy(GameObject item)
        {
            if (item == null)
            {
                return false;
            }

            ItemDrop drop = item.GetComponent<ItemDrop>();
            if ((object)drop == null)
            {
                return false;
            }

            return drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
        }

        private static string Gem(Vector3 position)
        {
            switch (Heightmap.FindBiome(position))
            {
                case Heightmap.Biome.Swamp:
                case Heightmap.Biome.Mountain:
                    return "AmberPearl";
                case Heightmap.Biome.Plains:
                case Heightmap.Biome.AshLands:
                case Heightmap.Biome.DeepNorth:
                case Heightmap.Biome.Mistlands:
                    return "Ruby";
                default:
                    return "Amber";
            }
        }

        private static int CoinCap(Vector3 position)
        {
            switch (Heightmap.FindBiome(position))
            {
                case Heightmap.Biome.BlackForest:
                    return 3;
                case Heightmap.Biome.Swamp:
                    return 4;
                case Heightmap.Biome.Mountain:
                    return 5;
                case Heightmap.Biome.Plains:
                    return 6;
                case Heightmap.Biome.Mistlands:
                    return 7;
                case Heightmap.Biome.AshLands:
                    return 8;
                case Heightmap.Biome.DeepNorth:
                    return 9;
                default:
                    return 2;
            }
        }

        private static void Spawn(string prefabName, int amount, Vector3 position)
        {
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            if (prefab != null)
            {
                Spawn(prefab, amount, position);
            }
        }

        /// <summary>
        /// Drops the item 0.6 m above position, with up to 0.3 m of random offset and a random yaw.
        /// Stack sizes above one are set on the spawned item.
        /// </summary>
        private static void Spawn(GameObject prefab, int amount, Vector3 position)
        {
            Vector3 at = position + Vector3.up * 0.6f + UnityEngine.Random.insideUnitSphere * 0.3f;
            ItemDrop item = UnityEngine.Object.Instantiate(prefab, at, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f)).GetComponent<ItemDrop>();
            if (item != null && amount > 1)
            {
                item.SetStack(amount);
            }
        }

        /// <summary>
        /// Main per-frame update. Scheduled hit effects run first, then Kvasir, movement and eitr
        /// orbs. It also expires Vargold stacks and drives the red glow light, created once under
        /// the player, with intensity from 0.72 at one stack up to 3.0 at twenty. Once more than 64
        /// targets are stored, it prunes those not hit for 60 s.
        /// </summary>
        public static void Tick()
        {
            Player player = Player.m_localPlayer;
            float now = Time.time;
            TickHitWords(now);
            TickKvasir(now);
            TickMovement(now);
            EitrOrb.Tick();
            if (_varg > 0 && now - _vargLast > VargDecay)
            {
                _varg = 0;
            }

            bool glow = player != null && _varg > 0 && Is(WordOf(player.GetCurrentWeapon()), "Vargold");
            if (glow && _aura == null)
            {
                GameObject light = new GameObject("RdY_AuraVargold");
                light.transform.SetParent(player.transform, false);
                light.transform.localPosition = Vector3.up * 1.1f;
                _aura = light.AddComponent<Light>();
                _aura.type = LightType.Point;
                _aura.color = new Color(1f, 0.12f, 0.08f);
                _aura.range = 3.5f;
                _aura.shadows = LightShadows.None;
            }

            if (_aura != null)
            {
                _aura.enabled = glow;
                if (glow)
                {
                    _aura.intensity = 0.6f + 2.4f * _varg / VargMaxStacks;
                }
            }

            if (Targets.Count > 64)
            {
                foreach (ZDOID id in Targets.Where(p => now - p.Value.LastHit > 60f).Select(p => p.Key).ToList())
                {
                    Targets.Remove(id);
                }
            }
        }

        public static Dictionary<string, string> TextsEn() => new Dictionary<string, string>
        {
            ["runas_se_stun"] = "Stunned",
            ["runas_se_freeze"] = "Frozen",
            ["runas_se_wound"] = "Open wound",
            ["runas_item_orb"] = "Eitr orb",
            ["runas_item_orb_desc"] = "Raw eitr released by a death. Absorbed on touch."
        };

        public static Dictionary<string, string> TextsPt() => new Dictionary<string, string>
        {
            ["runas_se_stun"] = "Atordoado",
            ["runas_se_freeze"] = "Congelado",
            ["runas_se_wound"] = "Ferida aberta",
            ["runas_item_orb"] = "Orbe de eitr",
            ["runas_item_orb_desc"] = "Eitr bruto liberado por uma morte. Absorvido ao tocar."
        };

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
        static class SecondaryPatch
        {
            /// <summary>
            /// Handles the local player's secondary attack for words in MiddleWords; returning
            /// false blocks the attack. It is blocked for Mjollnir while the hammer flies,
            /// LinguaLoki during its cooldown, Canto while spinning and blood staffs on cooldown,
            /// and Valkyrja and Lævateinn use the button for movement instead. Otherwise the
            /// weapon's secondary attack is replaced by the one from AbilityAttack, and __state
            /// records what to put back.
            /// </summary>
            static bool Prefix(Humanoid __instance, object[] __args, out Swap __state)
            {
                __state = default;
                if (__instance != Player.m_localPlayer || __args.Length < 2 || !(__args[1] is bool secondary) || !secondary)
                {
                    return true;
                }

                ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
                string word = WordOf(weapon);
                if (word == null || !MiddleWords.Contains(word))
                {
                    return true;
                }

                if (word == "Mjollnir" && _mjolFlying)
                {
                    return false;
                }

                if (word == "LinguaLoki" && Time.time < _lokiBack)
                {
                    return false;
                }

                if (word == "Valkyrja" || word == "Laevateinn")
                {
                    MiddleMovement((Player)__instance, word);
                    return false; // a palavra é liderança de movimento: o ataque médio não existe
                }

                if (word == "CantoGunnar" && _spinning)
                {
                    return false;
                }

                if (!BloodStaffMiddle((Player)__instance, word))
                {
                    return false;
                }

                Attack ability = AbilityAttack(weapon, word);
                if (ability == null)
                {
                    return true; // animação indisponível: ataque normal, nada se perde
                }

                __state = new Swap { Shared = weapon.m_shared, Original = weapon.m_shared.m_secondaryAttack, Word = word };
                weapon.m_shared.m_secondaryAttack = ability;
                return true;
            }

            /// <summary>
            /// When the attack starts, the new attack is remembered for TriggerPatch.
            /// </summary>
            static void Postfix(Humanoid __instance, bool __result, Swap __state)
            {
                if (__state.Shared == null)
                {
                    return;
                }

                if (__result)
                {
                    _special = __instance.m_currentAttack;
                    _specialWord = __state.Word;
                }
                else if (Plugin.Settings.LogsDetalhados.Value)
                {
                    Attack amount = __state.Shared.m_secondaryAttack;
                    Jotunn.Logger.LogInfo($"Habilidade {__state.Word} não começou: eitr {amount?.m_attackEitr:0.#}, vida {amount?.m_attackHealth:0.#} ({amount?.m_attackHealthPercentage:0.#}%), " +
                        $"vigor {amount?.m_attackStamina:0.#}, animação '{amount?.m_attackAnimation}'.");
                }
            }

            /// <summary>
            /// The finalizer puts the original secondary attack back even if StartAttack throws, so
            /// the ability attack is in place only during this call.
            /// </summary>
            static void Finalizer(Swap __state)
            {
                if (__state.Shared != null)
                {
                    __state.Shared.m_secondaryAttack = __state.Original;
                }
            }

            /// <summary>
            /// What SecondaryPatch replaced: the shared item data, its original secondary attack,
            /// and the word.
            /// </summary>
            private struct Swap
            {
                public ItemDrop.ItemData.SharedData Shared;
                public Attack Original;
                public string Word;
            }
        }

        [HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
        static class TriggerPatch
        {
            /// <summary>
            /// When the remembered ability attack triggers, _special is cleared first so the
            /// ability runs only once. Then the word's ability body runs for the local player.
            /// </summary>
            static void Postfix(Attack __instance)
            {
                if (__instance == null || __instance != _special)
                {
                    return;
                }

                _special = null;
                Player player = __instance.m_character as Player;
                ItemDrop.ItemData weapon = __instance.m_weapon;
                if (player == null || player != Player.m_localPlayer || weapon == null)
                {
                    return;
                }

                try
                {
                    switch (_specialWord)
                    {
                        case "Mjollnir": RunewordEffects.ThrowMjollnir(player, weapon); break;
                        case "LinguaLoki": RunewordEffects.ThrowKnives(player, weapon); break;
                        case "Hrungnir": RunewordEffects.Tremor(player); break;
                        case "Niflhel": RunewordEffects.SummonSkeletons(player); break;
                        case "Draugr": RunewordEffects.SpreadMist(player, weapon); break;
                        case "CantoGunnar": RunewordEffects.StartSpin(player, __instance); break;
                    }
                }
                catch (Exception error)
                {
                    Jotunn.Logger.LogWarning($"Habilidade {_specialWord}: {error.Message}");
                }
            }
        }

        /// <summary>
        /// A lança de Geirskogul não é consumida no arremesso: ela volta à mão.
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.ConsumeItem))]
        static class KeepSpearPatch
        {
            /// <summary>
            /// Skips ConsumeItem for the local player's Geirskogul attacks.
            /// </summary>
            static bool Prefix(Attack __instance)
            {
                return __instance.m_character != Player.m_localPlayer || !Is(WordOf(__instance.m_weapon), "Geirskogul");
            }
        }
    }
}
