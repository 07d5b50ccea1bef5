using System;
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// The rune table: one panel where the player engraves a rune into a weapon. The rune is
    /// pressed onto the surface of the model the player actually clicked.
    /// </summary>
    /// <remarks>
    /// The pedestal hosts a SECOND camera rendering the item's own model into a render texture
    /// on the UI. The model is turned per weapon by <see cref="WeaponGlyphs.ModelAxes"/>.
    /// </remarks>
    internal static partial class RuneTable
    {
        #region Elements

        private static void RuneRow(RuneGroup g, ItemDrop.ItemData target, bool fits)
        {
            var preview = _item != null ? RuneInsertion.Preview(target, g.Rune) : null;
            string block = ItemBlock(_item) ?? ItemBlock(target);
            bool selected = g.Key == _runeKey;
            // The active selection counts as one more queued entry once it is ready. For example,
            // two queued copies plus a ready selection shows 3.
            int queued = RuneQueue.Count(q => q.Key == g.Key) + (selected && ActiveReady ? 1 : 0);
            // A selected rune that is not ready yet stays selectable, even when it does not fit.
            bool selectable = fits || (selected && !ActiveReady);

            GameObject row = new GameObject("Runa", typeof(RectTransform), typeof(Image),
                typeof(Button), typeof(LayoutElement), typeof(CanvasGroup));
            var rt = (RectTransform)row.transform;
            rt.SetParent(_runeList, false);
            row.GetComponent<LayoutElement>().minHeight = 56f;
            var bg = row.GetComponent<Image>();
            bg.sprite = EquipmentPanel.RoundedSprite();
            bg.type = Image.Type.Sliced;
            bg.pixelsPerUnitMultiplier = 2f;
            bg.color = selected ? new Color(Gold.r, Gold.g, Gold.b, 0.18f) : new Color(1f, 1f, 1f, 0.04f);

            // The border gets a child of its own.
            GameObject frame = new GameObject("Borda", typeof(RectTransform), typeof(Image));
            var fr = (RectTransform)frame.transform;
            fr.SetParent(rt, false);
            Stretch(fr);
            var border = frame.GetComponent<Image>();
            border.sprite = InventoryButtons.OutlineSprite(2.5f);
            border.type = Image.Type.Sliced;
            border.pixelsPerUnitMultiplier = 2f;
            border.color = selected ? Gold
                : queued > 0 ? new Color(0.55f, 0.78f, 1f, 0.8f) : new Color(1f, 1f, 1f, 0.12f);
            border.raycastTarget = false;
            // Only clickable, unselected rows react to hover, so the selected row keeps its gold
            // border.
            if (!selected && selectable)
            {
                // Hovering highlights the border.
                var hover = row.AddComponent<HoverBorder>();
                hover.Border = border;
                hover.Normal = border.color;
            }

            GameObject icon = new GameObject("Icone", typeof(RectTransform), typeof(Image));
            var ir = (RectTransform)icon.transform;
            ir.SetParent(rt, false);
            ir.pivot = ir.anchorMax = ir.anchorMin = new Vector2(0f, 0.5f);
            ir.anchoredPosition = new Vector2(8f, 0f);
            ir.sizeDelta = new Vector2(42f, 42f);
            var iconImage = icon.GetComponent<Image>();
            iconImage.sprite = g.Item.GetIcon();
            iconImage.preserveAspect = true;
            iconImage.raycastTarget = false;

            string hex = RuneColors.HexString(g.Rune.Element);
            string queuedMark = queued > 0
                ? " <size=80%><color=#8FC8FF>• " + Texts("runas_mesa_in_queue", queued) + "</color></size>"
                : "";
            TMP_Text left = EquipmentPanel.NewText(rt,
                $"<color={hex}>{g.Rune.DisplayName}</color> <color=#C8C8CC>{Texts("runas_tier_" + g.Tier)}</color>" + queuedMark,
                16f, Color.white, TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
            Place(left.rectTransform, new Vector2(0f, 0.5f), new Vector2(1f, 1f),
                new Vector2(60f, 0f), new Vector2(-50f, -4f));
            left.textWrappingMode = TextWrappingModes.NoWrap;

            // Negative availability is shown as 0.
            TMP_Text right = EquipmentPanel.NewText(rt, Texts("runas_mesa_count", Mathf.Max(0, Available(g))),
                14f, Gold, TextAlignmentOptions.MidlineRight, "Roboto.ttf");
            Place(right.rectTransform, new Vector2(1f, 0.5f), new Vector2(1f, 1f),
                new Vector2(-50f, 0f), new Vector2(-10f, -4f));

            // The item's block reason takes precedence, then the preview's refusal. Only a rune
            // that fits shows its effect, with the value trimmed by "0.##" (2.50 → "2.5", 3 →
            // "3").
            string detail = block != null || (preview != null && !preview.CanInsert)
                ? (block ?? preview.Reason)
                : Texts(g.Rune.PropertyToken, g.Rune.Value(g.Tier).ToString("0.##"));
            var info = EquipmentPanel.NewText(rt, detail, ParamFont,
                (block == null && (preview == null || preview.CanInsert))
                    ? new Color(0.78f, 0.78f, 0.82f) : new Color(0.85f, 0.45f, 0.4f),
                TextAlignmentOptions.TopLeft, "Roboto.ttf");
            Place(info.rectTransform, new Vector2(0f, 0f), new Vector2(1f, 0.5f),
                new Vector2(60f, 4f), new Vector2(-10f, 0f));
            info.textWrappingMode = TextWrappingModes.Normal;
            info.overflowMode = TextOverflowModes.Ellipsis;

            var button = row.GetComponent<Button>();
            button.transition = Selectable.Transition.None;
            // Copied into a local so both listeners capture this row's key.
            string key = g.Key;
            if (selectable && _item != null)
                button.onClick.AddListener(() =>
                {
                    // Clicking the selected rune again, while it is not ready, deselects it.
                    SelectRune(selected && !ActiveReady ? null : key);
                });
            else
            {
                button.interactable = false;
                // Selected or queued rows keep full opacity even when not clickable. Other rows
                // dim to 0.75 if they merely cannot be picked now, and to 0.45 if they are
                // blocked.
                if (!selected && queued == 0)
                    row.GetComponent<CanvasGroup>().alpha =
                        (block == null && (preview == null || preview.CanInsert)) ? 0.75f : 0.45f;
            }

            // Right-click takes one back out of the queue.
            row.AddComponent<RightClick>().Action = () =>
            {
                // The queue is frozen while an engraving runs.
                if (_installing) return;
                // On the active selection, right-click deselects instead of touching the queue.
                if (key == _runeKey) { SelectRune(null); return; }
                // Removes the most recently queued entry with this key, not the first.
                Unqueue(RuneQueue.LastOrDefault(q => q.Key == key));
            };
        }

        private static void PaintButton(Button button, TMP_Text label, bool on)
        {
            if (button == null) return;
            button.interactable = on;
            if (label != null) label.color = on ? Gold : new Color(0.5f, 0.5f, 0.53f);
            var hover = button.GetComponent<HoverBorder>();
            if (hover == null) return;
            // A disabled button loses its hover, and its border goes grey.
            hover.enabled = on;
            if (hover.Border != null)
                hover.Border.color = on ? hover.Normal : new Color(1f, 1f, 1f, 0.15f);
        }

        private static void RefreshStats()
        {
            // Until a rune is selected, or while the chosen one cannot reach the weapon, it shows
            // the weapon as it stands.
            if (_statsContent == null) return;
            if (_item == null)
            {
                // With no item there is nothing to compare, so the stats area is emptied.
                for (int i = _statsContent.childCount - 1; i >= 0; i--)
                    UnityEngine.Object.Destroy(_statsContent.GetChild(i).gameObject);
                _comparing = false;
                return;
            }

            var font = InventoryGui.instance != null ? InventoryGui.instance.m_recipeDecription.font : null;

            // The enhance tab previews the queued enhancements.
            if (_itemTab == ItemTab.Enhance)
            {
                // With an empty enhance queue, the item is shown unchanged.
                var enhanced = EnhanceQueue.Count > 0 ? EnhancementEffects.PreviewItem(_item, EnhanceQueue) : null;
                _comparing = enhanced != null;
                if (enhanced != null)
                    ItemTooltip.ShowIn(_statsContent, enhanced, null, null, font, _item, Texts("runas_mesa_enh_green"));
                else
                    ItemTooltip.ShowIn(_statsContent, _item, null, null, font, null, null);
                return;
            }

            var work = Work();
            var selected = Selected();
            // Nothing is previewed for a selection while the working item is blocked.
            var future = selected != null && ItemBlock(work) == null
                ? RuneInsertion.PreviewItem(work, selected.Rune, selected.Tier) : null;
            // A queue counts on its own, before any rune is selected.
            if (future == null && RuneQueue.Count > 0) future = work;
            _comparing = future != null;
            if (future != null)
                ItemTooltip.ShowIn(_statsContent, future, null, null, font, _item, Texts("runas_mesa_green"));
            else
                ItemTooltip.ShowIn(_statsContent, _item, null, null, font, null, null);
        }
        private static void UpdateStatus()
        {
            if (_status == null) return;
            string text;
            var selected = Selected();
            var work = Work();
            if (_item == null) text = Texts("runas_ui_noitems");
            else if (ItemBlock(_item) != null) text = ItemBlock(_item);
            else if (selected == null)
                text = RuneQueue.Count > 0 ? Texts("runas_mesa_queue_ready", RuneQueue.Count)
                    : Texts("runas_ui_choose_rune");
            else if (ItemBlock(work) != null) text = ItemBlock(work);
            else
            {
                text = !HasModel ? Texts("runas_mesa_no_model")
                    : _placement == null ? Texts("runas_mesa_pick_place")
                    : Texts("runas_mesa_ready_more");
                var preview = RuneInsertion.Preview(work, selected.Rune);
                if (preview.Completes != null)
                    text += "\n<color=#" + ColorUtility.ToHtmlStringRGB(Gold) + ">"
                        + Texts("runas_ui_word_complete", Texts(preview.Completes.NameToken), preview.SocketsToSeal) + "</color>";
                else if (preview.Paths.Count > 0)
                    text += "\n<color=#" + ColorUtility.ToHtmlStringRGB(Gold) + ">"
                        + Texts("runas_ui_word_path", Texts(preview.Paths[0].NameToken),
                            RuneInsertion.InsertedIds(work).Count + 1, preview.Paths[0].Sequence.Length) + "</color>";
                if (RuneQueue.Count > 0)
                    text = "<color=#8FC8FF>" + Texts("runas_mesa_queue_count", RuneQueue.Count) + "</color>  " + text;
            }
            // While engraving, this replaces every status worked out above.
            if (_installing) text = Texts("runas_mesa_engraving");
            _status.text = text;
            // An item with no sockets offers carving, which needs CanHoldRunes. Otherwise the
            // button needs a free socket.
            if (_engraveText != null) _engraveText.text = Texts(_item != null && SocketData.GetSocketCount(_item) == 0
                ? "runas_mesa_carve" : "runas_mesa_install");
            bool canEngrave = !_installing && _item != null &&
                (SocketData.GetSocketCount(_item) == 0 ? CanHoldRunes(_item) : HasFreeSocket(_item));
            PaintButton(_engraveButton, _engraveText, canEngrave);
            RefreshSlots();

            _centerHint.text = _item == null ? Texts("runas_ui_noitems")
                : !HasModel ? Texts("runas_mesa_no_model") : "";
        }

        /// <summary>
        /// A dialog over the window: a dark layer that dims it, with a rounded box of
        /// <paramref name="size"/> in the middle, which is returned.
        /// </summary>
        private static RectTransform Dialog(string name, Vector2 size, out RectTransform overlay)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            overlay = (RectTransform)go.transform;
            overlay.SetParent(_window, false);
            Stretch(overlay);
            go.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f); // dims the window behind it

            var boxGo = new GameObject("Caixa", typeof(RectTransform), typeof(Image));
            var box = (RectTransform)boxGo.transform;
            box.SetParent(overlay, false);
            box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
            box.sizeDelta = size;
            var image = boxGo.GetComponent<Image>();
            image.sprite = EquipmentPanel.RoundedSprite();
            image.type = Image.Type.Sliced;
            image.color = ItemTooltip.Background;
            ItemTooltip.AddCorners(box);
            Pop.Add(go, box).Play(true, null);
            return box;
        }

        /// <summary>Asks for confirmation, naming every queued rune.</summary>
        private static void AskInstall()
        {
            string Label(QueuedRune v) => v.Rune.DisplayName + " " + Texts("runas_tier_" + v.Tier);
            // Not while an engraving is still running.
            if (_installing) return;
            // Items without sockets go to the chisel instead of the confirmation.
            if (_item != null && SocketData.GetSocketCount(_item) == 0 && CanHoldRunes(_item))
            {
                OpenChisel(_item);
                return;
            }
            var list = ToEngrave();
            if (_item == null || list.Count == 0)
            {
                // The usual reason for an empty list is a selected rune that has no place on the
                // model yet.
                if (Selected() != null && HasModel && _placement == null)
                    _status.text = Texts("runas_mesa_pick_place");
                else UpdateStatus();
                return;
            }

            // The whole sequence is checked before any of it is spent: a later rune may no longer
            // fit the item an earlier one has already changed.
            var work = _item;
            // Only the first rune's socket is kept, and the single-rune question shows it 1-based.
            // For example, socket 0 reads as "1".
            int index = -1;
            foreach (var q in list)
            {
                var check = RuneInsertion.Preview(work, q.Rune);
                if (!check.CanInsert) { _status.text = check.Reason; return; }
                if (index < 0) index = check.SocketIndex;
                // Each check runs against the previous preview, so _item is never changed here.
                // "work" ends as the item with the whole list applied.
                work = RuneInsertion.PreviewItem(work, q.Rune, q.Tier);
            }

            // Any earlier dialog is removed first, so confirmations never stack.
            CloseConfirm();
            var box = Dialog("RdY_Confirmar", new Vector2(560f, 230f), out _confirm);

            string question = list.Count == 1
                ? Texts("runas_ui_confirm", Label(list[0]), index + 1, NameOf(_item))
                : Texts("runas_mesa_confirm_many", string.Join(", ", list.Select(Label)), NameOf(_item));
            // A runeword is named only when the full sequence ends on a different word than the
            // item already has.
            string from = RuneInsertion.GetRuneword(_item), to = RuneInsertion.GetRuneword(work);
            var word = to != null && to != from ? RunewordCatalog.Find(to) : null;
            if (word != null) question += "\n\n" + Texts("runas_mesa_confirm_word", Texts(word.NameToken));
            var message = EquipmentPanel.NewText(box, question, 17f, Color.white,
                TextAlignmentOptions.Center, "Roboto.ttf");
            Place(message.rectTransform, Vector2.zero, Vector2.one,
                new Vector2(Margin, 76f), new Vector2(-Margin, -24f));
            message.textWrappingMode = TextWrappingModes.Normal;

            var no = SmallButton(box, CloseConfirm, out TMP_Text noLabel);
            noLabel.text = Texts("runas_ui_no");
            Place((RectTransform)no.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(-200f, 24f), new Vector2(-12f, 62f));
            var yes = SmallButton(box, DoInstall, out TMP_Text yesLabel);
            yesLabel.text = Texts("runas_ui_yes");
            Place((RectTransform)yes.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(12f, 24f), new Vector2(200f, 62f));
        }
        private static void CloseConfirm()
        {
            if (_confirm == null) return;
            UnityEngine.Object.Destroy(_confirm.gameObject);
            _confirm = null;
        }
        /// <summary>
        /// The engraving: every queued pebble makes its own descent and squash, one after another,
        /// before the inventory is touched - so the item cannot change out from under a stone that is
        /// still falling.
        /// </summary>
        private static void DoInstall()
        {
            CloseConfirm();
            var list = ToEngrave();
            var watch = _root != null ? _root.GetComponent<Watcher>() : null;
            // Rechecked because state may have changed while the dialog was open. The coroutine
            // needs the Watcher on the root.
            if (_item == null || list.Count == 0 || _installing || watch == null) return;
            // The item is passed in so the sequence can tell if the table switched items during
            // the animation.
            watch.StartCoroutine(InstallSequence(list, _item));
        }
        private static System.Collections.IEnumerator InstallSequence(List<QueuedRune> list, ItemDrop.ItemData item)
        {
            _installing = true;
            // Must run after the flag is set, or the button would still be enabled.
            UpdateStatus(); // disables the engrave button; a second batch cannot start underneath the first

            foreach (var q in list)
            {
                // Entries with no stone, or a model destroyed meanwhile, only skip their
                // animation. The second loop still inserts them.
                if (q.Stone == null || _model == null) continue;
                float size = q.Placement?.Size ?? _size;
                // The stone is scaled by its placement's size, or by the current size when the
                // entry has none.
                var anim = Engrave.Play(q.Stone,
                    WeaponGlyphs.StoneRadius(_model, size) * 2.2f);
                while (anim != null && anim.Moving) yield return null;
                // Real time, so this pause ignores Time.timeScale.
                yield return new WaitForSecondsRealtime(0.12f); // a visible squash beat before the next
            }

            // The WHOLE animated sequence runs before the item is touched.
            var inv = (Player.m_localPlayer as Humanoid)?.GetInventory();
            RunewordDefinition word = null;
            int carved = 0;
            string bit = null;
            // Stops at the first failure of any kind. Runes inserted before that point stay
            // inserted, and the message reports only the count that succeeded.
            foreach (var q in list)
            {
                // The table may have moved to another item while the stones were falling. In that
                // case nothing more is inserted into the item captured when the sequence started.
                if (inv == null || _item != item) break;
                if (!RunasDeYggdrasil.Items.AltarStore.Find(i => i.m_shared.m_name == q.Key, out var from, out var stone)) break;

                bit = NameOf(stone);
                if (!RuneInsertion.Insert(from, item, stone, q.Placement, out var now)) break;
                carved++;
                // If several insertions complete a word, the last one is reported.
                if (now != null) word = now;
            }

            _installing = false;
            // A completed word outranks the count message. Zero insertions show nothing.
            string message = word != null ? Texts("runas_msg_word", Texts(word.NameToken))
                : carved == 1 ? Texts("runas_msg_inserted", bit, NameOf(item))
                : carved > 1 ? Texts("runas_mesa_inserted_many", carved, NameOf(item)) : null;
            if (message != null) MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, message);

            ForgetPlacement();
            RefreshItems(null);
        }
        #endregion

        #region Preview

        private static bool HasModel => _model != null;

        /// <summary>The camera is a stage of its own, far from the world, rendering one small
        /// model into a texture the panel only displays.</summary>
        private static void BuildPreviewCamera()
        {
            // Rebuilding replaces any earlier camera and stage, so only one of each exists.
            if (_camera != null) UnityEngine.Object.Destroy(_camera.gameObject);
            if (_pivot != null) UnityEngine.Object.Destroy(_pivot.gameObject);
            var camGo = new GameObject("RdY_AltarCamera");
            // Kept across scene loads, like the pivot below.
            UnityEngine.Object.DontDestroyOnLoad(camGo);
            _camera = camGo.AddComponent<Camera>();
            _camera.targetTexture = _texture;
            _camera.cullingMask = 1 << PreviewLayer; // the preview layer only: nothing of the real world
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = new Color(0.05f, 0.05f, 0.065f, 1f);
            _camera.fieldOfView = 25f;
            _camera.nearClipPlane = 0.01f;
            _camera.farClipPlane = 50f;
            var lightGo = new GameObject("Luz");
            var light = lightGo.AddComponent<Light>();
            light.type = LightType.Point;
            light.range = 30f;
            light.intensity = 1.6f;
            light.transform.SetParent(camGo.transform, false);
            light.transform.localPosition = new Vector3(1.5f, 1.5f, 0f);

            var pivot = new GameObject("RdY_AltarPivo");
            UnityEngine.Object.DontDestroyOnLoad(pivot);
            _pivot = pivot.transform;
            _pivot.position = PreviewOrigin; // far from any terrain or water

            // The camera only sees the table while it is open.
            camGo.SetActive(false);
            pivot.SetActive(false);
        }

        /// <summary>Shows or hides the camera and its stage.</summary>
        private static void SetPreviewActive(bool on)
        {
            if (_camera != null) _camera.gameObject.SetActive(on);
            if (_pivot != null) _pivot.gameObject.SetActive(on);
            SetCubeActive(on);
        }

        /// <summary>
        /// Removes the model shown together with the queue, the pending stone, the engraving and
        /// the hover state that belonged to it.
        /// </summary>
        private static void ClearPreview()
        {
            // The queue belongs to the model it was placed on, so it goes with it.
            ClearQueue();
            if (_model != null) UnityEngine.Object.Destroy(_model);
            _model = null;
            _pending = null;
            _pendingKey = null;
            _engrave = null;
            _surface = null;
            _hover = _hoverTarget = null;
        }

        /// <summary>
        /// Instantiates the item's own model - the <c>attach</c> child of its drop prefab - as a
        /// child of a pivot on its own camera's stage: the same mesh the player sees dropped in the
        /// world. A prefab without "attach" is shown from its own icon.
        /// </summary>
        /// <remarks>
        /// Instantiated under a <c>ZNetView.m_forceDisableInit</c> guard, so the copy's
        /// <see cref="ZNetView"/> does not initialise itself.
        ///
        /// A prefab's own <see cref="Collider"/>s and <see cref="Rigidbody"/>s are dropped, and
        /// every <see cref="ParticleSystem"/> switched off.
        /// </remarks>
        private static void BuildModel()
        {
            ClearPreview();
            // Hidden until it is known there is no attach model to show instead.
            _centerIcon.enabled = false;
            if (_item == null || _pivot == null) return;
            Transform attach = _item.m_dropPrefab != null ? _item.m_dropPrefab.transform.Find("attach") : null;
            if (attach == null)
            {
                _centerIcon.sprite = _item.GetIcon();
                _centerIcon.enabled = _centerIcon.sprite != null;
                return;
            }

            // The flag is static, so it also affects every other instantiation while it is set.
            // The finally clears it even if Instantiate throws.
            ZNetView.m_forceDisableInit = true;
            try { _model = UnityEngine.Object.Instantiate(attach.gameObject); }
            finally { ZNetView.m_forceDisableInit = false; }
            // The prefab's attach child can be stored inactive, and the copy keeps that state
            // until it is switched on here.
            _model.SetActive(true);
            RuneSurface.RevealHidden(_model);
            // The copy is display-only, so it is kept out of physics. Destroy takes effect at the
            // end of the frame.
            foreach (var c in _model.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.Destroy(c);
            foreach (var r in _model.GetComponentsInChildren<Rigidbody>(true)) UnityEngine.Object.Destroy(r);
            foreach (var ps in _model.GetComponentsInChildren<ParticleSystem>(true)) ps.gameObject.SetActive(false);

            _model.transform.SetParent(_pivot, false);
            _model.transform.localPosition = Vector3.zero;
            _model.transform.localRotation = Quaternion.identity;
            SetLayer(_model.transform);

            // Each new model starts from the default view.
            _yaw = _pitch = 0f; _zoom = 1f; _pan = Vector3.zero;
            Orient();
            _surface = RuneSurface.Of(_model);
            // No surface may mean no clickable mesh. Report it instead of searching the screen
            // with a ray that can never hit.
            if (_surface.IsEmpty) Jotunn.Logger.LogWarning("Altar: sem superfície clicável em "
                + _item.m_dropPrefab.name + ": " + _surface.Report);
            WeaponGlyphs.Build(_model, _item, PreviewLayer);
            // Runs again after the glyphs are built, so everything added since also sits on the
            // preview layer the camera renders.
            SetLayer(_model.transform);

            UpdatePending();
            UpdateCamera();
        }

        /// <summary>Turns the model to the on-screen glass. The axis is chosen per weapon in
        /// <see cref="WeaponGlyphs.ModelAxes"/>, then the model is centred on the pivot.</summary>
        private static void Orient()
        {
            if (!WeaponGlyphs.ModelAxes(_model, out var axis, out var up)) return;
            // Inverting this look rotation sends the model's up direction to -Z, toward the camera
            // that sits on -Z at zero yaw and pitch, and its axis to +X. For example, up = Z and
            // axis = X give a look rotation with forward -Z and up -Y, so the axis lands on screen
            // right. This only holds exactly when axis and up are perpendicular.
            var target = Quaternion.LookRotation(-up, Vector3.Cross(-up, axis));
            _model.transform.localRotation = Quaternion.Inverse(target);
            _model.transform.localPosition = Vector3.zero;
            var rs = _model.GetComponentsInChildren<Renderer>();
            if (rs.Length == 0) return;
            // Bounds start from the first renderer rather than an empty default, so the centre is
            // not pulled toward the origin.
            var b = rs[0].bounds;
            foreach (var r in rs) b.Encapsulate(r.bounds);
            // Bounds are in world space, so the model is shifted by the gap between their centre
            // and the pivot.
            _model.transform.position += _pivot.position - b.center;
            // The floor of 0.1 keeps the camera distance above zero for tiny or flat models.
            _radius = Mathf.Max(0.1f, b.extents.magnitude);
        }

        private static void SetLayer(Transform t)
        {
            t.gameObject.layer = PreviewLayer;
            foreach (Transform c in t) SetLayer(c);
        }

        /// <summary>Distance at which the object's bounding sphere fits the field of view.</summary>
        private static float Distance() => _radius / Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 1.15f * _zoom;

        private static void UpdateCamera()
        {
            if (_camera == null || _pivot == null) return;
            var rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            // The camera orbits the pivot at the fitted distance, offset by the pan.
            _camera.transform.position = _pivot.position + _pan + rotation * new Vector3(0f, 0f, -Distance());
            _camera.transform.rotation = rotation;
            UpdateCubeCamera(rotation);
            // Moving the camera invalidates the hovered surface point.
            _hoverDirty = true;
        }
        #endregion

        #region Value entry

        /// <summary>True while a value is being edited, and for the frame right after that ends.</summary>
        private static bool EditingValue => ValueEntry.Active != null || Time.frameCount - _valueEntryEnd <= 1;

        #endregion

        #region Building

        private static void Stretch(RectTransform rt, float inset = 0f)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, inset); rt.offsetMax = new Vector2(-inset, -inset);
        }

        /// <summary>Sets a rect's anchors and offsets in one call.</summary>
        private static void Place(RectTransform rt, Vector2 min, Vector2 max, Vector2 offMin, Vector2 offMax)
        {
            rt.anchorMin = min; rt.anchorMax = max;
            rt.offsetMin = offMin; rt.offsetMax = offMax;
        }

        /// <summary>A view that fills the whole window. Each tab and the list are one of these,
        /// and their parts place themselves inside it.</summary>
        private static RectTransform Layer(string name)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(_window, false);
            Stretch(rt);
            return rt;
        }

        /// <summary>A column heading, its top-left corner at <paramref name="pos"/>. It is 26 high,
        /// so the lists under it start 30 below the top.</summary>
        private static void Label(RectTransform parent, string text, Vector2 pos, float width)
        {
            var label = EquipmentPanel.NewText(parent, text, 19f, Gold, TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
            var rt = label.rectTransform;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = new Vector2(width, 26f);
            label.textWrappingMode = TextWrappingModes.NoWrap;
        }

        /// <summary>
        /// A rounded dark button with a thin gold border that lights on hover. The caller sets the
        /// text and size of <paramref name="label"/> and places the button.
        /// </summary>
        /// <remarks>
        /// The label is a stretched child, so a caller may move its offsets. The border sits in a
        /// <see cref="HoverBorder"/>, which <see cref="PaintButton"/> greys out when disabled.
        /// </remarks>
        private static Button SmallButton(RectTransform parent, Action onClick, out TMP_Text label)
        {
            var go = new GameObject("Botao", typeof(RectTransform), typeof(Image), typeof(Button));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            var back = go.GetComponent<Image>();
            back.sprite = EquipmentPanel.RoundedSprite();
            back.type = Image.Type.Sliced;
            back.pixelsPerUnitMultiplier = 2f;
            back.color = Dark;

            var border = Outline(rt, new Color(Gold.r, Gold.g, Gold.b, 0.55f));
            var hover = go.AddComponent<HoverBorder>();
            hover.Border = border;
            hover.Normal = border.color;

            label = EquipmentPanel.NewText(rt, "", 16f, Gold, TextAlignmentOptions.Center, "Alegreya.ttf");
            Stretch(label.rectTransform);
            label.textWrappingMode = TextWrappingModes.NoWrap;

            var button = go.GetComponent<Button>();
            // The hover border and PaintButton do all the colouring.
            button.transition = Selectable.Transition.None;
            button.onClick.AddListener(() => onClick?.Invoke());
            return button;
        }
        #endregion
    }
}
