/*
 * Builds and drives the rune altar's window as an overlay on the HUD canvas. The window is built
 * once, on first use. Open records the crafting station, checks access to an extension and a
 * vault, and resets the view to the item list before playing the open animation. Close first shuts
 * every sub-panel, then plays the closing animation. Only when that animation ends does it hide
 * the root, clear the preview and release the vault. The static fields are the window's shared
 * state, kept between openings, and the file also holds the English and Portuguese texts for the
 * window and its help panel.
 */
using System;
using System.Collections.Generic;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    internal static partial class RuneTable
    {
        private const int PreviewLayer = 31;
        private const float MaxDistance = 5.5f;
        private const float ParamFont = 12f;
        private const float ResetSize = 16f;

        /// <summary>
        /// _root is the full-screen dimmed backdrop and the owner of everything else; _window is
        /// the centred panel inside it. IsOpen and Open both test _root, so it must stay null until
        /// Build has succeeded.
        /// </summary>
        private static RectTransform _root, _window;

        /// <summary>
        /// Layout in canvas units, measured from the window edges. Top is negative, so it reaches
        /// down from the top edge. For example, the left column spans x = 28 to 408 (Margin to
        /// Margin + LeftWidth) and runs from 28 above the bottom to 110 below the top.
        /// </summary>
        private const float Margin = 28f, LeftWidth = 380f, RightWidth = 340f, Gap = 20f, Top = -110f,
            RowHeight = 34f, RowGap = 8f, EngraveHeight = 46f;
        private static RectTransform _statsContent, _runeList, _confirm;
        private static ScrollRect _statsScroll;
        private static TMP_Text _status, _title, _centerHint;
        private static Image _centerIcon;
        private static Dropdown _itemDrop;
        private static Action _refreshSize, _refreshRotation;
        private static CraftingStation _station;
        private static ItemDrop.ItemData _item, _carving, _carved;
        private static string _runeKey;
        private static RunePlacement? _placement;            // nulo ate o jogador fixar a runa
        /// <summary>
        /// These flags are not reset by Open, but the Close callback clears _installing, _enhancing
        /// and _restoring once the window is hidden.
        /// </summary>
        private static bool _comparing, _installing;
        private static Button _engraveButton;
        private static RectTransform _listRoot, _listView, _installView, _listGrid, _help, _chisel;
        private const float HelpWidth = 500f;
        private static ChiselKind _chiselPick;
        /// <summary>
        /// Open never resets _onlyFit, so the compatible-only choice carries over from one opening
        /// to the next.
        /// </summary>
        private static bool _shift, _onlyFit;
        private static Pop _rootAnim;

        private const float CardSlot = 13f, CardSlotGap = 5f, BadgeSize = 16f;
        private static Color? _slotGray;
        private static Sprite _cardGradient, _glow;
        private static CanvasGroup _acceptGroup;
        private static TMP_Text _chiselMessage;
        private const float GlideTime = 0.05f, DirSpread = 3f, SizeStep = 0.01f, RotationStep = 5f;

        private static Camera _camera;
        private static RenderTexture _texture;

        private static Transform _pivot;
        private static GameObject _model, _pending;
        private static float _yaw, _pitch;
        private static Vector3 _pan;

        private const int CubeLayer = 30;
        private const float CubeBand = 0.2f, CubeEdge = 0.025f;
        private static Camera _cubeCamera;
        private static RenderTexture _cubeTexture;
        private static Transform _cubeRoot;
        private static Sprite _cubeWhite;

        private static Material _cubeMaterial;
        private static Mesh _cubeQuad;
        private static RuneSurface _surface;
        private static RunePlacement? _hover;
        private static RunePlacement? _hoverTarget;
        private static float _rotation;
        private static bool _closing;
        private static string _pendingKey;
        private static Engrave _engrave;

        private const float SquareSize = 104f, SquareIcon = 45f;

        private const float WorkSideWidth = 380f, CostRowHeight = 30f, RestoreBatch = 5f;
        private static RectTransform _extractList, _extractSide, _restoreList, _restorePanel;
        private static TMP_Text _extractStatus, _extractText, _extractTotal, _restoreText;
        private static Button _extractButton, _restoreButton;
        private static int _restoreTier;
        private static bool _restoring;

        private static CraftPick _craft;
        private static bool _choiceLacking;

        private const float TabHeight = 34f, TabWidth = 190f, ItemTabsHeight = 36f;
        private static Action<int> _paintTabs, _paintItemTabs, _paintStorageTabs;
        private static StorageTab _storageTab;
        private static RectTransform _reforgeView, _storageView, _extractView, _restoreView, _enhanceList, _enhanceSlots;
        private static TMP_Text _enhanceStatus, _enhanceTotal, _engraveText;
        private static ItemDrop.ItemData _resumeItem;

        private static Sprite _roundTop, _roundBottom;

        /// <summary>
        /// SlotDiagonal is the diagonal of a SlotSize square: 19.5 × 1.41421 ≈ 27.577. SlotStep
        /// adds SlotGap to it: 27.577 + 5 ≈ 32.577.
        /// </summary>
        private const float SlotDiagonal = 27.576899f, SlotStep = 32.576897f;
        private const float SlotsHeight = 30f, SlotSize = 19.5f, SlotGap = 5f, SlotBraid = 90f, BraidHeight = 10f;

        private static bool _enhancing;
        private static Button _applyButton;
        private static TMP_Text _applyText;
        private static Sprite _diamondGlow;
        private static Material _sparkMaterial;
        private static RectTransform _slots, _slotRow, _braidLeft, _braidRight;
        private static RectTransform _storageList;
        private static TMP_Text _storageHint;
        private static TMP_Text _storeText;
        private static Button _storeButton;
        private const string RefinedEitr = "Eitr";
        private static RectTransform _reforgeList, _reforgePanel;
        private static Button _reforgeButton;
        private static TMP_Text _reforgeText;
        private static ItemDrop.ItemData _reforgeItem;

        private static bool _useRefined;

        /// <summary>
        /// Set by OpenVault to two seconds after the moment a vault is taken into use.
        /// </summary>
        private static float _nextArkBeat;

        /// <summary>
        /// Recomputed by ArkAccess on every Open, so a lost permission takes effect at the next
        /// opening.
        /// </summary>
        private static bool _arkAccess;
        private static AudioSource _audio;
        private static AudioClip _strikeClip;

        private static bool _overPreview, _overStone;
        private static bool _hoverDirty;

        private const float EnhanceInterval = 0.3f;

        /// <summary>
        /// _closing makes IsOpen false as soon as Close starts, even while the root is still
        /// visible during the closing animation.
        /// </summary>
        public static bool IsOpen => _root != null && _root.gameObject.activeSelf && !_closing;

        /// <summary>
        /// Builds a new dictionary on each call. Its keys must match TextsPt one for one, or a
        /// lookup would fail in one language only.
        /// </summary>
        public static Dictionary<string, string> TextsEn() => new Dictionary<string, string>
        {
            ["runas_mesa_runes"] = "Runes",
            ["runas_mesa_only_fit"] = "Compatible only",
            ["runas_mesa_no_sockets"] = "No rune sockets: use a chisel first.",
            ["runas_mesa_full"] = "All sockets are taken.",
            ["runas_mesa_tag_none"] = "no sockets",
            ["runas_mesa_tag_full"] = "full",
            ["runas_mesa_size"] = "Rune size",
            ["runas_mesa_size_reset"] = "Restore the default size",
            ["runas_mesa_rotation"] = "Rune rotation",
            ["runas_mesa_rotation_reset"] = "Restore the rotation",
            ["runas_mesa_install"] = "Engrave Runes",
            ["runas_mesa_close"] = "Close",
            ["runas_mesa_green"] = "In green: what the rune improves or adds.",
            ["runas_mesa_pick_place"] = "Move the rune over the item and click to set it in place.",
            ["runas_mesa_ready"] = "Adjust the size and rotation if needed, then engrave.",
            ["runas_mesa_no_model"] = "This item doesn't show runes on its model: just choose the rune.",
            ["runas_mesa_miss"] = "Click on the item itself to place the rune.",
            ["runas_mesa_none"] = "(no item)",
            ["runas_mesa_count"] = "×{0}",
            ["runas_mesa_none_fit"] = "None of your runes fits this item.",
            ["runas_mesa_view_front"] = "Front",
            ["runas_mesa_view_back"] = "Back",
            ["runas_mesa_view_right"] = "Right",
            ["runas_mesa_view_left"] = "Left",
            ["runas_mesa_view_top"] = "Top",
            ["runas_mesa_view_bottom"] = "Bottom"
        };

        /// <summary>
        /// Portuguese texts for the same keys as TextsEn. The count entry keeps its {0}
        /// placeholder, which Texts fills from its arguments.
        /// </summary>
        public static Dictionary<string, string> TextsPt() => new Dictionary<string, string>
        {
            ["runas_mesa_runes"] = "Runas",
            ["runas_mesa_only_fit"] = "Só compatíveis",
            ["runas_mesa_no_sockets"] = "Sem espaços rúnicos: use um cinzel antes.",
            ["runas_mesa_full"] = "Todos os espaços já estão ocupados.",
            ["runas_mesa_tag_none"] = "sem espaços",
            ["runas_mesa_tag_full"] = "cheio",
            ["runas_mesa_size"] = "Tamanho da runa",
            ["runas_mesa_size_reset"] = "Voltar ao tamanho padrão",
            ["runas_mesa_rotation"] = "Rotação da runa",
            ["runas_mesa_rotation_reset"] = "Voltar a rotação",
            ["runas_mesa_install"] = "Gravar runas",
            ["runas_mesa_close"] = "Fechar",
            ["runas_mesa_green"] = "Em verde: o que a runa melhora ou adiciona.",
            ["runas_mesa_pick_place"] = "Passe a runa sobre o item e clique para fixá-la.",
            ["runas_mesa_ready"] = "Ajuste o tamanho e a rotação, se precisar, e grave.",
            ["runas_mesa_no_model"] = "Este item não mostra as runas no modelo: basta escolher a runa.",
            ["runas_mesa_miss"] = "Clique no próprio item para posicionar a runa.",
            ["runas_mesa_none"] = "(nenhum item)",
            ["runas_mesa_count"] = "×{0}",
            ["runas_mesa_none_fit"] = "Nenhuma das suas runas serve neste item.",
            ["runas_mesa_view_front"] = "Frente",
            ["runas_mesa_view_back"] = "Trás",
            ["runas_mesa_view_right"] = "Direita",
            ["runas_mesa_view_left"] = "Esquerda",
            ["runas_mesa_view_top"] = "Topo",
            ["runas_mesa_view_bottom"] = "Base"
        };

        /// <summary>
        /// Short form used throughout the class: looks up the token in the active language and
        /// formats it with args.
        /// </summary>
        private static string Texts(string token, params object[] args) => Text.Texts.T(token, args);

        public static void Open(CraftingStation station)
        {
            // Refuses to open while the closing animation still runs, while already open, or
            // before a local player and the HUD exist.
            if (_closing || IsOpen || Player.m_localPlayer == null || Hud.instance == null) return;

            // Build can return without creating _root when no canvas is found, so _root is checked
            // again before any field is used.
            if (_root == null) Build();
            if (_root == null) return;
            _station = station;
            // Both checks may show a centred message and fall back to false or null. The window
            // still opens, without the ark or the vault.
            _arkAccess = ArkAccess(station);
            // AltarStore.Storage is replaced on every Open. It is null when there is no vault,
            // when access is denied, or when someone else is using the vault.
            AltarStore.Storage = OpenVault(station);
            // The title is the altar name followed by the station level, or level 1 when no
            // station was given.
            _title.text = Texts("runas_altar") + " · " + Texts("runas_ui_level", station != null ? station.GetLevel(true) : 1);
            _root.gameObject.SetActive(true);
            // Moving the root to the last sibling draws it above the other children of the canvas.
            _root.SetAsLastSibling();

            // Every opening starts clean: no fixed rune, the Items tab selected, and no item to
            // resume.
            _placement = null;
            _tab = AltarTab.Items;
            _resumeItem = null;
            HideTabViews();
            ApplyLevelTabs();
            // Index 0 is the Items tab, the first entry in TabToken's order, so the tab strip
            // matches _tab.
            _paintTabs?.Invoke(0);
            // The Runes sub-tab is chosen before ShowList, so picking an item from the list lands
            // on the rune view.
            ShowItemTab(ItemTab.Runes);
            ShowList();
            _rootAnim.Play(true, null);
        }

        public static void Close()
        {
            // A second Close during the animation is ignored, so the callback below runs only once
            // per close.
            if (_root == null || _closing) return;
            // Setting _closing first makes IsOpen false and blocks Open until the animation
            // callback clears it.
            _closing = true;
            CloseHelp();
            CloseList();
            CloseConfirm();
            CloseChisel();
            _rootAnim.Play(false, () =>
            {
                _closing = false;
                _root.gameObject.SetActive(false);
                // The timed steps run as coroutines on the root's Watcher, which stop with it.
                _installing = _enhancing = _restoring = false;
                ClearPreview();
                SetPreviewActive(false);
                _station = null;
                // ReleaseUse balances the MarkInUse done in OpenVault. Storage is then cleared so
                // nothing spends from the vault while the window is shut.
                AltarStore.Storage?.ReleaseUse();
                AltarStore.Storage = null;
            });
        }

        private static bool ArkAccess(CraftingStation station)
        {
            // The ark is reached through a station extension found by that name. Without one,
            // access is simply false and no message is shown.
            StationExtension corvo = AltarExtensions.Find(station, "RdY_ArcaSindri");

            if (corvo == null) return false;
            // The check runs at the extension's own position, not at the station's.
            if (PrivateArea.CheckAccess(corvo.transform.position, 0f, true, false)) return true;

            MessageHud.instance?.ShowMessage(
                MessageHud.MessageType.Center,
                Texts("runas_arca_no_access"));

            return false;
        }

        /// <summary>
        /// Returns the station's vault only when this player may use it and nobody else is. In
        /// every other case it returns null, after a centred message for the two refusal cases.
        /// </summary>
        private static VaultStorage OpenVault(CraftingStation station)
        {
            VaultStorage vault = VaultStorage.Of(station);

            if (vault == null) return null;
            if (!PrivateArea.CheckAccess(vault.Position, 0f, true, false))
            {
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, Texts("runas_cofre_no_access"));
                return null;
            }
            if (vault.InUseByOther())
            {
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, Texts("runas_cofre_in_use"));
                return null;
            }
            // The vault is marked in use only after both checks pass. Close releases that mark
            // once the window has been hidden.
            vault.MarkInUse();
            _nextArkBeat = UnityEngine.Time.time + 2f;
            return vault;
        }

        private static void Build()
        {
            // Without a root canvas above the HUD nothing is built, and Open then returns early.
            Canvas canvas = Hud.instance.GetComponentInParent<Canvas>()?.rootCanvas;

            if (canvas == null) return;
            // These lists are emptied before Build adds to them again, so a rebuild never keeps
            // entries from an earlier window.
            RuneOnly.Clear();
            EnhanceOnly.Clear();

            GameObject rootGo = new GameObject("RdY_AltarRunico", typeof(RectTransform), typeof(Image));

            _root = (RectTransform)rootGo.transform;
            _root.SetParent(canvas.transform, false);
            Stretch(_root, 0f);
            // A translucent black Image stretched over the whole canvas. It dims the game and, as
            // a raycast target, catches clicks outside the window.
            rootGo.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.45f);
            rootGo.AddComponent<Watcher>();
            _rootAnim = Pop.Add(rootGo, null);

            GameObject winGo = new GameObject("Janela", typeof(RectTransform), typeof(Image));

            _window = (RectTransform)winGo.transform;
            _window.SetParent(_root, false);
            _window.anchorMin = _window.anchorMax = new Vector2(0.5f, 0.5f);

            Vector2 screen = ((RectTransform)canvas.transform).rect.size;

            // The window is capped at 1440 × 780 and otherwise leaves 30 units on each side. For
            // example, a 1280 × 720 canvas gives a 1220 × 660 window.
            _window.sizeDelta = new Vector2(Mathf.Min(1440f, screen.x - 60f),
                Mathf.Min(780f, screen.y - 60f));

            Image windowArt = winGo.GetComponent<Image>();

            windowArt.sprite = EquipmentPanel.RoundedSprite();
            windowArt.type = Image.Type.Sliced;
            windowArt.color = ItemTooltip.Background;
            ItemTooltip.AddCorners(_window);
            _rootAnim.Target = _window;
            _title = EquipmentPanel.NewText(_window, "", Margin,
                Gold, TextAlignmentOptions.Center, "Alegreya.ttf");
            // The title spans the full width and sits 14 to 54 units below the top edge.
            Place(_title.rectTransform, new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(0f, -54f), new Vector2(0f, -14f));
            TitleBraids.Attach(_title);
            InventoryButtons.SquareButton close = InventoryButtons.CreateButton(_window,
                IconPainter.Cross(), () => Texts("runas_mesa_close"), Close, null);

            close.Rect.anchorMin = close.Rect.anchorMax = close.Rect.pivot = new Vector2(1f, 1f);
            // The close button is pinned to the top-right corner, 28 units in and 24 down; the
            // help button is placed relative to this position.
            close.Rect.anchoredPosition = new Vector2(-28f, -24f);

            // Aba Instalar: a coluna dos stats a esquerda, a das runas a direita,
            // o modelo do item no centro e embaixo os ajustes
            BuildHelpButton();
            _installView = Layer("Instalar");

            RectTransform leftColumn = Column(new Vector2(0f, 0f), new Vector2(0f, 1f),
                new Vector2(Margin, Margin), new Vector2(Margin + LeftWidth, Top));

            Button backToItems = SmallButton(_installView, () => ShowList(), out TMP_Text backIcon);

            // The noparse tags stop TextMeshPro from reading the "<" as the start of a rich-text
            // tag.
            backIcon.text = "<noparse><</noparse>  " + Texts("runas_mesa_all_items");
            backIcon.fontSize = 15f;
            // The back button is anchored top-left, from x = 28 to 198, with its top 24 units
            // below the window's top edge.
            Place((RectTransform)backToItems.transform, new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(Margin, -24f - InventoryButtons.ButtonSize),
                new Vector2(198f, -24f));
            BuildStats(leftColumn);

            // Mirrors the left column from the right edge, from 368 to 28 units in (RightWidth +
            // Margin to Margin).
            RectTransform rightColumn = Column(new Vector2(1f, 0f), new Vector2(1f, 1f),
                new Vector2(-RightWidth - Margin, Margin), new Vector2(-Margin, Top));

            RuneOnly.Add(rightColumn.gameObject);
            Label(rightColumn, Texts("runas_mesa_runes"), Vector2.zero, RightWidth);
            BuildFitToggle(rightColumn);

            // The rune list leaves 100 units at the bottom for the slots and the engrave button,
            // and 30 at the top for the label and the toggle.
            _runeList = ScrollList(rightColumn, new Vector2(0f, 100f),
                new Vector2(0f, -30f), 6f);
            BuildSlots(rightColumn, 58f);

            Button engrave = SmallButton(rightColumn, AskInstall, out _engraveText);

            _engraveButton = engrave;
            _engraveText.text = Texts("runas_mesa_install");
            _engraveText.fontSize = 19f;
            // The engrave button fills the bottom of the right column, EngraveHeight (46) units
            // tall.
            Place((RectTransform)engrave.transform, Vector2.zero, new Vector2(1f, 0f),
                Vector2.zero, new Vector2(0f, EngraveHeight));

            // With the current constants, previewLeft is 28 + 380 + 20 = 428 and previewRight is
            // 28 + 340 + 20 = 388, so the preview sits between the two columns with a 20-unit gap
            // on each side.
            const float previewLeft = Margin + LeftWidth + Gap;
            const float previewRight = Margin + RightWidth + Gap;
            const float sliderSize = 76f;

            GameObject preBoxGo = new GameObject("Previa", typeof(RectTransform), typeof(Image));
            RectTransform preBox = (RectTransform)preBoxGo.transform;

            preBox.SetParent(_installView, false);
            // The preview's bottom is 28 + 76 + 14 = 118 units up, which leaves room below it for
            // the slider rows.
            Place(preBox, Vector2.zero, Vector2.one,
                new Vector2(previewLeft, Margin + sliderSize + 14f),
                new Vector2(-previewRight, Top));

            Image preBoxArt = preBoxGo.GetComponent<Image>();

            preBoxArt.sprite = EquipmentPanel.RoundedSprite();
            preBoxArt.type = Image.Type.Sliced;
            preBoxArt.color = new Color(0.05f, 0.05f, 0.065f, 1f);

            GameObject imgGo = new GameObject("Imagem", typeof(RectTransform), typeof(RawImage));
            RectTransform img = (RectTransform)imgGo.transform;

            img.SetParent(preBox, false);
            Stretch(img, 6f);
            // A 1024 × 1024 render target with a 24-bit depth buffer. The RawImage shows it, and
            // the preview camera renders the item into it.
            _texture = new RenderTexture(1024, 1024, 24);
            imgGo.GetComponent<RawImage>().texture = _texture;
            imgGo.AddComponent<PreviewInput>();
            // EnvelopeParent grows the image to cover the whole box while keeping its aspect. The
            // RectMask2D on the box then clips whatever overflows.
            imgGo.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
            preBoxGo.AddComponent<RectMask2D>();
            BuildViewCube(preBox);

            GameObject iconGo = new GameObject("Icone", typeof(RectTransform), typeof(Image));
            RectTransform icon = (RectTransform)iconGo.transform;

            icon.SetParent(preBox, false);
            icon.anchorMin = icon.anchorMax = new Vector2(0.5f, 0.5f);
            // A 160-unit icon centred in the preview and raised by Gap.
            icon.sizeDelta = new Vector2(160f, 160f);
            icon.anchoredPosition = new Vector2(0f, Gap);
            _centerIcon = iconGo.GetComponent<Image>();
            _centerIcon.preserveAspect = true;

            // The icon and the hint do not catch raycasts, so clicks go through to the preview
            // image and its input handler underneath.
            _centerIcon.raycastTarget = false;
            _centerHint = EquipmentPanel.NewText(preBox, "",
                16f, Muted, TextAlignmentOptions.Center, "Roboto.ttf");
            Place(_centerHint.rectTransform, new Vector2(0f, 0f), new Vector2(1f, 0f),
                new Vector2(24f, 16f), new Vector2(-24f, 70f));
            _centerHint.textWrappingMode = TextWrappingModes.Normal;
            _centerHint.raycastTarget = false;

            // The size slider runs from 0.1 to 0.4, shows two decimals and resets to
            // RunePlacement.DefaultSize. The returned action is kept to redraw the slider from
            // _size.
            _refreshSize = SliderRow(new Vector2(previewLeft, 70f), 300f,
                "runas_mesa_size", "runas_mesa_size_reset", 0.1f, 0.4f, v => v.ToString("0.00"), () => _size, SetSize, RunePlacement.DefaultSize);
            // The rotation slider runs from −180° to 180° and resets to 0. It sits on the lower
            // row, at y = Margin, under the size row at y = 70.
            _refreshRotation = SliderRow(new Vector2(previewLeft, Margin), 300f,
                "runas_mesa_rotation", "runas_mesa_rotation_reset", -180f, 180f, v => v.ToString("0") + "°", () => _rotation, SetRotation, 0f);
            _status = EquipmentPanel.NewText(_installView, "", 14f,
                Muted, TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
            // The status text starts 316 units to the right of the sliders' 300-unit width and
            // fills the band from 28 to 104 units up.
            Place(_status.rectTransform, new Vector2(0f, 0f), new Vector2(1f, 0f),
                new Vector2(previewLeft + 316f, Margin), new Vector2(-previewRight, Margin + sliderSize));
            _status.textWrappingMode = TextWrappingModes.Normal;
            RuneOnly.Add(_status.gameObject);
            // The enhance panel takes the same rectangle as the status text. _status is added to
            // RuneOnly, while the enhance panel is built by its own method.
            BuildEnhancePanel(new Vector2(previewLeft, Margin), new Vector2(-previewRight, Margin + sliderSize));
            BuildItemTabs();
            BuildListView();
            _extractView = BuildExtractView();
            _restoreView = BuildRestoreView();
            _reforgeView = BuildReforgeView();
            _storageView = BuildStorageView();
            BuildTopTabs();
            BuildPreviewCamera();
            // The finished window stays hidden; Open is what shows it.
            _root.gameObject.SetActive(false);
        }

        private static RectTransform Column(Vector2 anchorMin, Vector2 anchorMax,
            Vector2 offsetMin, Vector2 offsetMax)
        {
            // Every column is a child of _installView, so the columns show and hide together with
            // that view.
            RectTransform rt = (RectTransform)new GameObject("Coluna", typeof(RectTransform)).transform;

            rt.SetParent(_installView, false);
            Place(rt, anchorMin, anchorMax, offsetMin, offsetMax);

            return rt;
        }

        // Um botao com caixinha, ao lado do titulo Runas: marcado mostra so as compativeis
        private static void BuildFitToggle(RectTransform column)
        {
            GameObject btnGo = new GameObject("SoCompativeis",
                typeof(RectTransform), typeof(Image), typeof(Button));
            RectTransform rt = (RectTransform)btnGo.transform;

            rt.SetParent(column, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(1f, 1f);
            rt.anchoredPosition = new Vector2(0f, -2f);
            rt.sizeDelta = new Vector2(180f, 18f);
            // A fully transparent Image still counts as a raycast target, which makes the whole
            // 180 × 18 strip, label included, clickable.
            btnGo.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            GameObject boxGo = new GameObject("Caixa", typeof(RectTransform), typeof(Image));
            RectTransform box = (RectTransform)boxGo.transform;

            box.SetParent(rt, false);
            box.anchorMin = box.anchorMax = box.pivot = new Vector2(1f, 0.5f);
            box.anchoredPosition = Vector2.zero;
            // An 18-unit box aligned to the right edge. The label below stops 26 units short of
            // that edge, which leaves 8 units between the box and the text.
            box.sizeDelta = new Vector2(18f, 18f);

            Image back = boxGo.GetComponent<Image>();

            back.sprite = EquipmentPanel.RoundedSprite();
            back.type = Image.Type.Sliced;
            back.pixelsPerUnitMultiplier = 3f;
            back.raycastTarget = false;

            GameObject frameGo = new GameObject("Borda", typeof(RectTransform), typeof(Image));
            RectTransform frame = (RectTransform)frameGo.transform;

            frame.SetParent(box, false);
            Stretch(frame, 0f);

            Image edge = frameGo.GetComponent<Image>();

            edge.sprite = InventoryButtons.OutlineSprite(4f);
            edge.type = Image.Type.Sliced;
            edge.pixelsPerUnitMultiplier = 3f;
            edge.color = Gold;
            edge.raycastTarget = false;
            GameObject check = new GameObject("Marca", typeof(RectTransform), typeof(Image));
            RectTransform mark = (RectTransform)check.transform;

            mark.SetParent(box, false);
            mark.anchorMin = new Vector2(0.14f, 0.14f);
            mark.anchorMax = new Vector2(0.86f, 0.86f);
            mark.offsetMin = mark.offsetMax = Vector2.zero;

            Image tick = check.GetComponent<Image>();

            tick.sprite = IconPainter.Check();
            tick.color = Dark;
            tick.raycastTarget = false;

            TMP_Text label = EquipmentPanel.NewText(rt, Texts("runas_mesa_only_fit"), 13f,
                new Color(0.88f, 0.88f, 0.9f), TextAlignmentOptions.MidlineRight, "Roboto.ttf");

            Place(label.rectTransform, Vector2.zero, Vector2.one,
                Vector2.zero, new Vector2(-26f, 0f));
            label.raycastTarget = false;

            // Draws the box from _onlyFit: the tick is shown and the fill is gold when the flag is
            // on, and the fill is dark when it is off.
            Action paint = () =>
            {
                check.SetActive(_onlyFit);
                back.color = _onlyFit ? Gold : Dark;
            };

            paint();
            Button toggle = btnGo.GetComponent<Button>();

            // The Button's colour transition is turned off, so only paint changes how the box
            // looks.
            toggle.transition = Selectable.Transition.None;
            toggle.onClick.AddListener(() =>
            {
                _onlyFit = !_onlyFit;
                paint();
                // The list is refreshed right away so the filter applies without reopening the
                // window.
                RefreshList();
            });
        }

        // O botao "?" ao lado do fechar: abre e fecha a ajuda da aba aberta.
        private static void BuildHelpButton()
        {
            // A click closes the help when it is open and opens it otherwise. The last delegate
            // reports whether the help panel is currently open.
            InventoryButtons.SquareButton help = InventoryButtons.CreateButton(_window, null,
                () => Texts("runas_help_tip"), () => { if (_help != null) CloseHelp(); else OpenHelp(); },
                () => _help != null);

            // One button and an 8-px gap to the left of the close button.
            help.Rect.anchorMin = help.Rect.anchorMax = help.Rect.pivot = new Vector2(1f, 1f);
            help.Rect.anchoredPosition = new Vector2(-28f - InventoryButtons.ButtonSize - 8f, -24f);
            // The "?" glyph is half the button's size and stretched over its inner area without
            // wrapping.
            help.IconText = EquipmentPanel.NewText(help.Inner, "?", InventoryButtons.ButtonSize * 0.5f, Gold,
                TextAlignmentOptions.Center, "Roboto-Bold.ttf");
            Stretch(help.IconText.rectTransform, 0f);
            help.IconText.textWrappingMode = TextWrappingModes.NoWrap;
        }

        /// <summary>
        /// A panel down the window's right side, under the buttons, that explains the view in
        /// front: the list, the item sub-tab in use, or the workshop tab. The keys come last.
        /// </summary>
        private static void OpenHelp()
        {
            // Any earlier panel is removed first, so there is never more than one help panel.
            CloseHelp();
            GameObject go = new GameObject("RdY_Ajuda", typeof(RectTransform), typeof(Image));

            _help = (RectTransform)go.transform;
            _help.SetParent(_window, false);
            // The panel is HelpWidth wide along the right side. It runs from Margin above the
            // bottom to just below the row of top buttons.
            Place(_help, new Vector2(1f, 0f), new Vector2(1f, 1f),
                new Vector2(-Margin - HelpWidth, Margin), new Vector2(-Margin, -32f - InventoryButtons.ButtonSize));

            Image art = go.GetComponent<Image>();

            art.sprite = EquipmentPanel.RoundedSprite();
            art.type = Image.Type.Sliced;
            art.color = ItemTooltip.Background;
            ItemTooltip.AddCorners(_help);
            Pop.Add(go, _help).Play(true);

            RectTransform list = ScrollList(_help, new Vector2(6f, 6f), new Vector2(-6f, -6f), 6f);

            PanelText(list, Texts("runas_help_title"), 20f, Gold, "Alegreya.ttf");

            // The help follows what is on screen when it opens; it is not rebuilt on a tab change.
            if (_tab != AltarTab.Items) HelpSection(list, TabToken(_tab), "runas_help_" + _tab);
            else if (_installView == null || !_installView.gameObject.activeSelf) HelpSection(list, "runas_mesa_tab_items", "runas_help_Items");
            else if (_itemTab == ItemTab.Enhance) HelpSection(list, "runas_mesa_tab_enhance", "runas_help_Enhance");
            else
            {
                HelpSection(list, "runas_mesa_tab_runes", "runas_help_Runes");
                HelpSection(list, "runas_help_preview_title", "runas_help_preview");
            }
            // The keys section is always added last, whichever view the help describes.
            HelpSection(list, "runas_help_keys_title", "runas_help_keys");
        }

        // The title tokens are those of the top tabs, in the same order as AltarTab.
        private static string TabToken(AltarTab tab) => new[] { "runas_mesa_tab_items", "runas_mesa_tab_extract",
            "runas_mesa_tab_restore", "runas_mesa_tab_reforge", "runas_mesa_tab_storage" }[(int)tab];

        /// <summary>
        /// Adds a 4-unit spacer, then a gold 16-point title and a 14-point body with extra line
        /// spacing.
        /// </summary>
        private static void HelpSection(RectTransform list, string titleToken, string bodyToken)
        {
            Spacer(list, 4f);
            PanelText(list, Texts(titleToken), 16f, Gold, "Alegreya.ttf");
            PanelText(list, Texts(bodyToken), 14f, HelpGray, "Roboto.ttf").lineSpacing = 4f;
        }

        private static void CloseHelp()
        {
            if (_help == null) return;
            // Unity's Destroy takes effect at the end of the frame. _help is set to null straight
            // away so the help button and OpenHelp see the panel as closed at once.
            UnityEngine.Object.Destroy(_help.gameObject);
            _help = null;
        }

        /// <summary>
        /// Keep the keys of this table and HelpTextsPt the same. The runas_help_&lt;tab&gt; keys
        /// are built from the AltarTab and ItemTab names, so renaming one of them means renaming
        /// its text here too.
        /// </summary>
        public static Dictionary<string, string> HelpTextsEn() => new Dictionary<string, string>
        {
            ["runas_help_tip"] = "Help",
            ["runas_help_title"] = "How the altar works",
            ["runas_help_Items"] = "Every item in your inventory the altar can work on, by kind. Click a heading to fold it. Items with a free socket come first, then those still without sockets. Click an item to work on it: one without sockets opens the chisel.",
            ["runas_help_Runes"] = "The runes on the right come from your inventory, bag, base chests and the Vault. Choose one, place it on the item and choose another to queue the first; right-click takes a rune back out. Engrave Runes asks before engraving: runes can never be removed.",
            ["runas_help_preview_title"] = "The item",
            ["runas_help_preview"] = "Move the rune over the item and click to set it in place; right-click a stone to take it off. Drag to turn the item, drag with the middle button to move it, and use the wheel to zoom. Shift + wheel changes the rune's size, Ctrl + wheel turns it. The cube in the corner jumps to a view. Double-click a value to type it.",
            ["runas_help_Enhance"] = "Click an enhancement to queue one level and right-click to take it out. An item takes up to +5. Each level costs Volatile Eitr, more for every level the item already has.",
            ["runas_help_Extraction"] = "Click a trophy to add it and right-click to take one out; Shift moves the whole stack, except boss trophies. Extract turns the chosen trophies into Volatile Eitr.",
            ["runas_help_Restoration"] = "A worn item comes back with Volatile Eitr and a material of your choice; the material's biome sets its strength. Equal enhancement items and Lesser or Common runes combine into one of the next level. Hold Shift to make up to 5 at once.",
            ["runas_help_Reforge"] = "Rerolls the number of sockets of a carved item with no runes. It is paid in Volatile Eitr or in refined Eitr, which leans the roll toward more sockets.",
            ["runas_help_Storage"] = "The Vault keeps trophies, runes and materials for the altar, which spends from it directly. Click a card to take one out (Shift: a stack, Ctrl: all); right-click to store one (Shift: all). Store all takes the tab's items from your inventory and bag.",
            ["runas_help_keys_title"] = "Keys",
            ["runas_help_keys"] = "Esc closes the innermost window first, then goes back to the list, then closes the altar."
        };

        /// <summary>
        /// Portuguese texts for the same keys as HelpTextsEn. A new dictionary is built on each
        /// call.
        /// </summary>
        public static Dictionary<string, string> HelpTextsPt() => new Dictionary<string, string>
        {
            ["runas_help_tip"] = "Ajuda",
            ["runas_help_title"] = "Como o altar funciona",
            ["runas_help_Items"] = "Todos os itens do inventário com que o altar trabalha, por tipo. Clique num título para recolhê-lo. Vêm primeiro os itens com espaço livre, depois os ainda sem espaços. Clique num item para trabalhar nele: um sem espaços abre o cinzel.",
            ["runas_help_Runes"] = "As runas à direita vêm do inventário, da bolsa, dos baús da base e do Cofre. Escolha uma, posicione-a no item e escolha outra para pôr a primeira na fila; o botão direito tira uma runa. Gravar runas pergunta antes de gravar: runas nunca podem ser removidas.",
            ["runas_help_preview_title"] = "O item",
            ["runas_help_preview"] = "Passe a runa sobre o item e clique para fixá-la; o botão direito numa pedra a tira. Arraste para girar o item, arraste com o botão do meio para movê-lo e use a roda para aproximar. Shift + roda muda o tamanho da runa, Ctrl + roda a gira. O cubo no canto salta para uma vista. Clique duas vezes num valor para digitá-lo.",
            ["runas_help_Enhance"] = "Clique num aprimoramento para pôr um nível na fila e use o botão direito para tirá-lo. Um item vai até +5. Cada nível custa Eitr Volátil, mais a cada nível que o item já tem.",
            ["runas_help_Extraction"] = "Clique num troféu para somá-lo e use o botão direito para tirar um; Shift move a pilha toda, menos troféus de chefes. Extrair transforma os troféus escolhidos em Eitr Volátil.",
            ["runas_help_Restoration"] = "Um item desgastado volta com Eitr Volátil e um material à sua escolha; o bioma do material define a força dele. Itens de aprimoramento iguais e runas Menores ou Comuns se combinam em um do nível seguinte. Segure Shift para fazer até 5 de uma vez.",
            ["runas_help_Reforge"] = "Sorteia de novo o número de espaços de um item entalhado e sem runas. Paga-se com Eitr Volátil ou com Eitr Refinado, que puxa o sorteio para mais espaços.",
            ["runas_help_Storage"] = "O Cofre guarda troféus, runas e materiais para o altar, que gasta direto dele. Clique num card para tirar um (Shift: uma pilha, Ctrl: tudo); o botão direito guarda um (Shift: todos). Guardar tudo leva os itens da aba do inventário e da bolsa.",
            ["runas_help_keys_title"] = "Teclas",
            ["runas_help_keys"] = "Esc fecha primeiro a janela mais de dentro, depois volta à lista e por fim fecha o altar."
        };
    }
}
