// Stands in for the game's BuildUi: the build menu (category tabs, a search field, usage-tag filters, a button per
// piece of the player's build table), with its BuildUiTagButton and BuildUiPieceButton parts.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class BuildUi : MonoBehaviour
{
    private static BuildUi m_instance;

    public static BuildUi instance => m_instance;

    public GameObject m_root;
    public RectTransform m_tabContainer;
    public RectTransform m_tagContainer;
    public RectTransform m_pieceGrid;
    public TMP_InputField m_searchField;
    public Scrollbar m_scrollbar;
    public TMP_Text m_title;
    public GameObject m_pieceButtonPrefab;
    public float m_pieceSpace = 60f;
    public int m_columns = 10;

    public List<Button> m_tabs = new List<Button>();
    public List<BuildUiTagButton> m_tagButtons = new List<BuildUiTagButton>();
    public List<BuildUiPieceButton> m_pieceButtons = new List<BuildUiPieceButton>();

    /// <summary>The piece table shown, the category tab chosen, and the piece selected.</summary>
    public PieceTable m_pieceTable;
    public int m_selectedCategory;
    public Piece m_selectedPiece;

    public void Awake()
    {
        m_instance = this;
        if (m_root == null) Build();
        m_root.SetActive(false);
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    private void Build()
    {
        RectTransform root = GuiBuild.Rect("BuildMenu", transform);
        GuiBuild.Place(root, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(m_columns * m_pieceSpace + 40f, 520f));
        m_root = root.gameObject;
        Image panel = GuiBuild.Image("Background", root, new Color(0.2f, 0.15f, 0.1f, 0.95f));
        panel.sprite = GuiBuild.NamedSprite("woodpanel");
        GuiBuild.Stretch(panel.rectTransform);

        m_tabContainer = GuiBuild.Rect("Tabs", root);
        GuiBuild.PlaceTopLeft(m_tabContainer, 20f, 10f, m_columns * m_pieceSpace, 34f);
        m_title = GuiBuild.Text("Title", m_tabContainer, "$hud_buildmenu", 18f);
        GuiBuild.PlaceTopLeft(m_title.rectTransform, 0f, -30f, 300f, 26f);
        Image border = GuiBuild.Image("TabBorder", root, new Color(0.6f, 0.45f, 0.2f));
        GuiBuild.PlaceTopLeft(border.rectTransform, 20f, 44f, m_columns * m_pieceSpace, 2f);

        RectTransform search = GuiBuild.Rect("Search", root);
        GuiBuild.PlaceTopLeft(search, 20f, 52f, 240f, 28f);
        search.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
        m_searchField = search.gameObject.AddComponent<TMP_InputField>();
        TMP_Text searchText = GuiBuild.Text("Text", search, "", 14f);
        GuiBuild.Stretch(searchText.rectTransform);
        m_searchField.textComponent = searchText;
        m_searchField.onValueChanged.AddListener(_ => UpdatePieceList());

        m_tagContainer = GuiBuild.Rect("Tags", root);
        GuiBuild.PlaceTopLeft(m_tagContainer, 280f, 52f, m_columns * m_pieceSpace - 260f, 28f);

        RectTransform list = GuiBuild.Rect("PieceList", root);
        GuiBuild.PlaceTopLeft(list, 20f, 90f, m_columns * m_pieceSpace, 410f);
        m_pieceGrid = GuiBuild.Rect("Pieces", list);
        GuiBuild.PlaceTopLeft(m_pieceGrid, 0f, 0f, m_columns * m_pieceSpace, 410f);
        ScrollRect scroll = list.gameObject.AddComponent<ScrollRect>();
        scroll.content = m_pieceGrid;
        scroll.viewport = list;
        scroll.horizontal = false;
        RectTransform bar = GuiBuild.Rect("Scrollbar", root);
        GuiBuild.Place(bar, new Vector2(1f, 0f), new Vector2(-6f, 20f), new Vector2(10f, 410f));
        bar.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.3f);
        m_scrollbar = bar.gameObject.AddComponent<Scrollbar>();
        Image handle = GuiBuild.Image("Handle", bar, new Color(0.6f, 0.45f, 0.2f));
        GuiBuild.Stretch(handle.rectTransform);
        m_scrollbar.handleRect = handle.rectTransform;

        m_pieceButtonPrefab = PieceButtonPrefab();
    }

    private GameObject PieceButtonPrefab()
    {
        RectTransform root = GuiBuild.Rect("PieceButton", null);
        root.sizeDelta = new Vector2(m_pieceSpace - 4f, m_pieceSpace - 4f);
        root.anchorMin = root.anchorMax = new Vector2(0f, 1f);
        root.pivot = new Vector2(0f, 1f);
        Image background = root.gameObject.AddComponent<Image>();
        background.color = new Color(0f, 0f, 0f, 0.5f);
        Button button = root.gameObject.AddComponent<Button>();
        button.targetGraphic = background;
        BuildUiPieceButton piece = root.gameObject.AddComponent<BuildUiPieceButton>();
        piece.m_button = button;
        piece.m_icon = GuiBuild.Image("Icon", root, Color.white);
        GuiBuild.Stretch(piece.m_icon.rectTransform);
        piece.m_selected = GuiBuild.Image("Selected", root, new Color(1f, 0.8f, 0.3f, 0.4f)).gameObject;
        GuiBuild.Stretch((RectTransform)piece.m_selected.transform);
        piece.m_selected.SetActive(false);
        piece.m_tooltip = root.gameObject.AddComponent<UITooltip>();
        return GuiBuild.AsPrefab(root.gameObject);
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_root != null && m_instance.m_root.activeSelf;

    /// <summary>Opens the menu on the local player's build table (the tool in hand's pieces).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenBuildMenu()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.m_buildPieces == null) return;
        m_pieceTable = player.m_buildPieces;
        m_root.SetActive(true);
        UpdateTabs();
        SelectPieceList(Mathf.Clamp(m_selectedCategory, 0, Mathf.Max(0, m_tabs.Count - 1)));
    }

    public void CloseBuildMenu()
    {
        m_root.SetActive(false);
    }

    private static Sprite s_tabSprite;

    /// <summary>One tab per category the table has pieces of, and one tag button per usage tag they carry.</summary>
    private void UpdateTabs()
    {
        foreach (Button tab in m_tabs) Destroy(tab.gameObject);
        m_tabs.Clear();
        foreach (int category in Categories())
        {
            int index = m_tabs.Count;
            Button tab = GuiBuild.Button("Tab " + category, m_tabContainer, CategoryName(category), () => SelectPieceList(index));
            tab.GetComponent<Image>().sprite = s_tabSprite ??= GuiBuild.NamedSprite("button_tab");
            GuiBuild.PlaceTopLeft((RectTransform)tab.transform, index * 110f, 0f, 106f, 34f);
            tab.name = "Tab " + index;
            m_tabs.Add(tab);
        }
        foreach (BuildUiTagButton tag in m_tagButtons) Destroy(tag.gameObject);
        m_tagButtons.Clear();
        var tags = new List<Piece.UsageTagFlags>();
        foreach (Piece piece in Pieces())
            foreach (Piece.UsageTagFlags flag in System.Enum.GetValues(typeof(Piece.UsageTagFlags)))
                if (flag != 0 && (piece.m_usage & flag) == flag && !tags.Contains(flag)) tags.Add(flag);
        for (int i = 0; i < tags.Count; i++)
            m_tagButtons.Add(BuildUiTagButton.Create(this, tags[i], i));
    }

    private List<int> Categories()
    {
        var list = new List<int>();
        foreach (Piece piece in Pieces())
            if (!list.Contains((int)piece.m_category)) list.Add((int)piece.m_category);
        list.Sort();
        return list;
    }

    private static string CategoryName(int category) => "$hud_" + ((Piece.PieceCategory)category).ToString().ToLowerInvariant();

    private IEnumerable<Piece> Pieces()
    {
        if (m_pieceTable == null) yield break;
        foreach (GameObject go in m_pieceTable.m_pieces)
        {
            Piece piece = go != null ? go.GetComponent<Piece>() : null;
            if (piece != null) yield return piece;
        }
    }

    /// <summary>Shows the pieces of the category tab at the index.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SelectPieceList(int index)
    {
        m_selectedCategory = index;
        for (int i = 0; i < m_tabs.Count; i++)
        {
            Image image = m_tabs[i].GetComponent<Image>();
            if (image != null) image.color = i == index ? new Color(0.5f, 0.4f, 0.25f) : new Color(0.3f, 0.3f, 0.3f);
        }
        UpdatePieceList();
    }

    /// <summary>The piece buttons: the chosen category's pieces matching the search text and the toggled-on tags.</summary>
    public void UpdatePieceList()
    {
        foreach (BuildUiPieceButton b in m_pieceButtons) Destroy(b.gameObject);
        m_pieceButtons.Clear();
        List<int> categories = Categories();
        if (m_selectedCategory < 0 || m_selectedCategory >= categories.Count) return;
        int category = categories[m_selectedCategory];
        string search = m_searchField != null ? m_searchField.text.Trim() : "";
        Piece.UsageTagFlags tags = 0;
        foreach (BuildUiTagButton tag in m_tagButtons)
            if (tag.m_toggled) tags |= tag.m_tag;
        foreach (Piece piece in Pieces())
        {
            if ((int)piece.m_category != category) continue;
            if (tags != 0 && (piece.m_usage & tags) == 0) continue;
            string name = Localization.instance.Localize(piece.m_name);
            if (search.Length > 0 && name.IndexOf(search, System.StringComparison.OrdinalIgnoreCase) < 0) continue;
            int n = m_pieceButtons.Count;
            GameObject go = Instantiate(m_pieceButtonPrefab, m_pieceGrid);
            go.name = "PieceButton " + piece.name;
            ((RectTransform)go.transform).anchoredPosition = new Vector2(n % m_columns * m_pieceSpace, -(n / m_columns) * m_pieceSpace);
            BuildUiPieceButton button = go.GetComponent<BuildUiPieceButton>();
            button.Setup(this, piece);
            m_pieceButtons.Add(button);
        }
        m_pieceGrid.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            Mathf.Max(410f, (m_pieceButtons.Count + m_columns - 1) / m_columns * m_pieceSpace));
    }

    /// <summary>A piece button was clicked: the piece becomes the one the player places, and the menu closes.</summary>
    public void OnPieceClicked(BuildUiPieceButton button)
    {
        m_selectedPiece = button.m_piece;
        foreach (BuildUiPieceButton b in m_pieceButtons) b.m_selected.SetActive(b == button);
        if (m_pieceTable != null) m_pieceTable.SetSelectedPiece(button.m_piece);
        CloseBuildMenu();
    }
}

public partial class BuildUiTagButton : MonoBehaviour
{
    public Piece.UsageTagFlags m_tag;
    public bool m_toggled;
    public Button m_button;
    public GameObject m_toggledOnObject;
    public GameObject m_toggledOffObject;
    public BuildUi m_buildUi;

    public static BuildUiTagButton Create(BuildUi ui, Piece.UsageTagFlags tag, int index)
    {
        Button button = GuiBuild.Button("Tag " + tag, ui.m_tagContainer, "$piece_tag_" + tag.ToString().ToLowerInvariant(), null);
        GuiBuild.PlaceTopLeft((RectTransform)button.transform, index * 90f, 0f, 86f, 28f);
        BuildUiTagButton b = button.gameObject.AddComponent<BuildUiTagButton>();
        b.m_tag = tag;
        b.m_button = button;
        b.m_buildUi = ui;
        b.m_toggledOnObject = GuiBuild.Image("On", button.transform, new Color(0.6f, 0.45f, 0.2f, 0.6f)).gameObject;
        GuiBuild.Stretch((RectTransform)b.m_toggledOnObject.transform);
        b.m_toggledOffObject = GuiBuild.Image("Off", button.transform, new Color(0f, 0f, 0f, 0.3f)).gameObject;
        GuiBuild.Stretch((RectTransform)b.m_toggledOffObject.transform);
        b.SetToggled(false);
        button.onClick.AddListener(b.Toggle);
        return b;
    }

    public void Toggle()
    {
        SetToggled(!m_toggled);
        if (m_buildUi != null) m_buildUi.UpdatePieceList();
    }

    public void SetToggled(bool on)
    {
        m_toggled = on;
        m_toggledOnObject.SetActive(on);
        m_toggledOffObject.SetActive(!on);
    }
}

public partial class BuildUiPieceButton : MonoBehaviour
{
    public Piece m_piece;
    public Button m_button;
    public Image m_icon;
    public GameObject m_selected;
    public UITooltip m_tooltip;

    public void Setup(BuildUi ui, Piece piece)
    {
        m_piece = piece;
        m_icon.sprite = piece.m_icon;
        m_tooltip.Set(piece.m_name, piece.m_description);
        m_button.onClick.AddListener(() => ui.OnPieceClicked(this));
    }
}
