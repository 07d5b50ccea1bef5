using System;
using HarmonyLib;
using Jotunn.Managers;
using RunasDeYggdrasil.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// A descrição do item que está sendo fabricado — o que faltava para o tooltip do mod
    /// valer nos tres lugares em que um item aparece.
    /// </summary>
    /// <remarks>
    /// O menu de fabricação tem o proprio quadro de descricao (<c>m_recipeDecription</c>,
    /// ao lado do icone). Ele é escondido e o tooltip do mod aparece no lugar, numa area
    /// rolavel com um rodape; num aprimoramento, o quadro compara com o item atual.
    /// </remarks>
    internal static class CraftingDescription
    {
        /// <summary>
        /// Treated as on while Settings or the entry is still null.
        /// </summary>
        static bool Enabled
        {
            get
            {
                bool? b = Plugin.Settings?.TooltipPropria?.Value;
                return b.GetValueOrDefault(true);
            }
        }

        static RectTransform _viewport;
        static RectTransform _content;
        static RectTransform _footer;

        // Altura do rodape e folga entre ele, o visor e os requisitos.
        const float FooterHeight = 16f;
        const float FooterGap = 8f;

        /// <summary>
        /// The inputs of the last drawn preview. Recipe and item are compared by reference. The -1
        /// values force a redraw on the first call.
        /// </summary>
        static object _shownRecipe;
        static object _shownItem;
        static int _shownQuality = -1;
        static int _shownAmount = -1;
        static int _shownVariant = -1;
        static bool _shownCurrent;

        /// <summary>
        /// A reused buffer for GetWorldCorners, so the per-frame layout pass allocates nothing.
        /// </summary>
        static readonly Vector3[] Corners = new Vector3[4];

        /// <summary>Depois do vanilla escrever o painel. Se falhar, o quadro original volta.</summary>
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        static class UpdatePatch
        {
            static void Postfix(InventoryGui __instance)
            {
                try { Update(__instance); }
                catch (Exception e)
                {
                    Jotunn.Logger.LogWarning("Descrição da fabricação: " + e);
                    if (_viewport != null) _viewport.gameObject.SetActive(false);
                    // The chained assignment sets all three vanilla elements back to enabled, so
                    // the original panel is shown again.
                    bool on = __instance.m_recipeDecription.enabled = __instance.m_recipeIcon.enabled = true;
                    __instance.m_recipeName.enabled = on;
                }
            }
        }

        static void Update(InventoryGui gui)
        {
            InventoryGui.RecipeDataPair rdp = gui.m_selectedRecipe;
            if (!Enabled || rdp.Recipe == null)
            {
                if (_viewport != null) _viewport.gameObject.SetActive(false);
                if (_footer != null) _footer.gameObject.SetActive(false);
                return;
            }
            // Created lazily on first use. Create also builds _footer, so it is non-null from here
            // on.
            if (_viewport == null) Create(gui);
            _viewport.gameObject.SetActive(true);
            _footer.gameObject.SetActive(true);
            // Some do texto original: o quadro fica a seu cargo.
            gui.m_recipeName.enabled = false;
            gui.m_recipeDecription.enabled = false;
            gui.m_recipeIcon.enabled = false;
            FitBottom(gui);

            Recipe recipe = rdp.Recipe;
            ItemDrop.ItemData current = rdp.ItemData; // o item a aprimorar, se ha um
            // Upgrading a 2-star item previews quality 3. A new craft previews quality 1.
            int quality = current != null ? current.m_quality + 1 : 1; // o aprimoramento marca a proxima estrela

            // Com "alt" (multicraft) a receita serve varias unidades.
            bool altPlace = current == null &&
                (ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick") || gui.m_touchMultiCrafting);
            // Multicraft only applies to new crafts. For example, m_amount 2 with
            // m_multiCraftAmount 5 gives 10.
            int amount = recipe.m_amount * (altPlace ? gui.m_multiCraftAmount : 1);

            int variant = current != null ? current.m_variant : gui.m_selectedVariant;

            // Shift segurado mostra o item como está; solto, a proxima qualidade comparada a ele.
            bool held = current != null &&
                        (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

            // Nada mudou: nao redesenha.
            if (recipe == _shownRecipe && current == _shownItem && quality == _shownQuality &&
                amount == _shownAmount && variant == _shownVariant && held == _shownCurrent) return;
            _shownCurrent = held;
            _shownRecipe = recipe;
            _shownItem = current;
            _shownQuality = quality;
            _shownAmount = amount;
            _shownVariant = variant;

            // Cópia para exibir, com a qualidade prevista.
            ItemDrop.ItemData show = current != null ? current.Clone() : recipe.m_item.m_itemData.Clone();
            // Capped at max quality, with a floor of 1. An item already at max 3 previews as 3,
            // not 4.
            show.m_quality = Mathf.Min(quality, Mathf.Max(1, show.m_shared.m_maxQuality));
            show.m_variant = variant;

            // Com item a aprimorar: segurado mostra o item atual; solto, compara com ele.
            ItemDrop.ItemData compareTo = null;
            string footer = null;
            if (current != null)
            {
                // Full durability at the predicted quality. If Shift is held, this is overwritten
                // below.
                show.m_durability = show.GetMaxDurability();
                if (held)
                {
                    // A fresh clone replaces the preview, so the predicted quality, variant and
                    // durability are all dropped.
                    show = current.Clone();
                    footer = Texts.T("runas_tt_upgrade_release");
                }
                else
                {
                    compareTo = current;
                    footer = Texts.T("runas_tt_upgrade_hold");
                }
            }
            if (current == null)
            {
                show.m_dropPrefab = recipe.m_item.gameObject; // o icone certo para o item
                show.m_worldLevel = Game.m_worldLevel;
                show.m_stack = amount;
                show.m_durability = show.GetMaxDurability(); // sem isso o icone sai meio vazio
            }

            // The suffix is shown only when more than one unit is made. With exactly one, no
            // suffix appears.
            string suffix = amount > 1 ? string.Format(" ×{0}", amount) : null;
            string onlyOne = recipe.m_requireOnlyOneIngredient
                ? Localization.instance.Localize("$inventory_onlyoneingredient") : null;
            ItemTooltip.ShowIn(_content, show, suffix, onlyOne,
                               gui.m_recipeDecription.font, compareTo, footer);
            // Each redraw scrolls back to the top.
            _content.anchoredPosition = Vector2.zero;
        }

        /// <summary>Uma area rolavel ocupa o lugar da descrição do vanilla, com o rodape
        /// embaixo.</summary>
        static void Create(InventoryGui gui)
        {
            RectTransform panel = (RectTransform)gui.m_recipeDecription.transform.parent;

            // RectMask2D clips the scrolled content. The transparent Image acts as a raycast
            // target, so the ScrollRect receives wheel and drag events.
            GameObject vp = new GameObject("RdY_Descricao", typeof(RectTransform), typeof(RectMask2D),
                                           typeof(Image), typeof(ScrollRect));
            _viewport = (RectTransform)vp.transform;
            _viewport.SetParent(panel, false);
            // As the first sibling it is drawn beneath the panel's other children.
            _viewport.SetAsFirstSibling(); // o adereco do painel fica por cima
            _viewport.anchorMin = new Vector2(0, 0);
            _viewport.anchorMax = new Vector2(1, 1);
            _viewport.pivot = new Vector2(0.5f, 1f);
            // Margem por dentro do adereco.
            _viewport.offsetMin = new Vector2(4, 0);
            _viewport.offsetMax = new Vector2(-4, -4);
            vp.GetComponent<Image>().color = Color.clear;

            GameObject root = new GameObject("Conteudo", typeof(RectTransform), typeof(VerticalLayoutGroup),
                                             typeof(ContentSizeFitter));
            _content = (RectTransform)root.transform;
            _content.SetParent(_viewport, false);
            _content.anchorMin = _content.anchorMax = new Vector2(0.5f, 1f);
            _content.pivot = new Vector2(0.5f, 1f);
            // Na escala configurada do tooltip.
            float tooltipScale = Mathf.Clamp(Plugin.Settings?.EscalaTooltip?.Value ?? 0.8f, 0.5f, 1.5f);
            _content.localScale = Vector3.one * tooltipScale;
            _content.sizeDelta = new Vector2((panel.rect.width - 8f) / tooltipScale, 0);

            VerticalLayoutGroup vlg = root.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(18, 18, 10, 14);
            vlg.spacing = 6f;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            // The height follows the preferred size, so the ScrollRect knows how far the content
            // can scroll.
            root.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            GameObject foot = new GameObject("RdY_Rodape", typeof(RectTransform), typeof(VerticalLayoutGroup));
            _footer = (RectTransform)foot.transform;
            _footer.SetParent(panel, false);
            _footer.anchorMin = _footer.anchorMax = new Vector2(0.5f, 0f);
            _footer.pivot = new Vector2(0.5f, 0f);
            _footer.localScale = Vector3.one * tooltipScale;
            // A largura acompanha a do conteudo, na mesma escala.
            _footer.sizeDelta = new Vector2((panel.rect.width - 8f) / tooltipScale, FooterHeight);
            VerticalLayoutGroup ful = foot.GetComponent<VerticalLayoutGroup>();
            ful.padding = new RectOffset(18, 18, 0, 0);
            ful.childControlWidth = ful.childControlHeight = true;
            ful.childForceExpandWidth = true;
            ful.childForceExpandHeight = false;
            ItemTooltip.Footer(_footer);

            ScrollRect sr = vp.GetComponent<ScrollRect>();
            sr.content = _content;
            sr.viewport = _viewport;
            sr.horizontal = false;
            sr.vertical = true;
            sr.movementType = ScrollRect.MovementType.Clamped;
            sr.scrollSensitivity = 30f;
            // Inercia desligada: com ela a rolagem continuava depois de soltar.
            sr.inertia = false;
            SmoothScroll.Attach(sr);
        }

        /// <summary>O visor para antes do primeiro ingrediente e antes do que o rodapé vai
        /// ocupar — a descrição desce mais quando sobra mais lugar.</summary>
        static void FitBottom(InventoryGui gui)
        {
            RectTransform panel = (RectTransform)_viewport.parent;

            // O ponto mais alto entre requisitos, tipo de fabricação e nome do aprimoramento.
            float top = panel.rect.yMin;
            if (gui.m_recipeRequirementList != null && gui.m_recipeRequirementList.Length > 0 &&
                gui.m_recipeRequirementList[0] != null)
                Consider(panel, gui.m_recipeRequirementList[0].transform.parent as RectTransform, ref top);
            Consider(panel, gui.m_itemCraftType != null ? gui.m_itemCraftType.rectTransform : null, ref top);
            Consider(panel, gui.m_upgradeItemName != null ? gui.m_upgradeItemName.transform.parent as RectTransform : null, ref top);
            // Example: a top edge 40 above yMin puts the footer at 48. The viewport's bottom is
            // then 48 + 16 × 0.8 + 8 = 68.8.
            float footerTarget = top - panel.rect.yMin + FooterGap;
            _footer.anchoredPosition = new Vector2(0f, footerTarget);

            // Embaixo do visor: por cima do rodape.
            float bottom = footerTarget + FooterHeight * _footer.localScale.y + FooterGap;
            // Written only when it moves by more than half a pixel, so the layout is not
            // re-dirtied every frame.
            if (Mathf.Abs(_viewport.offsetMin.y - bottom) > 0.5f)
                _viewport.offsetMin = new Vector2(4, bottom);
        }

        /// <summary>
        /// Raises bottom to the highest top edge among the given rects, measured in host-local
        /// space. Null or inactive rects are ignored.
        /// </summary>
        static void Consider(RectTransform host, RectTransform rt, ref float bottom)
        {
            if (rt == null || !rt.gameObject.activeInHierarchy) return;
            rt.GetWorldCorners(Corners);
            // Corners[1] is the top-left world corner.
            float local = host.InverseTransformPoint(Corners[1]).y;
            if (local > bottom) bottom = local;
        }
    }
}
