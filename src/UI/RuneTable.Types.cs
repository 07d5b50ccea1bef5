/*
 * Nested helper types for the static RuneTable: enums for tabs, categories and craft kinds, small
 * data holders, and MonoBehaviours that animate and take input for the altar window. The
 * MonoBehaviours share state through RuneTable's static members such as _overPreview, _overStone,
 * _hover, _placement and Busy. PreviewInput sets _overStone each frame while a placement exists,
 * and Engrave reads it to hold the glyphs at HoverGlow. CubeInput lights cube regions on hover and
 * calls SetView on click. Dropdown builds its option list on demand and closes it before reporting
 * a choice. CraftPick turns a selected recipe into an item predicate.
 */
using System;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RunasDeYggdrasil.UI;

internal static partial class RuneTable
{
    // ---------- Runas ----------
    private struct SubCategory
    {
        public int Order;
        public string Token;

        public SubCategory(int order, string token)
        {
            Order = order;
            Token = token;
        }
    }

    private enum AltarTab
    {
        Items,
        Extraction,
        Restoration,
        Reforge,
        Storage
    }

    private enum ItemTab
    {
        Runes,
        Enhance
    }

    private enum MainCategory
    {
        Utilitarios,
        Armas,
        Escudos,
        Armaduras
    }

    private enum StorageTab
    {
        Trophies,
        Runes,
        Materials
    }

    /// <summary>
    /// Chooses the predicate CraftPick.Match returns: Worn and Upgrade use Enhancements matchers,
    /// and Rune compares item names with the rune's token.
    /// </summary>
    private enum Craft
    {
        Worn,
        Upgrade,
        Rune
    }

    /// <summary>
    /// Pairs one chisel kind with the CanvasGroup and border image of its card and a flag for
    /// whether it is available.
    /// </summary>
    private sealed class ChiselCard
    {
        public ChiselKind Kind;
        public CanvasGroup Group;
        public Image Border;
        public bool Available;
    }


    // Trilha de brilho da gravação: sobe, sustenta pulsando e decai.

    private sealed class CarveGlow : MonoBehaviour
    {
        /// <summary>
        /// Total run time in seconds. The fade-out starts at Duration - 0.4 = 2.0 s, and the
        /// component disables itself once _t reaches Duration.
        /// </summary>
        private const float Duration = 2.4f;

        public Image Glow;

        public RectTransform Icon;

        /// <summary>
        /// Called once when the trail ends. Update clears it before invoking, so each assigned
        /// callback runs at most once.
        /// </summary>
        public Action Done;

        /// <summary>
        /// Elapsed unscaled seconds. Nothing in this class resets it.
        /// </summary>
        private float _t;

        private void Update()
        {
            // Unscaled time keeps the glow running while game time is paused or slowed.
            _t += Time.unscaledDeltaTime;
            // Ramps from 0 to 1 over the first 0.25 s; at 0.1 s up is 0.4.
            var up = Mathf.Clamp01(_t / 0.25f);

            // Stays at 1 until 2.0 s, then falls to 0 at 2.4 s; at 2.2 s it is 0.2 / 0.4 = 0.5.
            var down = Mathf.Clamp01((Duration - _t) / 0.4f);

            // Oscillates between 0.3 and 1.0 at 6 rad/s.
            var pulse = 0.65f + 0.35f * Mathf.Sin(_t * 6f);
            if (Glow != null)
            {
                // Alpha peaks at 0.9 and reaches 0 at Duration, where down is 0, so the glow ends
                // invisible.
                Glow.color = new Color(Gold.r, Gold.g, Gold.b, 0.9f * up * down * pulse);

                Glow.rectTransform.localScale = Vector3.one * (0.9f + 0.15f * Mathf.Sin(_t * 3f) + CubeBand * up);
            }

            if (Icon != null)
            {
                // A single half-sine over the first 0.5 s that peaks at 18% larger at 0.25 s, then
                // stays at 0 so the icon settles at scale 1.
                var bump = _t < 0.5f ? Mathf.Sin(_t / 0.5f * Mathf.PI) * 0.18f : 0f;

                Icon.localScale = Vector3.one * (1f + bump);
            }

            if (_t < Duration)
                return;

            // Disabling stops Update, so the last frame's values remain.
            enabled = false;

            // Copying and clearing before the call means a callback that assigns a new Done is not
            // wiped afterwards.
            var cb = Done;

            Done = null;

            cb?.Invoke();
        }
    }

    // ---------- Gravação ----------
    private sealed class Engrave : MonoBehaviour
    {
        // Tempos em segundos: parada até 0.12, sai até 0.38 e volta até 0.53, quando bate.
        private const float Hold = 0.12f;

        private const float Out = 0.26f;

        private const float In = 0.15f;

        // Brilho da gravação: depois da batida os glifos acendem, sustentam até 1.5s e apagam até GlowTime;
        // com o mouse sobre a pedra repousam em HoverGlow.
        private const float GlowTime = 2f;

        private const float HoverGlow = 1.35f;

        /// <summary>
        /// Local position the stone returns to. Capture sets it.
        /// </summary>
        private Vector3 _rest;

        /// <summary>
        /// Axis of the lift, in the same parent space as localPosition.
        /// </summary>
        private Vector3 _dir;

        /// <summary>
        /// Peak displacement along _dir, reached at the end of the Out phase.
        /// </summary>
        private float _lift;

        private float _t;

        private SpriteRenderer[] _glyphs;

        private Color[] _colors;

        private Vector3[] _scales;

        /// <summary>
        /// -1 means the strike has not happened yet; otherwise it holds the _t at which it
        /// happened.
        /// </summary>
        private float _struck = -1f;

        /// <summary>
        /// True for the 0.53 s of hold, out and back.
        /// </summary>
        public bool Moving => _t < Hold + Out + In;

        /// <summary>
        /// Last boost written to the glyphs. 1 means their original colours and scales.
        /// </summary>
        private float _shownBoost = 1f;

        // Reinicia o passeio da pedra; o primeiro uso guarda as cores e escalas originais dos glifos.
        public static Engrave Play(GameObject stone, float lift)
        {
            // Reusing the component keeps the colours and scales captured the first time.
            // Capturing again from glyphs that are still brightened would bake the boost into the
            // base values.
            var engrave = stone.GetComponent<Engrave>();
            if (engrave == null)
            {
                engrave = stone.AddComponent<Engrave>();
                // The true argument includes inactive children.
                engrave._glyphs = stone.GetComponentsInChildren<SpriteRenderer>(true);
                engrave._colors = new Color[engrave._glyphs.Length];
                engrave._scales = new Vector3[engrave._glyphs.Length];
                for (var i = 0; i < engrave._glyphs.Length; i++)
                {
                    engrave._colors[i] = engrave._glyphs[i].color;
                    engrave._scales[i] = engrave._glyphs[i].transform.localScale;
                }
            }

            engrave._t = 0f;
            engrave._struck = -1f;
            engrave._lift = lift;
            // Restores the base look before restarting, so a replay in mid-glow starts from
            // original colours.
            engrave.Apply(1f);
            // The current local position becomes the rest point, so the stone should be at rest
            // when Play is called.
            engrave.Capture();
            return engrave;
        }

        // Guarda a posição atual como ponto de retorno, para onde a pedra volta depois do passeio.
        public void Capture()
        {
            _rest = transform.localPosition;
            // Rotating forward by the local rotation gives the stone's facing axis in parent
            // space.
            _dir = transform.localRotation * Vector3.forward;
        }

        private void Update()
        {
            _t += Time.unscaledDeltaTime;
            // s stays 0 during the hold and after the return.
            var s = 0f;
            if (_t >= Hold && _t < Hold + Out)
            {
                var u = (_t - Hold) / Out;
                // Ease-out on the way out: u = 0.5 gives s = 0.75.
                s = 1f - (1f - u) * (1f - u);
            }
            else if (_t >= Hold + Out && _t < Hold + Out + In)
            {
                var u = (_t - Hold - Out) / In;
                // Ease-in on the way back: u = 0.5 gives 0.75, and u = 1 gives 0.
                s = 1f - u * u;
            }

            // Keeps writing for 0.1 s past the return, so a frame that jumps past 0.53 s still
            // lands the stone exactly on _rest, where s = 0.
            if (_t < Hold + Out + In + 0.1f)
                transform.localPosition = _rest + _dir * (s * _lift);
            if (_t < Hold + Out + In)
                return;

            // The strike sound and sparks fire only once per Play.
            if (_struck < 0f)
            {
                _struck = _t;
                PlayStrike();
                // The x of the world scale sizes the sparks to the stone.
                Sparks(transform.position, transform.forward, transform.lossyScale.x);
            }

            var glit = _t - _struck;
            // _overStone is set by PreviewInput while the mouse is over the placed stone.
            var resting = _overStone ? HoverGlow : 1f;
            // At the strike boost is 1 + 1.8 + 1.5 = 4.3. The flash term fades out over In
            // seconds, leaving 2.8 until 1.5 s. The main term then falls linearly to 1 at 2.0 s,
            // for example 1.9 at 1.75 s. Max keeps a hovered stone at or above 1.35, and after
            // GlowTime the value is exactly the resting one.
            var boost = glit >= GlowTime
                ? resting
                : Mathf.Max(
                    resting,
                    1f + 1.8f * (glit < 1.5f ? 1f : (GlowTime - glit) / (GlowTime - 1.5f)) + (glit < In ? 1.5f * (1f - glit / In) : 0f));
            // Só repinta os glifos quando o brilho muda.
            if (!Mathf.Approximately(boost, _shownBoost))
                Apply(boost);
        }

        private void Apply(float boost)
        {
            // Recorded first so the next Update compares against what is actually shown.
            _shownBoost = boost;
            for (var i = 0; i < _glyphs.Length; i++)
            {
                // Skips renderers destroyed since they were captured.
                if (_glyphs[i] == null)
                    continue;

                var c = _colors[i];
                // Only RGB is scaled, so transparency is unchanged.
                _glyphs[i].color = new Color(c.r * boost, c.g * boost, c.b * boost, c.a);
                // Only glyphs at sortingOrder 0 grow, by a quarter of the boost above 1: a boost
                // of 2.8 gives 1.45. Others keep their captured scale, and z is never scaled.
                var growth = _glyphs[i].sortingOrder == 0 ? 1f + 0.25f * (boost - 1f) : 1f;
                _glyphs[i].transform.localScale = new Vector3(_scales[i].x * growth, _scales[i].y * growth, _scales[i].z);
            }
        }
    }

    // ---------- Apresentação ----------
    private sealed class PreviewInput : MonoBehaviour, IDragHandler, IEventSystemHandler, IScrollHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// NaN makes the first comparison in Update unequal, so the first frame over the preview
        /// always processes the mouse.
        /// </summary>
        private Vector2 _last = new Vector2(float.NaN, float.NaN);

        /// <summary>
        /// Returns null for overlay canvases, which is the camera Unity's screen-to-UI conversions
        /// expect in that mode.
        /// </summary>
        private Camera UiCamera

        {
            get
            {
                var cv = GetComponentInParent<Canvas>()?.rootCanvas;
                return cv != null && cv.renderMode != RenderMode.ScreenSpaceOverlay ? cv.worldCamera : null;
            }
        }

        public void OnPointerEnter(PointerEventData e)
        {
            _overPreview = true;
            // Forces a hover update on the next frame even if the mouse has not moved.
            _hoverDirty = true;
        }

        public void OnPointerExit(PointerEventData e)
        {
            _overPreview = false;
            // The stone hover is also dropped, which returns Engrave's resting glow to 1.
            _overStone = false;

            // Com uma posição já escolhida, sair da área não desfaz a mira; sem ela, a mira vaga é limpa.
            if (_placement != null || _hover == null || Busy)
                return;

            // Clears both the hover and its target before refreshing the pending state.
            _hover = _hoverTarget = null;
            UpdatePending();
        }

        private void OnDisable()
        {
            // The exit event may not arrive when the object is disabled, so the flags are cleared
            // here as well.
            _overPreview = false;
            _overStone = false;
        }

        // Lê o mouse a cada quadro, porque o evento de movimento pode não vir quando o mouse sai pela
        // borda da janela.
        private void Update()
        {
            if (!_overPreview)
                return;

            var mouse = (Vector2)Input.mousePosition;

            // Any held button counts as dragging, so the aim freezes while the camera is orbited
            // or panned.
            var dragging = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
            if ((mouse != _last || _hoverDirty) && !dragging && !Busy)
            {
                _last = mouse;
                _hoverDirty = false;

                // Com posição escolhida, só acompanha se o mouse está sobre a pedra posta.
                if (_placement != null)
                {
                    // While a placement exists, only the hover over the placed stone is tracked,
                    // and Engrave reads this flag for HoverGlow.
                    _overStone = RayAt((RectTransform)transform, mouse, UiCamera, out var hit) && OnPlacedStone(hit);
                }
                else
                {
                    // Without a placement, the aim follows the mouse. Glide then eases the stone
                    // toward it every frame.
                    Follow((RectTransform)transform, mouse, UiCamera);
                }
            }

            // Sem posição escolhida, a pedra desliza até a mira a cada quadro.
            if (_placement == null)
                Glide(Time.unscaledDeltaTime);
        }

        public void OnPointerClick(PointerEventData e)
        {
            // A click that ends a drag is ignored, so releasing after an orbit neither places nor
            // removes a stone.
            if (e.dragging)
                return;
            if (e.button == PointerEventData.InputButton.Left)
            {
                // Left click places and right click removes, both at the press position.
                ClickAt((RectTransform)transform, e.position, e.pressEventCamera);
            }
            else if (e.button == PointerEventData.InputButton.Right)
            {
                RemoveAt((RectTransform)transform, e.position, e.pressEventCamera);
            }
        }

        public void OnDrag(PointerEventData e)
        {
            // While Busy, drags do not move the camera.
            if (Busy)
                return;
            if (e.button == PointerEventData.InputButton.Middle)
            {
                if (_camera == null)
                    return;
                var canvas = GetComponentInParent<Canvas>()?.rootCanvas;
                // Rect height times the canvas scale factor gives the preview's height in screen
                // pixels, the same units as e.delta.
                var height = ((RectTransform)transform).rect.height * (canvas != null ? canvas.scaleFactor : 1f);
                // The visible height at distance d is 2·d·tan(fov/2). For d = 2 and fov = 60 that
                // is about 2.31 units over 600 px, or 0.00385 per pixel. Max(1, height) avoids
                // dividing by zero.
                var worldPerPx = 2f * Distance() * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Max(1f, height);
                var t = _camera.transform;
                // Subtracting the delta makes the scene follow the cursor.
                _pan -= (t.right * e.delta.x + t.up * e.delta.y) * worldPerPx;
            }
            else if (e.button == PointerEventData.InputButton.Left)
            {
                // 0.4 degrees per pixel. Pitch is clamped to ±89 so the view never flips over the
                // poles.
                _yaw += e.delta.x * 0.4f;
                _pitch = Mathf.Clamp(_pitch - e.delta.y * 0.4f, -89f, 89f);
            }

            // Runs for any drag button, including right, even when only middle and left change the
            // view.
            UpdateCamera();
        }

        public void OnScroll(PointerEventData e)
        {
            // Mathf.Sign returns 1 for 0, which is why a zero delta is rejected separately.
            var step = Mathf.Sign(e.scrollDelta.y);
            if (e.scrollDelta.y == 0f)
                return;
            // Shift and Control adjust size and rotation before the Busy check, so they work while
            // Busy. Plain zoom does not.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                SetSize(_size + step * SizeStep);
                return;
            }

            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                SetRotation(_rotation + step * RotationStep);
                return;
            }

            if (Busy)
                return;



            // Each notch multiplies zoom by 0.88 or 1.14, within [0.15, 3]. One step in and one
            // out give 1.0032, not exactly 1.
            _zoom = Mathf.Clamp(_zoom * (step > 0 ? 0.88f : 1.14f), 0.15f, 3f);
            UpdateCamera();
        }
    }

    private sealed class SlotPulse : MonoBehaviour
    {
        public Image Glow;

        private void Update()
        {
            if (Glow == null)
                return;

            var c = Glow.color;

            // Alpha swings between 0.5 and 0.85 with a period of about 1.57 s, and the RGB of the
            // glow is kept.
            c.a = 0.5f + 0.35f * (0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f));

            Glow.color = c;
        }
    }

    private sealed class TabLook : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
    {
        public Image Back;

        public Image Line;

        public TMP_Text Label;

        public bool Active;

        /// <summary>
        /// Active takes precedence over hover, and the underline shows only on the active tab.
        /// </summary>
        public void Paint(bool hover)

        {
            Label.color = Active ? Gold : hover ? new Color(0.92f, 0.92f, 0.94f) : Muted;

            Back.color = Active ? new Color(Gold.r, Gold.g, Gold.b, 0.1f) : hover ? new Color(1f, 1f, 1f, GlideTime) : new Color(1f, 1f, 1f, 0f);

            Line.enabled = Active;
        }

        public void OnPointerEnter(PointerEventData e)
        {
            Paint(true);
        }

        public void OnPointerExit(PointerEventData e)
        {
            Paint(false);
        }
    }

    // ---------- Dropdown próprio ----------
    // Dropdown.options descarta o ícone grande do slot, então a fonte carrega os mesmos sprites do
    // slot em paralelo, na mesma ordem das opções. Lista em painel arredondado, com a escolha em
    // dourado; a lista abre já rolada até a opção atual.
    private sealed partial class Dropdown
    {
        private void Open()
        {
            // Closing first keeps at most one list open. With no options, nothing opens.
            CloseList();
            if (_options.Count == 0)
                return;
            // A transparent full-window catcher, extended 4000 units past each edge, closes the
            // list when clicked outside the options. A fully transparent Image still receives
            // raycasts.
            var root = new GameObject("RdY_Lista", typeof(RectTransform), typeof(Image), typeof(Button));
            _listRoot = (RectTransform)root.transform;
            _listRoot.SetParent(_window, false);
            Stretch(_listRoot);
            _listRoot.offsetMin = new Vector2(-4000f, -4000f);
            _listRoot.offsetMax = new Vector2(4000f, 4000f);
            root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            root.GetComponent<Button>().onClick.AddListener(CloseList);

            var corners = new Vector3[4];
            // Corner 0 is the bottom-left. With the panel's pivot at its top-left, the list hangs
            // just below the button at the same width.
            _button.GetWorldCorners(corners);
            var panel = new GameObject("Opcoes", typeof(RectTransform), typeof(Image), typeof(RectMask2D), typeof(ScrollRect));
            var panelRt = (RectTransform)panel.transform;
            panelRt.SetParent(_listRoot, false);
            panelRt.pivot = new Vector2(0f, 1f);
            panelRt.anchorMin = panelRt.anchorMax = new Vector2(0.5f, 0.5f);
            panelRt.position = corners[0];
            // 30 per row plus 8 for padding, capped at 320: 5 options give 158, and 12 give 368,
            // capped to 320.
            var height = Mathf.Min(_options.Count * 30f + 8f, 320f);
            panelRt.sizeDelta = new Vector2(_button.rect.width, height);
            var back = panel.GetComponent<Image>();
            back.sprite = EquipmentPanel.RoundedSprite();
            back.type = Image.Type.Sliced;
            back.pixelsPerUnitMultiplier = 2f;
            back.color = new Color(0.07f, 0.07f, 0.085f, 1f);
            Pop.Add(root, panelRt).Play(true);

            var content = new GameObject("Itens", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            var contentRt = (RectTransform)content.transform;
            contentRt.SetParent(panelRt, false);
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            // Anchored to the top with zero size, so the ContentSizeFitter sets the height from
            // the rows.
            contentRt.sizeDelta = Vector2.zero;
            var vertical = content.GetComponent<VerticalLayoutGroup>();
            vertical.padding = new RectOffset(4, 4, 4, 4);
            vertical.childControlWidth = vertical.childControlHeight = true;
            vertical.childForceExpandWidth = true;
            vertical.childForceExpandHeight = false;
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var scroll = panel.GetComponent<ScrollRect>();
            scroll.content = contentRt;
            // The panel is its own viewport, and its RectMask2D clips rows outside it.
            scroll.viewport = panelRt;
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            SmoothScroll.Attach(scroll);

            for (var i = 0; i < _options.Count; i++)
            {
                // A per-iteration copy, because the for variable is shared by every closure
                // created in the loop.
                var index = i;

                var item = new GameObject("Opcao", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
                item.GetComponent<LayoutElement>().minHeight = 30f;
                item.transform.SetParent(contentRt, false);

                var current = i == _current;
                // White, so the Button's colour block alone decides the tint. Rows other than the
                // current one are transparent until hovered or pressed.
                item.GetComponent<Image>().color = Color.white;
                var button = item.GetComponent<Button>();
                var colors = button.colors;
                colors.normalColor = current ? new Color(Gold.r, Gold.g, Gold.b, 0.16f) : new Color(1f, 1f, 1f, 0f);
                colors.highlightedColor = new Color(Gold.r, Gold.g, Gold.b, current ? EnhanceInterval : 0.22f);
                // The selected colour equals the normal one, so a row keeps no highlight after it
                // takes focus.
                colors.selectedColor = colors.normalColor;
                colors.pressedColor = new Color(Gold.r, Gold.g, Gold.b, 0.4f);
                colors.colorMultiplier = 1f;
                colors.fadeDuration = 0.08f;
                button.colors = colors;

                var label = EquipmentPanel.NewText((RectTransform)item.transform, _options[i], 16f, current ? Gold : Color.white, TextAlignmentOptions.MidlineLeft, "Roboto.ttf");
                Stretch(label.rectTransform);
                label.rectTransform.offsetMin = new Vector2(_icons != null ? 40f : ParamFont, 0f);
                // An icon is added only when the list has a non-null sprite at this index, but the
                // label is indented whenever an icon list exists.
                if (_icons != null && i < _icons.Count && _icons[i] != null)
                {
                    var square = new GameObject("Icone", typeof(RectTransform), typeof(Image));
                    var squareRt = (RectTransform)square.transform;
                    squareRt.SetParent(item.transform, false);
                    squareRt.pivot = new Vector2(0f, 0.5f);
                    squareRt.anchorMin = squareRt.anchorMax = new Vector2(0f, 0.5f);
                    squareRt.anchoredPosition = new Vector2(BraidHeight, 0f);
                    squareRt.sizeDelta = new Vector2(22f, 22f);
                    var image = square.GetComponent<Image>();
                    image.sprite = _icons[i];
                    image.preserveAspect = true;
                    // Clicks pass through the icon to the row's Button.
                    image.raycastTarget = false;
                }

                label.textWrappingMode = TextWrappingModes.NoWrap;

                // The current row gets a gold bar 3 units wide over the middle 70% of its height.
                if (current)
                {
                    var bar = new GameObject("Atual", typeof(RectTransform), typeof(Image));
                    var barRt = (RectTransform)bar.transform;
                    barRt.SetParent(item.transform, false);
                    barRt.anchorMin = new Vector2(0f, 0.15f);
                    barRt.anchorMax = new Vector2(0f, 0.85f);
                    barRt.offsetMin = new Vector2(2f, 0f);
                    barRt.offsetMax = new Vector2(5f, 0f);
                    var image = bar.GetComponent<Image>();
                    image.color = Gold;
                    image.raycastTarget = false;
                }

                button.onClick.AddListener(() =>
               {
                   // Closes before notifying, so the handler sees the list already gone.
                   CloseList();
                   _onSelect?.Invoke(index);
               });
            }

            if (_current >= 0)
            {
                var visible = height - 8f;
                // Centres the current row and clamps to the scrollable range. For 20 options at
                // height 320, visible is 312, and row 10 gives 300 - 141 = 159, within [0, 288].
                var target = Mathf.Clamp(_current * 30f - (visible - 30f) * 0.5f, 0f, Mathf.Max(0f, _options.Count * 30f - visible));
                contentRt.anchoredPosition = new Vector2(0f, target);
            }
        }
    }

    private sealed class CubeTile
    {
        public SpriteRenderer Renderer;
    }


    // Passar o mouse sobre o cubo acende as casas daquela região; clicar leva a vista para ela.
    private sealed class CubeInput : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private bool _hover;
        /// <summary>
        /// The region whose tiles are lit, or null for none.
        /// </summary>
        private Vector3Int? _lit;

        private Camera UiCamera
        {
            get
            {
                var cv = GetComponentInParent<Canvas>()?.rootCanvas;
                return cv != null && cv.renderMode != RenderMode.ScreenSpaceOverlay ? cv.worldCamera : null;
            }
        }

        public void OnPointerEnter(PointerEventData e)
        {
            _hover = true;
        }

        public void OnPointerExit(PointerEventData e)
        {
            _hover = false;
            // Leaving the cube turns off any lit region.
            Light(null);
        }

        public void OnPointerClick(PointerEventData e)
        {
            // Only left clicks move the view, and none while Busy.
            if (e.button != PointerEventData.InputButton.Left || Busy)
                return;

            var region = RegionUnder((RectTransform)transform, e.position, UiCamera);
            if (region != null)
                SetView(region.Value);
        }

        private void Update()
        {
            // Polls every frame while hovered, so the lit region tracks the mouse without move
            // events.
            if (_hover)
                Light(RegionUnder((RectTransform)transform, Input.mousePosition, UiCamera));
        }

        private void Light(Vector3Int? region)
        {
            // Nullable equality compares values, so an unchanged region causes no repaint.
            if (region == _lit)
                return;

            // The old region is turned off before the new one is lit, so only one region shows at
            // a time.
            Paint(_lit, false);
            _lit = region;
            Paint(_lit, true);
        }

        private static void Paint(Vector3Int? region, bool lit)
        {
            // Null or unknown regions change nothing.
            if (region == null || !CubeRegions.TryGetValue(region.Value, out var tiles))
                return;

            foreach (var tile in tiles)
            {
                if (tile.Renderer != null)
                    tile.Renderer.enabled = lit;
            }
        }
    }


    // ---------- Troféus ----------
    private sealed class TrophyGroup
    {
        public string Prefab;
        public ItemDrop.ItemData Item;
        public int Count;
        public int Value;
        public int Biome;
        public bool Boss;
    }

    // ---------- Fabricação ----------
    private sealed class CraftPick
    {
        public Craft Type;
        public EnhancementKind Kind;
        public int Tier;
        public RuneDefinition Rune;
        public RuneTier RuneTier;

        public bool Same(CraftPick o)

        {
            // Equal when every field matches, with the rune compared by reference. A null argument
            // is never the same pick.
            return o != null && o.Type == Type && o.Kind == Kind && o.Tier == Tier && ReferenceEquals(o.Rune, Rune) && o.RuneTier == RuneTier;
        }

        /// <summary>
        /// Builds the "$token" form that Valheim uses in m_shared.m_name.
        /// </summary>
        public string RuneToken => "$" + Rune.NameToken(RuneTier);

        public Func<ItemDrop.ItemData, bool> Match
        {
            get
            {
                if (Type == Craft.Worn)
                    return Enhancements.WornMatch(Kind);
                if (Type == Craft.Upgrade)
                    return Enhancements.RestoredMatch(Kind, Tier);
                // The lambda captures this pick, so RuneToken is rebuilt on each call.
                return i => i.m_shared.m_name == RuneToken;
            }
        }
    }
}
