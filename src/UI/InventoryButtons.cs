using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RunasDeYggdrasil.Base;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Colunas de botões ao lado das janelas de inventário e armazenagem. Na janela do jogador:
    /// busca de itens, favoritar, organizar, depositar monte, reabastecer e lixeira. Na janela do
    /// baú: reservar, pegar tudo e organizar (os botões nativos de pegar/empilhar tudo somem). Na
    /// janela da bolsa de carga: pegar tudo e organizar.
    /// </summary>
    internal static class InventoryButtons
    {
        /// <summary>
        /// Overwritten once in AwakePatch with half the game's slot width. Spacing, ColumnSpace and
        /// every button size derive from it.
        /// </summary>
        internal static float ButtonSize = 32f;
        private const float Gap = 6f;
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f);
        private static readonly Color Dark = new Color(0.086f, 0.086f, 0.106f, 1f);
        private static readonly Color ActiveBack = new Color(0.32f, 0.24f, 0.11f, 1f);

        // ---------------- botão reutilizável: quadrado escuro com borda dourada + ícone ----------------

        internal sealed class SquareButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
        {
            public RectTransform Rect;        // lugar do botão na coluna
            public RectTransform Inner;        // o quadrado encolhe aqui
            public Image Back, Icon, Border;
            public TMP_Text IconText;          // ícone de texto (A-Z): herda a cor como o sprite
            public Func<string> Tip;
            public Func<bool> Active;
            public Color? Tint;                // tintura alternativa
            public bool TipLeft;               // balão à esquerda
            private bool _hover, _down;

            public void OnPointerEnter(PointerEventData e) { _hover = true; FloatingTip.Show(Rect, Tip?.Invoke(), TipLeft); }
            public void OnPointerExit(PointerEventData e) { _hover = false; _down = false; FloatingTip.Hide(Rect); }
            /// <summary>
            /// Only the left button shows the pressed shrink.
            /// </summary>
            public void OnPointerDown(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) _down = true; }
            public void OnPointerUp(PointerEventData e) { _down = false; }

            // janela fecha com o mouse em cima: não chega OnPointerExit
            private void OnDisable() { _hover = _down = false; FloatingTip.Hide(Rect); }

            private void Update()
            {
                var on = Active != null && Active();
                float gs = _down ? 0.86f : 1f;
                // The exponential ease is frame-rate independent. Example: at 60 fps the factor is
                // 1 - e^(-0.5) ≈ 0.39 per frame. Unscaled time keeps it moving while the game is
                // paused.
                Inner.localScale = Vector3.one * Mathf.Lerp(Inner.localScale.x, gs, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 30f));

                Back.color = on ? ActiveBack : _down ? new Color(0.05f, 0.05f, 0.06f, 1f) : Dark;
                var tint = Tint ?? Gold;
                // Hover or the active state lightens the tint 35% toward white.
                var c = (_hover || on) ? Color.Lerp(tint, Color.white, 0.35f) : tint;
                // Without a Tint, the border keeps the gold set at creation.
                if (Tint != null && Border != null) Border.color = c;                   // com tintura própria a moldura acompanha
                if (Icon != null) Icon.color = c;
                if (IconText != null) IconText.color = c;
                // Refreshed every frame while hovered, so a tooltip whose text changes, such as
                // the sort mode, updates in place.
                if (_hover) FloatingTip.Show(Rect, Tip?.Invoke(), TipLeft);
            }
        }

        private static InventoryGui Gui => InventoryGui.instance;
        private static Player LocalPlayer => Player.m_localPlayer;

        private static void Message(string token, params object[] args) =>
            LocalPlayer?.Message(MessageHud.MessageType.Center, Texts.T(token, args));

        /// <summary>
        /// Moldura da janela: a Bkg, ou a própria janela quando não existe.
        /// </summary>
        private static RectTransform Frame(RectTransform window) =>
            window.Find("Bkg") as RectTransform ?? window;

        private static RectTransform Column(RectTransform frame)
        {
            var box = new GameObject("RdY_Botoes", typeof(RectTransform)).transform as RectTransform;
            box.SetParent(frame, false);
            // Anchoring to the frame's top-right with a top-left pivot puts the column outside the
            // window's right edge, Gap pixels out and down. Its height stays 0, because children
            // are placed one by one.
            box.anchorMin = box.anchorMax = new Vector2(1, 1);
            box.pivot = new Vector2(0, 1);
            box.sizeDelta = new Vector2(ButtonSize, 0);
            box.anchoredPosition = new Vector2(Gap, -Gap);
            return box;
        }

        /// <summary>
        /// Example: 32 + 12 = 44 with the default sizes.
        /// </summary>
        internal static float ColumnSpace => ButtonSize + WeightFontSize;

        /// <summary>
        /// Margem entre os botões empilhados: uma fração do quadrado, com teto.
        /// </summary>
        internal static float Spacing => Mathf.Min(ButtonSize * 2f / 3f / 6f, 4f);

        /// <summary>
        /// Buttons stack downward from the column's top. Example: size 32 gives index 2 at y = -2 ×
        /// 35.56 = -71.1.
        /// </summary>
        private static void Place(RectTransform button, int index) =>
            button.anchoredPosition = new Vector2(0, -index * (ButtonSize + Spacing));

        // ---------------- janela do jogador ----------------
        /// <summary>
        /// Coluna da janela, do topo: busca, favoritar, organizar, depositar, reabastecer, lixeira.
        /// </summary>
        private static void BuildInventory(InventoryGui gui)
        {
            var col = Column(Frame(gui.m_player));

            var busca = new GameObject("RdY_LugarBusca", typeof(RectTransform)).GetComponent<RectTransform>();
            busca.SetParent(col, false);
            busca.anchorMin = busca.anchorMax = new Vector2(0f, 1f);
            busca.pivot = new Vector2(0f, 1f);
            busca.sizeDelta = new Vector2(ButtonSize, ButtonSize);
            Place(busca, 0);
            InventorySearch.Build(gui, busca);

            Place(CreateButton(col, IconPainter.Star(), () => Texts.T("runas_btn_favorite"),
                ToggleFavorite, () => FavoriteMode).Rect, 1);
            Place(SortButton(col, "inventario", () => LocalPlayer?.m_inventory).Rect, 2);
            Place(CreateButton(col, IconPainter.Deposit(), () => Texts.T("runas_btn_quickstack"),
                QuickStack).Rect, 3);
            Place(CreateButton(col, IconPainter.Restock(), () => Texts.T("runas_btn_restock"),
                Restock).Rect, 4);
            Place(CreateButton(col, IconPainter.Trash(), () => Texts.T("runas_btn_trash"),
                TrashClick, () => TrashMode).Rect, 5);
        }

        private static void BuildChest(InventoryGui gui)
        {
            var col = Column(Frame(gui.m_container));

            // reserva: ativada pelo botão; clique em célula do baú reserva / libera
            _reserveButton = CreateButton(col, IconPainter.Flag(), () => Texts.T("runas_btn_reserve"),
                () => { bool was = ReserveMode; CancelModes(); ReserveMode = !was; },
                () => ReserveMode);
            Place(_reserveButton.Rect, 0);

            Place(CreateButton(col, IconPainter.ArrowUp(), () => Texts.T("runas_btn_takeall"),
                () =>
                {
                    int n = InventoryActions.TakeAll(BagWindow.OpenChest(Gui), BagStorage.Current(LocalPlayer));
                    if (n > 0) Gui.m_moveItemEffects.Create(Gui.transform.position,
                        Quaternion.identity, null, 1f, -1, default);
                }).Rect, 1);
            Place(SortButton(col, "bau", () => BagWindow.OpenChest(Gui)).Rect, 2);

            BuildChestWeight(gui);
        }

        /// <summary>
        /// Janela da bolsa de carga: pegar tudo e organizar a carga.
        /// </summary>
        private static void BuildBag()
        {
            var panel = BagWindow.Panel;
            // UpdatePatch calls this repeatedly, and the column guard keeps it to a single build.
            if (panel == null || _bagColumn != null) return;

            _bagColumn = Column(panel);
            Place(CreateButton(_bagColumn, IconPainter.ArrowUp(), () => Texts.T("runas_btn_takeall"),
                () =>
                {
                    int n = InventoryActions.TakeAll(BagStorage.Current(LocalPlayer), null);
                    if (n > 0) Gui.m_moveItemEffects.Create(Gui.transform.position,
                        Quaternion.identity, null, 1f, -1, default);
                }).Rect, 0);
            Place(SortButton(_bagColumn, "bolsa", () => BagStorage.Current(LocalPlayer)).Rect, 1);
        }

        private static RectTransform _bagColumn;

        /// <summary>
        /// Ícone cacheado por prefab: as células reservadas consultam o ObjectDB a cada
        /// atualização da grade.
        /// </summary>
        private static readonly Dictionary<string, Sprite> ReservedIcons = new Dictionary<string, Sprite>();

        private static Sprite ReservedIcon(string prefab)
        {
            // Null results are cached as well, so a missing prefab isn't looked up on every grid
            // update.
            if (ReservedIcons.TryGetValue(prefab, out var cached)) return cached;
            var pref = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            cached = pref != null ? pref.GetComponent<ItemDrop>()?.m_itemData.GetIcon() : null;
            ReservedIcons[prefab] = cached;
            return cached;
        }

        /// <summary>
        /// O texto de peso do baú vai para o canto superior direito da janela, junto com o ícone
        /// de carga; o contêiner original dele é escondido.
        /// </summary>
        private static void BuildChestWeight(InventoryGui gui)
        {
            var text = gui.m_containerWeight;
            if (text == null) return;
            // Read before WeightBadge moves the text into its own holder.
            var originalParent = text.transform.parent;

            var frame = Frame(gui.m_container);
            WeightBadge(gui, frame, text);
            // When the text sat directly under the chest window, that parent is left alone, since
            // hiding it would hide the whole window.
            if (originalParent != null && originalParent != gui.m_container)
                originalParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Peso com o ícone de carga do jogo: reusa o texto recebido ou cria um novo.
        /// </summary>
        internal const float WeightIcon = 24f, WeightFont = 16f;
        private const float WeightMargin = 14f, WeightCenterY = 19f, WeightFontSize = 12f;

        internal static TMP_Text WeightBadge(InventoryGui gui, RectTransform frame, TMP_Text text = null)
        {
            var holder = new GameObject("RdY_Peso", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter));
            var hRt = holder.transform as RectTransform;
            hRt.SetParent(frame, false);
            hRt.anchorMin = hRt.anchorMax = new Vector2(1f, 1f);
            hRt.pivot = new Vector2(1f, 0.5f);
            // Pivot at middle-right: the badge's right edge sits 14 px in from the corner, centred
            // 19 px down.
            hRt.anchoredPosition = new Vector2(-WeightMargin, -WeightCenterY);

            // o tamanho do ícone segue o do texto
            float icon = EquipmentPanel.StatIconSize(gui) * WeightFontSize / 13f;

            var layout = holder.GetComponent<HorizontalLayoutGroup>();
            layout.spacing = 5f;
            layout.childAlignment = TextAnchor.MiddleRight;
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;
            var fitter = holder.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Reuses the player window's weight sprite and falls back to a painted one when it is
            // not found.
            var weight = gui.m_player.Find("Weight/weight_icon")?.GetComponent<Image>();
            var iconGo = new GameObject("Icone", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            iconGo.transform.SetParent(holder.transform, false);
            var le = iconGo.GetComponent<LayoutElement>();
            le.preferredWidth = le.minWidth = icon;
            le.preferredHeight = le.minHeight = icon;
            var img = iconGo.GetComponent<Image>();
            img.sprite = weight != null && weight.sprite != null ? weight.sprite : IconPainter.Weight();
            img.color = Gold;
            img.preserveAspect = true;
            img.raycastTarget = false;

            if (text == null)
                text = EquipmentPanel.NewText(holder.transform, "", WeightFontSize, Color.white, TextAlignmentOptions.Right, "Roboto.ttf");
            else
                text.transform.SetParent(holder.transform, false);
            text.alignment = TextAlignmentOptions.Right;
            text.color = Color.white;
            text.font = ModFonts.Get("Roboto.ttf", text.font);
            text.fontStyle = FontStyles.Normal;
            text.enableAutoSizing = false;
            text.fontSize = WeightFontSize;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            return text;
        }

        // ---------------- criação dos botões ----------------

        /// <summary>
        /// Cria um botão quadrado dentro de um lugar do tamanho da célula: fundo arredondado,
        /// borda dourada e ícone opcional.
        /// </summary>
        internal static SquareButton CreateButton(Transform parent, Sprite icon, Func<string> tip,
            Action onClick, Func<bool> active = null)
        {
            var go = new GameObject("RdY_Botao", typeof(RectTransform), typeof(Image), typeof(Button));
            var rt = (RectTransform)go.transform;
            rt.sizeDelta = new Vector2(ButtonSize, ButtonSize);
            // lugar do botão: o quadrado fica no centro
            var place = new GameObject("RdY_Lugar", typeof(RectTransform)).GetComponent<RectTransform>();
            place.SetParent(parent, false);
            place.anchorMin = place.anchorMax = new Vector2(0f, 1f);
            place.pivot = new Vector2(0, 1);
            place.sizeDelta = new Vector2(ButtonSize, ButtonSize);
            rt.SetParent(place, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            var back = go.GetComponent<Image>();
            back.sprite = EquipmentPanel.RoundedSprite();
            back.type = Image.Type.Sliced;
            // A multiplier of 2 halves the on-screen size of the sliced corners.
            back.pixelsPerUnitMultiplier = 2f;
            back.color = Dark;

            var borderGo = new GameObject("Borda", typeof(RectTransform), typeof(Image));
            var br = (RectTransform)borderGo.transform;
            br.SetParent(rt, false);
            br.anchorMin = Vector2.zero;
            br.anchorMax = Vector2.one;
            br.offsetMax = br.offsetMin = Vector2.zero;
            var border = borderGo.GetComponent<Image>();
            border.sprite = OutlineSprite(4f);      // redondo
            border.type = Image.Type.Sliced;
            border.pixelsPerUnitMultiplier = 2f;
            border.color = Gold;
            border.raycastTarget = false;

            var sb = go.AddComponent<SquareButton>();
            sb.Rect = place; sb.Inner = rt; sb.Back = back; sb.Border = border;
            sb.Tip = tip; sb.Active = active;

            if (icon != null)
            {
                var iconGo = new GameObject("Icone", typeof(RectTransform), typeof(Image));
                var ir = (RectTransform)iconGo.transform;
                ir.SetParent(rt, false);
                // An 18% inset on each side leaves the icon 64% of the button.
                ir.anchorMin = new Vector2(0.18f, 0.18f);
                ir.anchorMax = new Vector2(0.82f, 0.82f);
                ir.offsetMax = ir.offsetMin = Vector2.zero;
                sb.Icon = iconGo.GetComponent<Image>();
                sb.Icon.sprite = icon;
                sb.Icon.color = Gold;
                sb.Icon.raycastTarget = false;
            }

            var button = go.GetComponent<UnityEngine.UI.Button>();
            // No Selectable transition, because SquareButton.Update drives all the colours.
            button.transition = Selectable.Transition.None;
            button.onClick.AddListener(() =>
            {
                // The exception is logged and swallowed, so a failing action doesn't break the UI
                // click dispatch.
                try { onClick?.Invoke(); }
                catch (Exception e) { Jotunn.Logger.LogWarning($"Botão: {e}"); }
            });
            return sb;
        }

        /// <summary>
        /// A borda vem de um sprite fatiado com bordas uniformes (border 11 em 32 px) e raio de
        /// 10 px; <paramref name="w"/> é a espessura do traço. Um sprite por espessura.
        /// </summary>
        private static readonly Dictionary<float, Sprite> Outlines = new Dictionary<float, Sprite>();

        internal static Sprite OutlineSprite(float w = 2.5f)
        {
            // A destroyed Unity sprite compares equal to null, so it is rebuilt. The key is the
            // exact float thickness.
            if (Outlines.TryGetValue(w, out var cached) && cached != null) return cached;

            const int size = 32;
            const float border = 11f;
            const float r = 10f;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // cobertura fora menos cobertura dentro: anel de espessura w no perímetro
                    float outer = Coverage(x, y, size, r, 0f);
                    float inner = Coverage(x, y, size, r, w);
                    // Outer coverage minus inner coverage leaves only a ring of width w at the
                    // edge.
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(outer - inner)));
                }
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply();
            // 11 px slice borders on a 32 px texture keep the 10 px rounded corners unstretched
            // when sliced.
            var s = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            Outlines[w] = s;
            return s;
        }

        /// <summary>
        /// Cobertura do centro do pixel por um retângulo arredondado com antialias de 1 px,
        /// recuado <paramref name="inset"/> de cada lado.
        /// </summary>
        private static float Coverage(int x, int y, int size, float r, float inset)
        {
            var p = new Vector2(x + 0.5f, y + 0.5f);
            var lo = new Vector2(inset, inset);
            var hi = new Vector2(size - inset, size - inset);
            float dist = r - inset;
            // The 0.5 floor keeps the corner radius positive when the inset reaches r. Example: r
            // = 10, inset 4 gives radius 6 inside the square from 4 to 28.
            float radius = Mathf.Max(0.5f, dist);
            var q = new Vector2(Mathf.Clamp(p.x, lo.x + radius, hi.x - radius),
                                Mathf.Clamp(p.y, lo.y + radius, hi.y - radius));
            float sd = Vector2.Distance(p, q);
            float to = Mathf.Min(Mathf.Min(p.x - lo.x, hi.x - p.x), Mathf.Min(p.y - lo.y, hi.y - p.y));
            // More than half a pixel outside the inset square means no coverage.
            if (to < -0.5f) return 0f;
            // Both ramps span one pixel: the first fades past the rounded corner, the second past
            // the straight edges.
            return Mathf.Clamp01(radius - sd + 0.5f) * Mathf.Clamp01(to + 0.5f);
        }

        // ---------------- organização ----------------

        private static readonly Dictionary<string, InventoryActions.SortMode> SortModes
            = new Dictionary<string, InventoryActions.SortMode>();
        private static readonly HashSet<string> SortUsed = new HashSet<string>();

        /// <summary>
        /// Botão de organizar: o primeiro clique usa o modo atual, os seguintes passam ao próximo
        /// dos três modos. O modo por nome mostra "A-Z" em texto; os outros, um ícone.
        /// </summary>
        private static SquareButton SortButton(Transform parent, string key, Func<Inventory> target)
        {
            // Declared before assignment so the click lambda can capture it. The lambda only reads
            // it on a click, after CreateButton has returned.
            SquareButton sb = null;
            sb = CreateButton(parent, null, () => Texts.T("runas_btn_sort_" + (int)ModeOf(key)),
                () =>
                {
                    var inv = target();
                    if (inv == null) return;
                    // HashSet.Add is true only on the first click for a key, so that click keeps
                    // the current mode. Later clicks advance it modulo 3, e.g. 0→1→2→0. Modes are
                    // stored per key ("inventario", "bau", "bolsa") for the whole session, not per
                    // chest.
                    if (!SortUsed.Add(key))
                        SortModes[key] = (InventoryActions.SortMode)(((int)ModeOf(key) + 1) % 3);
                    InventoryActions.Sort(inv, ModeOf(key));
                    PaintSort(sb, key);
                });

            var iconGo = new GameObject("Icone", typeof(RectTransform), typeof(Image));
            var ir = (RectTransform)iconGo.transform;
            ir.SetParent((RectTransform)sb.transform, false);
            ir.anchorMin = new Vector2(0.2f, 0.2f);
            ir.anchorMax = new Vector2(0.8f, 0.8f);
            ir.offsetMin = ir.offsetMax = Vector2.zero;
            sb.Icon = iconGo.GetComponent<Image>();
            sb.Icon.raycastTarget = false;

            // Example: 32 × 0.36 ≈ 11.5 pt for the "A-Z" text.
            sb.IconText = EquipmentPanel.NewText(sb.transform, "A-Z", ButtonSize * 0.36f, Gold,
                TextAlignmentOptions.Center, "Roboto-Bold.ttf");
            var tr = sb.IconText.rectTransform;
            tr.anchorMin = Vector2.zero;
            tr.anchorMax = Vector2.one;
            tr.offsetMin = tr.offsetMax = Vector2.zero;
            sb.IconText.textWrappingMode = TextWrappingModes.NoWrap;

            PaintSort(sb, key);
            return sb;
        }

        private static InventoryActions.SortMode ModeOf(string key) =>
            SortModes.TryGetValue(key, out var m) ? m : InventoryActions.SortMode.Name;

        private static void PaintSort(SquareButton sb, string key)
        {
            var mode = ModeOf(key);
            // Name mode shows the text, Type the pyramid, and any other mode the weight icon.
            sb.IconText.gameObject.SetActive(mode == InventoryActions.SortMode.Name);
            sb.Icon.gameObject.SetActive(mode != InventoryActions.SortMode.Name);
            sb.Icon.sprite = mode == InventoryActions.SortMode.Type
                ? IconPainter.Pyramid() : IconPainter.Weight();
        }

        // ---------------- ações ----------------

        /// <summary>
        /// Texto da busca: os slots cujo nome localizado não o contém ficam esmaecidos na grade.
        /// </summary>
        internal static string Query = "";

        private static void ToggleFavorite()
        {
            bool was = FavoriteMode;
            CancelModes();
            FavoriteMode = !was;
        }

        /// <summary>
        /// Lixeira em dois cliques: o primeiro entra no modo de marcação, o segundo abre a
        /// confirmação com a quantidade marcada. Aceitar apaga os itens marcados do inventário,
        /// da bolsa e do baú aberto.
        /// </summary>
        private static void TrashClick()
        {
            // The first click only enters marking mode. A second click with nothing marked just
            // leaves it.
            if (!TrashMode) { CancelModes(); TrashMode = true; return; }
            if (Marked.Count == 0) { CancelModes(); return; }
            // The count is taken when the dialog opens, for its text.
            int n = Marked.Count;
            ConfirmDialog.Open(
                Texts.T("runas_trash_title"),
                Texts.T("runas_trash_confirm", n),
                Texts.T("runas_trash_yes"),
                Texts.T("runas_trash_no"),
                () =>
                {
                    // The chest or bag may be absent. Marked items are deleted from whichever of
                    // the three inventories holds them.
                    int done = InventoryActions.Delete(Marked,
                        LocalPlayer?.m_inventory, BagStorage.Current(LocalPlayer), BagWindow.OpenChest(Gui));
                    // Entering trash mode already cancelled the other modes, so only the marks and
                    // this flag need resetting.
                    Marked.Clear();
                    TrashMode = false;
                    Message("runas_trash_done", done);
                },
                () => { CancelModes(); });
        }

        /// <summary>
        /// Depositar monte: leva os itens do jogador para o baú aberto e para a bolsa. Mensagem
        /// com o total e som quando algo foi movido.
        /// </summary>
        private static void QuickStack()
        {
            var p = LocalPlayer;
            if (p == null) return;
            var chest = BagWindow.OpenChest(Gui);
            var bag = BagStorage.Current(p);
            // The chest is filled first, then the bag. n is the combined total moved.
            int n = InventoryActions.QuickStack(chest, p.m_inventory)
                  + InventoryActions.QuickStack(bag, p.m_inventory);
            Message(n > 0 ? "runas_qs_done" : "runas_qs_none", n);
            if (n > 0)
                Gui.m_moveItemEffects.Create(Gui.transform.position, Quaternion.identity, null, 1f, -1, default);
        }

        /// <summary>Reabastecer: do inventário para o baú e a bolsa, e da bolsa para o baú.</summary>
        private static void Restock()
        {
            var p = LocalPlayer;
            if (p == null) return;
            var chest = BagWindow.OpenChest(Gui);
            var bag = BagStorage.Current(p);
            // A second pass refills the chest from the bag after the player's own items.
            int n = InventoryActions.Restock(new[] { p.m_inventory }, new[] { chest, bag })
                  + InventoryActions.Restock(new[] { bag }, new[] { chest });
            Message(n > 0 ? "runas_restock_done" : "runas_restock_none", n);
        }

        private static readonly Color MarkRed = new Color(0.92f, 0.26f, 0.2f, 1f);

        /// <summary>
        /// Modo de reserva: o botão alterna o modo e o clique numa célula do baú reserva ou
        /// libera a célula para o item clicado.
        /// </summary>
        internal static bool ReserveMode;
        private static SquareButton _reserveButton;

        // ---------------- modos de clique nos itens ----------------

        /// <summary>
        /// Favoritar e lixeira trabalham clicando nos itens: o clique é consumido no
        /// <c>OnSelectedItem</c> abaixo. Um modo por vez.
        /// </summary>
        internal static bool FavoriteMode, TrashMode;

        /// <summary>
        /// Marcação vermelha da lixeira, só do cliente (não persiste): cai com os modos.
        /// </summary>
        internal static readonly HashSet<ItemDrop.ItemData> Marked = new HashSet<ItemDrop.ItemData>();

        /// <summary>
        /// Desliga todos os modos, limpa a marcação e fecha a confirmação.
        /// </summary>
        internal static void CancelModes()
        {
            FavoriteMode = false;
            ReserveMode = false;
            TrashMode = false;
            Marked.Clear();
            ConfirmDialog.Close();
        }

        [HarmonyPatch(typeof(InventoryGui), "Awake")]
        private static class AwakePatch
        {
            /// <summary>
            /// Low priority runs this postfix after other Awake postfixes, so it sees the grid as
            /// they left it.
            /// </summary>
            [HarmonyPriority(Priority.Low)]
            private static void Postfix(InventoryGui __instance)
            {
                try
                {
                    // o quadrado tem metade da largura do slot do jogo
                    var slot = __instance.m_playerGrid.m_elementPrefab.transform as RectTransform;
                    // ButtonSize must be set before BuildInventory and BuildChest, because every
                    // size is read when the buttons are created. Buttons never resize afterwards.
                    // Example: a 70 px slot gives 35. A zero or missing width keeps the previous
                    // value.
                    if (slot != null && slot.rect.width > 0f)
                        ButtonSize = Mathf.Round(slot.rect.width * 0.5f);
                    BuildInventory(__instance);
                    BuildChest(__instance);
                    __instance.gameObject.AddComponent<InputWatcher>();
                }
                catch (Exception e) { Jotunn.Logger.LogWarning($"Botões das janelas: {e}"); }
            }
        }

        /// <summary>
        /// Clique nos itens durante os modos de reserva, favoritar e lixeira: consome o evento
        /// nativo. Item protegido na lixeira: aviso e sem efeito.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        private static class ClickPatch
        {
            /// <summary>
            /// Priority.First runs this prefix before other mods' prefixes on OnSelectedItem.
            /// </summary>
            [HarmonyPriority(Priority.First)]
            private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
            {
                // While dragging, this block is skipped. The other modes are off because modes are
                // exclusive, so the native click goes on and drops the dragged item.
                if (ReserveMode && __instance.m_dragGo == null)
                {
                    var chest = __instance.m_currentContainer;
                    // Only a click on the open chest's own grid reserves. Any other click in
                    // reserve mode is still swallowed by the return below.
                    if (chest != null && ReferenceEquals(grid.GetInventory(), chest.GetInventory())
                        && ChestReservations.Allowed(chest))
                    {
                        // célula vazia sem reserva não faz nada
                        string existing = ChestReservations.ReservedAt(chest.GetInventory(), pos.x, pos.y);
                        // Returning false skips the game's own click handling for this cell.
                        if (item == null && existing == null) return false;
                        // A non-null result means a reservation was set, and the message then
                        // names the clicked item.
                        if (ChestReservations.Toggle(chest, pos, item) != null)
                            Message("runas_reserve_set", Localization.instance.Localize(item.m_shared.m_name));
                        else
                            Message("runas_reserve_clear");
                    }
                    return false;
                }
                // With no click mode on, or while dragging, the native handler runs unchanged.
                if (!FavoriteMode && !TrashMode) return true;
                if (__instance.m_dragGo != null) return true;
                var inv = grid.GetInventory();

                // célula vazia: nada a marcar
                if (item == null) return false;

                if (FavoriteMode)
                {
                    // favoritos só no inventário do jogador e na bolsa
                    if (inv == LocalPlayer?.m_inventory || BagStorage.IsBagInventory(inv))
                        InventoryActions.ToggleFavorite(item);
                    return false;
                }

                // lixeira: o clique marca / desmarca
                if (InventoryActions.IsProtected(inv, item))
                {
                    Message("runas_trash_protected");
                    return false;
                }
                // Remove returns false when the item was not marked, so one click toggles the
                // mark.
                if (!Marked.Remove(item)) Marked.Add(item);
                return false;
            }
        }

        /// <summary>
        /// Em qualquer modo de clique o clique direito nos itens é bloqueado.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "OnRightClickItem")]
        private static class RightClickPatch
        {
            private static bool Prefix()
            {
                // Right-click actions on items are blocked while any click mode is on.
                return !FavoriteMode && !TrashMode && !ReserveMode;
            }
        }

        /// <summary>
        /// Marcas por cima dos slots: estrela de favorito, X vermelho da lixeira e bandeira de
        /// reserva; ícone esmaecido do item reservado em célula vazia; slots fora da busca
        /// esmaecidos.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        private static class OverlayPatch
        {
            private static void Postfix(InventoryGrid __instance)
            {
                var inv = __instance.m_inventory;
                if (inv == null) return;
                foreach (var elem in __instance.m_elements)
                {
                    if (elem == null) continue;
                    var pos = elem.Position;
                    var item = inv.GetItemAt(pos.x, pos.y);
                    Overlay(elem, "RdY_Fav", IconPainter.Star(), Gold,
                        new Vector2(0.03f, 0.6f), new Vector2(0.37f, 0.94f), InventoryActions.IsFavorite(item));
                    Overlay(elem, "RdY_X", IconPainter.Cross(), MarkRed,
                        new Vector2(0.22f, 0.22f), new Vector2(0.78f, 0.78f), item != null && Marked.Contains(item));
                    string reserved = ChestReservations.ReservedAt(inv, pos.x, pos.y);
                    Overlay(elem, "RdY_Reserva", IconPainter.Flag(), Gold,
                        new Vector2(0.64f, 0.64f), new Vector2(0.95f, 0.95f), reserved != null);

                    // slot reservado sem item: ícone esmaecido do prefab reservado
                    if (reserved != null && item == null && elem.m_icon != null)
                    {
                        var reservedIcon = ReservedIcon(reserved);
                        if (reservedIcon != null)
                        {
                            elem.m_icon.enabled = true;
                            elem.m_icon.sprite = reservedIcon;
                            // The game's own icon image is reused at 28% alpha to show the
                            // reserved item's icon.
                            elem.m_icon.color = new Color(1f, 1f, 1f, 0.28f);
                        }
                    }

                    // busca: fora do filtro baixa a opacidade do slot inteiro
                    bool match = item == null || string.IsNullOrEmpty(Query)
                        || Localization.instance.Localize(item.m_shared.m_name).IndexOf(Query, StringComparison.OrdinalIgnoreCase) >= 0;
                    var group = elem.GetComponent<CanvasGroup>();
                    // A CanvasGroup is added only on the first mismatch, then kept and reset to
                    // full alpha on later matches.
                    if (!match && group == null) group = elem.gameObject.AddComponent<CanvasGroup>();
                    if (group != null) group.alpha = match ? 1f : 0.22f;
                }
            }

            private static void Overlay(InventoryElement element, string name, Sprite sprite, Color color,
                Vector2 min, Vector2 max, bool on)
            {
                var t = element.transform.Find(name);
                if (t == null)
                {
                    // Overlays are created lazily, only the first time they are needed.
                    if (!on) return;
                    var go = new GameObject(name, typeof(RectTransform), typeof(Image));
                    var rt = (RectTransform)go.transform;
                    rt.SetParent(element.transform, false);
                    rt.anchorMin = min;
                    rt.anchorMax = max;
                    rt.offsetMin = rt.offsetMax = Vector2.zero;
                    var img = go.GetComponent<Image>();
                    img.sprite = sprite;
                    img.color = color;
                    img.raycastTarget = false;
                    t = rt;
                }
                if (t.gameObject.activeSelf != on) t.gameObject.SetActive(on);
                // Moved to last sibling so the mark draws above the slot's own children.
                if (on) t.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Os botões da bolsa de carga são criados quando o painel dela passa a existir.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "UpdateInventory")]
        private static class UpdatePatch
        {
            private static void Postfix()
            {
                // Checked outside the try, so the cheap test runs each update and the build only
                // once.
                if (_bagColumn == null && BagWindow.Panel != null)
                {
                    try { BuildBag(); }
                    catch (Exception e) { Jotunn.Logger.LogWarning($"Botões da bolsa: {e}"); }
                }
            }
        }

        /// <summary>
        /// Esconde os botões nativos de pegar/empilhar tudo e mostra o botão de reserva só onde a
        /// armazenagem permite.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
        private static class ContainerPatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                // This runs on every container update, so the native buttons are hidden again
                // whenever the game shows them.
                if (__instance.m_takeAllButton != null && __instance.m_takeAllButton.gameObject.activeSelf)
                    __instance.m_takeAllButton.gameObject.SetActive(false);
                if (__instance.m_stackAllButton != null && __instance.m_stackAllButton.gameObject.activeSelf)
                    __instance.m_stackAllButton.gameObject.SetActive(false);
                // armazenagem que não permite reserva: botão some e o modo desliga
                if (_reserveButton != null)
                {
                    bool show = ChestReservations.Allowed(__instance.m_currentContainer);
                    if (_reserveButton.Rect.gameObject.activeSelf != show) _reserveButton.Rect.gameObject.SetActive(show);
                    // Opening storage that disallows reservations also turns reserve mode off.
                    if (!show && ReserveMode) ReserveMode = false;
                }
            }
        }

        /// <summary>
        /// Fechar a janela derruba os modos, recolhe a busca e esconde o balão.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "Hide")]
        private static class HidePatch
        {
            private static void Postfix()
            {
                // Closing the window always ends the modes and clears the trash marks.
                CancelModes();
                InventorySearch.Collapse();
                FloatingTip.Hide(null);
            }
        }

        /// <summary>
        /// -1 never equals a frame count, so no frame is marked until Esc is used.
        /// </summary>
        private static int _escapeFrame = -1;

        /// <summary>
        /// Esc com a janela aberta recolhe a busca ou cancela os modos, e marca o quadro para que
        /// os gets do ZInput o consumam. Clique fora da interface cancela os modos.
        /// </summary>
        private sealed class InputWatcher : MonoBehaviour
        {
            private void Update()
            {
                if (!InventoryGui.IsVisible()) return;
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // primeiro recolhe a busca, depois os modos e a confirmação
                    if (InventorySearch.Expanded)
                    {
                        InventorySearch.Collapse();
                        // Recording the frame keeps ConsumesEscape true for the rest of this
                        // frame, even though Expanded is already false. The game's own Esc check
                        // through ZInput later in the same frame is then swallowed, so one press
                        // only collapses the search.
                        _escapeFrame = Time.frameCount;
                    }
                    else if (TrashMode || FavoriteMode || ReserveMode || ConfirmDialog.IsOpen)
                    {
                        CancelModes();
                        // Same frame mark as above: this Esc only drops the modes and the dialog,
                        // and is not seen again by ZInput this frame.
                        _escapeFrame = Time.frameCount;
                    }
                }

                // clique fora da interface cancela o modo (não com a confirmação aberta)
                if ((TrashMode || FavoriteMode || ReserveMode) && !ConfirmDialog.IsOpen && Input.GetMouseButtonDown(0)
                    && EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject())
                    CancelModes();
            }
        }

        [HarmonyPatch]
        private static class ButtonInputPatch
        {
            /// <summary>
            /// Every public static bool overload of GetButtonDown, GetButton and GetButtonUp whose
            /// first parameter is a string gets patched. An overload added later with that shape is
            /// picked up too.
            /// </summary>
            private static IEnumerable<MethodBase> TargetMethods()
            {
                foreach (var m in typeof(ZInput).GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.ReturnType == typeof(bool) &&
                        (m.Name == "GetButtonDown" || m.Name == "GetButton" || m.Name == "GetButtonUp") &&
                        m.GetParameters().Length >= 1 && m.GetParameters()[0].ParameterType == typeof(string))
                        yield return m;
            }

            /// <summary>
            /// __0 binds the first argument by position, so one postfix fits every overload
            /// whatever its parameter is named.
            /// </summary>
            private static void Postfix(string __0, ref bool __result)
            {
                if (!__result) return;
                // While the search has focus or RuneTable is open, every button query reports
                // false, so typed letters don't trigger game actions.
                if (SearchFocused || RuneTable.IsOpen) { __result = false; return; }
                // o B do controle é consumido como o Esc
                if (__0 == "JoyButtonB" && ConsumesEscape) __result = false;
            }
        }

        [HarmonyPatch]
        private static class KeyInputPatch
        {
            private static IEnumerable<MethodBase> TargetMethods()
            {
                foreach (var m in typeof(ZInput).GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.ReturnType == typeof(bool) &&
                        (m.Name == "GetKeyDown" || m.Name == "GetKey" || m.Name == "GetKeyUp") &&
                        m.GetParameters().Length >= 1 && m.GetParameters()[0].ParameterType == typeof(KeyCode))
                        yield return m;
            }

            private static void Postfix(KeyCode __0, ref bool __result)
            {
                if (!__result) return;
                // atalhos de teclado ficam livres enquanto a busca tem foco
                if (SearchFocused || RuneTable.IsOpen) { __result = false; return; }
                // Esc já usado para recolher a busca ou cancelar os modos
                if (__0 == KeyCode.Escape && ConsumesEscape) __result = false;
            }
        }

        [HarmonyPatch(typeof(Minimap), "InTextInput")]
        private static class TextInputPatch
        {
            /// <summary>
            /// Reporting text input makes the game treat the focused search field like its own text
            /// fields.
            /// </summary>
            private static void Postfix(ref bool __result)
            {
                // enquanto a busca tem foco, o jogo a trata como campo de texto
                if (SearchFocused) __result = true;
            }
        }

        internal static bool SearchFocused => InventorySearch.Focused;

        /// <summary>
        /// Esc (e o B do controle) é do mod enquanto há modo, confirmação ou busca aberta, e no
        /// quadro em que ele já foi usado.
        /// </summary>
        internal static bool ConsumesEscape => TrashMode || FavoriteMode || ReserveMode || ConfirmDialog.IsOpen
                                               || InventorySearch.Expanded
                                               || UnityEngine.Time.frameCount == _escapeFrame;
    }
}
