/*
 * Runs the altar table's material picker, timed restore and combine crafts, and the chisel overlay
 * that carves sockets into an item. It also holds the table's dropdown, small pointer behaviours,
 * a pop animation, a per-frame Watcher, and Harmony postfixes that mute game input while the table
 * is open. The chisel flow goes in order: OpenChisel builds one card per chisel, a card click sets
 * _chiselPick and repaints, Carve spends the chisel and enables the CarveGlow with FinishCarve as
 * its callback, and FinishCarve closes the overlay and refreshes the view. DoRestore starts
 * CraftSequence on the root's Watcher, and the _restoring flag it sets is read by DoRestore, the
 * Watcher's Escape handling and the Shift refresh. All of this shares the static fields of the
 * partial class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    // Painel da bancada: itens, restauracao e aprimoramento.
    internal static partial class RuneTable
    {
        /// <summary>
        /// Shared palette for the table. Gold also becomes a hex rich-text colour in Carve's
        /// success message and tints borders, carets, selection and the dropdown chevron.
        /// </summary>
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f);
        private static readonly Color Dark = new Color(0.14901961f, 0.14901961f, 0.14901961f, 1f);
        private static readonly Color Muted = new Color(0.65f, 0.65f, 0.68f);
        private static readonly Color Occupied = new Color(1f, 0.80f, 0.30f);
        private static readonly Color Applying = new Color(0.35f, 0.68f, 1f);
        private static readonly Color EnhanceBlue = new Color(0.35f, 0.64f, 1f);
        private static readonly Color EnhanceNext = new Color(0.68f, 0.86f, 1f);
        private static readonly Color BraidGray = new Color(0.80f, 0.80f, 0.83f, 0.85f);
        private static readonly Color HelpGray = new Color(0.62f, 0.62f, 0.66f);
        /// <summary>
        /// _tab is also read by the Watcher, which refreshes the restore panel on a Shift change
        /// only while the Restoration tab is showing.
        /// </summary>
        private static AltarTab _tab = AltarTab.Items;
        private static ItemTab _itemTab = ItemTab.Runes;
        private static readonly List<GameObject> TopTabs = new List<GameObject>();
        private static readonly List<GameObject> StorageTabs = new List<GameObject>();
        private static readonly List<GameObject> RuneOnly = new List<GameObject>();
        private static readonly List<GameObject> EnhanceOnly = new List<GameObject>();
        private static readonly List<EnhancementPick> EnhanceQueue = new List<EnhancementPick>();
        /// <summary>
        /// A value of -1 means the player has made no explicit tier choice, so ResolveTier falls
        /// back to the first affordable tier.
        /// </summary>
        private static int _tierChoice = -1;
        private static float _size = RunePlacement.DefaultSize;
        private static List<ItemDrop.ItemData> _items = new List<ItemDrop.ItemData>();
        private static float _zoom = 1f;
        private static float _radius = 1f;
        private static readonly List<QueuedRune> RuneQueue = new List<QueuedRune>();
        /// <summary>
        /// Holds the Time.frameCount at which a ValueEntry field last closed, set in
        /// ValueEntry.Done.
        /// </summary>
        private static int _valueEntryEnd = -1;
        private static readonly HashSet<string> CollapsedCats = new HashSet<string>();
        private static readonly List<ChiselCard> ChiselCards = new List<ChiselCard>();
        private static readonly Vector3 CubeOrigin = new Vector3(100f, 4000f, 0);
        private static readonly Color CubeFill = new Color(0.15f, 0.15f, 0.17f, 1f);
        private static readonly Dictionary<Vector3Int, List<CubeTile>> CubeRegions = new Dictionary<Vector3Int, List<CubeTile>>();
        private static readonly List<KeyValuePair<Vector3, GameObject>> CubeSides = new List<KeyValuePair<Vector3, GameObject>>();
        private static readonly Dictionary<Material, Material> ShadowMaterials = new Dictionary<Material, Material>();

        /// <summary>
        /// Keeps the player's chosen tier when it is still known and either affordable or was
        /// picked while already lacking (_choiceLacking). Otherwise it returns the first known tier
        /// with enough material, or else known[0]. Example: known [1,2,3] with choice 2
        /// unaffordable and _choiceLacking true returns 2; with choice -1 and only tier 3
        /// affordable it returns 3. KnownMaterials must return at least one tier.
        /// </summary>
        private static int ResolveTier()
        {
            var known = KnownMaterials();
            if (_tierChoice >= 0 && known.Contains(_tierChoice) && (MaterialEnough(_tierChoice) || _choiceLacking)) return _tierChoice;
            foreach (var tier in known)
                if (MaterialEnough(tier)) return tier;
            return known[0];
        }
        /// <summary>
        /// Builds the tier dropdown. Names of unaffordable tiers are wrapped in a grey TMP colour
        /// tag, while the width is measured on the plain names. The selection callback stores the
        /// tier, records whether it was chosen while lacking material, mirrors it into _restoreTier
        /// and refreshes.
        /// </summary>
        private static void MaterialMenu(RectTransform holder)
        {
            var known = KnownMaterials();
            var drop = new Dropdown(holder, Vector2.zero, 352f);
            float textW = known.Max(t => drop.Measure(Enhancements.MaterialName(t)));
            var labels = new List<string>();
            var icons = new List<Sprite>();
            foreach (var tier in known)
            {
                string label = MaterialEnough(tier) ? Enhancements.MaterialName(tier)
                    : "<color=#8A8A90>" + Enhancements.MaterialName(tier) + "</color>";
                labels.Add(label);
                icons.Add(Enhancements.MaterialIcon(tier));
            }
            drop.SetIcons(icons);
            // The width is 40 for the icon offset set by SetIcons, plus the widest name, plus 38
            // for the chevron. Example: a 120-wide name gives 198.
            drop.SetWidth(40f + textW + 38f);
            // IndexOf gives -1 when _restoreTier is not among the known tiers, and Max clamps that
            // to the first entry.
            int index = Mathf.Max(0, known.IndexOf(_restoreTier));
            drop.Set(labels[index], labels, i => { _tierChoice = known[i]; _choiceLacking = !MaterialEnough(known[i]); _restoreTier = known[i]; RefreshRestore(); }, index);
        }

        /// <summary>
        /// Adds an empty layout child whose only effect is a fixed minimum height in the parent's
        /// layout group.
        /// </summary>
        private static void Spacer(RectTransform parent, float height)
        {
            var go = new GameObject("Espaco", typeof(RectTransform), typeof(LayoutElement));
            go.transform.SetParent(parent, false);
            go.GetComponent<LayoutElement>().minHeight = height;
        }

        /// <summary>
        /// Returns while a sequence is already running or no craft is selected. Shift is passed to
        /// CraftAmount to choose how many to make, and the coroutine is hosted on the Watcher on
        /// _root, so nothing starts when the root or its Watcher is missing.
        /// </summary>
        private static void DoRestore()
        {
            if (_restoring || _craft == null) return;
            int amount = CraftAmount(_craft, ShiftDown);
            var route = _root != null ? _root.GetComponent<Watcher>() : null;
            if (amount > 0 && route != null) route.StartCoroutine(CraftSequence(_craft, _restoreTier, amount));
        }

        /// <summary>
        /// Runs up to amount crafts one after another and stops at the first failure or when there
        /// is no local player. Worn restores at the chosen tier, Upgrade combines p.Kind from
        /// p.Tier, and any other type merges runes.
        /// </summary>
        private static IEnumerator CraftSequence(CraftPick p, int tier, int amount)
        {
            // Set first so the panel repaints in its busy state and Escape and DoRestore are
            // blocked for the whole run.
            _restoring = true;
            RefreshRestorePanel();
            var player = Player.m_localPlayer;
            int done = 0;
            for (int i = 0; i < amount && player != null; i++)
            {
                bool ok = p.Type == Craft.Worn ? Enhancements.Restore(player, p.Kind, tier)
                    : p.Type == Craft.Upgrade ? Enhancements.Combine(player, p.Kind, p.Tier)
                    : CombineRune(player, p.Rune, p.RuneTier);
                if (!ok) break;
                done++;
                AltarFx.AtAltar(p.Type == Craft.Worn
                    ? AltarFx.Action.Restore : AltarFx.Action.Combine, _station);
                RefreshRestore();
                // Waits in real time between crafts, so Time.timeScale does not affect it, and
                // never waits after the last craft.
                if (i + 1 < amount) yield return new WaitForSecondsRealtime(EnhanceInterval);
            }
            _restoring = false;
            // The message names the result: the restored item at the chosen tier, an upgraded item
            // at p.Tier + 1, or the rune at the next tier. Example: done = 3 uses the "many" text
            // with the count 3.
            if (done > 0)
            {
                string n = p.Type == Craft.Worn ? Texts(Enhancements.NameToken(p.Kind, tier))
                    : p.Type == Craft.Upgrade ? Texts(Enhancements.NameToken(p.Kind, p.Tier + 1))
                    : p.Rune.DisplayName + " " + Texts("runas_tier_" + (RuneTier)((int)p.RuneTier + 1));
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
                    done == 1 ? Texts("runas_res_done_one", n) : Texts("runas_res_done_many", done, n));
            }
            // Runs after _restoring has been cleared, so the panel is redrawn out of its busy
            // state even when the first craft failed.
            RefreshRestore();
        }

        /// <summary>
        /// Merges Enhancements.CombineCount runes of one tier from altar storage into one rune of
        /// the next tier. When Take reports failure, nothing is given.
        /// </summary>
        private static bool CombineRune(Player player, RuneDefinition rune, RuneTier tier)
        {
            // Superior has no next tier, so it cannot be merged.
            if ((int)tier >= (int)RuneTier.Superior) return false;
            // The "$" prefix matches the token form held in m_shared.m_name, so only runes of
            // exactly this rune and tier are taken.
            string token = "$" + rune.NameToken(tier);
            if (!AltarStore.Take(i => i.m_shared.m_name == token, Enhancements.CombineCount)) return false;
            Enhancements.Give(player, rune.PrefabName((RuneTier)((int)tier + 1)), 1);
            return true;
        }

        #region Chisel
        // O cinzel no altar: um item sem espaços ganha os seus aqui, com um cinzel do inventário,
        // sem precisar armá-lo na janela do inventário.

        /// <summary>
        /// Opens over the window with a card per chisel, the chances of each and how many the
        /// player holds. The last chisel picked stays picked while the player still has one.
        /// </summary>
        private static void OpenChisel(ItemDrop.ItemData item)
        {
            // Needs an item and no install in progress. Any confirm dialog and any earlier chisel
            // overlay are closed before the new one is built.
            if (item == null || _installing) return;
            CloseConfirm();
            CloseChisel();
            _carving = item;

            // Dialog returns the content box and hands back the overlay's root in _chisel, which
            // CloseChisel later destroys.
            var box = Dialog("RdY_Cinzel", new Vector2(600f, 350f), out _chisel);

            var title = EquipmentPanel.NewText(box, Texts("runas_mesa_chisel_title", NameOf(item)), 22f, Gold,
                TextAlignmentOptions.Center, "Alegreya.ttf");
            Place(title.rectTransform, new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(Margin, -54f), new Vector2(-Margin, -18f));
            title.textWrappingMode = TextWrappingModes.NoWrap;
            title.overflowMode = TextOverflowModes.Ellipsis;

            // The glow is built first so it sits behind the icon; it stays dark until the carving.
            var glow = Dot(box, 150f, new Color(Gold.r, Gold.g, Gold.b, 0f), GlowSprite());
            var glowRect = glow.rectTransform;
            glowRect.anchorMin = glowRect.anchorMax = new Vector2(0.5f, 1f);
            glowRect.anchoredPosition = new Vector2(0f, -96f);
            var icon = Dot(box, 64f, Color.white, item.GetIcon());
            icon.preserveAspect = true;
            var iconRect = icon.rectTransform;
            iconRect.anchorMin = iconRect.anchorMax = new Vector2(0.5f, 1f);
            iconRect.anchoredPosition = new Vector2(0f, -96f);

            // The inventory may be null, and ChiselCardFor then counts zero chisels for each card.
            var inventory = Player.m_localPlayer?.GetInventory();
            // Cards are 250 wide, so x values of -260 and 10 lay them out from -260 to -10 and
            // from 10 to 260 about the centre, with a 20-unit gap between them.
            ChiselCards.Add(ChiselCardFor(box, ChiselKind.Entalhador, ModItems.ChiselPrefab, "runas_item_cinzel", -260f, item, inventory));
            ChiselCards.Add(ChiselCardFor(box, ChiselKind.Dvalin, ModItems.DvalinPrefab, "runas_item_dvalin", 10f, item, inventory));
            // When the remembered pick is no longer held, it falls back to the first card the
            // player holds. When none are held it uses Entalhador, and Carve stays disabled.
            if (!ChiselCards.Any(c => c.Kind == _chiselPick && c.Available))
                _chiselPick = ChiselCards.FirstOrDefault(c => c.Available)?.Kind ?? ChiselKind.Entalhador;

            // Status line under the cards, written by PaintChisel, Carve and refusals.
            _chiselMessage = EquipmentPanel.NewText(box, "", 14f, Muted, TextAlignmentOptions.Center, "Roboto.ttf");
            Place(_chiselMessage.rectTransform, Vector2.zero, new Vector2(1f, 0f),
                new Vector2(Margin, 70f), new Vector2(-Margin, 112f));
            _chiselMessage.textWrappingMode = TextWrappingModes.Normal;

            var no = SmallButton(box, CloseChisel, out TMP_Text noLabel);
            noLabel.text = Texts("runas_ui_no");
            Place((RectTransform)no.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(-200f, 24f), new Vector2(-12f, 62f));
            var yes = SmallButton(box, Carve, out TMP_Text yesLabel);
            yesLabel.text = Texts("runas_mesa_carve");
            Place((RectTransform)yes.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(12f, 24f), new Vector2(200f, 62f));
            // A CanvasGroup on the accept button lets PaintChisel dim it and switch off its
            // interaction without touching its children.
            _acceptGroup = yes.gameObject.AddComponent<CanvasGroup>();

            // The glow waits switched off; Carve turns it on once the sockets are in.
            var carveGlow = glow.gameObject.AddComponent<CarveGlow>();
            carveGlow.enabled = false;
            carveGlow.Glow = glow;
            carveGlow.Icon = iconRect;
            // Paints the initial state: pick border, dimmed cards, accept button and prompt text.
            PaintChisel();
        }

        /// <summary>One chisel: its icon and name, the sockets it can carve into this item and
        /// how many the player has. <paramref name="x"/> is the card's left edge from the centre.</summary>
        private static ChiselCard ChiselCardFor(RectTransform box, ChiselKind kind, string prefab, string nameToken,
            float x, ItemDrop.ItemData target, Inventory inventory)
        {
            // Sums the stacks of every inventory item of this chisel kind. Example: stacks of 3
            // and 1 give 4.
            int have = inventory == null ? 0
                : inventory.GetAllItems().Where(i => ModItems.KindOf(i) == kind).Sum(i => i.m_stack);
            // The item's socket cap comes from its classification, and the chisel kind sets the
            // lowest count it can roll against that cap.
            int max = Sockets.ItemClassifier.MaxSockets(Sockets.ItemClassifier.Classify(target), target);
            int min = ChiselUse.MinimumFor(kind, max);

            var go = new GameObject("Cinzel", typeof(RectTransform), typeof(Image), typeof(Button), typeof(CanvasGroup));
            var rt = (RectTransform)go.transform;
            rt.SetParent(box, false);
            // Each card sits 120 to 212 above the dialog's bottom centre, which makes it 92 tall.
            Place(rt, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(x, 120f), new Vector2(x + 250f, 212f));
            var back = go.GetComponent<Image>();
            back.sprite = EquipmentPanel.RoundedSprite();
            back.type = Image.Type.Sliced;
            back.pixelsPerUnitMultiplier = 2f;
            back.color = new Color(1f, 1f, 1f, 0.04f);
            var border = Outline(rt, new Color(1f, 1f, 1f, 0.12f));

            var icon = Dot(rt, 56f, Color.white, PrefabItem(prefab)?.GetIcon());
            icon.preserveAspect = true;
            icon.rectTransform.anchorMin = icon.rectTransform.anchorMax = icon.rectTransform.pivot = new Vector2(0f, 0.5f);
            icon.rectTransform.anchoredPosition = new Vector2(8f, 0f);

            var name = EquipmentPanel.NewText(rt, Texts(nameToken), 17f, Color.white,
                TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
            Place(name.rectTransform, new Vector2(0f, 0.5f), new Vector2(1f, 1f), new Vector2(72f, 0f), new Vector2(-50f, -6f));
            name.textWrappingMode = TextWrappingModes.NoWrap;
            name.overflowMode = TextOverflowModes.Ellipsis;

            var count = EquipmentPanel.NewText(rt, Texts("runas_mesa_count", have), 14f, have > 0 ? Gold : Muted,
                TextAlignmentOptions.MidlineRight, "Roboto.ttf");
            Place(count.rectTransform, new Vector2(1f, 0.5f), new Vector2(1f, 1f), new Vector2(-50f, 0f), new Vector2(-10f, -6f));

            // Dvalin's floor can reach the item's cap, which leaves a single count.
            var range = EquipmentPanel.NewText(rt, min == max ? SocketsText(max) : Texts("runas_mesa_chisel_range", min, max),
                13f, new Color(0.78f, 0.78f, 0.82f), TextAlignmentOptions.TopLeft, "Roboto.ttf");
            Place(range.rectTransform, Vector2.zero, new Vector2(1f, 0.5f), new Vector2(72f, 4f), new Vector2(-10f, 0f));

            var button = go.GetComponent<Button>();
            button.transition = Selectable.Transition.None;
            // The closure captures this card's kind, so each card selects only itself.
            button.onClick.AddListener(() =>
            {
                // The pick is frozen once the carving has happened.
                if (_carved != null) return;
                _chiselPick = kind;
                PaintChisel();
            });
            // Available is taken once when the card is built. Carve looks the chisel up again in
            // the inventory instead of trusting this flag.
            return new ChiselCard { Kind = kind, Group = go.GetComponent<CanvasGroup>(), Border = border, Available = have > 0 };
        }

        // Gold border on the picked card, chisels the player lacks dimmed, and Carve only for one held.
        private static void PaintChisel()
        {
            // Null when _chiselPick matches no card, and that case is treated as not ready.
            var picked = ChiselCards.FirstOrDefault(c => c.Kind == _chiselPick);
            bool ready = picked != null && picked.Available && _carved == null;
            foreach (var card in ChiselCards)
            {
                card.Border.color = card.Kind == _chiselPick ? Gold : new Color(1f, 1f, 1f, 0.12f);
                card.Group.alpha = card.Available ? 1f : 0.5f;
            }
            // The accept button is usable only for a held chisel before any carving. After a carve
            // it stays dim and inert, so a second carve cannot start from this overlay.
            _acceptGroup.alpha = ready ? 1f : 0.45f;
            _acceptGroup.interactable = ready;
            // Once an item is carved, the success text written by Carve is left in place.
            if (_carved == null)
                _chiselMessage.text = Texts(picked != null && picked.Available ? "runas_mesa_chisel_pick" : "runas_mesa_chisel_none");
        }

        /// <summary>
        /// Spends the picked chisel through <see cref="ChiselUse.Carve"/>, the same rule as in the
        /// inventory. On success the item glows for a moment, then the view shows its sockets.
        /// </summary>
        private static void Carve()
        {
            // Ignored without a target or after a carve has already happened in this overlay.
            if (_carving == null || _carved != null) return;
            var inventory = Player.m_localPlayer?.GetInventory();
            // Takes the first inventory stack of the picked kind. Example: with no chisel of that
            // kind left, it shows the "none" text and nothing is spent.
            var chisel = inventory?.GetAllItems().FirstOrDefault(i => ModItems.KindOf(i) == _chiselPick);
            if (chisel == null)
            {
                _chiselMessage.text = Texts("runas_mesa_chisel_none");
                return;
            }

            // rolled is the number of sockets carved, and zero or less means the carve was
            // refused.
            int rolled = ChiselUse.Carve(inventory, _carving, chisel, out string reason);
            // A refusal keeps the chisel, and the overlay stays open with the reason.
            if (rolled <= 0)
            {
                // A refusal without a reason leaves the previous message as it was.
                if (reason != null) _chiselMessage.text = "<color=" + RedHex + ">" + reason + "</color>";
                return;
            }

            // From here the picks are frozen, Carve returns early, and Escape skips to FinishCarve
            // instead of cancelling.
            _carved = _carving;
            AltarFx.AtAltar(AltarFx.Action.Carve, _station);
            string name = NameOf(_carved);
            // The singular text is used for one socket, otherwise the text that includes the
            // count.
            string message = rolled == 1 ? Texts("runas_msg_done_one", name) : Texts("runas_msg_done", name, rolled);
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, message);
            // ToHtmlStringRGB drops alpha, giving the six-digit form the colour tag expects after
            // "#".
            _chiselMessage.text = "<color=#" + ColorUtility.ToHtmlStringRGB(Gold) + ">" + message + "</color>";
            PaintChisel();

            // Finds the CarveGlow added in OpenChisel, which starts out disabled. Enabling it
            // starts the effect, and it calls Done when finished.
            var glow = _chisel.GetComponentInChildren<CarveGlow>(true);
            glow.Done = FinishCarve;
            glow.enabled = true;
        }

        // Depois do brilho: fecha o cinzel e mostra o item com os espaços novos.
        private static void FinishCarve()
        {
            // Kept before CloseChisel, because CloseChisel nulls _carved.
            var item = _carved;
            CloseChisel();
            // When the install view is showing, it is rebuilt for the carved item so the new
            // sockets appear; otherwise the item list is refreshed.
            if (item != null && _installView != null && _installView.gameObject.activeSelf) RefreshItems(item);
            else RefreshList();
        }

        /// <summary>
        /// Clears the cards and the carve state before destroying the overlay. It can be called
        /// when no overlay exists, and then it only clears state.
        /// </summary>
        private static void CloseChisel()
        {
            ChiselCards.Clear();
            _carving = _carved = null;
            _acceptGroup = null;
            _chiselMessage = null;
            if (_chisel == null) return;
            UnityEngine.Object.Destroy(_chisel.gameObject);
            _chisel = null;
        }

        /// <summary>
        /// Escape during the glow skips to its end, so the view still shows the new sockets;
        /// otherwise it closes the chisel like Cancel.
        /// </summary>
        private static void EscapeChisel()
        {
            if (_carved != null) FinishCarve();
            else CloseChisel();
        }

        #endregion

        // Fecha a lista aberta de um Dropdown; sem lista aberta, nada a fazer.
        private static void CloseList()
        {
            if (_listRoot == null) return;
            UnityEngine.Object.Destroy(_listRoot.gameObject);
            _listRoot = null;
        }

        private sealed partial class Dropdown
        {
            /// <summary>
            /// _current, _options and _onSelect are stored by Set for Open, the click handler
            /// passed to the button.
            /// </summary>
            private readonly RectTransform _button;
            private readonly TMP_Text _label;
            private List<UnityEngine.Sprite> _icons;
            private UnityEngine.UI.Image _buttonIcon;
            private List<string> _options = new List<string>();
            private Action<int> _onSelect;
            private int _current = -1;
            /// <summary>
            /// Preferred width of the text in the label's font and size, which the constructor sets
            /// to 17.
            /// </summary>
            public float Measure(string text) => _label.GetPreferredValues(text).x;

            /// <summary>
            /// Changes only the width, and the height set in the constructor (34) is kept.
            /// </summary>
            public void SetWidth(float width) =>
                _button.sizeDelta = new Vector2(width, _button.sizeDelta.y);

            /// <summary>
            /// Creates the 24x24 button icon only on the first call, 8 from the left edge, and
            /// later calls only swap the sprite list. The label moves to 40 from the left so it
            /// clears the icon.
            /// </summary>
            public void SetIcons(List<Sprite> icons)
            {
                _icons = icons;
                if (_buttonIcon == null)
                {
                    var go = new GameObject("Icone", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                    var rect = (RectTransform)go.transform;
                    rect.SetParent(_button, false);
                    rect.pivot = new Vector2(0f, 0.5f);
                    rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);
                    rect.anchoredPosition = new Vector2(8f, 0f);
                    rect.sizeDelta = new Vector2(24f, 24f);
                    _buttonIcon = go.GetComponent<UnityEngine.UI.Image>();
                    _buttonIcon.preserveAspect = true;
                    _buttonIcon.raycastTarget = false;
                }
                _label.rectTransform.offsetMin = new Vector2(40f, 0f);
            }

            /// <summary>
            /// Shows the current label and the sprite at currentIndex. The icon is hidden when no
            /// list is set or the index is out of range. Example: index 5 with 3 icons gives a null
            /// sprite, so the icon is disabled.
            /// </summary>
            public void Set(string current, List<string> options, Action<int> onSelect, int currentIndex)
            {
                _current = currentIndex;
                _label.text = current;
                if (_buttonIcon != null)
                {
                    _buttonIcon.sprite = _icons != null && currentIndex >= 0 && currentIndex < _icons.Count
                        ? _icons[currentIndex] : null;
                    _buttonIcon.enabled = _buttonIcon.sprite != null;
                }

                _options = options;
                _onSelect = onSelect;
            }

            /// <summary>
            /// The button is anchored by its top-left corner at topLeft and is 34 tall. The label's
            /// right inset of 30 leaves room for the chevron, which is centred 18 in from the right
            /// edge.
            /// </summary>
            public Dropdown(RectTransform parent, Vector2 topLeft, float width)
            {
                var button = SmallButton(
                    parent, Open, out _label);
                _button = (RectTransform)button.transform;
                _button.anchorMin = _button.anchorMax = new Vector2(0f, 1f);
                _button.pivot = new Vector2(0f, 1f);
                _button.anchoredPosition = topLeft;
                _button.sizeDelta = new Vector2(width, 34f);
                _label.alignment = TextAlignmentOptions.MidlineLeft;
                _label.fontSize = 17f;
                _label.color = Color.white;
                _label.rectTransform.offsetMin = new Vector2(ParamFont, 0f);
                _label.rectTransform.offsetMax = new Vector2(-30f, 0f);
                var go = new GameObject("Seta", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                var wrap = (RectTransform)go.transform; wrap.SetParent(_button, false);
                wrap.anchorMin = wrap.anchorMax = new Vector2(1f, 0.5f);
                wrap.sizeDelta = new Vector2(Gap, Gap);
                wrap.anchoredPosition = new Vector2(-18f, 0f);
                var icon = go.GetComponent<UnityEngine.UI.Image>();
                icon.sprite = IconPainter.Chevron();
                icon.color = RuneTable.Gold; icon.raycastTarget = false;
            }
        }

        /// <summary>
        /// Each frame while open, it closes the table when the player is missing or dead, the
        /// station is gone, or the player is more than MaxDistance from the station.
        /// </summary>
        private sealed class Watcher : MonoBehaviour
        {
            private void Update()
            {
                if (!IsOpen) return;
                var player = Player.m_localPlayer;
                if (player == null || player.IsDead() || _station == null ||
                    Vector3.Distance(player.transform.position, _station.transform.position) > MaxDistance)
                { Close(); return; }
                // Escape is ignored while a value is being typed or an install, enhancement or
                // restore is running. Otherwise it closes the innermost layer first: help, chisel,
                // confirm, dropdown list, install view (back to the list), and only then the
                // table.
                if (Input.GetKeyDown(KeyCode.Escape) && !EditingValue && !_installing && !_enhancing && !_restoring)
                {
                    if (_help != null) CloseHelp();
                    else if (_chisel != null) EscapeChisel();
                    else if (_confirm != null) CloseConfirm();
                    else if (_listRoot != null) CloseList();
                    else if (_installView != null && _installView.gameObject.activeSelf) ShowList();
                    else Close();
                }
                // Marks the altar storage as in use at most once every 2 seconds while the table
                // is open.
                if (AltarStore.Storage != null && Time.time >= _nextArkBeat)
                {
                    _nextArkBeat = Time.time + 2f;
                    AltarStore.Storage.MarkInUse();
                }
                // Reacts only to a change of either Shift key, so the stats and the restore panel
                // are not rebuilt every frame.
                bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                if (shift != _shift)
                {
                    _shift = shift;
                    if (_comparing) RefreshStats();
                    if (_tab == AltarTab.Restoration && !_restoring) RefreshRestorePanel();
                }
            }
        }

        private sealed class RuneGroup
        {
            public ItemDrop.ItemData Item;
            public RuneDefinition Rune;
            public RuneTier Tier;
            public int Count;
            /// <summary>
            /// Runs group by the item's shared name token, so stacks of the same rune and tier
            /// share one key.
            /// </summary>
            public string Key => Item.m_shared.m_name;
        }

        private sealed class QueuedRune
        {
            public string Key;
            public RuneDefinition Rune;
            public RuneTier Tier;
            public RunePlacement? Placement;
            public GameObject Stone;
        }

        private sealed class RightClick : MonoBehaviour, IPointerClickHandler
        {
            public Action Action;
            /// <summary>
            /// Only the right mouse button runs Action, and other buttons are ignored.
            /// </summary>
            public void OnPointerClick(PointerEventData e)
            { if (e.button == PointerEventData.InputButton.Right) Action?.Invoke(); }
        }

        /// <summary>
        /// A double left click on a text opens an inline input field over it. Active tracks the
        /// entry currently being edited, and Submit receives the parsed number.
        /// </summary>
        private sealed class ValueEntry : MonoBehaviour, IPointerClickHandler
        {
            public static ValueEntry Active;
            public Action<float> Submit;
            private TMP_InputField _field;

            public void OnPointerClick(PointerEventData e)
            {
                // Single clicks, other buttons, and clicks while a field is already open are
                // ignored.
                if (e.button != PointerEventData.InputButton.Left || e.clickCount < 2 || _field != null) return;
                Open();
            }

            private void Open()
            {
                var text = GetComponent<TMP_Text>();
                var host = new GameObject("Valor", typeof(RectTransform), typeof(Image));
                // The host stays inactive while the field's parts are wired and is switched on
                // only after the input field is fully configured.
                host.SetActive(false);
                var hostRect = (RectTransform)host.transform;
                hostRect.SetParent(transform, false);
                // Fundo escuro arredondado, com borda dourada.
                Stretch(hostRect, 0f);
                // The box extends 6 to the left, 4 to the right and 2 above and below the text it
                // covers.
                hostRect.offsetMin = new Vector2(-6f, -2f);
                hostRect.offsetMax = new Vector2(4f, 2f);
                var image = host.GetComponent<Image>();
                image.sprite = EquipmentPanel.RoundedSprite();
                image.type = Image.Type.Sliced; image.pixelsPerUnitMultiplier = 4f;
                image.color = new Color(0.03f, 0.03f, 0.04f, 1f);
                var border = new GameObject("Borda", typeof(RectTransform), typeof(Image));
                var borderRect = (RectTransform)border.transform;
                borderRect.SetParent(hostRect, false);
                Stretch(borderRect, 0f);
                var stroke = border.GetComponent<Image>();
                stroke.sprite = InventoryButtons.OutlineSprite(4f);
                stroke.type = Image.Type.Sliced; stroke.pixelsPerUnitMultiplier = 4f;
                stroke.color = Gold; stroke.raycastTarget = false;
                var areaRect = (RectTransform)new GameObject("Area", typeof(RectTransform), typeof(RectMask2D)).transform;
                areaRect.SetParent(hostRect, false);
                Stretch(areaRect, 0f);
                areaRect.offsetMin = new Vector2(4, 0);
                areaRect.offsetMax = new Vector2(-4f, 0f);
                // O texto fica recortado pela mascara da area.
                var viewport = areaRect;
                var textRect = EquipmentPanel.NewText(viewport, "", RuneTable.ParamFont,
                    Color.white, TextAlignmentOptions.MidlineRight, "Roboto.ttf").rectTransform;
                Stretch(textRect);
                textRect.GetComponent<TMP_Text>().textWrappingMode = TextWrappingModes.NoWrap;
                _field = host.AddComponent<TMP_InputField>();
                _field.textViewport = viewport;
                _field.textComponent = textRect.GetComponent<TMP_Text>();
                _field.fontAsset = _field.textComponent.font;
                _field.pointSize = RuneTable.ParamFont;
                _field.caretColor = Gold;
                _field.selectionColor = new Color(Gold.r, Gold.g, Gold.b, 0.35f);
                _field.lineType = TMP_InputField.LineType.SingleLine;
                _field.contentType = TMP_InputField.ContentType.Standard;
                // Pre-fills the field with the text currently shown.
                _field.text = text != null ? text.text : "";
                _field.onEndEdit.AddListener(Done);
                host.SetActive(true);
                Active = this;
                _field.ActivateInputField();
                _field.Select();
            }
            private void Done(string value)
            {
                // Read before the field is destroyed. A cancelled edit or a blank value submits
                // nothing.
                bool cancelled = _field != null && _field.wasCanceled;
                if (_field != null) Destroy(_field.gameObject);
                _field = null;
                if (Active == this) Active = null;
                _valueEntryEnd = Time.frameCount;
                if (cancelled || string.IsNullOrWhiteSpace(value)) return;
                // Trims the value, drops a trailing degree sign and accepts a comma as the decimal
                // mark, parsing with the invariant culture. Example: " 12,5°" becomes "12.5",
                // which gives 12.5f. Text that fails to parse submits nothing.
                if (float.TryParse(value.Trim().TrimEnd('°').Replace(',', '.'),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float f))
                    Submit?.Invoke(f);
            }
            /// <summary>
            /// Disabling the host text removes any open field and releases Active, so no orphaned
            /// field stays behind.
            /// </summary>
            private void OnDisable()
            {
                if (_field != null) Destroy(_field.gameObject);
                _field = null;
                if (Active == this) Active = null;
            }
        }

        // Borda acende (dourada) ao passar o mouse.
        private sealed class HoverBorder : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
        {
            public Image Border;
            /// <summary>
            /// Colour restored on pointer exit, semi-transparent white by default.
            /// </summary>
            public Color Normal = new Color(1f, 1f, 1f, 0.6f);
            public void OnPointerEnter(PointerEventData e) { if (Border != null) Border.color = Gold; }
            public void OnPointerExit(PointerEventData e) { if (Border != null) Border.color = Normal; }
        }

        // Pop (estilo macOS): 150ms, easeOutQuad; abrir 0.96→1.0 com fade,
        // fechar 1.0→0.96 com fade.
        private sealed class Pop : MonoBehaviour
        {
            private const float Duration = 0.15f;
            public RectTransform Target;
            private CanvasGroup _group;
            private float _t;
            private bool _show;
            private Action _done;

            /// <summary>
            /// Reuses a CanvasGroup already on the object and adds one only when none is found.
            /// </summary>
            public static Pop Add(GameObject go, RectTransform target)
            {
                var pop = go.AddComponent<Pop>();
                pop._group = go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>();
                pop.Target = target;
                return pop;
            }

            /// <summary>
            /// Restarts from t = 0 and applies the first frame at once, so there is no one-frame
            /// flash at the old alpha and scale.
            /// </summary>
            public void Play(bool show, Action done = null)
            {
                _show = show;
                _done = done;
                _t = 0f;
                enabled = true;
                Apply(0f);
            }

            /// <summary>
            /// Advances in unscaled time by dt / 0.15. Example: a 0.05 s frame adds about 0.33, so
            /// about three such frames finish the run. The callback is cleared before it is
            /// invoked, so it may call Play again.
            /// </summary>
            private void Update()
            {
                _t += Time.unscaledDeltaTime / Duration;
                Apply(Mathf.Clamp01(_t));
                if (_t < 1f) return;
                enabled = false;
                var done = _done;
                _done = null;
                done?.Invoke();
            }

            private void Apply(float t)
            {
                // easeOutQuad. Example: when showing at t = 0.5, eased is 0.75, so alpha is 0.75
                // and scale is 0.96 + 0.04 × 0.75 = 0.99. Hiding runs the same curve backwards.
                float eased = 1f - (1f - t) * (1f - t);
                float k = _show ? eased : 1f - eased;
                _group.alpha = k;
                if (Target != null) Target.localScale = Vector3.one * Mathf.Lerp(0.96f, 1f, k);
            }
        }

        /// <summary>
        /// Hex colours for TMP rich-text tags. RedHex colours chisel refusals.
        /// </summary>
        private static readonly string QueueHex = "#8FC8FF";
        private static readonly string LimeHex = "#B8FF38";
        private static readonly string RedHex = "#D9735F";
        private static readonly Vector3 PreviewOrigin = new Vector3(0f, 4000, 0);

        private static readonly Dictionary<string, int> ExtractQueue = new Dictionary<string, int>();

        /// <summary>
        /// While the table is open, this postfix and the next force TakeInput on Player and
        /// PlayerController to report false. When the table is closed, the original result passes
        /// through.
        /// </summary>
        [HarmonyPatch(typeof(Player), "TakeInput")]
        private static class InputPatch
        {
            private static void Postfix(ref bool __result) { if (IsOpen) __result = false; }
        }

        [HarmonyPatch(typeof(PlayerController), "TakeInput")]
        private static class LookPatch
        {
            private static void Postfix(ref bool __result) { if (IsOpen) __result = false; }
        }

        /// <summary>
        /// While the table is open, the scroll wheel reads 0 for every caller of this method.
        /// </summary>
        [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
        private static class WheelPatch
        {
            private static void Postfix(ref float __result) { if (IsOpen) __result = 0f; }
        }

        // Libera o cursor enquanto a mesa esta aberta.
        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        private static class CursorPatch
        {
            /// <summary>
            /// Runs after the camera's own capture update, so its cursor state is overridden: the
            /// cursor is unlocked and shown or hidden according to CursorHidden.
            /// </summary>
            private static void Postfix()
            {
                if (!IsOpen) return;
                ZCursor.LockState = CursorLockMode.None;
                if (CursorHidden)
                    ZCursor.Hide();
                else
                    ZCursor.Show();
            }
        }
    }
}
