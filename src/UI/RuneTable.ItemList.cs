/*
 * Builds and fills the altar's item picker: a scrollable column of every inventory item that
 * passes CanUseAltar, shown as cards grouped under collapsible main categories and, for utilities
 * only, collapsible sub-categories. ShowList and ShowInstall switch between this list and the
 * install view, and a card click goes through Choose, which loads the item into the install view
 * and may open the chisel. RefreshList destroys and rebuilds every row from the current inventory
 * each time it runs. Headers flip their key in the shared CollapsedCats set and then call the
 * rebuild, so open and closed state survives rebuilds. The English and Portuguese text tables for
 * these rows live here too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RunasDeYggdrasil.UI;

internal static partial class RuneTable
{
    // =========== ÁREA DE LISTA ===========
    private static void BuildListView()
    {
        // Sets up the layer once: a margin-inset area holding the pick-item label and a scroll
        // view below it, whose content is stored in _listGrid so that RefreshList, CategoryHeader
        // and SectionGrid can parent rows to it.
        _listView = Layer("Lista");

        RectTransform area = new GameObject("Area", typeof(RectTransform)).transform as RectTransform;
        area.SetParent(_listView, false);
        Place(area, Vector2.zero, Vector2.one, new Vector2(Margin, Margin), new Vector2(-Margin, Top));
        Label(area, Texts("runas_mesa_pick_item"), Vector2.zero, 600f);

        var scrollGo = new GameObject("Rolagem", typeof(RectTransform), typeof(RectMask2D), typeof(Image), typeof(ScrollRect));
        RectTransform scrollRt = scrollGo.transform as RectTransform;
        scrollRt.SetParent(area, false);
        Place(scrollRt, Vector2.zero, Vector2.one, Vector2.zero, new Vector2(0, -30f));
        // o viewport é pintado: é ele que captura o scroll
        Image atmo = scrollGo.GetComponent<Image>();
        atmo.sprite = RunasDeYggdrasil.Equipment.EquipmentPanel.RoundedSprite();
        atmo.type = Image.Type.Sliced;
        atmo.color = new Color(0, 0, 0, 0.18f); // névoa de fundo, sem chapa opaca
        var lGo = new GameObject("Itens", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        // The content is anchored to the top edge and stretched across, with its pivot on top, so
        // it grows downward from the top of the viewport as rows are added. A zero sizeDelta makes
        // its width equal to the viewport's.
        _listGrid = lGo.transform as RectTransform;
        _listGrid.SetParent(scrollRt, false);
        _listGrid.anchorMin = new Vector2(0, 1); _listGrid.anchorMax = new Vector2(1, 1);
        _listGrid.pivot = new Vector2(0.5f, 1);
        _listGrid.sizeDelta = Vector2.zero;
        var list = lGo.GetComponent<VerticalLayoutGroup>();
        list.padding = new RectOffset(14, 14, 10, 14);
        list.spacing = 6;
        // The list controls its children's sizes, so the header rows' LayoutElement min heights
        // and the grids' preferred heights decide the row heights. Each row is stretched to the
        // full width, but rows are not stretched to fill leftover height.
        list.childControlWidth = list.childControlHeight = true;
        list.childForceExpandWidth = true;
        list.childForceExpandHeight = false;
        // The content height becomes the sum of its rows. That gives the ScrollRect a content
        // taller than the viewport to scroll once the cards overflow.
        lGo.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        var scroll = scrollGo.GetComponent<ScrollRect>();
        scroll.content = _listGrid;
        // The painted scroll object is also the viewport, and its RectMask2D clips the cards.
        // Scrolling is vertical only and clamped at both ends.
        scroll.viewport = scrollRt;
        scroll.horizontal = false;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        SmoothScroll.Attach(scroll); // inércia na rolagem
    }

    /// <summary>
    /// Any open list or confirm is closed, the install view is hidden and the placement and preview
    /// state are cleared before the list is rebuilt. Each return to the list therefore shows the
    /// inventory as it is now, not as it was when the list was last built.
    /// </summary>
    private static void ShowList()
    {
        CloseList();
        CloseConfirm();
        _installView.gameObject.SetActive(false);
        _listView.gameObject.SetActive(true);
        ForgetPlacement();
        ClearPreview();
        SetPreviewActive(false);
        RefreshList();
    }

    /// <summary>
    /// The preview is switched on before RefreshItems receives the item, so the install view opens
    /// with the chosen item already loaded.
    /// </summary>
    private static void ShowInstall(ItemDrop.ItemData item)
    {
        CloseList();
        _listView.gameObject.SetActive(false);
        _installView.gameObject.SetActive(true);
        SetPreviewActive(true);
        RefreshItems(item);
    }

    // clique na lista: preview + catálogo. Sem slots de gravação ainda → cinzel direto
    private static void Choose(ItemDrop.ItemData item)
    {
        // A null click is ignored. If the install view is already open, the click goes to
        // SelectItem with a flag that is true only when the item differs from _item. Otherwise
        // ShowInstall opens the item.
        if (item == null) { return; }

        // no preview, pegar outro item é troca na hora
        if (_installView.gameObject.activeSelf) { SelectItem(item, item != _item); }
        else { ShowInstall(item); }

        // After the view has the item, the chisel opens straight away only on the Runes tab, and
        // only for an item with zero sockets that CanHoldRunes accepts.
        if (_itemTab == ItemTab.Runes && Sockets.SocketData.GetSocketCount(item) == 0 && CanHoldRunes(item)) { OpenChisel(item); }
    }

    // =========== LISTA COMO GRADE — só o que dá pra instalar, separado em setores ===========
    private static void RefreshList()
    {
        // Children are destroyed from last to first. Object.Destroy takes effect later in the
        // frame, so the new rows are appended after the old ones, which then disappear.
        for (int i = _listGrid.childCount - 1; i >= 0; i--) { Object.Destroy(_listGrid.GetChild(i).gameObject); }

        // Without a local player or inventory the list is empty and only the no-items message is
        // shown.
        Inventory inv = Player.m_localPlayer?.GetInventory();
        // Sort key: 0 for items HasFreeSocket accepts, 1 for items with no sockets, 2 for items
        // that have sockets but no free one, then by name. GroupBy keeps this order inside each
        // group. For example, within Armas a sword with one empty socket comes before an uncarved
        // axe, which comes before a bow whose sockets are all taken.
        List<ItemDrop.ItemData> items = inv == null ? new List<ItemDrop.ItemData>()
            : inv.GetAllItems().Where(CanUseAltar)
                .OrderBy(i => HasFreeSocket(i) ? 0 : Sockets.SocketData.GetSocketCount(i) == 0 ? 1 : 2) // ganchos livres → sem gravação → cheios; dentro do grupo, por nome
                .ThenBy(NameOf).ToList();
        // If no item qualifies, a single wrapped message becomes the list's only row.
        if (items.Count == 0)
        {
            // nada pra instalar dentro do inventário
            RunasDeYggdrasil.Equipment.EquipmentPanel.NewText(_listGrid, Texts("runas_mesa_no_items"), 15f, Muted, TMPro.TextAlignmentOptions.MidlineLeft, "Roboto.ttf").textWrappingMode = TMPro.TextWrappingModes.Normal;
            return;
        }

        // setor → subsetor → card
        foreach (var main in items.GroupBy(i => Category(i).Item1).OrderBy(g => g.Key))
        {
            // The enum name is both the collapse key and the text suffix. For example, Armas gives
            // the key "Armas" and the label token "runas_mesa_cat_Armas". Main groups are ordered
            // by the enum's underlying value.
            string mk = main.Key.ToString();
            bool open = !CollapsedCats.Contains(mk);
            CategoryHeader(mk, Texts("runas_mesa_cat_" + main.Key), open, false);
            // A collapsed main category keeps only its header. None of its sub-categories or cards
            // are built.
            if (!open) { continue; }
            foreach (var sub in main.GroupBy(i => Category(i).Item2).OrderBy(g => g.Key.Order))
            {
                // The grid is created before its header and indented 22 only when the sub-category
                // has a token. Sub-categories without a token get no header, and their grid sits
                // directly under the main header.
                RectTransform parent = SectionGrid(sub.Key.Token != null ? 22 : 0);
                if (sub.Key.Token != null)
                {
                    // Sub-category collapse keys join the main key and the token, for example
                    // "Utilitarios.runas_mesa_cat_rings", so the same token under another main
                    // category would toggle separately.
                    string sk = mk + "." + sub.Key.Token;
                    open = !CollapsedCats.Contains(sk);
                    CategoryHeader(sk, Texts(sub.Key.Token), open, true);
                    // The header was appended after the grid, so the grid is moved back to the end
                    // to sit under its header. When the sub-category is collapsed, the empty grid
                    // is destroyed instead.
                    parent.SetAsLastSibling();
                    if (!open) { Object.Destroy(parent.gameObject); continue; }
                }
                foreach (ItemDrop.ItemData item in sub) { ItemCard(item, parent); }
            }
        }
    }

    // categorias e subcategorias — subsetores só nos utilitários, nomeados por uso
    private static (MainCategory, SubCategory) Category(ItemDrop.ItemData item)
    {
        // The item-type switch decides shields, armor pieces and weapons first. Everything else is
        // a utility, tested as ring, then Shoulder, then belt, then bag, and the first match wins.
        // An item matching none of these lands in "other". The numbers 0 to 4 are the sub-category
        // order used by RefreshList.
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Shield: return (MainCategory.Escudos, new SubCategory(0, null));
            case ItemDrop.ItemData.ItemType.Helmet:
            case ItemDrop.ItemData.ItemType.Chest:
            case ItemDrop.ItemData.ItemType.Legs: return (MainCategory.Armaduras, new SubCategory(0, null));
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return (MainCategory.Armas, new SubCategory(0, null));
        }
        if (Items.Rings.IsRing(item)) { return (MainCategory.Utilitarios, new SubCategory(0, "runas_mesa_cat_rings")); }
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shoulder) { return (MainCategory.Utilitarios, new SubCategory(1, "runas_mesa_cat_capes")); } // Shoulder = capa
        if (Equipment.EquipSlots.IsBelt(item)) { return (MainCategory.Utilitarios, new SubCategory(2, "runas_mesa_cat_belts")); }
        if (Items.Bags.IsBag(item)) { return (MainCategory.Utilitarios, new SubCategory(3, "runas_mesa_cat_bags")); }
        return (MainCategory.Utilitarios, new SubCategory(4, "runas_mesa_cat_other"));
    }

    /// <summary>
    /// Main-category keys are "runas_mesa_cat_" plus the MainCategory name, as RefreshList builds
    /// them. The other keys are the sub-category tokens from Category. CategoryTextsPt has the same
    /// keys.
    /// </summary>
    public static Dictionary<string, string> CategoryTextsEn() => new Dictionary<string, string>()
    {
        ["runas_mesa_cat_Utilitarios"] = "Utilities",   ["runas_mesa_cat_Armas"] = "Weapons",   ["runas_mesa_cat_Escudos"] = "Shields",
        ["runas_mesa_cat_Armaduras"] = "Armor",
        ["runas_mesa_cat_rings"] = "Rings",   ["runas_mesa_cat_capes"] = "Capes", ["runas_mesa_cat_belts"] = "Belts", ["runas_mesa_cat_bags"] = "Bags",
        ["runas_mesa_cat_other"] = "Others"
    };

    public static Dictionary<string, string> CategoryTextsPt() => new Dictionary<string, string>()
    {
        ["runas_mesa_cat_Utilitarios"] = "Utilitários",   ["runas_mesa_cat_Armas"] = "Armas",   ["runas_mesa_cat_Escudos"] = "Escudos",
        ["runas_mesa_cat_Armaduras"] = "Armaduras",
        ["runas_mesa_cat_rings"] = "Anéis",   ["runas_mesa_cat_capes"] = "Capas", ["runas_mesa_cat_belts"] = "Cintos", ["runas_mesa_cat_bags"] = "Bolsas",
        ["runas_mesa_cat_other"] = "Outros"
    };

    /// <summary>
    /// Texts of the list, its cards and the chisel opened from them. Same keys in ListTextsPt;
    /// the _n buttons take the batch size as {0}.
    /// </summary>
    public static Dictionary<string, string> ListTextsEn() => new Dictionary<string, string>()
    {
        ["runas_mesa_all_items"] = "All items",   ["runas_mesa_pick_item"] = "Choose an item",
        ["runas_mesa_no_items"] = "Nothing in your inventory can go on the altar: it takes weapons, shields, armor and accessories.",
        ["runas_mesa_card_engrave"] = "carve with a chisel",
        ["runas_res_button_n"] = "Restore ×{0}",   ["runas_res_upgrade_n"] = "Combine ×{0}",
        ["runas_mesa_chisel_title"] = "Carve sockets into {0}",
        ["runas_mesa_chisel_pick"] = "Choose the chisel. It is spent on the carving, whatever the roll.",
        ["runas_mesa_chisel_range"] = "{0} to {1} sockets",
        ["runas_mesa_chisel_none"] = "You have no such chisel in your inventory."
    };

    /// <summary>
    /// These are the Portuguese counterparts of ListTextsEn with the same keys. The chisel range
    /// text takes the low and high socket counts as {0} and {1}.
    /// </summary>
    public static Dictionary<string, string> ListTextsPt() => new Dictionary<string, string>()
    {
        ["runas_mesa_all_items"] = "Todos os itens",   ["runas_mesa_pick_item"] = "Escolha um item",
        ["runas_mesa_no_items"] = "Nada no seu inventário pode ir ao altar: ele aceita armas, escudos, armaduras e acessórios.",
        ["runas_mesa_card_engrave"] = "entalhe com um cinzel",
        ["runas_res_button_n"] = "Restaurar ×{0}",   ["runas_res_upgrade_n"] = "Combinar ×{0}",
        ["runas_mesa_chisel_title"] = "Entalhar espaços em {0}",
        ["runas_mesa_chisel_pick"] = "Escolha o cinzel. Ele se gasta no entalhe, seja qual for o sorteio.",
        ["runas_mesa_chisel_range"] = "{0} a {1} espaços",
        ["runas_mesa_chisel_none"] = "Você não tem esse cinzel no inventário."
    };

    /// <summary>
    /// Builds one header row containing an arrow, a label and a gold rule. A click toggles the key
    /// and rebuilds the list, which also destroys this header.
    /// </summary>
    private static void CategoryHeader(string key, string label, bool open, bool sub = false,
        RectTransform content = null, Action rebuild = null)
    {
        GameObject go = new GameObject("Categoria", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement), typeof(HorizontalLayoutGroup));
        RectTransform rt = go.transform as RectTransform;
        // Callers may place a header elsewhere and pass their own rebuild; by default it goes into
        // the item list and rebuilds it.
        rt.SetParent(content != null ? content : _listGrid, false);
        // Sub-category headers are shorter and indented 24 instead of 4, with smaller, dimmer text
        // and a thinner, fainter rule.
        go.GetComponent<LayoutElement>().minHeight = sub ? 26f : 34f;
        // The fully transparent Image is kept because the Button needs a raycast target to receive
        // clicks.
        go.GetComponent<Image>().color = new Color(0, 0, 0, 0); // clicável sem pintar
        HorizontalLayoutGroup h = go.GetComponent<HorizontalLayoutGroup>();
        h.childAlignment = TextAnchor.MiddleLeft;
        h.spacing = 10;
        h.padding = new RectOffset(sub ? 24 : 4, 4, 0, 0);
        h.childControlWidth = true;
        h.childControlHeight = false;
        h.childForceExpandWidth = h.childForceExpandHeight = false;

        // triângulo: aponta pra baixo aberto, gira 90° fechado
        float t = sub ? 10f : 12f;
        GameObject coneGo = new GameObject("Seta", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        RectTransform cone = coneGo.transform as RectTransform;
        cone.SetParent(rt, false);
        cone.sizeDelta = new Vector2(t, t);
        // The arrow's rotation is 0 when the section is open and SlotBraid when it is closed.
        cone.localEulerAngles = new Vector3(0, 0, open ? 0f : SlotBraid);
        coneGo.GetComponent<LayoutElement>().preferredWidth = t;
        Image cim = coneGo.GetComponent<Image>();
        cim.sprite = CraftingList.TriangleSprite();
        cim.color = sub ? new Color(Gold.r, Gold.g, Gold.b, 0.75f) : Gold;
        cim.raycastTarget = false;

        TMPro.TMP_Text txt = RunasDeYggdrasil.Equipment.EquipmentPanel.NewText(rt, label, sub ? 16f : 20f, sub ? new Color(0.88f, 0.88f, 0.9f) : Color.white, TMPro.TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
        txt.rectTransform.sizeDelta = new Vector2(0, sub ? 24f : 30f);
        txt.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
        txt.raycastTarget = false;

        GameObject ruleGo = new GameObject("Linha", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        (ruleGo.transform as RectTransform).SetParent(rt, false);
        (ruleGo.transform as RectTransform).sizeDelta = new Vector2(0, sub ? 1f : 2f);
        // The rule takes all the width left after the arrow and the label, running to the right
        // edge of the row.
        ruleGo.GetComponent<LayoutElement>().flexibleWidth = 1f;
        Image rim = ruleGo.GetComponent<Image>();
        rim.color = sub ? new Color(Gold.r, Gold.g, Gold.b, 0.35f) : Gold;
        rim.raycastTarget = false;

        Button btn = go.GetComponent<Button>();
        btn.transition = Selectable.Transition.None;
        btn.onClick.AddListener(() =>
        {
            // Remove returns false when the key is absent, so the same click either opens a
            // collapsed section or collapses an open one.
            if (!CollapsedCats.Remove(key)) { CollapsedCats.Add(key); }
            (rebuild ?? RefreshList)();
        });
    }

    /// <summary>
    /// Each grid uses fixed 320×76 cells with a 12 gap and a left padding equal to the indent. It
    /// reports a preferred height from its cell count, which the vertical list uses for the grid's
    /// row.
    /// </summary>
    private static RectTransform SectionGrid(int indent)
    {
        GameObject go = new GameObject("Grade", typeof(RectTransform), typeof(GridLayoutGroup));
        RectTransform rt = go.transform as RectTransform;
        rt.SetParent(_listGrid, false);
        GridLayoutGroup g = go.GetComponent<GridLayoutGroup>();
        g.padding = new RectOffset(indent, 0, 4, 12);
        g.cellSize = new Vector2(320f, 76f);
        g.spacing = new Vector2(12f, 12f);
        g.childAlignment = TextAnchor.UpperLeft;
        return rt;
    }

    /// <summary>
    /// The Mask clips the gradient, border and children to the rounded card shape, and
    /// showMaskGraphic keeps the card background visible.
    /// </summary>
    private static void ItemCard(ItemDrop.ItemData item, RectTransform grid)
    {
        var btnGo = new GameObject("Item", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Mask));
        RectTransform rt = btnGo.transform as RectTransform;
        rt.SetParent(grid, false);
        Image card = btnGo.GetComponent<Image>();
        card.sprite = RunasDeYggdrasil.Equipment.EquipmentPanel.RoundedSprite();
        card.type = Image.Type.Sliced;
        card.pixelsPerUnitMultiplier = 2f;
        card.color = SlotGray();
        Runes.RunewordDefinition word = Items.GroundLooks.Word(item);
        bool magic = Items.GroundLooks.IsMagic(item);
        // borda e nome: roxo no sortilégio, azul no mágico
        Color? tint = word != null ? Items.GroundLooks.Purple : magic ? Items.GroundLooks.Blue : (Color?)null;
        // degradê: no mágico, a cor da runa quando houver
        Color? fill = word != null ? Items.GroundLooks.Purple : magic ? (Items.InventoryFrames.RuneTint(item) ?? Items.GroundLooks.Blue) : (Color?)null;
        // When there is a fill, the grey background is replaced by 15% black so the coloured
        // gradient shows over it.
        if (fill.HasValue) { card.color = new Color(0, 0, 0, 0.15f); }
        btnGo.GetComponent<Mask>().showMaskGraphic = true;
        if (fill.HasValue)
        {
            GameObject gradGo = new GameObject("Degrade", typeof(RectTransform), typeof(Image));
            RectTransform grad = gradGo.transform as RectTransform;
            grad.SetParent(rt, false);
            Stretch(grad, 0f);
            Image gimg = gradGo.GetComponent<Image>();
            gimg.sprite = CardGradient();
            gimg.color = fill.Value;
            gimg.raycastTarget = false;
        }
        // Tinted cards get an 85% alpha border in the tint colour, and plain cards get a faint
        // white one. HoverBorder receives the starting colour as Normal, to return to it after
        // hover.
        Image border = Outline(rt, tint.HasValue ? new Color(tint.Value.r, tint.Value.g, tint.Value.b, 0.85f) : new Color(1, 1, 1, 0.12f));
        HoverBorder hover = btnGo.AddComponent<HoverBorder>();
        hover.Border = border;
        hover.Normal = border.color;

        GameObject iconGo = new GameObject("Icone", typeof(RectTransform), typeof(Image));
        RectTransform iconRt = iconGo.transform as RectTransform;
        iconRt.SetParent(rt, false);
        iconRt.pivot = iconRt.anchorMax = iconRt.anchorMin = new Vector2(0f, 0.5f);
        // The icon is anchored to the card's left middle, BraidHeight in from the edge.
        iconRt.anchoredPosition = new Vector2(BraidHeight, 0f);
        iconRt.sizeDelta = new Vector2(56, 56);
        Image icon = iconGo.GetComponent<Image>();
        icon.sprite = item.GetIcon();
        icon.preserveAspect = true;
        icon.raycastTarget = false;

        // sortilégio: nome dele no lugar do da peça; melhorias somam "+N" em azul
        string label = word != null ? Texts(word.NameToken) : NameOf(item);
        int level = Items.Enhancements.TotalLevel(item);
        // The level is appended as rich text using ColorUtility's six-digit hex. Level 3 gives "
        // <color=#RRGGBB>+3</color>", where RRGGBB is the hex of EnhanceBlue. Level 0 adds
        // nothing.
        if (level > 0) { label += string.Format(" <color=#{0}>+{1}</color>", ColorUtility.ToHtmlStringRGB(EnhanceBlue), level); }
        TMPro.TMP_Text text = RunasDeYggdrasil.Equipment.EquipmentPanel.NewText(rt, label, 17f, tint ?? Color.white, TMPro.TextAlignmentOptions.BottomLeft, "Alegreya.ttf");
        // The name occupies the card's upper half and starts 76 from the left, to the right of the
        // icon. The socket diamonds use the lower half.
        Place(text.rectTransform, new Vector2(0f, 0.5f), new Vector2(1f, 1f), new Vector2(76f, 0f), new Vector2(-10f, -6f));
        text.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
        text.overflowMode = TMPro.TextOverflowModes.Ellipsis;
        NameShadow(text);

        // equipado: espaço pro selo logo depois do nome
        if (item.m_equipped)
        {
            // The name's right inset grows from 10 to 32 to leave room for the badge. The badge's
            // x is the name's measured width capped at 212, plus 6. A 150-wide name puts the badge
            // at 156, and a very long name puts it at 218.
            text.rectTransform.offsetMax = new Vector2(-32f, -6f);
            float nameWidth = Mathf.Min(text.GetPreferredValues(label).x, 212f);
            EquippedBadge(text.rectTransform, nameWidth + 6f);
        }
        CardSlots(rt, item);

        Button button = btnGo.GetComponent<Button>();
        button.transition = Selectable.Transition.None; // quem pinta é o HoverBorder
        // The lambda captures this card's item, so every card reports its own item to Choose.
        button.onClick.AddListener(() => Choose(item));
    }

    // cinza das casas do inventário do jogo, lido uma vez do slot dele; sem o slot, um cinza próximo
    private static Color SlotGray()
    {
        // After the game's colour has been read once, it is returned from the cache.
        if (_slotGray.HasValue) { return _slotGray.Value; }
        // The slot prefab is looked up only when the inventory GUI and its player grid both exist.
        // Otherwise the fallback grey below is used.
        GameObject slot = InventoryGui.instance != null && InventoryGui.instance.m_playerGrid != null ? InventoryGui.instance.m_playerGrid.m_elementPrefab : null;
        Image art = slot != null ? slot.GetComponent<Image>() : null;
        // Only the game's own colour is cached, so a card built before the inventory exists does
        // not fix the fallback for good.
        if (art == null) { return new Color(0.2f, 0.2f, 0.22f, 0.85f); }
        _slotGray = art.color;
        return _slotGray.Value;
    }

    // degradê branco da esquerda pra direita: a cor vem do Image, forte atrás do ícone e sumindo no nome
    private static Sprite CardGradient()
    {
        // The sprite is built once and shared by every card, each tinting it through its Image
        // colour.
        if (_cardGradient != null) { return _cardGradient; }
        Texture2D texture = new Texture2D(64, 4, TextureFormat.RGBA32, false);
        for (int x = 0; x < 64; x++)
        {
            // Alpha falls from 0.55 at the left edge to 0.05 at the right, eased so most of the
            // colour stays behind the icon.
            float t = (x + 0.5f) / 64f;
            // For example, the middle column x = 32 has t ≈ 0.508 and alpha ≈ 0.05 + 0.5 × 0.242 ≈
            // 0.17, while x = 0 has ≈ 0.54.
            float alpha = 0.05f + 0.5f * (1f - t) * (1f - t);
            for (int y = 0; y < 4; y++) { texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha)); }
        }
        // Clamp keeps the edge columns from wrapping into each other when the sprite is stretched
        // across a card.
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.Apply();
        _cardGradient = Sprite.Create(texture, new Rect(0, 0, 64, 4), new Vector2(0.5f, 0.5f), 100f);
        return _cardGradient;
    }

    // selo de equipado: quadradinho dourado com o visto, na linha do nome, x a partir da esquerda dele
    private static void EquippedBadge(RectTransform nameRect, float x)
    {
        // The badge is a gold rounded square of BadgeSize with a dark check mark over it. Neither
        // part takes raycasts, so clicks still reach the card button.
        GameObject go = new GameObject("Equipado", typeof(RectTransform), typeof(Image));
        RectTransform rt = go.transform as RectTransform;
        rt.SetParent(nameRect, false);
        // The name is bottom-aligned, so the badge sits on its bottom edge, raised 3px to the
        // middle of the text line.
        rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0f, 0f);
        rt.anchoredPosition = new Vector2(x, 3f);
        rt.sizeDelta = new Vector2(BadgeSize, BadgeSize);
        Image back = go.GetComponent<Image>();
        back.sprite = RunasDeYggdrasil.Equipment.EquipmentPanel.RoundedSprite();
        back.type = Image.Type.Sliced;
        back.pixelsPerUnitMultiplier = 3f;
        back.color = Gold;
        back.raycastTarget = false;

        GameObject markGo = new GameObject("Marca", typeof(RectTransform), typeof(Image));
        RectTransform mark = markGo.transform as RectTransform;
        mark.SetParent(rt, false);
        Stretch(mark, 2f);
        Image tick = markGo.GetComponent<Image>();
        tick.sprite = IconPainter.Check();
        tick.color = Dark;
        tick.raycastTarget = false;
    }

    // borda fina num filho esticado, por cima do fundo; quem pinta no hover é o HoverBorder
    private static Image Outline(RectTransform parent, Color color)
    {
        // The border Image is returned so ItemCard can hand it to HoverBorder.
        GameObject go = new GameObject("Borda", typeof(RectTransform), typeof(Image));
        RectTransform rt = go.transform as RectTransform;
        rt.SetParent(parent, false);
        Stretch(rt, 0f);
        Image border = go.GetComponent<Image>();
        border.sprite = InventoryButtons.OutlineSprite(2.5f);
        border.type = Image.Type.Sliced;
        border.pixelsPerUnitMultiplier = 2f;
        border.color = color;
        border.raycastTarget = false;
        return border;
    }

    // compartimentos de gravação — losangos abaixo do nome
    private static void CardSlots(RectTransform card, ItemDrop.ItemData item)
    {
        // A carved item shows its real socket count. An uncarved one previews the classifier's
        // maximum for its group. An Excluido group, or a count of 0, draws nothing.
        int cap = Sockets.SocketData.GetSocketCount(item);
        bool seal = cap > 0;
        if (!seal) { Sockets.SocketGroup group = Sockets.ItemClassifier.Classify(item); cap = group == Sockets.SocketGroup.Excluido ? 0 : Sockets.ItemClassifier.MaxSockets(group, item); }
        if (cap <= 0) { return; }

        RectTransform bloco = new GameObject("Espacos", typeof(RectTransform)).transform as RectTransform;
        bloco.SetParent(card, false);
        bloco.pivot = bloco.anchorMax = bloco.anchorMin = new Vector2(0f, 0.5f);
        // A square rotated into a diamond needs its diagonal, CardSlot × √2, as its footprint, and
        // step adds a 5 gap between diamonds. With cap = 3, width = 2 × step + pitch = 3 × pitch +
        // 10.
        const float pitch = CardSlot * 1.4142f, step = pitch + 5f; // diagonal da casa + 5px de vão
        float width = (cap - 1) * step + pitch;
        bloco.sizeDelta = new Vector2(width, pitch);
        // The row starts 78 from the left and 15 below the middle, under the name.
        bloco.anchoredPosition = new Vector2(78f, -15f);
        List<string> runes = Sockets.SocketData.GetRunes(item);
        for (int i = 0; i < cap; i++)
        {
            RectTransform slot = new GameObject("Espaco", typeof(RectTransform)).GetComponent<RectTransform>();
            slot.SetParent(bloco, false);
            slot.anchorMax = slot.anchorMin = new Vector2(0f, 0.5f);
            // Diamond i is centred at i × step + pitch / 2, so the first diamond's footprint
            // starts at the block's left edge.
            slot.anchoredPosition = new Vector2(i * step + pitch * 0.5f, 0f);
            slot.sizeDelta = new Vector2(CardSlot, CardSlot);
            slot.localRotation = Quaternion.Euler(0, 0, SquareIcon); // losango
            if (seal)
            {
                // Only real sockets get the dark backing. Previewed sockets are drawn as outlines
                // alone.
                Image backing = slot.gameObject.AddComponent<Image>();
                backing.sprite = RunasDeYggdrasil.Equipment.EquipmentPanel.RoundedSprite();
                backing.type = Image.Type.Sliced;
                backing.pixelsPerUnitMultiplier = 4;
                backing.color = new Color(0, 0, 0, 0.45f); // janelinha na névoa, sem casa cinza cheia
                backing.raycastTarget = false;
            }
            GameObject ringGo = new GameObject("Borda", typeof(RectTransform), typeof(Image));
            RectTransform ring = ringGo.transform as RectTransform;
            ring.SetParent(slot, false);
            Stretch(ring, 0f);
            Image frame = ringGo.GetComponent<Image>();
            frame.sprite = InventoryButtons.OutlineSprite(4f);
            frame.type = Image.Type.Sliced;
            frame.pixelsPerUnitMultiplier = 4;
            // sem gravação: cinza claro, quase opaco
            frame.color = seal ? new Color(1f, 1f, 1f, 0.22f) : new Color(0.82f, 0.82f, 0.85f, 0.85f);
            frame.raycastTarget = false;

            // ponto na casa ocupada
            if (seal)
            {
                // The rune list may be shorter than the socket count, and a missing or empty entry
                // leaves the socket blank. A "~" entry gets only a grey centre dot. Any other
                // entry gets an 85% alpha halo in the Occupied colour and a centre dot lightened
                // 35% toward white.
                string rune = i < runes.Count ? runes[i] : "";
                if (rune != "")
                {
                    bool Padronizada = rune == "~";
                    Color color = Padronizada ? new Color(0.45f, 0.45f, 0.48f) : Occupied;
                    if (!Padronizada) { Dot(slot, CardSlot - 1.5f, new Color(color.r, color.g, color.b, 0.85f), DiamondGlow()); } // halo no losango
                    Dot(slot, 4f, Color.Lerp(color, Color.white, Padronizada ? 0f : 0.35f), RunasDeYggdrasil.Equipment.EquipmentPanel.RoundedSprite());
                }
            }
        }

        // Only uncarved items get the engrave hint, placed 10 to the right of the diamonds on the
        // same line.
        if (seal) { return; }
        // sem gravação: dica de gravar ao lado dos losangos
        TMPro.TMP_Text cinzel = RunasDeYggdrasil.Equipment.EquipmentPanel.NewText(card, Texts("runas_mesa_card_engrave"), CardSlot, RunasDeYggdrasil.Items.GroundLooks.Blue, TMPro.TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
        cinzel.rectTransform.pivot = cinzel.rectTransform.anchorMax = cinzel.rectTransform.anchorMin = new Vector2(0f, 0.5f);
        cinzel.rectTransform.anchoredPosition = new Vector2(78f + width + 10f, -15f);
        cinzel.rectTransform.sizeDelta = new Vector2(180, 20);
        cinzel.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
        cinzel.raycastTarget = false;
    }
}
