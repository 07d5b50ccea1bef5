// What the combat tests share: runed items made as the altar makes them, verbs run in the world, and a clean world
// before and after each test.
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using UnityEngine;

namespace RunasDeYggdrasil.Tests
{
    public abstract class CombatTestBase
    {
        protected readonly World _world;
        private readonly List<System.Action> _restore = new List<System.Action>();
        private readonly HashSet<ItemDrop> _dropsBefore;

        protected CombatTestBase(WorldFixture fixture)
        {
            _world = fixture.World;
            Reset();
            _dropsBefore = new HashSet<ItemDrop>(ItemDrop.s_instances);
        }

        protected static Player Player => Player.m_localPlayer;

        /// <summary>Runs the input lines in the world; what they printed, in order.</summary>
        protected List<string> Run(params string[] lines) => lines.SelectMany(_world.Execute).ToList();

        /// <summary>Sets a mod option for this test; Reset puts the old value back.</summary>
        protected void Set<T>(BepInEx.Configuration.ConfigEntry<T> option, T value)
        {
            T old = option.Value;
            _restore.Add(() => option.Value = old);
            option.Value = value;
        }

        /// <summary>Gives a rune the same value at every tier for this test (as its row in runas.yaml would).</summary>
        protected void RuneValue(string id, float value)
        {
            RuneDefinition rune = RuneCatalog.Find(id);
            float[] old = rune.CustomValues;
            _restore.Add(() => rune.CustomValues = old);
            rune.CustomValues = new[] { value, value, value };
        }

        /// <summary>
        /// A new item of the prefab in the inventory, carved with a socket per rune and the runes struck in, in order,
        /// by the mod's own insertion (each rune a Superior one from the inventory; "Id:Tier" names another tier).
        /// </summary>
        protected ItemDrop.ItemData Runed(string prefab, params string[] runes)
        {
            Inventory inventory = Player.GetInventory();
            var before = new HashSet<ItemDrop.ItemData>(inventory.GetAllItems());
            Run("spawn " + prefab);
            ItemDrop.ItemData item = inventory.GetAllItems().Single(i => !before.Contains(i));
            SocketData.SetSocketCount(item, runes.Length);
            for (int i = 0; i < runes.Length; i++)
            {
                string[] parts = runes[i].Split(':');
                string rune = RuneCatalog.Find(parts[0]).PrefabName(parts.Length > 1 ? System.Enum.Parse<RuneTier>(parts[1]) : RuneTier.Superior);
                Run("spawn " + rune);
                ItemDrop.ItemData runeItem = inventory.GetAllItems().First(r => r.m_dropPrefab != null && r.m_dropPrefab.name == rune);
                var place = new RunePlacement { Pos = new Vector3(0f, 0.2f * i, 0f), Normal = Vector3.forward, Up = Vector3.up, Size = RunePlacement.DefaultSize };
                if (!RuneInsertion.Insert(inventory, item, runeItem, place, out _)) throw new System.InvalidOperationException(runes[i] + " did not go into " + prefab);
            }
            _world.TakeOutput();
            return item;
        }

        /// <summary>A creature of the prefab in front of the player, at the level (Reset takes it away).</summary>
        protected Character Spawn(string prefab, int level = 1, float distance = 1.2f)
        {
            Transform t = Player.transform;
            GameObject go = ZNetScene.instance.CreateObject(prefab, t.position + t.forward * distance, Quaternion.LookRotation(-t.forward));
            Character character = go.GetComponent<Character>();
            if (level > 1) character.SetLevel(level);
            return character;
        }

        /// <summary>A hit on the creature from the local player with the weapon's damage, through the game's Character.Damage.</summary>
        protected HitData HitWith(Character target, ItemDrop.ItemData weapon)
        {
            var hit = new HitData { m_point = target.GetCenterPoint(), m_dir = Player.transform.forward, m_damage = weapon.GetDamage(),
                m_skill = weapon.m_shared.m_skillType, m_pushForce = weapon.m_shared.m_attackForce, m_backstabBonus = weapon.m_shared.m_backstabBonus };
            hit.SetAttacker(Player);
            target.Damage(hit);
            return hit;
        }

        /// <summary>The texts shown in the world since the last call ("Type: text").</summary>
        protected static List<string> Shown()
        {
            var texts = DamageText.instance.m_shownTexts.ToList();
            DamageText.instance.m_shownTexts.Clear();
            return texts;
        }

        /// <summary>
        /// The player at the origin, whole, with nothing carried, worn or eaten; no creature or new item left in the world;
        /// the options and rune values as they were.
        /// </summary>
        protected void Reset()
        {
            foreach (System.Action restore in _restore) restore();
            _restore.Clear();
            foreach (Character c in Character.GetAllCharacters().ToArray())
                if (c != null && !c.IsPlayer()) ZNetScene.instance.Destroy(c.gameObject);
            if (_dropsBefore != null)
                foreach (ItemDrop drop in ItemDrop.s_instances.ToArray())
                    if (drop != null && !_dropsBefore.Contains(drop)) ZNetScene.instance.Destroy(drop.gameObject);
            Player player = Player;
            player.UnequipAllItems();
            player.GetInventory().RemoveAll();
            player.m_foods.Clear();
            player.UpdateFood(0f, true);
            player.GetSEMan().RemoveAllStatusEffects();
            player.SetHealth(player.GetMaxHealth());
            player.m_stamina = player.GetMaxStamina();
            player.m_staggerTimer = player.m_staggerDamage = 0f;
            player.SetMoveDir(Vector3.zero);
            player.transform.position = Vector3.zero;
            player.SetLookDir(Vector3.forward);
            EngineLoop.Run(0.1f);
            DamageText.instance.m_shownTexts.Clear();
            _world.TakeOutput();
        }
    }
}
