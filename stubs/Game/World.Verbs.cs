// Stands in for the player's hands: the verbs on items, creatures and pieces (spawn, equip, use, drop, craft,
// place, interact, hit, kill, hurt, die, key, wait). Each does what the player's action does in the game, through
// the game stand-in's own methods, and says what changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class World
{
    /// <summary>A verb that cannot be done as asked: its one-line message is said and the loop goes on.</summary>
    public sealed class VerbError : Exception
    {
        public VerbError(string message) : base(message)
        {
        }
    }

    private static VerbError Fail(string message) => new VerbError(message);

    private void RegisterVerbs()
    {
        Verbs["spawn"] = args => Act(() => Spawn(args));
        Verbs["equip"] = args => Act(() => Equip(args, true));
        Verbs["unequip"] = args => Act(() => Equip(args, false));
        Verbs["use"] = args => Act(() => LocalPlayer().UseItem(null, OwnItem(Name(args)), false));
        Verbs["drop"] = args => Act(() => Drop(args));
        Verbs["craft"] = args => Act(() => Craft(args));
        Verbs["place"] = args => Act(() => Place(args));
        Verbs["interact"] = args => Act(() => Interact(args));
        Verbs["hit"] = args => Act(() => Hit(args));
        Verbs["kill"] = args => Act(() => Kill(args));
        Verbs["hurt"] = args => Act(() => Hurt(args));
        Verbs["die"] = args => Die();
        Verbs["key"] = args => Act(() => Key(args));
        Verbs["wait"] = args => Act(() => EngineLoop.Run(args.Length > 0 ? Float(args[0]) : 1f));
        RegisterScreenVerbs();
        RegisterSurroundingsVerbs();
    }

    // ---- words ----

    /// <summary>The words as one name (names may have spaces).</summary>
    private static string Name(string[] args)
    {
        if (args.Length == 0) throw Fail("a name is missing");
        return string.Join(" ", args);
    }

    /// <summary>Splits off up to <paramref name="most"/> numbers at the end of the words; the rest is the name.</summary>
    private static string Name(string[] args, int most, out List<float> numbers)
    {
        numbers = new List<float>();
        int end = args.Length;
        while (end > 1 && numbers.Count < most && float.TryParse(args[end - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float n))
        {
            numbers.Insert(0, n);
            end--;
        }
        return Name(args.Take(end).ToArray());
    }

    private static float Float(string word)
    {
        if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) throw Fail("not a number: " + word);
        return value;
    }

    private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether an item is the one named: by prefab name, $token or shown name.</summary>
    private static bool Names(ItemDrop.ItemData item, GameObject prefab, string name)
    {
        return prefab != null && Same(prefab.name, name) || Same(item.m_shared.m_name, name) || Same(item.m_shared.m_name, "$" + name)
               || Same(Localization.instance.Localize(item.m_shared.m_name), name);
    }

    // ---- finding ----

    private static Player LocalPlayer()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead()) throw Fail("no living player");
        return player;
    }

    /// <summary>The item prefab of ObjectDB so named (prefab name first), or null.</summary>
    private static GameObject ItemPrefab(string name)
    {
        List<GameObject> items = ObjectDB.instance.m_items.Where(p => p != null && p.GetComponent<ItemDrop>() != null).ToList();
        return items.FirstOrDefault(p => Same(p.name, name))
               ?? items.FirstOrDefault(p => Names(p.GetComponent<ItemDrop>().m_itemData, null, name));
    }

    /// <summary>The stack of the player's inventory so named (an equipped one first), or an error.</summary>
    private static ItemDrop.ItemData OwnItem(string name)
    {
        List<ItemDrop.ItemData> items = LocalPlayer().GetInventory().GetAllItems()
            .Where(i => Names(i, i.m_dropPrefab, name)).OrderByDescending(i => i.m_equipped)
            .ThenBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).ToList();
        if (items.Count > 0) return items[0];
        throw Fail(ItemPrefab(name) != null ? "not in the inventory: " + name : "unknown item: " + name);
    }

    /// <summary>The scene's prefab so named (any case), or null.</summary>
    private static GameObject ScenePrefab(string name)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(name);
        if (prefab != null) return prefab;
        return ZNetScene.instance.m_prefabs.Concat(ZNetScene.instance.m_namedPrefabs.Values)
            .FirstOrDefault(p => p != null && Same(p.name, name));
    }

    /// <summary>The live objects made from the prefab so named, nearest to the player first.</summary>
    private static List<GameObject> Instances(string name, Func<GameObject, bool> which = null)
    {
        Vector3 from = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero;
        return ZNetScene.instance.m_instances.Values
            .Where(v => v != null && v.gameObject.activeInHierarchy && Same(Utils.GetPrefabName(v.gameObject), name))
            .Select(v => v.gameObject)
            .Where(go => (which == null || which(go)) && (go.GetComponent<Character>() == null || !go.GetComponent<Character>().IsDead()))
            .OrderBy(go => Vector3.Distance(go.transform.position, from)).ToList();
    }

    /// <summary>A place in front of the player, <paramref name="side"/> metres to its right.</summary>
    private static Vector3 InFront(float distance, float side = 0f)
    {
        Transform t = LocalPlayer().transform;
        return t.position + t.forward * distance + t.right * side;
    }

    /// <summary>Makes a live object of the prefab in front of the player (a creature at the level); says so.</summary>
    private GameObject Create(GameObject prefab, Vector3 place, int level)
    {
        Transform t = LocalPlayer().transform;
        GameObject go = ZNetScene.instance.CreateObject(prefab.name, place, Quaternion.LookRotation(-t.forward));
        Character character = go.GetComponent<Character>();
        if (character != null && level > 1) character.SetLevel(level);
        Say("spawned " + prefab.name + (character != null ? " level " + character.GetLevel() : "") + " at " + Place(place));
        return go;
    }

    /// <summary>The nearest live object of the prefab (of the level, when one is given), else a new one near the player.</summary>
    private GameObject NearestOrNew(string name, int level = 0)
    {
        GameObject found = Instances(name, go => level <= 0 || go.GetComponent<Character>()?.GetLevel() == level).FirstOrDefault();
        if (found != null) return found;
        GameObject prefab = ScenePrefab(name) ?? throw Fail("unknown object: " + name);
        if (prefab.GetComponent<ItemDrop>() != null) throw Fail("no " + name + " on the ground");
        return Create(prefab, InFront(prefab.GetComponent<Character>() != null ? 1.2f : 2f), Math.Max(1, level));
    }

    /// <summary>The player goes up to the object (when farther than <paramref name="reach"/>) and turns to it.</summary>
    private static void Approach(Player player, GameObject target, float reach)
    {
        Vector3 to = target.transform.position - player.transform.position;
        to.y = 0f;
        if (to.magnitude > reach)
        {
            player.transform.position = target.transform.position - to.normalized * (reach * 0.8f);
            to = target.transform.position - player.transform.position;
            to.y = 0f;
        }
        player.SetLookDir(to);
    }

    // ---- items ----

    /// <summary>
    /// spawn &lt;prefab&gt; [amount] [quality]: an item into the inventory (amount and quality); a creature or piece
    /// in front of the player (amount of them, the third word a creature's level).
    /// </summary>
    private void Spawn(string[] args)
    {
        string name = Name(args, 2, out List<float> n);
        int amount = n.Count > 0 ? Math.Max(1, (int)n[0]) : 1;
        int quality = n.Count > 1 ? Math.Max(1, (int)n[1]) : 1;
        Player player = LocalPlayer();
        GameObject item = ItemPrefab(name);
        if (item != null)
        {
            ItemDrop.ItemData data = item.GetComponent<ItemDrop>().m_itemData.Clone();
            data.m_dropPrefab = item;
            data.m_stack = amount;
            data.m_quality = quality;
            data.m_durability = data.GetMaxDurability(quality);
            data.m_worldLevel = Game.m_worldLevel;
            if (!player.GetInventory().AddItem(data)) throw Fail("no room in the inventory for " + amount + " " + item.name);
            return;
        }
        GameObject prefab = ScenePrefab(name) ?? throw Fail("unknown prefab: " + name);
        float distance = prefab.GetComponent<Character>() != null ? 1.2f : 2f;
        for (int i = 0; i < amount; i++) Create(prefab, InFront(distance, (i - (amount - 1) / 2f) * 1.5f), quality);
    }

    /// <summary>equip/unequip &lt;item&gt;: the player uses the item from the inventory (as a right click on it does).</summary>
    private void Equip(string[] args, bool on)
    {
        Player player = LocalPlayer();
        ItemDrop.ItemData item = OwnItem(Name(args));
        if (!item.IsEquipable() && on) throw Fail("cannot be equipped: " + Name(args));
        if (player.IsItemEquiped(item) == on)
        {
            Say(Name(args) + (on ? " is already equipped" : " is not equipped"));
            return;
        }
        player.UseItem(player.GetInventory(), item, true);
        if (player.IsItemEquiped(item) != on) Say(Name(args) + (on ? " was not equipped" : " was not unequipped"));
    }

    /// <summary>drop &lt;item&gt; [amount]: the player drops the stack (or that many) in front of itself.</summary>
    private void Drop(string[] args)
    {
        string name = Name(args, 1, out List<float> n);
        Player player = LocalPlayer();
        ItemDrop.ItemData item = OwnItem(name);
        if (!player.DropItem(player.GetInventory(), item, n.Count > 0 ? (int)n[0] : item.m_stack)) Say(name + " was not dropped");
    }

    /// <summary>
    /// craft &lt;item&gt; [upgrade]: with the crafting window open (opened if need be), on the craft tab (or the
    /// upgrade tab, for the player's item so named) the recipe's row is clicked and the craft button pressed; the
    /// frames of the craft run, so InventoryGui.DoCrafting makes it.
    /// </summary>
    private void Craft(string[] args)
    {
        bool upgrade = args.Length > 1 && Same(args[args.Length - 1], "upgrade");
        string name = Name(upgrade ? args.Take(args.Length - 1).ToArray() : args);
        Player player = LocalPlayer();
        InventoryGui gui = InventoryGui.instance;
        bool wasOpen = InventoryGui.IsVisible();
        bool wasUpgradeTab = gui.InUpgradeTab();
        if (!wasOpen) gui.Show(null);
        try
        {
            if (upgrade != gui.InUpgradeTab()) EventSystem.Click((upgrade ? gui.m_tabUpgrade : gui.m_tabCraft).gameObject);
            gui.UpdateCraftingPanel();
            InventoryGui.RecipeDataPair row = gui.m_availableRecipes.FirstOrDefault(r =>
                upgrade ? r.ItemData != null && Names(r.ItemData, r.ItemData.m_dropPrefab, name)
                    : r.ItemData == null && Names(r.Recipe.m_item.m_itemData, r.Recipe.m_item.gameObject, name));
            if (row.Recipe == null)
            {
                Recipe recipe = ObjectDB.instance.m_recipes.FirstOrDefault(r => r != null && r.m_item != null && Names(r.m_item.m_itemData, r.m_item.gameObject, name));
                if (recipe == null) throw Fail("no recipe makes " + name);
                if (upgrade) throw Fail("no " + name + " to upgrade here (it must be in the inventory, below its top quality, at its station)");
                CraftingStation station = player.GetCurrentCraftingStation();
                throw Fail(name + " is made at " + (recipe.m_craftingStation != null ? recipe.m_craftingStation.name : "no station")
                           + "; the player works at " + (station != null ? Utils.GetPrefabName(station.gameObject) : "none") + " (interact with the station first)");
            }
            EventSystem.Click(row.InterfaceElement);
            EventSystem.Click(gui.m_craftButton.gameObject);
            if (gui.m_craftTimer < 0f)
            {
                Say("the craft did not start" + (gui.m_craftButton.IsInteractable() ? "" : " (the craft button is greyed: requirements missing)"));
                return;
            }
            for (float t = 0f; gui.m_craftTimer >= 0f && t < gui.m_craftDuration + 1f; t += 0.02f) EngineLoop.Frame();
        }
        finally
        {
            if (wasUpgradeTab != gui.InUpgradeTab()) EventSystem.Click((wasUpgradeTab ? gui.m_tabUpgrade : gui.m_tabCraft).gameObject);
            if (!wasOpen) gui.Hide();
        }
    }

    // ---- the world ----

    /// <summary>
    /// place &lt;piece&gt;: the build tool holding the piece is equipped, the piece selected, and placed where its
    /// ghost stands in front of the player (Player.TryPlacePiece).
    /// </summary>
    private void Place(string[] args)
    {
        string name = Name(args);
        Player player = LocalPlayer();
        Piece piece = null;
        ItemDrop.ItemData tool = player.GetInventory().GetAllItems()
            .Where(i => i.m_shared.m_buildPieces != null).OrderByDescending(i => i.m_equipped)
            .FirstOrDefault(i => (piece = PieceOf(i.m_shared.m_buildPieces, name)) != null);
        if (tool == null)
            throw Fail(ScenePrefab(name)?.GetComponent<Piece>() != null ? "no build tool with " + name + " in the inventory" : "unknown piece: " + name);
        if (!player.IsItemEquiped(tool)) player.UseItem(player.GetInventory(), tool, true);
        if (!player.InPlaceMode()) throw Fail("the build tool is not in hand");
        player.SetSelectedPiece(piece);
        var before = new HashSet<ZNetView>(ZNetScene.instance.m_instances.Values);
        if (!player.TryPlacePiece(piece))
        {
            Say(name + " was not placed");
            return;
        }
        foreach (ZNetView view in ZNetScene.instance.m_instances.Values.Where(v => v != null && !before.Contains(v)))
            Say("placed " + Utils.GetPrefabName(view.gameObject) + " at " + Place(view.transform.position));
    }

    private static Piece PieceOf(PieceTable table, string name)
    {
        foreach (GameObject p in table.m_pieces)
        {
            Piece piece = p != null ? p.GetComponent<Piece>() : null;
            if (piece != null && (Same(p.name, name) || Same(piece.m_name, name) || Same(Localization.instance.Localize(piece.m_name), name)))
                return piece;
        }
        return null;
    }

    /// <summary>
    /// interact &lt;object&gt; [hold-seconds]: the player goes to the nearest such object (one is made when there is
    /// none), looks at it, and presses the Use key (E), or holds it that many seconds.
    /// </summary>
    private void Interact(string[] args)
    {
        string name = Name(args, 1, out List<float> n);
        Player player = LocalPlayer();
        GameObject target = NearestOrNew(name);
        Approach(player, target, 2f);
        player.m_hovering = target;
        Hoverable hover = target.GetComponentInParent<Hoverable>();
        if (hover != null) Say("hover: " + Localization.instance.Localize(hover.GetHoverText()).Replace("\n", " | "));
        KeyCode use = ZInput.GetButtonKey("Use");
        float last = player.m_lastHoverInteractTime;
        if (n.Count == 0)
        {
            Input.Press(use);
            EngineLoop.Frame();
        }
        else
        {
            Input.Hold(use, true);
            try { EngineLoop.Run(n[0]); }
            finally { Input.Hold(use, false); }
            EngineLoop.Frame();
        }
        if (player.m_lastHoverInteractTime == last)
            Say("no interaction" + (player.GetComponent<PlayerController>()?.TakeInput() == false ? " (the player takes no keys now)" : ""));
    }

    /// <summary>
    /// hit &lt;creature|piece&gt; [secondary]: the player goes up to the nearest such creature or piece (one is made
    /// when there is none), faces it and presses the attack key (the secondary one when asked); the attack's frames run.
    /// </summary>
    private void Hit(string[] args)
    {
        bool secondary = args.Length > 1 && Same(args[args.Length - 1], "secondary");
        string name = Name(secondary ? args.Take(args.Length - 1).ToArray() : args);
        Player player = LocalPlayer();
        ItemDrop.ItemData weapon = player.GetCurrentWeapon();
        if (weapon == null) throw Fail("no weapon in hand");
        GameObject go = NearestOrNew(name);
        Character target = go.GetComponent<Character>();
        WearNTear piece = go.GetComponent<WearNTear>();
        bool isPiece = target == null;
        if (isPiece && piece == null) throw Fail(name + " is not a creature or a piece");
        Approach(player, go, 1.5f);
        float health = target != null ? target.GetHealth() : piece.GetHealth();
        Input.Press(ZInput.GetButtonKey(secondary ? "SecondaryAttack" : "Attack"));
        EngineLoop.Frame();
        if (!player.InAttack())
        {
            Say("no attack started" + (player.GetComponent<PlayerController>()?.TakeInput() == false ? " (the player takes no keys now)" : ""));
            return;
        }
        Say("attack with " + (weapon.m_dropPrefab != null ? weapon.m_dropPrefab.name : weapon.m_shared.m_name) + (secondary ? " (secondary)" : ""));
        for (float t = 0f; player.InAttack() && t < 3f; t += 0.02f) EngineLoop.Frame();
        if (isPiece)
        {
            Say(name + " health " + Number(health) + " -> " + Number(piece != null ? piece.GetHealth() : 0f) + (piece == null ? " (destroyed)" : ""));
            return;
        }
        Say(name + " health " + Number(health) + " -> " + Number(target != null ? target.GetHealth() : 0f) + (target == null || target.IsDead() ? " (dead)" : ""));
    }

    /// <summary>
    /// kill &lt;creature&gt; [stars]: the nearest such creature of that level (one is made when there is none) takes a
    /// lethal hit from the player; it dies with its drop list, and the player walks over the drops.
    /// </summary>
    private void Kill(string[] args)
    {
        string name = Name(args, 1, out List<float> n);
        Player player = LocalPlayer();
        int level = n.Count > 0 ? (int)n[0] + 1 : 0;
        Character target = NearestOrNew(name, level).GetComponent<Character>() ?? throw Fail(name + " is not a creature");
        Approach(player, target.gameObject, 1.5f);
        var before = new HashSet<ZNetView>(ZNetScene.instance.m_instances.Values);
        var hit = new HitData { m_point = target.GetCenterPoint(), m_dir = (target.transform.position - player.transform.position).normalized };
        hit.m_damage.m_damage = target.GetMaxHealth() * 10f + 1000f;
        hit.SetAttacker(player);
        target.Damage(hit);
        if (!target.IsDead())
        {
            Say(name + " did not die (health " + Number(target.GetHealth()) + ")");
            return;
        }
        var drops = ZNetScene.instance.m_instances.Values.Where(v => v != null && !before.Contains(v)).ToList();
        Say(name + " level " + target.GetLevel() + " died; drops: " + (drops.Count == 0 ? "none" : string.Join(", ", drops.Select(v =>
            Utils.GetPrefabName(v.gameObject) + (v.GetComponent<ItemDrop>() != null ? " x" + v.GetComponent<ItemDrop>().m_itemData.m_stack : "")))));
        EngineLoop.Run(0.6f);
    }

    /// <summary>hurt &lt;amount&gt; [damage-type]: the player takes a hit of that damage type (blunt when none is named).</summary>
    private void Hurt(string[] args)
    {
        if (args.Length == 0) throw Fail("an amount is missing");
        float amount = Float(args[0]);
        string type = args.Length > 1 ? args[1].ToLowerInvariant() : "blunt";
        var field = typeof(HitData.DamageTypes).GetField("m_" + type) ?? throw Fail("unknown damage type: " + type
            + " (damage, blunt, slash, pierce, chop, pickaxe, fire, frost, lightning, poison, spirit)");
        Player player = LocalPlayer();
        var hit = new HitData { m_point = player.GetCenterPoint(), m_dir = -player.transform.forward };
        object damage = hit.m_damage;
        field.SetValue(damage, amount);
        hit.m_damage = (HitData.DamageTypes)damage;
        player.Damage(hit);
    }

    /// <summary>die: the player takes a lethal hit (its grave is made), then respawns.</summary>
    private void Die()
    {
        Player player = LocalPlayer();
        var before = new HashSet<ZNetView>(ZNetScene.instance.m_instances.Values);
        Act(() =>
        {
            var hit = new HitData { m_point = player.GetCenterPoint() };
            hit.m_damage.m_damage = player.GetMaxHealth() * 10f + 1000f;
            player.Damage(hit);
            if (player.IsDead()) EngineLoop.Run(1f); // the world goes on a moment (open windows close) before the respawn
        });
        foreach (ZNetView view in ZNetScene.instance.m_instances.Values.Where(v => v != null && !before.Contains(v)))
        {
            Container grave = view.GetComponent<Container>();
            Say("grave " + Utils.GetPrefabName(view.gameObject) + " at " + Place(view.transform.position));
            if (grave != null)
                foreach (string line in InventoryLines(grave.GetInventory())) Say("grave + " + line);
        }
        if (!player.IsDead()) return;
        Respawn();
        Say("respawned: health " + Number(Player.GetHealth()) + "/" + Number(Player.GetMaxHealth()));
    }

    // ---- keys and time ----

    /// <summary>
    /// key &lt;Key[+Key]&gt;: the keys (KeyCode names, digits, Alt, Shift, Ctrl, or the game's button names such as
    /// Use) are held for one frame.
    /// </summary>
    private void Key(string[] args)
    {
        var keys = new List<KeyCode>();
        foreach (string word in Name(args).Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            keys.Add(KeyOf(word));
        Input.Press(keys.ToArray());
        EngineLoop.Frame();
    }

    private static KeyCode KeyOf(string word)
    {
        if (word.Length == 1 && char.IsDigit(word[0])) return KeyCode.Alpha0 + (word[0] - '0');
        if (Same(word, "Alt")) return KeyCode.LeftAlt;
        if (Same(word, "Shift")) return KeyCode.LeftShift;
        if (Same(word, "Ctrl") || Same(word, "Control")) return KeyCode.LeftControl;
        if (Enum.TryParse(word, true, out KeyCode key) && !int.TryParse(word, out _)) return key;
        string button = ZInput.m_buttons.Keys.FirstOrDefault(b => Same(b, word));
        if (button != null && ZInput.m_buttons[button] != KeyCode.None) return ZInput.m_buttons[button];
        throw Fail("unknown key: " + word);
    }
}
