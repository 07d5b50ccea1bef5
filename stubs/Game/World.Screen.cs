// Stands in for the player's eyes, pointer and typing on the screen: the verbs inventory, tooltip, ui, click, type
// and menu, and quit. What is on screen is read from the active texts, buttons and pointer handlers, and the IMGUI pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class World
{
    /// <summary>Set by the verb quit: the program stops reading lines.</summary>
    public bool Quitting;

    /// <summary>The title screen's object (FejdStartup), under the GUI; active while the title screen is shown.</summary>
    public GameObject TitleScreen;

    private static readonly Regex RichText = new Regex("<[^<>]+>");

    private void RegisterScreenVerbs()
    {
        Verbs["inventory"] = args => ToggleInventory();
        Verbs["tooltip"] = args => Act(() => Tooltip(args));
        Verbs["ui"] = args => ShowScreen(null);
        Verbs["click"] = args => Act(() => Click(args));
        Verbs["menu"] = args => Act(() => Menu(args));
        Verbs["type"] = args => Act(() => Type(args));
        Verbs["quit"] = args => Quitting = true;
    }

    // ---- the inventory ----

    /// <summary>
    /// inventory: the inventory key (Tab) is pressed for a frame, which opens or closes the window (and a frame of
    /// it runs); then every item is listed.
    /// </summary>
    private void ToggleInventory()
    {
        Player player = LocalPlayer();
        Act(() =>
        {
            Input.Press(ZInput.GetButtonKey("Inventory"));
            EngineLoop.Frame();
            EngineLoop.Frame();
        });
        foreach (string line in InventoryLines(player.GetInventory())) Say("item " + line);
    }

    /// <summary>
    /// tooltip &lt;item&gt; [shift]: the item's tooltip as the game writes it (GetTooltip), then what appears on screen
    /// when the pointer goes over its slot in the open inventory (the shared tooltip, or the mod's own panel); with
    /// "shift", Shift is held meanwhile.
    /// </summary>
    private void Tooltip(string[] args)
    {
        bool shift = args.Length > 1 && Same(args[args.Length - 1], "shift");
        if (shift) args = args.Take(args.Length - 1).ToArray();
        ItemDrop.ItemData item = OwnItem(Name(args));
        if (shift) Input.Hold(KeyCode.LeftShift, true);
        foreach (string line in Localization.instance.Localize(item.GetTooltip()).Split('\n')) Say("tooltip: " + line);
        bool wasOpen = InventoryGui.IsVisible();
        if (!wasOpen) InventoryGui.instance.Show(null);
        try
        {
            EngineLoop.Frame();
            Dictionary<TMP_Text, string> before = Texts(null);
            if (Hover(item) == null)
            {
                Say("no slot on screen shows " + Name(args));
                return;
            }
            foreach (var pair in Texts(null))
                if (!before.TryGetValue(pair.Key, out string old) || old != pair.Value)
                    Say("hover " + PathOf(pair.Key.transform) + ": " + pair.Value);
            EventSystem.Exit();
        }
        finally
        {
            if (shift) Input.Hold(KeyCode.LeftShift, false);
            if (!wasOpen) InventoryGui.instance.Hide();
        }
    }

    /// <summary>The cells of the visible inventory grids and the items they show.</summary>
    private static IEnumerable<(InventoryElement Element, ItemDrop.ItemData Item, InventoryGrid Grid)> Slots()
    {
        foreach (InventoryGrid grid in UnityEngine.Object.FindObjectsOfType<InventoryGrid>())
        {
            if (grid.m_inventory == null) continue;
            foreach (InventoryElement element in grid.m_elements)
                if (element != null && element.gameObject.activeInHierarchy)
                    yield return (element, grid.m_inventory.GetItemAt(element.Position.x, element.Position.y), grid);
        }
    }

    /// <summary>
    /// Puts the pointer on the cell that shows the item and runs a frame; null when none does. A grid's cell is known
    /// by its place; another cell holding an item (the mod's equipment slots) by the tooltip it shows for the item.
    /// </summary>
    private static InventoryElement Hover(ItemDrop.ItemData item)
    {
        InventoryElement cell = Slots().FirstOrDefault(s => s.Item == item).Element;
        if (cell != null)
        {
            EventSystem.Enter(cell.gameObject);
            EngineLoop.Frame();
            return cell;
        }
        var inGrids = new HashSet<InventoryElement>(Slots().Select(s => s.Element));
        foreach (InventoryElement other in UnityEngine.Object.FindObjectsOfType<InventoryElement>())
        {
            if (inGrids.Contains(other) || other.m_icon == null || !other.m_icon.enabled || other.m_tooltip == null) continue;
            EventSystem.Enter(other.gameObject);
            EngineLoop.Frame();
            if (UITooltip.m_current == other.m_tooltip && other.m_tooltip.m_topic == item.m_shared.m_name) return other;
            EventSystem.Exit();
        }
        return null;
    }

    // ---- what is on screen ----

    /// <summary>The active texts with something to say (under <paramref name="root"/> when given), as shown.</summary>
    private static Dictionary<TMP_Text, string> Texts(Transform root)
    {
        var texts = new Dictionary<TMP_Text, string>();
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            if (text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text) && (root == null || text.transform.IsChildOf(root)))
                texts[text] = text.text.Replace("\n", " | ");
        return texts;
    }

    /// <summary>The object's path from its root, e.g. GUI/InventoryGui/root/Player/Name.</summary>
    private static string PathOf(Transform t)
    {
        var names = new List<string>();
        for (; t != null; t = t.parent) names.Insert(0, t.name);
        return string.Join("/", names);
    }

    /// <summary>
    /// What a clickable element says: its first text with something in it; else what shows up when the pointer goes
    /// over it (a tip, marked so); else its name.
    /// </summary>
    private static string Label(GameObject go)
    {
        TMP_Text text = go.GetComponentsInChildren<TMP_Text>().FirstOrDefault(t => t.isActiveAndEnabled && !string.IsNullOrWhiteSpace(t.text));
        if (text != null) return Plain(text.text);
        if (!s_tips.TryGetValue(go, out string tip))
        {
            Dictionary<TMP_Text, string> before = Texts(null);
            EventSystem.Enter(go);
            tip = Texts(null).Where(p => !before.TryGetValue(p.Key, out string old) || old != p.Value).Select(p => Plain(p.Value)).FirstOrDefault();
            EventSystem.Exit();
            s_tips[go] = tip;
        }
        return tip != null ? tip + " (tip)" : go.name;
    }

    // The tips read while listing or clicking: a line asks each element once.
    private static readonly Dictionary<GameObject, string> s_tips = new Dictionary<GameObject, string>();

    private static string Plain(string text) => RichText.Replace(text, "").Replace("\n", " | ").Trim();

    /// <summary>A label as the player names it (without the mark of a tip).</summary>
    private static bool Labelled(GameObject go, string text)
    {
        string label = Label(go);
        return Same(label, text) || label.EndsWith(" (tip)") && Same(label.Substring(0, label.Length - 6), text);
    }

    /// <summary>Active objects that take a click: buttons, toggles, and anything with a pointer click or press handler.</summary>
    private static List<GameObject> Clickables(Transform root)
    {
        var found = new List<GameObject>();
        foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (!b.isActiveAndEnabled || !(b is IPointerClickHandler || b is IPointerDownHandler)) continue;
            if (root != null && !b.transform.IsChildOf(root)) continue;
            if (!found.Contains(b.gameObject)) found.Add(b.gameObject);
        }
        return found;
    }

    private static string At(GameObject go)
    {
        Vector2 p = EventSystem.ScreenCentre(go);
        return "at (" + Mathf.RoundToInt(p.x) + ", " + Mathf.RoundToInt(p.y) + ")";
    }

    /// <summary>
    /// ui: the active texts with their paths, then the clickable elements by label with their screen places
    /// (inventory cells that hold an item by the item, with the marks drawn over cells), then what the last IMGUI pass
    /// drew.
    /// </summary>
    private void ShowScreen(Transform root)
    {
        s_tips.Clear();
        foreach (var pair in Texts(root).OrderBy(p => PathOf(p.Key.transform), StringComparer.Ordinal))
            Say("text " + PathOf(pair.Key.transform) + ": " + pair.Value);
        int emptyCells = 0;
        foreach (GameObject go in Clickables(root).OrderBy(g => PathOf(g.transform), StringComparer.Ordinal))
        {
            InventoryElement cell = go.GetComponent<InventoryElement>();
            InventoryGrid grid = cell != null ? go.GetComponentInParent<InventoryGrid>() : null;
            if (grid != null && grid.m_inventory != null)
            {
                ItemDrop.ItemData item = grid.m_inventory.GetItemAt(cell.Position.x, cell.Position.y);
                string marks = CellMarks(cell, item);
                if (item == null && marks.Length == 0) emptyCells++;
                else Say("slot " + (item != null ? ItemLine(item) : "(empty)") + marks + " in " + PathOf(grid.transform) + " " + At(go));
                continue;
            }
            Selectable selectable = go.GetComponent<Selectable>();
            string kind = go.GetComponent<Button>() != null ? "button" : "clickable";
            Say(kind + " \"" + Label(go) + "\" " + PathOf(go.transform) + " " + At(go)
                + (selectable != null && !selectable.IsInteractable() ? " (not interactable)" : ""));
        }
        if (emptyCells > 0) Say(emptyCells + " empty inventory cells");
        if (root != null) return;
        foreach (GUI.Drawing d in GUI.Drawn)
            Say("imgui " + d + (d.Rect.width > 0f ? " at (" + Mathf.RoundToInt(d.Rect.center.x) + ", " + Mathf.RoundToInt(d.Rect.center.y) + ")" : ""));
    }

    /// <summary>
    /// What a cell shows besides its item: the images drawn over it that are not the cell's own parts (by name, with
    /// their tint), a picture on its equipped image, an icon on a cell without an item, and the cell faded; e.g.
    /// " [RdY_Fav, faded to 22%]". Empty when none.
    /// </summary>
    private static string CellMarks(InventoryElement cell, ItemDrop.ItemData item)
    {
        var own = new HashSet<GameObject>(new Component[] { cell.m_icon, cell.m_equiped, cell.m_queued, cell.m_noteleport, cell.m_food,
            cell.m_durability, cell.m_amount, cell.m_quality, cell.m_binding }.Where(c => c != null).Select(c => c.gameObject));
        if (cell.m_selected != null) own.Add(cell.m_selected);
        var marks = new List<string>();
        foreach (Transform child in cell.transform)
            if (!own.Contains(child.gameObject) && child.gameObject.activeSelf && child.GetComponent<Image>() is Image image && image.enabled)
                marks.Add(child.name + (image.color != Color.white ? " #" + ColorUtility.ToHtmlStringRGB(image.color) : ""));
        if (cell.m_equiped != null && cell.m_equiped.enabled && cell.m_equiped.sprite != null) marks.Add("equipped frame");
        if (item == null && cell.m_icon != null && cell.m_icon.enabled && cell.m_icon.sprite != null)
            marks.Add("icon " + cell.m_icon.sprite.name + " at " + Mathf.RoundToInt(cell.m_icon.color.a * 100f) + "%");
        float alpha = cell.GetComponent<CanvasGroup>() is CanvasGroup group ? group.alpha : 1f;
        if (alpha < 1f) marks.Add("faded to " + Mathf.RoundToInt(alpha * 100f) + "%");
        return marks.Count > 0 ? " [" + string.Join(", ", marks) + "]" : "";
    }

    // ---- the pointer ----

    /// <summary>
    /// click [Shift+|Alt+|Ctrl+]&lt;text&gt; [right]: with those keys held, a left (or right) click at a screen point "x,y"; else on the element so labelled
    /// (by its text, or the tip it shows under the pointer), named or whose path ends so;
    /// else on the inventory slot of the item so named; else on the IMGUI button or toggle with that text; else on
    /// the element whose label has the text in it.
    /// </summary>
    private void Click(string[] args)
    {
        // Shift+, Alt+ or Ctrl+ before the text: those keys are held down over the click.
        var held = new List<KeyCode>();
        string[] mods = { "Shift+", "Alt+", "Ctrl+" };
        KeyCode[] keys = { KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.LeftControl };
        for (int i = 0; args.Length > 0 && i < mods.Length; i++)
        {
            if (!args[0].StartsWith(mods[i], StringComparison.OrdinalIgnoreCase)) continue;
            held.Add(keys[i]);
            string rest = args[0].Substring(mods[i].Length);
            args = rest.Length > 0 ? args.Skip(1).Prepend(rest).ToArray() : args.Skip(1).ToArray();
            i = -1;
        }
        if (held.Count == 0)
        {
            ClickOn(args);
            return;
        }
        foreach (KeyCode key in held) Input.Hold(key, true);
        EngineLoop.Frame();
        try { ClickOn(args); }
        finally
        {
            foreach (KeyCode key in held) Input.Hold(key, false);
        }
    }

    private void ClickOn(string[] args)
    {
        bool right = args.Length > 1 && Same(args[args.Length - 1], "right");
        string text = Name(right ? args.Take(args.Length - 1).ToArray() : args);
        var button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left;
        s_tips.Clear();
        string[] xy = text.Split(',');
        if (xy.Length == 2 && float.TryParse(xy[0], out float x) && float.TryParse(xy[1], out float y))
        {
            GameObject hit = EventSystem.ClickAt(new Vector2(x, y), button);
            if (hit == null) throw Fail("nothing on screen at " + text);
            Clicked(PathOf(hit.transform), right);
            return;
        }
        List<GameObject> clickables = Clickables(null).OrderBy(g => PathOf(g.transform), StringComparer.Ordinal).ToList();

        List<GameObject> named = clickables.Where(g => Labelled(g, text) || Same(g.name, text)
                                                       || PathOf(g.transform).EndsWith("/" + text, StringComparison.OrdinalIgnoreCase)).ToList();
        GameObject target = named.FirstOrDefault();
        string what = target != null ? "\"" + Label(target) + "\" " + PathOf(target.transform) : null;
        if (named.Count > 1) what += " (the first by path of " + named.Count + " so called; a path's end or x,y picks another)";
        ItemDrop.ItemData item = target == null && Player.m_localPlayer != null
            ? Player.m_localPlayer.GetInventory().GetAllItems().FirstOrDefault(i => Names(i, i.m_dropPrefab, text)) : null;
        InventoryElement cell = item != null ? Hover(item) : null;
        if (cell != null)
        {
            target = cell.gameObject;
            what = "slot of " + ItemLine(item) + " at " + PathOf(cell.transform);
        }
        else if (target == null)
        {
            var slot = Slots().FirstOrDefault(s => s.Item != null && Names(s.Item, s.Item.m_dropPrefab, text));
            if (slot.Element != null)
            {
                target = slot.Element.gameObject;
                what = "slot of " + ItemLine(slot.Item) + " at " + PathOf(slot.Element.transform);
            }
        }
        if (target == null && GUI.Drawn.Any(d => (d.Kind == "button" || d.Kind == "toggle") && Same(d.Text, text)))
        {
            if (right) throw Fail("IMGUI buttons take left clicks only");
            GUI.Click(GUI.Drawn.First(d => (d.Kind == "button" || d.Kind == "toggle") && Same(d.Text, text)).Text);
            EngineLoop.Frame();
            Say("clicked imgui \"" + text + "\"");
            return;
        }
        if (target == null)
        {
            // A text inside something clickable: the click goes to the text, and up to what handles it.
            TMP_Text shown = Texts(null).Keys.OrderBy(t => PathOf(t.transform), StringComparer.Ordinal)
                .FirstOrDefault(t => Same(Plain(t.text), text) && clickables.Any(g => t.transform.IsChildOf(g.transform)));
            if (shown != null)
            {
                target = shown.gameObject;
                what = "\"" + Plain(shown.text) + "\" " + PathOf(shown.transform);
            }
        }
        if (target == null)
        {
            target = clickables.FirstOrDefault(g => Label(g).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (target != null) what = "\"" + Label(target) + "\" " + PathOf(target.transform);
        }
        if (target == null) throw Fail("nothing on screen to click is called " + text);
        EventSystem.Click(target, button);
        Clicked(what, right);
    }

    /// <summary>Says what was clicked, runs the frame the click shows in, and says what the pointer now drags.</summary>
    private void Clicked(string what, bool right)
    {
        Say("clicked " + what + (right ? " (right)" : ""));
        EngineLoop.Frame();
        InventoryGui gui = InventoryGui.instance;
        if (gui != null && gui.m_dragItem != null) Say("dragging " + ItemLine(gui.m_dragItem) + " amount " + gui.m_dragAmount);
    }

    /// <summary>
    /// type &lt;text&gt;: the text field that has the keyboard (one clicked) gets the text typed after what it holds;
    /// Enter or Escape is then <c>key Return</c> or <c>key Escape</c>.
    /// </summary>
    private void Type(string[] args)
    {
        TMP_InputField field = UnityEngine.Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault(f => f.isFocused)
                               ?? throw Fail("no text field has the keyboard (click one first)");
        field.text += string.Join(" ", args);
        Say("typed into " + PathOf(field.transform) + ": " + field.text);
        EngineLoop.Frame();
    }

    // ---- the title screen ----

    /// <summary>
    /// menu: the title screen comes up (its object wakes, or FejdStartup.SetupGui runs again) and what it shows is
    /// listed; "menu close" takes it away.
    /// </summary>
    private void Menu(string[] args)
    {
        if (args.Length > 0 && Same(args[0], "close"))
        {
            TitleScreen.SetActive(false);
            Say("title screen closed");
            return;
        }
        bool woken = FejdStartup.instance != null;
        TitleScreen.SetActive(true);
        if (woken) FejdStartup.instance.SetupGui();
        EngineLoop.Frame();
        Say("title screen");
        ShowScreen(TitleScreen.transform);
    }
}
