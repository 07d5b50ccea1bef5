/*
 * Replaces the game's item tooltip with a panel built from Unity UI objects, and can fill the same
 * layout into other containers. A Harmony prefix on the inventory grid, plus Track for other
 * areas, records in a static dictionary which item each UITooltip shows. A postfix on
 * UITooltip.UpdateTextElements looks that item up and calls Rebuild, which removes any earlier
 * panel, hides the native text (child 0), creates a panel and fills it through Fill. Fill gathers
 * text per category as Line objects flagged as detail or not; Section shows detail lines only
 * while Shift is held and reports whether anything was hidden. ShowIn reuses Fill for embedded
 * content and can highlight values that beat a compared item, through static fields that stay set
 * only during that Fill call. A ShiftWatcher component on each panel refills it when the Shift
 * state changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HarmonyLib;
using Jotunn;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Tooltip própria dos itens: nosso painel substitui o do jogo. O texto nativo (filho 0) é
    /// desativado, sem ser destruído, e reativado quando o painel é removido.
    /// </summary>
    internal static class ItemTooltip
    {
        /// <summary>
        /// Name Restore uses to find and destroy the custom panel under the tooltip root, so no
        /// other child of that root may share it.
        /// </summary>
        private const string PanelName = "RdY_Tooltip";

        /// <summary>
        /// Panel background, internal so other UI code can match it; CreatePanel applies it to the
        /// panel's Image.
        /// </summary>
        internal static readonly Color Background = new Color(0.086f, 0.086f, 0.106f, 0.97f);
        /// <summary>
        /// Fallback title color and the color of dividers, diamond, corner bars and the quote text.
        /// </summary>
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f, 1f);
        private const string GoldHex = "#D9A85C";
        private const string WhiteHex = "#F2F2F2";
        private const string LabelHex = "#C9C9C9";
        private const string MutedHex = "#8A8F98";
        private const string ComfortHex = "#E05A4F";
        private const string BlueHex = "#5AA2FF";
        private const string PurpleHex = "#B65CE8";
        private const string ReducedHex = "#E8A065";
        /// <summary>
        /// Enhancement levels and runeword effects reuse the blue of damage and armor bonuses, so
        /// all bonuses read alike.
        /// </summary>
        private const string EnhanceHex = BlueHex;
        private const string GreenHex = "#6FDC5A";

        /// <summary>
        /// Filled once by whichever of CacheFonts or ShowIn runs first; later calls keep these
        /// fonts even if a different game font is offered.
        /// </summary>
        private static TMP_FontAsset _bodyFont;
        private static TMP_FontAsset _titleFont;
        /// <summary>
        /// Socket sprites drawn on first use by DrawSocket and reused for every later row.
        /// </summary>
        private static Sprite _emptySocket;
        private static Sprite _sealedSocket;

        /// <summary>
        /// Missing settings or a missing entry count as enabled, so the custom tooltip is the
        /// default.
        /// </summary>
        private static bool Enabled => Plugin.Settings?.TooltipPropria?.Value ?? true;

        /// <summary>
        /// Tooltip-to-item links. The keys are Unity objects, so destroyed tooltips compare equal
        /// to null; the purge in the prefix relies on that.
        /// </summary>
        private static readonly Dictionary<UITooltip, ItemDrop.ItemData> Items = new Dictionary<UITooltip, ItemDrop.ItemData>();

        /// <summary>
        /// Items without shared data are left to the native tooltip.
        /// </summary>
        private static bool Handles(ItemDrop.ItemData item) => item?.m_shared != null;

        /// <summary>
        /// Associa cada tooltip de slot ao seu item; o painel do jogo é compartilhado entre slots e o
        /// item exibido sai desse vínculo.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGrid), "CreateItemTooltip")]
        private static class CreateItemTooltipPatch
        {
            /// <summary>
            /// Runs before the game builds the slot tooltip, so the link already exists when that
            /// tooltip's text is updated.
            /// </summary>
            private static void Prefix(ItemDrop.ItemData item, UITooltip tooltip)
            {
                // A null tooltip cannot serve as a key and is ignored.
                if (tooltip == null) return;
                // Acima de 256 entradas, descarta os tooltips já destruídos.
                if (Items.Count > 256)
                {
                    // ToList copies the stale keys first, because the dictionary cannot be changed
                    // while its Keys are enumerated; the purge runs only once more than 256
                    // entries exist.
                    foreach (UITooltip stale in Items.Keys.Where(k => k == null).ToList()) Items.Remove(stale);
                }
                // Overwrites any earlier item for a reused tooltip. A null item is stored as well,
                // which later makes Handles false so the native text stays.
                Items[tooltip] = item;
            }
        }

        /// <summary>Publica o item em áreas não-grid com a mesma chave usada pelo tooltip nativo.</summary>
        public static void Track(UITooltip tooltip, ItemDrop.ItemData item)
        {
            // Same dictionary and key as the grid prefix, so UpdateTextElementsPatch treats both
            // sources alike; null tooltips are ignored.
            if (tooltip != null) Items[tooltip] = item;
        }

        /// <summary>Chamado ao fim de cada atualização do tooltip; reconstrói seu painel.</summary>
        [HarmonyPatch(typeof(UITooltip), "UpdateTextElements")]
        private static class UpdateTextElementsPatch
        {
            /// <summary>
            /// __instance is the tooltip whose text was just updated, while UITooltip.m_tooltip is
            /// the one shared tooltip object that is being shown.
            /// </summary>
            private static void Postfix(UITooltip __instance)
            {
                GameObject go = UITooltip.m_tooltip;
                // No tooltip object is shown, so there is nothing to replace.
                if (go == null) return;
                try
                {
                    ItemDrop.ItemData vincular;
                    // An untracked tooltip leaves vincular null. With the feature off or no shared
                    // data, Rebuild also gets null and only restores the native text.
                    Items.TryGetValue(__instance, out vincular);
                    ItemDrop.ItemData exibir = Enabled && Handles(vincular) ? vincular : null;
                    Rebuild(go.transform, exibir);
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the native tooltip is brought back, so the player
                    // still sees item information.
                    Jotunn.Logger.LogWarning($"Tooltip própria falhou: {ex}");
                    Restore(go.transform);
                }
            }
        }

        /// <summary>
        /// Undoes Rebuild. The panel is destroyed immediately rather than at frame end, so that
        /// GetChild(0) afterwards is the native text and not the panel, which Rebuild placed first.
        /// </summary>
        private static void Restore(Transform root)
        {
            Transform mine = root.Find(PanelName);
            if (mine != null) UnityEngine.Object.DestroyImmediate(mine.gameObject);
            // Re-enables whatever is now first; with no panel present that is the native text.
            if (root.childCount > 0) root.GetChild(0).gameObject.SetActive(true);
        }

        private static void Rebuild(Transform root, ItemDrop.ItemData item)
        {
            // Always clears the previous state first, so repeated updates never stack several
            // panels.
            Restore(root);
            // Null item or an empty root means only the native tooltip is shown.
            if (item == null || root.childCount == 0) return;

            // After Restore, child 0 is the native text; its RectTransform supplies placement and
            // pivot for the panel.
            RectTransform vanilla = (RectTransform)root.GetChild(0);
            // On the first call, fonts come from the native text found in this root.
            CacheFonts(root);

            // O painel é criado e posicionado antes do preenchimento.
            RectTransform panel = CreatePanel(root, vanilla);
            // Com Shift, os detalhes recolhidos aparecem.
            bool detail = ShiftHeld();
            // Fill runs before the native text is hidden; if it throws, the postfix's catch
            // destroys the half-built panel and re-enables the native text.
            bool hidden = Fill(panel, item, detail);
            vanilla.gameObject.SetActive(false);
            // Makes the panel child 0, which is why Restore must destroy it before reactivating
            // child 0.
            panel.SetAsFirstSibling();
            // Forces the layout groups and ContentSizeFitter to compute the panel height now
            // instead of on a later layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(panel);

            // Shift alterna em tempo real: repreenche sem esconder o tooltip nem exigir novo hover.
            ShiftWatcher watcher = panel.gameObject.AddComponent<ShiftWatcher>();
            // The watcher keeps what it needs to refill this panel later without going through the
            // tooltip patches again.
            watcher.Item = item;
            watcher.Detail = detail;
            watcher.HasHidden = hidden;
        }

        /// <summary>
        /// Either Shift key switches on detail mode.
        /// </summary>
        private static bool ShiftHeld() => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);


        /// <summary>Preenche um conteúdo embutido, fora do tooltip do jogo, com as linhas do item.</summary>
        /// <param name="titleSuffix">Anexo do título.</param>
        /// <param name="note">Nota em laranja.</param>
        internal static void ShowIn(RectTransform content, ItemDrop.ItemData item, string titleSuffix, string note,
            TMP_FontAsset gameFont, ItemDrop.ItemData compare = null, string hint = null)
        {
            // Fontes próprias, com a do jogo como reserva.
            if (_bodyFont == null)
            {
                // Same font choice as CacheFonts, but the fallback is the font the caller passes
                // in, since there is no native tooltip to search.
                _bodyFont = ModFonts.Get("Roboto.ttf", gameFont) ?? gameFont;
                _titleFont = ModFonts.Get("Alegreya.ttf", gameFont) ?? _bodyFont;
            }

            // Clears the container from the last child back, so removing children does not shift
            // the indexes still to be visited.
            for (int i = content.childCount - 1; i >= 0; i--) UnityEngine.Object.DestroyImmediate(content.GetChild(i).gameObject);

            bool detail = ShiftHeld();
            // The compared item's lines are collected before Fill, because Highlight,
            // BagPassiveLines and Sockets read these static fields while building.
            _compare = compare != null ? CollectLines(compare) : null;
            _compareItem = compare;
            _hint = hint;
            bool hidden;
            // finally resets the comparison state even when Fill throws. This keeps a later
            // Rebuild of the game tooltip from highlighting against a stale item; the exception
            // still reaches the caller.
            try { hidden = Fill(content, item, detail, titleSuffix, note, true); }
            finally { _compare = null; _compareItem = null; _hint = null; }

            // Com dica própria, o Shift não repreenche o conteúdo.
            ShiftWatcher watcher = content.GetComponent<ShiftWatcher>() ?? content.gameObject.AddComponent<ShiftWatcher>();
            // A watcher refill would call Fill with the comparison and hint fields already
            // cleared, so the watcher is disabled whenever a hint was given.
            watcher.enabled = hint == null;
            watcher.Item = item;
            watcher.Detail = detail;
            watcher.HasHidden = hidden;
            watcher.TitleSuffix = titleSuffix;
            watcher.Note = note;
            // Embedded makes the watcher skip corner bars and screen clamping, which apply only to
            // the custom tooltip panel.
            watcher.Embedded = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }
        
        /// <summary>
        /// Searches the tooltip depth-first for the first child named "Text" and uses its TMP font
        /// as the fallback for the mod fonts.
        /// </summary>
        private static void CacheFonts(Transform root)
        {
            if (_bodyFont == null)
            {
                Transform baseText = Utils.FindChild(root, "Text", Utils.IterativeSearchType.DepthFirst);
                TMP_FontAsset native = baseText != null ? baseText.GetComponent<TMP_Text>()?.font : null;
                _bodyFont = ModFonts.Get("Roboto.ttf", native) ?? native;
                _titleFont = ModFonts.Get("Alegreya.ttf", native) ?? _bodyFont;
            }
        }

        /// <summary>
        /// Painel na mesma posição e pivô do nativo. Âncoras coincidentes são copiadas; distintas
        /// dão lugar a âncoras centradas.
        /// </summary>
        private static RectTransform CreatePanel(Transform root, RectTransform vanilla)
        {
            // The panel carries its own background Image, a vertical layout for the rows, and a
            // size fitter that sets its height.
            GameObject go = new GameObject(PanelName,
                typeof(RectTransform), typeof(Image), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(root, false);

            // Copies the anchors only when they form a single point; with stretched anchors,
            // sizeDelta would be measured against the parent rather than be an absolute width.
            bool coincident = vanilla.anchorMin == vanilla.anchorMax;
            rt.anchorMin = rt.anchorMax = coincident ? vanilla.anchorMin : new Vector2(0.5f, 0.5f);
            rt.pivot = vanilla.pivot;
            // Copies the native local position, so the panel appears where the game would have
            // placed its tooltip.
            rt.localPosition = vanilla.localPosition;
            rt.localScale = Vector3.one * Scale;
            // Only the width is set; height starts at 0 and is set by the ContentSizeFitter from
            // the rows.
            rt.sizeDelta = new Vector2(Width, 0f);

            go.GetComponent<Image>().color = Background;
            // The panel does not catch pointer events, so hovering behind it behaves as before.
            go.GetComponent<Image>().raycastTarget = false;

            VerticalLayoutGroup vlg = go.GetComponent<VerticalLayoutGroup>();
            // Inner margin of 26 left and right and 22 top and bottom, keeping the rows clear of
            // the corner bars AddCorners places near each edge.
            vlg.padding = new RectOffset(26, 26, 22, 22);
            vlg.spacing = 6f;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;

            ContentSizeFitter csf = go.GetComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Vertical preferred size grows the panel with its rows; horizontal is left
            // unconstrained, so the Width set above is kept.
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Ornamentos de canto.
            AddCorners(rt);
            return rt;
        }

        /// <summary>
        /// Panel scale from settings, 0.8 by default and clamped to 0.5–1.5; a setting of 2.0
        /// yields 1.5.
        /// </summary>
        private static float Scale => Mathf.Clamp(Plugin.Settings?.EscalaTooltip?.Value ?? 0.8f, 0.5f, 1.5f);
        /// <summary>
        /// Panel width from settings, 420 by default and clamped to 300–700.
        /// </summary>
        private static float Width => Mathf.Clamp(Plugin.Settings?.LarguraTooltip?.Value ?? 420f, 300f, 700f);

        /// <summary>
        /// Preenche o conteúdo do painel; devolve se há detalhes ocultos sem Shift.
        /// </summary>
        private static bool Fill(RectTransform panel, ItemDrop.ItemData item, bool detail,
            string titleSuffix = null, string note = null, bool embedded = false)
        {
            // The same panel or container is filled by Rebuild, ShowIn and ShiftWatcher.Update;
            // each caller clears old children first.
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            Player player = Player.m_localPlayer;
            int quality = item.m_quality;
            float worldLevel = item.m_worldLevel;
            // ORed with the result of every section, so one hidden line anywhere turns on the
            // Shift prompt and tells the watcher a refill would differ.
            bool hasHiddenDetail = false;

            // Título: nome da palavra rúnica ou do item, com linha dourada abaixo.
            string baseName = Localize(shared.m_name);
            // A runeword id comes from the inserted runes; a non-string result or an id the
            // catalog does not know leaves the title null.
            RunasDeYggdrasil.Runes.RunewordDefinition title = RunasDeYggdrasil.Runes.RuneInsertion.GetRuneword(item) is string wordId ? RunasDeYggdrasil.Runes.RunewordCatalog.Find(wordId) : null;
            // Title color priority is runeword purple, then magic blue, then Gold.
            Color titleColor = title != null ? RunasDeYggdrasil.Items.GroundLooks.Purple
                : RunasDeYggdrasil.Items.GroundLooks.IsMagic(item) ? RunasDeYggdrasil.Items.GroundLooks.Blue : Gold;
            // A null titleSuffix concatenates as empty text; upper=true renders the title in
            // capitals through the font style.
            Label(panel, (title != null ? RunasDeYggdrasil.Text.Texts.T(title.NameToken) : baseName) + titleSuffix, 30f, titleColor, TextAlignmentOptions.Center, _titleFont, true);
            Divider(panel, 0f);
            Spacer(panel, 2f);

            // The embedded layout puts the quote right under the title; the tooltip panel adds it
            // near the bottom instead.
            if (embedded)
            {
                // Embutido: a citação vem logo após o título.
                Quote(panel, item, title);
                Spacer(panel, 2f);
            }

            if (title != null)
            {
                // Each rune id in the runeword's sequence is looked up in the catalog and unknown
                // ids are dropped. The rest become uppercase names in their element color, joined
                // by muted bullets.
                IEnumerable<string> makers = title.Sequence
                    .Select(id => RunasDeYggdrasil.Runes.RuneCatalog.All.FirstOrDefault(r => r.Id == id)).Where(r => r != null)
                    .Select(r => "<color=" + RunasDeYggdrasil.Runes.RuneColors.HexString(r.Element) + ">" + r.DisplayName.ToUpperInvariant() + "</color>");
                Label(panel, string.Join(" <color=#8A8F98>•</color> ", makers), 19f, Color.white, TextAlignmentOptions.Center, _titleFont);
            }

            RunasDeYggdrasil.Runes.RuneDefinition marker;
            RunasDeYggdrasil.Runes.RuneTier tier;
            // True when the item itself is a rune; marker and tier are used only in that case.
            bool isMarker = RunasDeYggdrasil.Runes.RuneItems.TryGetRune(item, out marker, out tier);
            // Right side of the type row: the item's own name under a runeword title, the tier
            // name for a rune item, and otherwise empty.
            string tierOrName = title != null ? baseName : isMarker ? RunasDeYggdrasil.Text.Texts.T("runas_tier_" + tier) : "";
            Row(panel, "<color=#D9A85C>" + TypeName(item) + "</color>",
                tierOrName.Length > 0 ? "<color=#D9A85C>" + tierOrName + "</color>" : "", 17f, true);
            Spacer(panel, 2f);

            // Attacks.
            List<Line> attack = AttackLines(item, quality, worldLevel);
            // Section returns true when it held back detail lines.
            hasHiddenDetail |= Section(panel, RunasDeYggdrasil.Text.Texts.T("runas_tt_attack"), attack, detail);
            // Enhancement rows follow the attack section only when that section had lines;
            // defense=false picks every kind except Yggdrasil.
            if (attack.Count > 0) hasHiddenDetail |= EnhancementRows(panel, item, false, detail);

            // Defense.
            List<Line> defenseLines = DefenseLines(item, quality, worldLevel, player);
            hasHiddenDetail |= Section(panel, RunasDeYggdrasil.Text.Texts.T("runas_tt_defense"), defenseLines, detail);
            // Yggdrasil enhancement rows follow the defense section, again only when it had lines.
            if (defenseLines.Count > 0) hasHiddenDetail |= EnhancementRows(panel, item, true, detail);

            // Alimento (HP/Stamina/Eitr, duração, regen).
            hasHiddenDetail |= Section(panel, RunasDeYggdrasil.Text.Texts.T("runas_tt_food"), FoodLines(item, player), detail);

            // Rune items get their property and targets under an effects heading.
            if (isMarker) hasHiddenDetail |= Section(panel, RunasDeYggdrasil.Text.Texts.T("runas_tt_effects"), RuneLines(marker, tier), detail);

            // Encantamento: efeito próprio do equipamento.
            if (HasEnchantment(item)) hasHiddenDetail |= Section(panel, RunasDeYggdrasil.Text.Texts.T("runas_tt_enchant", "<color=orange>" + Localize(shared.m_equipStatusEffect.m_name) + "</color>"), EnchantLines(item, quality, player), detail);
            // Effects gerais não ligados ao Attack/Defense: bolsas, anéis, status, encadeamento e set.
            hasHiddenDetail |= Section(panel, RunasDeYggdrasil.Text.Texts.T("runas_tt_effects"), EffectLines(item, quality, player), detail);

            // Socket rows exist only for equipable items; Sockets itself also skips excluded
            // groups.
            if (item.IsEquipable())
                hasHiddenDetail |= Sockets(panel, item, detail, embedded);

            // Palavra rúnica: após os sockets.
            if (title != null) Runeword(panel, title);

            // Informações gerais; o criador só aparece no detalhe.
            hasHiddenDetail |= Info(panel, item, quality, detail);

            if (!embedded) Quote(panel, item, title);

            // An empty or null note adds nothing.
            if (!string.IsNullOrEmpty(note))
                Label(panel, "<color=orange>" + note + "</color>", 15.5f, Color.white, TextAlignmentOptions.Center, _bodyFont);

            // A caller's hint takes the place of the Shift prompt; the prompt appears only when
            // something is hidden and detail is off.
            if (_hint != null)
                Label(panel, "<color=#8A8F98>" + _hint + "</color>", 14f, Color.white, TextAlignmentOptions.Center, _bodyFont);
            else if (hasHiddenDetail && !detail)
                Label(panel, "<color=#8A8F98>" + Texts.T("runas_tt_shift") + "</color>", 14f, Color.white, TextAlignmentOptions.Center, _bodyFont);

            Spacer(panel, 4f);
            // Only the tooltip panel gets the diamond footer here; embedded callers can add it
            // with Footer.
            if (!embedded) DiamondDivider(panel);
            return hasHiddenDetail;
        }

        private static void Quote(RectTransform panel, ItemDrop.ItemData item, RunasDeYggdrasil.Runes.RunewordDefinition word)
        {
            ItemDrop.ItemData.SharedData shared = item.m_shared;

            // A runeword uses its own quote token; other items use the localized description, and
            // empty text adds nothing.
            string quote = word != null ? RunasDeYggdrasil.Text.Texts.T(word.QuoteToken) : Localize(shared.m_description);
            if (string.IsNullOrEmpty(quote)) return;

            // Sem palavra rúnica, o texto antes de <i> é a origem, mostrada à parte.
            string origin = null;
            // Only descriptions are split, at the first "<i>" after position 0. For "From the
            // forge <i>words</i>", the origin is "From the forge" and the quote is "<i>words</i>".
            int split = word == null ? quote.IndexOf("<i>", StringComparison.Ordinal) : -1;
            if (split > 0)
            {
                origin = quote.Substring(0, split).Trim();
                quote = quote.Substring(split).Trim();
            }
            if (!string.IsNullOrEmpty(origin))
                Label(panel, "<color=#8A8F98>" + origin + "</color>", 15.5f, Color.white, TextAlignmentOptions.Left, _bodyFont);

            // Com palavra rúnica, a atribuição após " — " vai para uma linha menor.
            int dash = word != null ? quote.LastIndexOf(" — ", StringComparison.Ordinal) : -1;
            if (dash > 0)
                quote = quote.Substring(0, dash) + "\n<size=85%>— " + quote.Substring(dash + 3) + "</size>";
            Spacer(panel, 2f);
            // The whole quote is put in italics and centered in Gold with the title font.
            Label(panel, "<i>" + quote + "</i>", 17f, Gold, TextAlignmentOptions.Center, _titleFont);
        }

        // --- Compilação das linhas por categoria ---

        private static List<Line> AttackLines(ItemDrop.ItemData item, int quality, float worldLevel)
        {
            List<Line> lines = new List<Line>();
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            ItemDrop.ItemData.ItemType type = shared.m_itemType;
            // Only weapons, bows, torches, tools and ammo get attack lines; every other type
            // returns an empty list, and Fill then skips the section and enhancement rows.
            if (type != ItemDrop.ItemData.ItemType.OneHandedWeapon && type != ItemDrop.ItemData.ItemType.TwoHandedWeapon
                && type != ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft && type != ItemDrop.ItemData.ItemType.Bow
                && type != ItemDrop.ItemData.ItemType.Torch && type != ItemDrop.ItemData.ItemType.Tool
                && type != ItemDrop.ItemData.ItemType.Ammo && type != ItemDrop.ItemData.ItemType.AmmoNonEquipable)
                return lines;

            // The game's damage text, with each damage type's enhancement bonus added through
            // BlueBonus; this is one multi-line text that Add splits into lines.
            Add(lines, BlueBonus(item.GetDamage(quality, worldLevel).GetTooltipString(shared.m_skillType),
                RunasDeYggdrasil.Items.EnhancementEffects.DamageBonus(item, quality, worldLevel)), false);

            Attack attack = shared.m_attack;
            // Each cost or modifier line below is added only when its value is positive, so unused
            // stats leave no "0" rows.
            if (attack.m_attackStamina > 0f)
                Add(lines, $"$item_staminause: <color=orange>{attack.m_attackStamina}</color>", false);
            if (attack.m_attackEitr > 0f)
                Add(lines, $"$item_eitruse: <color=orange>{attack.m_attackEitr}</color>", false);
            if (attack.m_attackHealth > 0f)
                Add(lines, $"$item_healthuse: <color=orange>{attack.m_attackHealth}</color>", false);
            // Health cost as a percentage, with one decimal place.
            if (attack.m_attackHealthPercentage > 0f)
                Add(lines, $"$item_healthuse: <color=orange>{attack.m_attackHealthPercentage:0.0}%</color>", false);
            // Backstab appears only when it multiplies damage, that is above 1x.
            if (shared.m_backstabBonus > 1f)
                Add(lines, $"$item_backstab: <color=orange>{shared.m_backstabBonus}x</color>", false);
            if (shared.m_attackForce > 0f)
                Add(lines, $"$item_knockback: <color=orange>{shared.m_attackForce}</color>", false);
            if (attack.m_drawStaminaDrain > 0f)
                Add(lines, $"$item_staminahold: <color=orange>{attack.m_drawStaminaDrain}</color>/s", false);
            // The two missing-health multipliers are stored as fractions and shown ×100 as
            // percent; both are detail lines.
            if (attack.m_damageMultiplierByTotalHealthMissing > 0f)
                Add(lines, $"$item_damagemultipliertotal: <color=orange>{attack.m_damageMultiplierByTotalHealthMissing * 100f}%</color>", true);
            if (attack.m_damageMultiplierPerMissingHP > 0f)
                Add(lines, $"$item_damagemultiplierhp: <color=orange>{attack.m_damageMultiplierPerMissingHP * 100f}%</color>", true);
            if (shared.m_tamedOnly)
                Add(lines, "<color=orange>$item_tamedonly</color>", false);
            // Projectile text is added only when it is non-empty and the item's shared data allows
            // it; it is a detail line.
            string projectile = item.GetProjectileTooltip(quality);
            if (projectile.Length > 0 && shared.m_projectileToolTip)
                Add(lines, projectile, true);

            return lines;
        }

        /// <summary>
        /// Values under 0.05 produce no text, so a bonus that would round to "+0" is not shown.
        /// Format is invariant with at most one decimal: 2.35 becomes "+2.4".
        /// </summary>
        private static string Bonus(float value) =>
            value < 0.05f ? "" : "<color=" + BlueHex + ">+" + value.ToString("0.#", CultureInfo.InvariantCulture) + "</color>";

        /// <summary>
        /// Acrescenta em azul, após o valor de cada tipo de dano, o bônus de aprimoramento correspondente.
        /// </summary>
        private static string BlueBonus(string damage, Dictionary<string, int> bonus)
        {
            // Returns the damage text unchanged when there is no bonus or no text.
            if (bonus.Count == 0 || string.IsNullOrEmpty(damage)) return damage;
            string[] lines = damage.Split('\n');
            // For each line, the first bonus key whose "key:" matches the line's start adds "+N"
            // in BonusHex-blue right after that line's first closing color tag. For example
            // "Slash: <color=orange>30</color>" with Slash=5 gains "<color=#5AA2FF>+5</color>".
            for (int li = 0; li < lines.Length; li++)
                foreach (KeyValuePair<string, int> entry in bonus)
                    if (lines[li].StartsWith(entry.Key + ":"))
                    {
                        int end = lines[li].IndexOf("</color>", StringComparison.Ordinal);
                        // A matching line without a closing color tag is left as it is and no
                        // further keys are tried on it.
                        if (end < 0) break;
                        lines[li] = lines[li].Insert(end + "</color>".Length,
                            $"<color={BlueHex}>+{entry.Value}</color>");
                        break;
                    }
            return string.Join("\n", lines);
        }

        /// <summary>Aprimoramentos do item, no bloco de Defense ou de Attack; o efeito de cada um fica no detalhe.</summary>
        private static bool EnhancementRows(RectTransform panel, ItemDrop.ItemData item, bool defense, bool detail)
        {
            bool hasDetail = false;
            // Walks every EnhancementKind. Yggdrasil belongs to the defense block and all other
            // kinds to the attack block, depending on the defense flag.
            foreach (RunasDeYggdrasil.Items.EnhancementKind kind in (RunasDeYggdrasil.Items.EnhancementKind[])System.Enum.GetValues(typeof(RunasDeYggdrasil.Items.EnhancementKind)))
            {
                if ((kind == RunasDeYggdrasil.Items.EnhancementKind.Yggdrasil) != defense) continue;
                int level = RunasDeYggdrasil.Items.Enhancements.LevelOf(item, kind);
                // Kinds not applied to the item add no row.
                if (level <= 0) continue;
                // Every row has an effect text shown only in detail, so any row means detail
                // exists.
                hasDetail = true;
                // Kind name from token variant 0, followed by the level in the enhancement color.
                string text = RunasDeYggdrasil.Text.Texts.T(RunasDeYggdrasil.Items.Enhancements.NameToken(kind, 0)) + " <color=" + EnhanceHex + ">+" + level + "</color>";
                // In detail mode the effect text goes on a second, smaller line in the label
                // color.
                if (detail)
                    text += "\n<size=85%><color=" + LabelHex + ">" + RunasDeYggdrasil.Items.EnhancementEffects.EffectText(kind, item, level) + "</color></size>";

                GameObject row = new GameObject("Aprimoramento", typeof(RectTransform), typeof(HorizontalLayoutGroup));
                // Each call to Indented makes a new container, so every enhancement row gets its
                // own indented block.
                row.transform.SetParent(Indented(panel), false);
                HorizontalLayoutGroup g = row.GetComponent<HorizontalLayoutGroup>();
                g.spacing = 8f;
                g.childAlignment = TextAnchor.MiddleLeft;
                g.childControlWidth = g.childControlHeight = true;
                g.childForceExpandWidth = g.childForceExpandHeight = false;

                GameObject icon = new GameObject("Icone", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
                icon.transform.SetParent(row.transform, false);
                LayoutElement layout = icon.GetComponent<LayoutElement>();
                // Fixed 22px square icon cell.
                layout.minWidth = layout.preferredWidth = layout.minHeight = layout.preferredHeight = 22f;
                Image image = icon.GetComponent<Image>();
                image.sprite = RunasDeYggdrasil.Items.Enhancements.IconOf(kind, false, 0);
                image.preserveAspect = true;
                image.raycastTarget = false;

                TextMeshProUGUI body = Label((RectTransform)row.transform, "<color=" + WhiteHex + ">" + text + "</color>", 17f, Color.white, TextAlignmentOptions.MidlineLeft, _bodyFont);
                // The text takes all width the icon leaves.
                body.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            }
            // Reports hidden detail only when rows exist and detail mode is off.
            return hasDetail && !detail;
        }

        /// <summary>Linhas de Defense: armadura, bloqueio, resistências e modificadores do equipamento.</summary>
        private static List<Line> DefenseLines(ItemDrop.ItemData item, int quality, float worldLevel, Player player)
        {
            List<Line> lines = new List<Line>();
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            ItemDrop.ItemData.ItemType type = shared.m_itemType;
            // Non-equipable items and equipable ammo have no defense lines.
            if (!item.IsEquipable() || type == ItemDrop.ItemData.ItemType.Ammo) return lines;

            // Helmet, chest, legs and shoulder show armor; shields, weapons, bows and torches show
            // block values instead. Other equipable types get only the shared lines below.
            bool isArmor = type == ItemDrop.ItemData.ItemType.Chest || type == ItemDrop.ItemData.ItemType.Legs
                || type == ItemDrop.ItemData.ItemType.Helmet || type == ItemDrop.ItemData.ItemType.Shoulder;
            bool hasBlock = type == ItemDrop.ItemData.ItemType.Shield || type == ItemDrop.ItemData.ItemType.OneHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || type == ItemDrop.ItemData.ItemType.Bow || type == ItemDrop.ItemData.ItemType.Torch;

            if (isArmor)
                Add(lines, $"$item_armor: <color=orange>{item.GetArmor(quality, worldLevel):0.#}</color>" + Bonus(RunasDeYggdrasil.Items.EnhancementEffects.ArmorBonus(item, quality, worldLevel)), false);
            else if (hasBlock)
            {
                float baseBlockPower = item.GetBaseBlockPower(quality);
                // Block power only above 1; the yellow value in brackets is the game's block
                // tooltip number without decimals.
                if (baseBlockPower > 1f)
                    Add(lines, $"$item_blockarmor: <color=orange>{baseBlockPower}</color>{Bonus(RunasDeYggdrasil.Items.EnhancementEffects.BlockBonus(item, quality))}" +
                               $" <color=yellow>({item.GetBlockPowerTooltip(quality):0})</color>", false);
                float deflection = item.GetDeflectionForce(quality);
                if (deflection > 1f)
                    Add(lines, $"$item_blockforce: <color=orange>{deflection}</color>", false);
                // Parry bonus only when it multiplies, that is above 1x.
                if (shared.m_timedBlockBonus > 1f)
                    Add(lines, $"$item_parrybonus: <color=orange>{shared.m_timedBlockBonus}x</color>", false);
                if (shared.m_perfectBlockAdrenaline > 0f)
                    Add(lines, $"$item_parryadrenaline: <color=orange>{shared.m_perfectBlockAdrenaline}</color>", false);
            }

            // Damage modifiers for every equipable non-ammo item; Add ignores an empty text.
            Add(lines, SE_Stats.GetDamageModifiersTooltipString(shared.m_damageModifiers), false);

            // Eitr regen needs the player for the total. "+0;-0" always shows a sign: 0.25 becomes
            // "+25%".
            if (shared.m_eitrRegenModifier > 0f && player != null)
                Add(lines, "$item_eitrregen_modifier: <color=orange>" + (shared.m_eitrRegenModifier * 100f).ToString("+0;-0") + "%</color>"
                    + " ($item_total: <color=yellow>" + (player.GetEquipmentEitrRegenModifier() * 100f).ToString("+0;-0") + "%</color>)", false);

            if (player != null)
            {
                StringBuilder eitr = new StringBuilder();
                // The game appends its equipment modifier text to the builder; an empty result is
                // ignored by Add.
                player.AppendEquipmentModifierTooltips(item, eitr);
                Add(lines, eitr.ToString(), false);
            }
            return lines;
        }

        /// <summary>Passivas da bolsa: as atuais e, no detalhe, o que cada nível seguinte acrescenta.</summary>
        private static void BagPassiveLines(List<Line> lines, ItemDrop.ItemData item)
        {
            // Bag passives are indexed from 0 to the bag's biome value; ComfortAt and both loops
            // use that range.
            int own = Bags.Biome(item);
            // Counts the passives in 0..own that unlock at a level between 1 and lvl and give
            // comfort. If two comfort passives unlock at levels 2 and 4, ComfortAt(3) is 1 and
            // ComfortAt(4) is 2.
            int ComfortAt(int lvl)
            {
                int n = 0;
                for (int b = 0; b <= own; b++)
                {
                    int p = Bags.PassiveLevel(item, b);
                    if (p > 0 && p <= lvl && BagPassives.GivesComfort(b)) n++;
                }
                return n;
            }
            int itemLevel = Bags.Level(item);
            // Future level blocks are listed up to level 5.
            int max = 5;
            // The comparison counts only when the compared item is also a bag; otherwise nothing
            // gets a green plus.
            ItemDrop.ItemData iguais = _compareItem != null && Bags.IsBag(_compareItem) ? _compareItem : null;
            const string plus = "<color=#6FDC5A>+</color> ";

            List<string> atual = new List<string>();
            for (int b = 0; b <= own; b++)
            {
                // Index 0 is never listed as a passive, although ComfortAt still counts it.
                if (b == 0 || !Bags.HasPassive(item, b)) continue;
                // A passive this bag has and the compared bag lacks gets the green plus prefix.
                bool novo = iguais != null && !Bags.HasPassive(iguais, b);
                atual.Add((novo ? plus : "") + Texts.T("runas_bag_passive_" + b));
            }
            int comfortNow = ComfortAt(itemLevel);
            // Comfort is marked as new when it is higher than what the compared bag's level gives.
            bool comfortNovo = iguais != null && comfortNow > ComfortAt(Bags.Level(iguais));
            if (comfortNow > 0)
                atual.Add((comfortNovo ? plus : "") + Texts.T("runas_bag_comfort", "<color=" + ComfortHex + ">+" + comfortNow + "</color>"));
            // All current passives and the comfort total form one non-detail Line, so Grid treats
            // the block as a single multi-line row.
            if (atual.Count > 0) lines.Add(new Line(string.Join("\n", atual), false));

            // Each level above the current one, up to 5, becomes a muted detail block. At level 3
            // there are blocks for 4 and 5; at level 5 or above, none.
            for (int L = itemLevel + 1; L <= max; L++)
            {
                List<string> bloco = new List<string>();
                bloco.Add(Texts.T("runas_bag_tt_level", L));
                // Capacity at level L and weight reduction as a negative percentage; 0.25 becomes
                // "-25%".
                bloco.Add("<indent=16px>" + Texts.T("runas_bag_tt_upgrade", Bags.Capacity(item, L), $"-{Bags.WeightReduction(L) * 100f:0}%") + "</indent>");
                for (int b = 0; b <= own; b++)
                    if (b != 0 && Bags.PassiveLevel(item, b) == L) bloco.Add("<indent=16px>" + Texts.T("runas_bag_passive_" + b) + "</indent>");
                int comfort = ComfortAt(L);
                // A comfort line appears only when level L raises the count over level L-1.
                if (comfort > ComfortAt(L - 1)) bloco.Add("<indent=16px>" + Texts.T("runas_bag_comfort", $"+{comfort}") + "</indent>");
                lines.Add(new Line("<color=#8A8F98>" + string.Join("\n", bloco) + "</color>", true));
            }
        }

        /// <summary>Effects gerais: bolsas, afixos de anéis, status do item, encadeamento, set e adrenalina.</summary>
        private static List<Line> EffectLines(ItemDrop.ItemData item, int quality, Player player)
        {
            List<Line> lines = new List<Line>();
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            // Skill level scales status effect text; it is 0 without a local player.
            float skillLevel = player != null ? player.GetSkillLevel(shared.m_skillType) : 0f;

            // Bags list capacity and weight reduction first, then their passives.
            if (Bags.IsBag(item))
            {
                Add(lines, Texts.T("runas_bag_tt_slots", Bags.Capacity(item)), false);
                Add(lines, Texts.T("runas_bag_tt_weight", $"-{Bags.WeightReduction(item) * 100f:0}%"), false);
                BagPassiveLines(lines, item);
            }

            // Ring affixes with prefixes first; OrderBy is stable, so each group keeps its
            // original order.
            foreach (Rings.Affix affix in Rings.Affixes(item).OrderBy(a => Rings.IsPrefix(a.Id) ? 0 : 1))
            {
                RunasDeYggdrasil.Runes.RuneDefinition rune = RunasDeYggdrasil.Runes.RuneCatalog.All.FirstOrDefault(r => r.Id == affix.Id);
                // Affixes whose id is not in the rune catalog add nothing.
                if (rune == null) continue;
                string line = Texts.T(rune.PropertyToken, affix.Value.ToString("0.##"));
                // The tier tag appears only for a tier of 0 or more.
                string tag = affix.Tier >= 0
                    ? " <color=#8A8F98>(" + Texts.T("runas_ring_tt_tier", affix.Tier) + ")</color>" : "";
                lines.Add(new Line("<color=" + RunasDeYggdrasil.Runes.RuneColors.HexString(rune.Element) + ">" + line + "</color>" + tag, false));
            }

            // When HasEnchantment is true, the equip effect already has its own section, so the
            // status text is not added twice.
            if (!HasEnchantment(item))
                Add(lines, item.GetStatusEffectTooltip(quality, skillLevel), false, full: true);
            Add(lines, item.GetChainTooltip(quality, skillLevel), false, full: true);

            string setTooltip = item.GetSetStatusEffectTooltip(quality, skillLevel);
            // The set effect is added only when its text is non-empty, headed by set size and
            // effect name.
            if (setTooltip.Length > 0)
                Add(lines, $"$item_seteffect (<color=orange>{shared.m_setSize}</color> $item_parts): <color=orange>{shared.m_setStatusEffect.m_name}</color>\n{setTooltip}", false, full: true);
            if (shared.m_fullAdrenalineSE != null)
                Add(lines, "$item_fulladrenaline: <color=orange>" + shared.m_fullAdrenalineSE.GetTooltipString() + "</color>", false, full: true);
            return lines;
        }

        /// <summary>Efeito de equipamento próprio (sem efeito de ataque nem de consumo): mostrado como encantamento.</summary>
        private static bool HasEnchantment(ItemDrop.ItemData item)
        {
            // An equipable item with an equip effect but no attack or consume effect counts as
            // enchanted; Fill and CollectLines both use this check.
            var shared = item.m_shared;
            return item.IsEquipable() && shared.m_equipStatusEffect != null
                && shared.m_attackStatusEffect == null && shared.m_consumeStatusEffect == null;
        }

        /// <summary>Linhas do encantamento: vagas do cinto e texto do efeito equipado.</summary>
        private static List<Line> EnchantLines(ItemDrop.ItemData item, int quality, Player player)
        {
            List<Line> lines = new List<Line>();
            // Belts show their slot counts; the potion count is included only when greater than 0.
            if (EquipSlots.IsBelt(item))
            {
                int slots = Belts.FoodSlots(item), pot = Belts.PotionSlots(item);
                Add(lines, pot > 0 ? Texts.T("runas_belt_tt_slots", slots, pot) : Texts.T("runas_belt_tt_slots_food", slots), false);
            }

            StatusEffect equip = item.m_shared.m_equipStatusEffect;
            // The level is set on the referenced effect object from quality and the player's
            // skill, which changes what GetTooltipString returns; the skill is 0 without a player.
            equip.SetLevel(quality, player != null ? player.GetSkillLevel(item.m_shared.m_skillType) : 0f);
            // Rings use their own effect text instead of the effect's tooltip.
            string text = Rings.IsRing(item) ? Rings.EffectText(item) : equip.GetTooltipString();
            // Peso extra: fora dos cintos, tira o tooltip repetido no início; o rótulo de carga é o próprio.
            if (equip is SE_Stats stats && stats.m_addMaxCarryWeight != 0f)
            {
                // For carry-weight effects other than the belt effect, a text that starts with the
                // effect's own tooltip has that part removed; the carry token is then swapped for
                // the mod's label.
                if (!(equip is RunasDeYggdrasil.Items.SE_RdYBelt) && equip.m_tooltip.Length > 0 && text.StartsWith(equip.m_tooltip))
                    text = text.Substring(equip.m_tooltip.Length);
                text = text.Replace("$se_max_carryweight", "$runas_tt_carry");
            }
            Add(lines, text, false);
            return lines;
        }

        /// <summary>Food: HP/Stamina/Eitr, duração e regeneração; vazio se o item não for Food.</summary>
        private static List<Line> FoodLines(ItemDrop.ItemData item, Player player)
        {
            List<Line> lines = new List<Line>();
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            // Items with no health, stamina or eitr value add no food lines.
            if (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f) return lines;

            // Each food value is followed, in yellow brackets, by the player's current maximum of
            // that stat when a player exists.
            if (shared.m_food > 0f)
                Add(lines, $"$item_food_health: <color=#ff8080ff>{shared.m_food}</color>" +
                           (player != null ? $" <color=yellow>({player.GetMaxHealth():0})</color>" : ""), false);
            if (shared.m_foodStamina > 0f)
                Add(lines, $"$item_food_stamina: <color=#ffff80ff>{shared.m_foodStamina}</color>" +
                           (player != null ? $" <color=yellow>({player.GetMaxStamina():0})</color>" : ""), false);
            if (shared.m_foodEitr > 0f)
                Add(lines, $"$item_food_eitr: <color=#9090ffff>{shared.m_foodEitr}</color>" +
                           (player != null ? $" <color=yellow>({player.GetMaxEitr():0})</color>" : ""), false);
            // Duration is always shown for food items.
            Add(lines, "$item_food_duration: <color=orange>" + ItemDrop.ItemData.GetDurationString(shared.m_foodBurnTime) + "</color>", false);
            if (shared.m_foodRegen > 0f)
                Add(lines, $"$item_food_regen: <color=orange>{shared.m_foodRegen} hp/tick</color>", false);

            return lines;
        }

        /// <summary>Linhas da runa: propriedade no tier e alvos.</summary>
        private static List<Line> RuneLines(RunasDeYggdrasil.Runes.RuneDefinition rune, RunasDeYggdrasil.Runes.RuneTier tier)
        {
            List<Line> lines = new List<Line>();
            // Rune property at this tier, with up to two decimals, followed by a muted line naming
            // its targets.
            lines.Add(new Line(Texts.T(rune.PropertyToken, rune.Value(tier).ToString("0.##")), false));
            lines.Add(new Line("<color=#8A8F98>" + Texts.T("runas_tt_targets", Texts.T(rune.TargetsToken)) + "</color>", false));
            return lines;
        }

        /// <summary>
        /// Informações gerais: qualidade, peso, durabilidade, valor, teleporte e New Game+; o criador
        /// só aparece no detalhe.
        /// </summary>
        private static bool Info(RectTransform panel, ItemDrop.ItemData item, int quality, bool detail)
        {
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            List<string> basicas = new List<string>();
            List<string> owner = new List<string>();
            // A stack of more than one on a stackable item shows the single-item value, with the
            // stack total in yellow brackets.
            bool apilado = shared.m_maxStackSize > 1 && item.m_stack > 1;
            // Quality is shown only for items that can be upgraded above quality 1.
            if (shared.m_maxQuality > 1)
                basicas.Add($"$item_quality: <color=orange>{quality}</color>");
            basicas.Add(apilado
                ? $"$item_weight: <color=orange>{item.GetNonStackedWeight():0.0}</color> <color=yellow>({item.GetWeight():0.0})</color>"
                : $"$item_weight: <color=orange>{item.GetWeight():0.0}</color>");
            if (shared.m_useDurability)
                basicas.Add($"$item_durability: <color=orange>{item.GetDurabilityPercentage() * 100f:0}%</color> "
                            + $"<color=yellow>({item.m_durability:0}/{item.GetMaxDurability(quality):0})</color>");
            if (shared.m_value > 0)
                basicas.Add(apilado
                    ? $"$item_value: <color=orange>{shared.m_value}</color> <color=yellow>({item.GetValue()})</color>"
                    : $"$item_value: <color=orange>{item.GetValue()}</color>");
            // The crafter line is kept apart and shown only in detail mode.
            if (item.m_crafterID != 0L)
                owner.Add("$item_crafter: <color=orange>" + item.m_crafterName + "</color>");
            if (!shared.m_teleportable)
                basicas.Add("<color=orange>$item_noteleport</color>");
            // New Game+ items add a line; the level number is added only when it differs from 1,
            // so level 3 shows "3" and level 1 shows none.
            if (item.m_worldLevel > 0)
                basicas.Add("<color=orange>$item_newgameplusitem " + (item.m_worldLevel != 1 ? item.m_worldLevel.ToString() : "") + "</color>");

            // No detalhe, o criador vem após as informações básicas.
            IEnumerable<string> linhas = detail ? basicas.Concat(owner) : (IEnumerable<string>)basicas;
            GrayLine(panel);
            // Each line is localized, highlighted against the comparison, muted, and laid out by
            // Grid at 14.5 size.
            Grid(Indented(panel), linhas.Select(l => "<color=#8A8F98>" + Highlight(Localize(l)) + "</color>").ToList(), 14.5f);
            // True whenever a crafter exists, even in detail mode; Fill shows the Shift prompt
            // only when detail is off.
            return owner.Count > 0;
        }

        /// <summary>Linhas básicas de informação, já localizadas, para a comparação.</summary>
        private static List<string> InfoLines(ItemDrop.ItemData item, int quality)
        {
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            List<string> basicas = new List<string>();
            bool apilado = shared.m_maxStackSize > 1 && item.m_stack > 1;
            if (shared.m_maxQuality > 1)
                basicas.Add($"$item_quality: <color=orange>{quality}</color>");
            basicas.Add(apilado
                ? $"$item_weight: <color=orange>{item.GetNonStackedWeight():0.0}</color> <color=yellow>({item.GetWeight():0.0})</color>"
                : $"$item_weight: <color=orange>{item.GetWeight():0.0}</color>");
            if (shared.m_useDurability)
                basicas.Add($"$item_durability: <color=orange>{item.GetDurabilityPercentage() * 100f:0}%</color> "
                            + $"<color=yellow>({item.m_durability:0}/{item.GetMaxDurability(quality):0})</color>");
            if (shared.m_value > 0)
                basicas.Add($"$item_value: <color=orange>{item.GetValue()}</color>");
            return basicas.Select(Localize).ToList();
        }

        /// <summary>
        /// Linhas do item comparado, indexadas pelo RÓTULO (parte antes de ':'); a primeira de cada
        /// rótulo vale.
        /// </summary>
        private static Dictionary<string, string> CollectLines(ItemDrop.ItemData item)
        {
            // Builds the compared item's lines with the same builders, quality and world level
            // that Fill uses, so labels and value order match.
            Player player = Player.m_localPlayer;
            int quality = item.m_quality;
            float worldLevel = item.m_worldLevel;
            List<string> all = new List<string>();
            all.AddRange(AttackLines(item, quality, worldLevel).Select(l => l.Text));
            all.AddRange(DefenseLines(item, quality, worldLevel, player).Select(l => l.Text));
            all.AddRange(FoodLines(item, player).Select(l => l.Text));

            // Same enchantment check as Fill, so the compared item's lines mirror its own tooltip.
            if (HasEnchantment(item)) all.AddRange(EnchantLines(item, quality, player).Select(l => l.Text));
            all.AddRange(EffectLines(item, quality, player).Select(l => l.Text));

            all.AddRange(InfoLines(item, quality));

            // Keys are localized labels, because Add localizes every line. Only the first line for
            // each label is stored; a later line with the same label is ignored.
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (string block in all)
                foreach (string line in block.Split('\n'))
                {
                    string key = LabelOf(line);
                    if (key != null && !map.ContainsKey(key)) map[key] = line;
                }
            return map;
        }

        private static string LabelOf(string line)
        {
            // Strips every tag and takes the text before the first colon. "Armor:
            // <color=orange>12</color>" gives "Armor"; a missing colon or one at position 0 gives
            // null.
            string clean = Tags.Replace(line, "");
            int colon = clean.IndexOf(':');
            if (colon <= 0) return null;
            return clean.Substring(0, colon).Trim();
        }

        /// <summary>
        /// Tags matches any tag in angle brackets, Values captures the text of orange or yellow
        /// color spans in group 2, and Number finds a signed number with a dot or comma decimal.
        /// </summary>
        private static readonly Regex Tags = new Regex("<[^>]*>");
        private static readonly Regex Values = new Regex("<color=(orange|yellow)>([^<]*)</color>");
        private static readonly Regex Number = new Regex(@"-?\d+(?:[.,]\d+)?");
        /// <summary>
        /// Comparison state set by ShowIn only for its own Fill call and null at all other times.
        /// </summary>
        private static Dictionary<string, string> _compare;
        private static ItemDrop.ItemData _compareItem;
        private static string _hint;

        /// <summary>
        /// Parses the first number found, with the comma swapped for a dot and invariant culture.
        /// "-25%" gives -25, "1,5" gives 1.5, "30/100" gives 30.
        /// </summary>
        private static bool TryNumber(string text, out float value)
        {
            value = 0f;
            Match m = Number.Match(text);
            return m.Success && float.TryParse(m.Value.Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Destaque verde: valores maiores que os do item comparado (entre não positivos, o de maior módulo).</summary>
        private static string Highlight(string text)
        {
            // Without a comparison, or with empty text, the text comes back unchanged.
            if (_compare == null || string.IsNullOrEmpty(text)) return text;
            string[] lines = text.Split('\n');
            for (int li = 0; li < lines.Length; li++)
            {
                string key = LabelOf(lines[li]);
                string other;
                // Only lines whose label also exists on the compared item are compared.
                if (key == null || !_compare.TryGetValue(key, out other)) continue;
                // Values are paired by position: the i-th orange or yellow span here against the
                // i-th in the compared line. Extra spans stay unchanged.
                MatchCollection old = Values.Matches(other);
                int index = 0;
                lines[li] = Values.Replace(lines[li], m =>
                {
                    int i = index++;
                    if (i >= old.Count) return m.Value;
                    // A span without a number on either side is left as it is.
                    if (!TryNumber(m.Groups[2].Value, out float novo) || !TryNumber(old[i].Groups[2].Value, out float velho))
                        return m.Value;
                    // When both values are zero or negative, the larger magnitude counts as
                    // better, so -30 beats -20. Otherwise the value must be strictly higher: 12
                    // beats 10, but 10 against 10 stays plain. The 0.0001 margin ignores float
                    // noise.
                    bool melhor = novo <= 0f && velho <= 0f
                        ? Mathf.Abs(novo) > Mathf.Abs(velho) + 0.0001f
                        : novo > velho + 0.0001f;
                    // A better value has its whole span replaced by a green span; its original
                    // orange or yellow is dropped.
                    return melhor ? "<color=#6FDC5A>" + m.Groups[2].Value + "</color>" : m.Value;
                });
            }
            return string.Join("\n", lines);
        }

        /// <summary>Sockets do item: runas encaixadas, encaixes selados e vazios.</summary>
        private static bool Sockets(RectTransform panel, ItemDrop.ItemData item, bool detail, bool embedded = false)
        {
            RunasDeYggdrasil.Sockets.SocketGroup group = RunasDeYggdrasil.Sockets.ItemClassifier.Classify(item);
            // Excluded item groups show no socket rows and report nothing hidden.
            if (group == RunasDeYggdrasil.Sockets.SocketGroup.Excluido) return false;
            int max = RunasDeYggdrasil.Sockets.ItemClassifier.MaxSockets(group, item);
            int count = RunasDeYggdrasil.Sockets.SocketData.GetSocketCount(item);

            // Embedded views of an item without sockets show only the maximum rune count.
            if (count == 0 && embedded)
            {
                Label(panel, "<color=#8A8F98>" + Texts.T("runas_tt_max_runes", max) + "</color>", 15f, Color.white, TextAlignmentOptions.Center, _bodyFont);
                return false;
            }

            if (count == 0)
            {
                // Without sockets in the tooltip panel, the capacity text is detail only;
                // returning true makes the Shift prompt appear.
                if (!detail) return true;
                // Capacity reads "one" for a maximum of 1 or less, otherwise the range up to max.
                string capacidade = max <= 1 ? Texts.T("runas_tt_one") : Texts.T("runas_tt_range", max);
                Label(panel, "<color=#8A8F98>" + Texts.T("runas_tt_none", capacidade) + "</color>", 15f, Color.white, TextAlignmentOptions.Left, _bodyFont);
                return false;
            }

            // Heading with the socket count and the maximum.
            Label(panel, "<color=#F2F2F2>" + Texts.T("runas_tt_sockets_title", count, max) + "</color>", 20f, Color.white, TextAlignmentOptions.Left, _bodyFont);
            List<string> sockets = RunasDeYggdrasil.Sockets.SocketData.GetRunes(item);
            // Per-socket effective values and reduced flags, read at the same index i as the
            // socket list.
            float[] perSocket = RunasDeYggdrasil.Runes.RuneEffects.EffectivePerSocket(item, out bool[] reduzidas);
            List<string> iguais = _compareItem != null ? RunasDeYggdrasil.Sockets.SocketData.GetRunes(_compareItem) : null;
            bool hasHiddenDetail = false;
            for (int i = 0; i < sockets.Count; i++)
            {
                string code = sockets[i];
                RunasDeYggdrasil.Runes.RuneDefinition rune;
                RunasDeYggdrasil.Runes.RuneTier tier;
                if (RunasDeYggdrasil.Runes.RuneSocket.TryDecode(code, out rune, out tier))
                {
                    // A rune is new when the compared item has a socket at the same index that
                    // holds no decodable rune; indexes beyond the compared list are never new.
                    bool novo = iguais != null && i < iguais.Count && !RunasDeYggdrasil.Runes.RuneSocket.TryDecode(iguais[i], out _, out _);
                    string hex = RunasDeYggdrasil.Runes.RuneColors.HexString(rune.Element);
                    string line = "<color=" + hex + ">" + rune.DisplayName + " (" + Texts.T("runas_tier_" + tier) + ")</color>";
                    if (novo) line = "<color=#6FDC5A>+</color> " + line;
                    if (reduzidas[i]) line += " <color=#E8A065>(" + Texts.T("runas_tt_reduced") + ")</color>";
                    // The icon is loaded by rune id and tier from the embedded resources.
                    Sprite icon = RunasDeYggdrasil.Items.EmbeddedSprites.Load("RunasDeYggdrasil.icones.runas." + rune.Id + "_" + tier + ".png");
                    // New runes always show their effect; others show it only in detail mode and
                    // otherwise mark hidden detail.
                    if (detail | novo)
                    {
                        string influence = Texts.T(rune.PropertyToken, perSocket[i].ToString("0.##"));
                        // Effect color is green for a new rune, ReducedHex for a reduced one, and
                        // the label color otherwise.
                        line += "\n<size=85%><color=" + (novo ? GreenHex : (reduzidas[i] ? ReducedHex : LabelHex)) + ">" + influence + "</color></size>";
                    }
                    else hasHiddenDetail = true;
                    SocketRow(panel, icon, line);
                }
                else if (code == "~")
                    SocketRow(panel, SealedSocket(), "<color=#8A8F98>" + Capitalize(Texts.T("runas_tt_sealed")) + "</color>");
                else SocketRow(panel, EmptySocket(), "<color=#8A8F98>" + Texts.T("runas_tt_empty") + "</color>");
            }
            return hasHiddenDetail;
        }

        /// <summary>Palavra rúnica: título e efeitos, abaixo dos sockets.</summary>
        private static void Runeword(RectTransform panel, RunasDeYggdrasil.Runes.RunewordDefinition word)
        {
            Spacer(panel, 2f);
            StringBuilder body = new StringBuilder("<color=#B65CE8><size=118%>" + Texts.T("runas_tt_runeword") + "</size></color>");
            // Loops to the longer of the two effect arrays, so each index that exists in either
            // one gets a line through EffectToken.
            for (int i = 0, n = Math.Max(word.EffectsPt.Length, word.EffectsEn.Length); i < n; i++)
                body.Append("\n<color=" + EnhanceHex + ">" + Texts.T(word.EffectToken(i)) + "</color>");
            Label(panel, body.ToString(), 17f, Color.white, TextAlignmentOptions.Left, _bodyFont);
        }

        // --- Helpers de conteúdo ---

        private static void Add(List<Line> lines, string text, bool detail, bool full = false)
        {
            // Null or empty text adds nothing, so builders can pass game text that may be empty.
            if (string.IsNullOrEmpty(text)) return;
            if (full)
            {
                // Bloco multilinha de status: mantido inteiro numa só linha.
                string bloco = Localize(text).Trim('\n', ' ');
                if (bloco.Length > 0) lines.Add(new Line(bloco, detail));
                return;
            }
            // Localized before splitting, so tokens that expand to several lines still become
            // separate Lines, each trimmed, with blank ones dropped.
            foreach (string raw in Localize(text).Split('\n'))
            {
                string s = raw.Trim();
                if (s.Length > 0) lines.Add(new Line(s, detail));
            }
        }

        private static bool Section(RectTransform panel, string title, List<Line> lines, bool detail)
        {
            // Keeps non-detail lines, plus detail lines when detail is on. For example, three
            // lines with one detail line and detail off give two visible lines and a true result.
            List<string> visible = lines.Where(l => detail || !l.Detail).Select(l => l.Text).ToList();
            bool hasHidden = visible.Count < lines.Count;
            // With nothing visible no heading is drawn, though hidden lines are still reported.
            if (visible.Count == 0) return hasHidden;
            // Título do grupo em branco; linhas do grupo em #C9C9C9.
            Label(panel, "<color=#F2F2F2>" + title + "</color>", 20f, Color.white, TextAlignmentOptions.Left, _bodyFont);
            // Each line is highlighted against the comparison, wrapped in the label color, and
            // laid out by Grid in a new indented block.
            Grid(Indented(panel), visible.Select(t => "<color=" + LabelHex + ">" + Highlight(t) + "</color>").ToList(), 17f);
            return hasHidden;
        }

        /// <summary>Bloco interno das categorias, com recuo à esquerda.</summary>
        private static RectTransform Indented(RectTransform panel)
        {
            // Each call adds a new container to the panel; callers put their rows inside it.
            GameObject go = new GameObject("Indent", typeof(RectTransform), typeof(VerticalLayoutGroup));
            go.transform.SetParent(panel, false);
            VerticalLayoutGroup vlg = go.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(SectionIndent, 0, 0, 0);
            vlg.spacing = 4f;
            vlg.childControlWidth = vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            return (RectTransform)go.transform;
        }

        /// <summary>Recuo comum dos blocos internos.</summary>
        private const int SectionIndent = 16;

        /// <summary>Linhas curtas cabem em duas colunas (row de dois textos).</summary>
        private static void Grid(RectTransform panel, List<string> lines, float size)
        {
            // Pairs two short lines in a row into one two-column Row and puts all other lines on
            // their own. Lengths 10, 12, 30 and 8 give a row of the first two, then two single
            // labels.
            int i = 0;
            while (i < lines.Count)
            {
                if (i + 1 < lines.Count && IsShort(lines[i]) && IsShort(lines[i + 1]))
                {
                    Row(panel, lines[i], lines[i + 1], size, false);
                    i += 2;
                }
                else
                {
                    Label(panel, lines[i], size, Color.white, TextAlignmentOptions.Left, _bodyFont);
                    i++;
                }
            }
        }

        /// <summary>
        /// Longest visible text, after tags are removed, that still counts as short for two
        /// columns.
        /// </summary>
        private const int ShortLine = 22;

        /// <summary>
        /// A line counts as short only without line breaks and with at most ShortLine visible
        /// characters after tags are stripped.
        /// </summary>
        private static bool IsShort(string text) =>
            !text.Contains("\n") && Regex.Replace(text, "<[^>]*>", "").Length <= ShortLine;

        private static string TypeName(ItemDrop.ItemData item)
        {
            // Types without a case, such as Misc, return an empty string, which leaves the left
            // cell of the type row empty.
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                    return Texts.T("runas_tt_type_onehand");
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return Texts.T("runas_tt_type_twohand");
                case ItemDrop.ItemData.ItemType.Bow:
                    return Texts.T("runas_tt_type_bow");
                case ItemDrop.ItemData.ItemType.Shield:
                    return Texts.T("runas_tt_type_shield");
                case ItemDrop.ItemData.ItemType.Helmet:
                    return Texts.T("runas_tt_type_helmet");
                case ItemDrop.ItemData.ItemType.Chest:
                    return Texts.T("runas_tt_type_chest");
                case ItemDrop.ItemData.ItemType.Legs:
                    return Texts.T("runas_tt_type_legs");
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return Texts.T("runas_tt_type_cape");
                case ItemDrop.ItemData.ItemType.Utility:
                    return Texts.T("runas_tt_type_utility");
                case ItemDrop.ItemData.ItemType.Trinket:
                    return Texts.T("runas_tt_type_trinket");
                case ItemDrop.ItemData.ItemType.Tool:
                    return Texts.T("runas_tt_type_tool");
                case ItemDrop.ItemData.ItemType.Torch:
                    return Texts.T("runas_tt_type_torch");
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    return Texts.T("runas_tt_type_ammo");
                case ItemDrop.ItemData.ItemType.Trophy:
                    return Texts.T("runas_tt_type_trophy");
                case ItemDrop.ItemData.ItemType.Fish:
                    return Texts.T("runas_tt_type_fish");
                case ItemDrop.ItemData.ItemType.Consumable:
                    // A consumable with any health, stamina or eitr value is labeled as food.
                    return Texts.T(item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f
                        ? "runas_tt_type_food" : "runas_tt_type_consumable");
                case ItemDrop.ItemData.ItemType.Material:
                    // A material that is a rune shows its element token instead of the material
                    // type.
                    return RunasDeYggdrasil.Runes.RuneItems.TryGetRune(item, out RunasDeYggdrasil.Runes.RuneDefinition rune, out _)
                        ? Texts.T("runas_el_" + rune.Element) : Texts.T("runas_tt_type_material");
                default:
                    return "";
            }
        }

        // --- Construtores de widgets ---

        private static TextMeshProUGUI Label(RectTransform parent, string text, float size, Color color,
            TextAlignmentOptions align, TMP_FontAsset font, bool upper = false)
        {
            // ModFonts.NewText creates the text object under the parent; every label wraps, uses
            // rich text and ignores pointer events.
            TextMeshProUGUI tmp = ModFonts.NewText(parent, font);
            tmp.fontSize = size;
            tmp.color = color;
            tmp.alignment = align;
            tmp.richText = true;
            tmp.textWrappingMode = TextWrappingModes.Normal;
            tmp.raycastTarget = false;
            if (upper)
            {
                // UpperCase changes only how the text is drawn; the text string keeps its case.
                tmp.fontStyle = FontStyles.UpperCase;
            }
            tmp.text = text;
            return tmp;
        }

        /// <summary>Linha com rótulo à esquerda e valor à direita, alinhados.</summary>
        private static void Row(RectTransform parent, string left, string right, float size, bool alignRight)
        {
            GameObject go = new GameObject("Row", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            go.transform.SetParent(parent, false);
            HorizontalLayoutGroup hlg = go.GetComponent<HorizontalLayoutGroup>();
            hlg.spacing = 10f;
            hlg.childControlWidth = hlg.childControlHeight = true;
            hlg.childForceExpandWidth = true;
            hlg.childForceExpandHeight = false;

            RectTransform rt = (RectTransform)go.transform;
            TextMeshProUGUI l = Label(rt, left, size, Color.white, TextAlignmentOptions.Left, _bodyFont);
            TextMeshProUGUI r = Label(rt, right, size, Color.white,
                alignRight ? TextAlignmentOptions.Right : TextAlignmentOptions.Left, _bodyFont);
            // Both halves get flexible width 1 and preferred width 0, so they split the row
            // equally whatever their text length.
            foreach (TextMeshProUGUI t in new[] { l, r })
            {
                LayoutElement le = t.gameObject.AddComponent<LayoutElement>();
                le.flexibleWidth = 1f;
                le.preferredWidth = 0f;
            }
        }

        private static void SocketRow(RectTransform parent, Sprite icon, string text)
        {
            GameObject go = new GameObject("Socket", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            go.transform.SetParent(parent, false);
            HorizontalLayoutGroup hlg = go.GetComponent<HorizontalLayoutGroup>();
            hlg.spacing = 8f;
            hlg.childAlignment = TextAnchor.MiddleLeft;
            hlg.childControlWidth = hlg.childControlHeight = true;
            // No forced expansion, so the icon keeps its 27px cell and only the text stretches.
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            GameObject iconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            iconGo.transform.SetParent(go.transform, false);
            Image img = iconGo.GetComponent<Image>();
            img.sprite = icon;
            img.preserveAspect = true;
            img.raycastTarget = false;
            // Sem ícone, o espaço fica reservado, mas transparente.
            if (icon == null) img.color = new Color(1f, 1f, 1f, 0f);
            LayoutElement layout = iconGo.GetComponent<LayoutElement>();
            // Ícone quadrado de 27px.
            layout.minWidth = layout.preferredWidth = 27f;
            layout.minHeight = layout.preferredHeight = 27f;

            TextMeshProUGUI label = Label((RectTransform)go.transform, text, 17f, Color.white, TextAlignmentOptions.Left, _bodyFont);
            label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
        }

        private static void Spacer(RectTransform parent, float height)
        {
            GameObject go = new GameObject("Spacer", typeof(RectTransform), typeof(LayoutElement));
            go.transform.SetParent(parent, false);
            // The minimum height sets the gap size, since the spacer has no content.
            go.GetComponent<LayoutElement>().minHeight = height;
        }

        /// <summary>Linha dourada fina, com margens laterais opcionais.</summary>
        private static void Divider(RectTransform parent, float margin)
        {
            GameObject holder = new GameObject("Divider", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            holder.transform.SetParent(parent, false);
            holder.GetComponent<LayoutElement>().minHeight = 3f;
            HorizontalLayoutGroup hlg = holder.GetComponent<HorizontalLayoutGroup>();
            // The margin is cast to int for RectOffset; Fill passes 0, which gives a full-width
            // line.
            hlg.padding = new RectOffset((int)margin, (int)margin, 0, 0);
            hlg.childControlWidth = hlg.childControlHeight = true;
            hlg.childForceExpandWidth = true;

            GoldLine((RectTransform)holder.transform, 3f);
        }

        /// <summary>Linha cinza antes das informações gerais.</summary>
        private static void GrayLine(RectTransform parent)
        {
            GameObject holder = new GameObject("GrayLineHolder", typeof(RectTransform), typeof(VerticalLayoutGroup));
            holder.transform.SetParent(parent, false);
            VerticalLayoutGroup vlg = holder.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(0, 0, 2, 2);
            vlg.childControlWidth = vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;

            GameObject line = new GameObject("GrayLine", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            line.transform.SetParent(holder.transform, false);
            LayoutElement le = line.GetComponent<LayoutElement>();
            // The gray line is 1.5 units high, with 2 units of padding above and below from the
            // holder.
            le.minHeight = le.preferredHeight = 1.5f;
            Image img = line.GetComponent<Image>();
            img.color = new Color(0.42f, 0.42f, 0.44f, 1f);
            img.raycastTarget = false;
        }

        /// <summary>Rodapé: linha — losango — linha.</summary>
        internal static void Footer(RectTransform parent)
        {
            // Gives other UI code the same line, diamond, line footer that the tooltip panel uses.
            DiamondDivider(parent);
        }

        /// <summary>Linha dourada com losango centralizado: linha — losango — linha.</summary>
        private static void DiamondDivider(RectTransform parent)
        {
            GameObject holder = new GameObject("Footer", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            holder.transform.SetParent(parent, false);
            holder.GetComponent<LayoutElement>().minHeight = 16f;
            HorizontalLayoutGroup hlg = holder.GetComponent<HorizontalLayoutGroup>();
            hlg.spacing = 8f;
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlWidth = hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            RectTransform row = (RectTransform)holder.transform;
            // The two gold lines share the free width equally around a fixed 16px diamond cell.
            GoldLine(row, 3f).GetComponent<LayoutElement>().flexibleWidth = 1f;

            GameObject diamond = new GameObject("Diamond", typeof(RectTransform), typeof(LayoutElement));
            diamond.transform.SetParent(row, false);
            LayoutElement de = diamond.GetComponent<LayoutElement>();
            de.minWidth = de.preferredWidth = 16f;
            de.minHeight = de.preferredHeight = 16f;
            GameObject shape = new GameObject("Shape", typeof(RectTransform), typeof(Image));
            RectTransform srt = (RectTransform)shape.transform;
            srt.SetParent(diamond.transform, false);
            srt.anchorMin = srt.anchorMax = new Vector2(0.5f, 0.5f);
            srt.sizeDelta = new Vector2(11f, 11f);
            // An 11×11 square turned 45 degrees, centered in its cell, forms the diamond.
            srt.localRotation = Quaternion.Euler(0f, 0f, 45f);
            shape.GetComponent<Image>().color = Gold;
            shape.GetComponent<Image>().raycastTarget = false;

            GoldLine(row, 3f).GetComponent<LayoutElement>().flexibleWidth = 1f;
        }

        /// <summary>Linha dourada de altura fixa.</summary>
        private static GameObject GoldLine(RectTransform parent, float height)
        {
            GameObject line = new GameObject("Line", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            line.transform.SetParent(parent, false);
            Image img = line.GetComponent<Image>();
            img.color = Gold;
            img.raycastTarget = false;
            LayoutElement le = line.GetComponent<LayoutElement>();
            le.minHeight = le.preferredHeight = height;
            return line;
        }

        /// <summary>Cantos ornamentais: duas barras douradas em cada canto.</summary>
        internal static void AddCorners(RectTransform panel)
        {
            Vector2[] anchors = { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(1f, 0f) };
            foreach (Vector2 anchor in anchors)
            {
                // xd and yd point inward from each corner. For the top-left anchor (0,1), xd is 1
                // and yd is -1, so the horizontal bar is centered at (17,-7.5) and spans x 6 to
                // 28.
                float xd = anchor.x == 0f ? 1f : -1f, yd = anchor.y == 0f ? 1f : -1f;
                Bar(panel, anchor, new Vector2(22f, 3f), new Vector2(xd * 17f, yd * 7.5f));
                Bar(panel, anchor, new Vector2(3f, 22f), new Vector2(xd * 7.5f, yd * 17f));
            }
        }

        private static void Bar(RectTransform panel, Vector2 anchor, Vector2 size, Vector2 offset)
        {
            GameObject go = new GameObject("Corner", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(panel, false);
            // ignoreLayout keeps the VerticalLayoutGroup from stacking the corner bars as rows.
            go.GetComponent<LayoutElement>().ignoreLayout = true;
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = offset;
            go.GetComponent<Image>().color = Gold;
            go.GetComponent<Image>().raycastTarget = false;
        }

        /// <summary>
        /// Drawn once on first use and cached in the static field.
        /// </summary>
        private static Sprite EmptySocket() => _emptySocket ?? (_emptySocket = DrawSocket(false));
        private static Sprite SealedSocket() => _sealedSocket ?? (_sealedSocket = DrawSocket(true));

        /// <summary>Círculo de encaixe: aro cinza e miolo escuro; o selado leva um X.</summary>
        private static Sprite DrawSocket(bool sealedSocket)
        {
            const int N = 64;
            Texture2D tex = new Texture2D(N, N, TextureFormat.RGBA32, false);
            Color ring = new Color(0.55f, 0.57f, 0.6f, 1f);
            Color hole = new Color(0.12f, 0.12f, 0.15f, 1f);
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    // Offset from the texture center to the pixel center, measured in pixels.
                    float dx = x + 0.5f - N / 2f, dy = y + 0.5f - N / 2f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    // Aro de ~2px; miolo escuro; encaixe selado marca (x).
                    float rim = 1f - Mathf.Clamp01(Mathf.Abs(r - 22f) - 2.5f);
                    float fill = Mathf.Clamp01(22f - r);
                    float cross = 0f;
                    if (sealedSocket && r < 20f)
                    {
                        // Distances to the two diagonals; the cross is full within 2 pixels of
                        // either one and fades out by 3, only inside radius 20.
                        float a = Mathf.Abs(dx - dy) / 1.4142f, b = Mathf.Abs(dx + dy) / 1.4142f;
                        cross = 1f - Mathf.Clamp01(Mathf.Min(a, b) - 2f);
                    }
                    Color c = Color.clear;
                    // Inside the circle the hole color is drawn at up to 90% alpha.
                    if (fill > 0f) c = new Color(hole.r, hole.g, hole.b, fill * 0.9f);
                    float mark = Mathf.Max(rim, cross);
                    // Rim and cross are blended over the hole with the ring color, by whichever of
                    // the two is stronger.
                    if (mark > 0f) c = Color.Lerp(c, ring, mark);
                    tex.SetPixel(x, y, c);
                }
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            // Sprite over the whole texture, centered pivot, 100 pixels per unit.
            return Sprite.Create(tex, new Rect(0f, 0f, N, N), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Without a Localization instance the text comes back with its tokens as they are.
        /// </summary>
        private static string Localize(string text) =>
            Localization.instance == null ? text : Localization.instance.Localize(text);

        /// <summary>
        /// Localizes the builder's text and trims newlines and spaces at both ends.
        /// </summary>
        private static string Clean(StringBuilder sb)
        {
            return Localize(sb.ToString()).Trim('\n', ' ');
        }

        /// <summary>
        /// Uppercases only the first character using the current culture; null or empty strings
        /// come back unchanged.
        /// </summary>
        private static string Capitalize(string s) =>
            string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);

        /// <summary>Acompanha o Shift em tempo real, repreenchendo o painel sem ocultá-lo nem exigir novo hover.</summary>
        private sealed class ShiftWatcher : MonoBehaviour
        {
            public ItemDrop.ItemData Item;
            public bool Detail;
            public bool HasHidden;
            public string TitleSuffix;
            public string Note;
            public bool Embedded;

            /// <summary>
            /// Checked every frame. Detail is updated even when nothing is hidden, so the next
            /// Shift change is measured against the real key state.
            /// </summary>
            private void Update()
            {
                bool now = ShiftHeld();
                if (now == Detail) return;
                Detail = now;
                if (!HasHidden) return; // sem detalhe oculto, o conteúdo seria idêntico
                RectTransform panel = (RectTransform)transform;
                // Destroys every child, the corner bars included, which is why the tooltip panel
                // gets its corners again next.
                for (int i = panel.childCount - 1; i >= 0; i--) UnityEngine.Object.DestroyImmediate(panel.GetChild(i).gameObject);
                if (!Embedded) AddCorners(panel); // o painel próprio recebe os cantos de novo
                // Refills with the stored suffix and note; the comparison fields are not set here,
                // so no green highlights appear after a refill.
                try { Fill(panel, Item, now, TitleSuffix, Note, Embedded); }
                catch (Exception ex) { Jotunn.Logger.LogWarning($"Tooltip própria falhou: {ex}"); }
                LayoutRebuilder.ForceRebuildLayoutImmediate(panel);
                // Keeps the tooltip panel on screen after its height changes; embedded content is
                // left where its owner put it.
                if (!Embedded) Utils.ClampUIToScreen(panel);
            }
        }

        /// <summary>
        /// One text entry, flagged as detail; Section shows detail entries only while Shift is
        /// held.
        /// </summary>
        private sealed class Line
        {
            public string Text;
            public bool Detail;

            public Line(string text, bool detail)
            {
                Text = text;
                Detail = detail;
            }
        }
    }
}
