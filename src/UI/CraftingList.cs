/*
 * Regroups the game's crafting recipe list by biome and adds a column of category filter buttons.
 * A Harmony patch on InventoryGui.UpdateRecipeList runs in two steps. Its Prefix records the
 * categories present, applies the current station's filter, records the remaining biomes and drops
 * recipes of collapsed biomes. Its Postfix reorders the recipe rows by biome, puts a clickable
 * header above each group, resizes the list and refreshes the category buttons. Clicking a header
 * or a button changes Collapsed or the station's filter, then asks the game to update the crafting
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Remonta a lista da fabricação agrupada por bioma: cada bioma ganha um cabeçalho com seta, nome
    /// e traço, que abre ou fecha a sua seção ao ser clicado.
    /// Ao lado fica uma coluna de botões de categoria que filtra a lista; cada posto de fabricação
    /// guarda o seu próprio filtro.
    /// </summary>
    internal static class CraftingList
    {
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f);
        private static readonly Color Inactive = new Color(0.8f, 0.8f, 0.8f);
        /// <summary>
        /// Keyed by the station name from StationKey; a station missing from the map filters by
        /// All.
        /// </summary>
        private static readonly Dictionary<string, CraftingList.Category> SelectedByStation =
            new Dictionary<string, CraftingList.Category>();
        /// <summary>
        /// Holds biome numbers and is not keyed by station, so a biome closed at one station is
        /// closed at all of them.
        /// </summary>
        private static readonly HashSet<int> Collapsed = new HashSet<int>();
        /// <summary>
        /// Filled by ListPatch.Prefix on each pass and read by Layout and UpdateCategories in the
        /// Postfix of the same pass.
        /// </summary>
        private static readonly List<int> BiomesInList = new List<int>();
        private static readonly List<CraftingList.Category> CategoriesInList = new List<CraftingList.Category>();
        /// <summary>
        /// A pool of headers reused by index across passes; entries beyond the current number of
        /// biomes are hidden, not destroyed.
        /// </summary>
        private static readonly List<CraftingList.Header> Headers = new List<CraftingList.Header>();
        private static RectTransform _categoryRoot;
        /// <summary>
        /// Slot i shows Shown[i]. The buttons read Shown when clicked or drawn, so each slot
        /// follows whatever category currently sits at its index.
        /// </summary>
        private static readonly List<InventoryButtons.SquareButton> Squares = new List<InventoryButtons.SquareButton>();
        private static readonly List<CraftingList.Category> Shown = new List<CraftingList.Category>();
        /// <summary>
        /// A reused buffer for GetWorldCorners, so placing the column every frame allocates no
        /// array.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];
        /// <summary>
        /// The left offset of the biome name, leaving room for the arrow centered 14 units in.
        /// </summary>
        private const float NameX = 28f;
        private static Sprite _triangle;
        private static CraftingList.CategoryFollower _follower;

        /// <summary>Categoria da receita, do que o item entrega de fato.</summary>
        internal static CraftingList.Category CategoryOf(Recipe recipe)
        {
            // A null recipe, item or shared data falls back to Materials.
            ItemDrop.ItemData.SharedData shared = recipe != null ? recipe.m_item?.m_itemData?.m_shared : null;
            if (shared == null)
                return CraftingList.Category.Materials;
            float food = shared.m_food;
            float stamina = shared.m_foodStamina;
            float eitr = shared.m_foodEitr;
            // Any food value makes the recipe food, and this is checked before item type. Eitr
            // wins when it is at least half the larger of health and stamina; for example, food
            // 30, stamina 40 and eitr 20 gives 20 ≥ 20, so Eitr.
            if (food > 0f || stamina > 0f || eitr > 0f)
            {
                if (eitr > 0f && eitr >= 0.5f * Mathf.Max(food, stamina))
                    return CraftingList.Category.Eitr;
                // One side must be at least 1.5 times the other. Food 50 with stamina 20 is Health
                // (50 ≥ 30), while food 30 with stamina 30 is Balanced.
                return food >= 1.5f * stamina ? CraftingList.Category.Health : (stamina >= 1.5f * food ? CraftingList.Category.Stamina : CraftingList.Category.Balanced);
            }
            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.Tool:
                    return CraftingList.Category.Tools;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    return CraftingList.Category.Weapons;
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return CraftingList.Category.Armor;
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.Trinket:
                    return CraftingList.Category.Accessories;
                case ItemDrop.ItemData.ItemType.Consumable:
                    return CraftingList.Category.Consumables;
                default:
                    return CraftingList.Category.Materials;
            }
        }

        private static string StationKey()
        {
            // Without a local player or a current station the key is the empty string, which then
            // keeps a filter of its own.
            CraftingStation currentCraftingStation = Player.m_localPlayer?.GetCurrentCraftingStation();
            return currentCraftingStation != null ? currentCraftingStation.m_name : "";
        }

        /// <summary>Filtro do posto: a fornalha e a bancada guardam o seu próprio.</summary>
        private static CraftingList.Category Selected
        {
            get
            {
                CraftingList.Category category;
                return !CraftingList.SelectedByStation.TryGetValue(CraftingList.StationKey(), out category) ? CraftingList.Category.All : category;
            }
            set => CraftingList.SelectedByStation[CraftingList.StationKey()] = value;
        }

        /// <summary>Remonta a lista por bioma, alinhando cada receita pela linha dela.</summary>
        private static void Layout(InventoryGui gui)
        {
            List<InventoryGui.RecipeDataPair> availableRecipes = gui.m_availableRecipes;
            // Sorts by biome, using the original index to keep the game's order within each biome.
            // The result is written back into m_availableRecipes in place, so the game's list
            // follows the same order.
            List<InventoryGui.RecipeDataPair> list = availableRecipes.Select((pair, i) => new
            {
                pair = pair,
                i = i
            })
                .OrderBy(x => ItemBiome.Of(x.pair.Recipe))
                .ThenBy(x => x.i)
                .Select(x => x.pair)
                .ToList();
            availableRecipes.Clear();
            availableRecipes.AddRange(list);
            float m_recipeListSpace = gui.m_recipeListSpace;
            float y = 0.0f;
            int headerCount = 0;
            // Each biome recorded by the Prefix gets a header row, followed by its recipes unless
            // the biome is collapsed. Every row is m_recipeListSpace tall and y grows downward.
            // With a space of 32, biome A holding two recipes and biome B one: header A at 0,
            // recipes at −32 and −64, header B at −96, its recipe at −128, final y 160.
            foreach (int biome in CraftingList.BiomesInList)
            {
                CraftingList.Header header = CraftingList.GetHeader(gui, headerCount++);
                header.Set(biome, !CraftingList.Collapsed.Contains(biome));
                header.Root.anchoredPosition = new Vector2(0.0f, -y);
                y += m_recipeListSpace;
                // The Prefix has already removed recipes of collapsed biomes, so this check just
                // leaves their header alone.
                if (!CraftingList.Collapsed.Contains(biome))
                {
                    foreach (InventoryGui.RecipeDataPair recipeDataPair in availableRecipes)
                    {
                        // This scans the whole list for every biome, so cost grows with biomes
                        // times recipes.
                        if (ItemBiome.Of(recipeDataPair.Recipe) == biome)
                        {
                            ((RectTransform)recipeDataPair.InterfaceElement.transform).anchoredPosition = new Vector2(0.0f, -y);
                            y += m_recipeListSpace;
                        }
                    }
                }
            }
            // Headers left over from a pass with more biomes are hidden so that unused ones do not
            // show.
            for (int index = headerCount; index < CraftingList.Headers.Count; ++index)
                if (CraftingList.Headers[index].Root != null)
                    CraftingList.Headers[index].Root.gameObject.SetActive(false);
            // The list never shrinks below the game's base size and grows to fit all headers and
            // rows.
            gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(gui.m_recipeListBaseSize, y));
            CraftingList.UpdateCategories(gui);
        }

        private static void Refresh()
        {
            InventoryGui instance = InventoryGui.instance;
            if (instance == null)
                return;
            // Does nothing while no InventoryGui exists.
            instance.UpdateCraftingPanel(false);
        }

        private static CraftingList.Header GetHeader(InventoryGui gui, int index)
        {
            // Grows the pool up to index and replaces any entry whose root was destroyed, since a
            // destroyed Unity object compares equal to null.
            while (CraftingList.Headers.Count <= index)
                CraftingList.Headers.Add(CraftingList.CreateHeader(gui));
            if (CraftingList.Headers[index].Root == null)
                CraftingList.Headers[index] = CraftingList.CreateHeader(gui);
            return CraftingList.Headers[index];
        }

        private static CraftingList.Header CreateHeader(InventoryGui gui)
        {
            // The header copies the recipe row prefab's anchors, pivot and size so it lines up
            // with the rows that Layout positions.
            RectTransform prefab = (RectTransform)gui.m_recipeElementPrefab.transform;
            GameObject headerObject = new GameObject("RdY_Bioma", new Type[3]
            {
                typeof (RectTransform),
                typeof (Image),
                typeof (Button)
            });
            RectTransform root = (RectTransform)headerObject.transform;
            root.SetParent(gui.m_recipeListRoot, false);
            root.anchorMin = prefab.anchorMin;
            root.anchorMax = prefab.anchorMax;
            root.pivot = prefab.pivot;
            root.sizeDelta = prefab.sizeDelta;
            // A fully transparent image still receives raycasts, which gives the button a
            // clickable area without drawing anything.
            headerObject.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            CraftingList.Header header = new CraftingList.Header();
            header.Root = root;
            headerObject.GetComponent<Button>().transition = Selectable.Transition.None;
            headerObject.GetComponent<Button>().onClick.AddListener((() =>
            {
                // Remove returns false when the biome was open, so each click toggles it.
                // header.Biome is read at click time because Set rewrites it when the pooled
                // header is reused for another biome.
                if (!CraftingList.Collapsed.Remove(header.Biome))
                    CraftingList.Collapsed.Add(header.Biome);
                CraftingList.Refresh();
            }));
            GameObject arrowObject = new GameObject("Seta", new Type[2]
            {
                typeof (RectTransform),
                typeof (Image)
            });
            header.Arrow = (RectTransform)arrowObject.transform;
            header.Arrow.SetParent(root, false);
            header.Arrow.anchorMin = header.Arrow.anchorMax = new Vector2(0.0f, 0.5f);
            header.Arrow.pivot = new Vector2(0.5f, 0.5f);
            header.Arrow.sizeDelta = new Vector2(12f, 12f);
            header.Arrow.anchoredPosition = new Vector2(14f, 0.0f);
            Image arrowImage = arrowObject.GetComponent<Image>();
            arrowImage.sprite = CraftingList.TriangleSprite();
            arrowImage.color = Gold;
            arrowImage.raycastTarget = false;
            header.Name = EquipmentPanel.NewText(root, "", 18f, Color.white, TextAlignmentOptions.Left, "Alegreya.ttf");
            RectTransform nameRect = header.Name.rectTransform;
            nameRect.anchorMin = new Vector2(0.0f, 0.0f);
            nameRect.anchorMax = new Vector2(1f, 1f);
            nameRect.offsetMin = new Vector2(NameX, 0.0f);
            nameRect.offsetMax = Vector2.zero;
            header.Name.textWrappingMode = TextWrappingModes.NoWrap;
            GameObject lineObject = new GameObject("Linha", new Type[2]
            {
                typeof (RectTransform),
                typeof (Image)
            });
            header.Line = (RectTransform)lineObject.transform;
            header.Line.SetParent(root, false);
            header.Line.anchorMin = new Vector2(0.0f, 0.5f);
            header.Line.anchorMax = new Vector2(1f, 0.5f);
            Image lineImage = lineObject.GetComponent<Image>();
            lineImage.color = Gold;
            lineImage.raycastTarget = false;
            // A placeholder start far past the right edge. HeaderLine replaces it on its first
            // LateUpdate, once the name's width is known.
            header.Line.offsetMin = new Vector2(10000f, -1f);
            header.Line.offsetMax = new Vector2(-10f, 1f);
            CraftingList.HeaderLine headerLine = headerObject.AddComponent<CraftingList.HeaderLine>();
            headerLine.Name = header.Name;
            headerLine.Line = header.Line;
            return header;
        }

        /// <summary>Triângulo apontando para baixo, branco, pintado uma vez e depois compartilhado.</summary>
        internal static Sprite TriangleSprite()
        {
            // Texture rows run from bottom to top and the half width grows with v, so the widest
            // row is at the top and the point at the bottom. Edge alpha is scaled by 32 for about
            // one texel of antialiasing. Rows with v at or above 0.92 also fade toward the top
            // edge; the top row has v ≈ 0.984 and a factor of (1 − 0.984)·16 + 0.5 ≈ 0.75.
            if (CraftingList._triangle != null)
                return CraftingList._triangle;
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            for (int y = 0; y < 32; ++y)
            {
                for (int x = 0; x < 32; ++x)
                {
                    float v = (y + 0.5f) / 32f;
                    float halfWidth = v * 0.5f;
                    float dx = Mathf.Abs(((x + 0.5f) / 32f) - 0.5f);
                    float alpha = Mathf.Clamp01((halfWidth - dx) * 32f + 0.5f) * (v < 0.92f ? 1f : Mathf.Clamp01((1f - v) * 32f * 0.5f + 0.5f));
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply();
            CraftingList._triangle = Sprite.Create(tex, new Rect(0.0f, 0.0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f);
            return CraftingList._triangle;
        }

        private static Sprite IconOf(CraftingList.Category category)
        {
            switch (category)
            {
                case CraftingList.Category.Tools:
                    return IconPainter.Hammer();
                case CraftingList.Category.Weapons:
                    return IconPainter.Sword();
                case CraftingList.Category.Armor:
                    return IconPainter.Shield();
                case CraftingList.Category.Accessories:
                    return IconPainter.Ring();
                case CraftingList.Category.Consumables:
                    return IconPainter.Flask();
                case CraftingList.Category.Materials:
                    return IconPainter.Ingots();
                case CraftingList.Category.Health:
                    return IconPainter.Heart();
                case CraftingList.Category.Stamina:
                    return IconPainter.Bolt();
                case CraftingList.Category.Eitr:
                    return IconPainter.Drop();
                case CraftingList.Category.Balanced:
                    return IconPainter.Scales();
                default:
                    return IconPainter.All();
            }
        }

        /// <summary>
        /// Builds the text key from the lowercase enum name; for example, Category.Tools gives
        /// runas_cat_tools.
        /// </summary>
        private static string NameOf(CraftingList.Category category) => RunasDeYggdrasil.Text.Texts.T("runas_cat_" + category.ToString().ToLowerInvariant());

        /// <summary>Uma coluna vertical de botões, logo abaixo do Reparar.</summary>
        private static void UpdateCategories(InventoryGui gui)
        {
            // Creation is retried on every pass for as long as it fails.
            if (CraftingList._categoryRoot == null)
                CraftingList.CreateCategoryRoot(gui);
            if (CraftingList._categoryRoot == null)
                return;
            CraftingList.Shown.Clear();
            CraftingList.Shown.Add(CraftingList.Category.All);
            // All always comes first, followed by the present categories in enum order.
            CraftingList.Shown.AddRange(CraftingList.CategoriesInList.Where(c => c != CraftingList.Category.All));
            // The column is wanted only when at least two real categories exist besides All; with
            // just one, filtering would change nothing, and the follower hides the column.
            CraftingList._follower.Wanted = CraftingList.Shown.Count > 2;
            if (!CraftingList._follower.Wanted)
                return;
            while (CraftingList.Squares.Count < CraftingList.Shown.Count)
            {
                int index = CraftingList.Squares.Count;
                // index is a new local on each loop iteration, so every button's delegates keep
                // their own slot. The label and click delegates guard against slots beyond Shown.
                // The last delegate is true when the slot's category is the station's current
                // filter.
                InventoryButtons.SquareButton squareButton = InventoryButtons.CreateButton(CraftingList._categoryRoot, CraftingList.IconOf(CraftingList.Category.All), () => index < CraftingList.Shown.Count ? CraftingList.NameOf(CraftingList.Shown[index]) : "", () =>
                {
                    if (index >= CraftingList.Shown.Count)
                        return;
                    CraftingList.Selected = CraftingList.Shown[index];
                    CraftingList.Refresh();
                }, () => index < CraftingList.Shown.Count && CraftingList.Shown[index] == CraftingList.Selected);
                squareButton.TipLeft = true;
                CraftingList.Squares.Add(squareButton);
            }
            float step = InventoryButtons.ButtonSize + InventoryButtons.Spacing;
            for (int index = 0; index < CraftingList.Squares.Count; ++index)
            {
                InventoryButtons.SquareButton square = CraftingList.Squares[index];
                bool visible = index < CraftingList.Shown.Count;
                square.Rect.gameObject.SetActive(visible);
                if (visible)
                {
                    // The All icon given at creation is replaced here on every pass to match the
                    // slot's current category.
                    square.Icon.sprite = CraftingList.IconOf(CraftingList.Shown[index]);
                    // Buttons stack downward from the root's top-left pivot, one ButtonSize plus
                    // Spacing apart.
                    square.Rect.anchoredPosition = new Vector2(0.0f, -index * step);
                }
            }
        }

        /// <summary>
        /// Coluna de categorias, criada na primeira vez que a lista é montada, junto ao painel da fabricação.
        /// </summary>
        private static void CreateCategoryRoot(InventoryGui gui)
        {
            // Without a repair button or a crafting parent the root stays null, and
            // UpdateCategories skips the column for this pass.
            if (gui.m_repairButton == null || gui.m_crafting.parent == null)
                return;
            GameObject rootObject = new GameObject("RdY_Categorias", new Type[2]
            {
                typeof (RectTransform),
                typeof (CanvasGroup)
            });
            CraftingList._categoryRoot = (RectTransform)rootObject.transform;
            CraftingList._categoryRoot.SetParent(gui.m_crafting.parent, false);
            // Placed right after the crafting panel among its siblings, so the column draws over
            // it.
            CraftingList._categoryRoot.SetSiblingIndex(gui.m_crafting.GetSiblingIndex() + 1);
            // Center anchors pair with PlaceCategoryRoot's offset from the parent's center, and
            // the top-left pivot makes the column hang down from that point.
            CraftingList._categoryRoot.anchorMax = CraftingList._categoryRoot.anchorMin = new Vector2(0.5f, 0.5f);
            CraftingList._categoryRoot.pivot = new Vector2(0.0f, 1f);
            CraftingList._categoryRoot.sizeDelta = new Vector2(InventoryButtons.ButtonSize, 0.0f);
            CraftingList._follower = rootObject.AddComponent<CraftingList.CategoryFollower>();
            CraftingList._follower.Gui = gui;
            CraftingList._follower.Group = rootObject.GetComponent<CanvasGroup>();
            // Any pooled squares were children of an earlier root, so the pool starts over under
            // the new one.
            CraftingList.Squares.Clear();
        }

        /// <summary>Abaixo do botão Reparar, centrada nele, no topo da coluna de categorias.</summary>
        private static void PlaceCategoryRoot(InventoryGui gui)
        {
            RectTransform parent = (RectTransform)CraftingList._categoryRoot.parent;
            ((RectTransform)gui.m_repairButton.transform).GetWorldCorners(CraftingList.Corners);
            // Corners 0 and 3 are the repair button's bottom-left and bottom-right world corners,
            // converted into the parent's local space.
            Vector3 bottomLeft = parent.InverseTransformPoint(CraftingList.Corners[0]);
            Vector3 bottomRight = parent.InverseTransformPoint(CraftingList.Corners[3]);
            // Centers the column under the button, shifted 2 units right, with its top 10 units
            // below the button's bottom. Subtracting the rect center turns the local point into an
            // offset from the center anchors.
            float x = (bottomLeft.x + bottomRight.x) * 0.5f - InventoryButtons.ButtonSize * 0.5f + 2f;
            CraftingList._categoryRoot.anchoredPosition = new Vector2(x, bottomLeft.y - 10f) - parent.rect.center;
        }

        /// <summary>Filtra a lista pela categoria do posto, anota biomas e categorias presentes e tira as receitas dos biomas fechados.</summary>
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
        private static class ListPatch
        {
            private static void Prefix(List<Recipe> recipes)
            {
                // Categories are recorded before filtering, so the buttons offer every category
                // the station can make, not only the one currently selected.
                CraftingList.CategoriesInList.Clear();
                CraftingList.BiomesInList.Clear();
                foreach (CraftingList.Category category in recipes.Select(r => CraftingList.CategoryOf(r)).Distinct().OrderBy(c => (int)c))
                    CraftingList.CategoriesInList.Add(category);
                CraftingList.Category selected = CraftingList.Selected;
                // A filter whose category is absent at this station falls back to All, and that
                // choice is stored, so the list is not left empty.
                if (selected != CraftingList.Category.All && !CraftingList.CategoriesInList.Contains(selected))
                    CraftingList.Selected = selected = CraftingList.Category.All;
                if (selected != CraftingList.Category.All)
                    recipes.RemoveAll(r => CraftingList.CategoryOf(r) != selected);
                // Biomes are read after the category filter but before collapsed biomes are
                // removed, so a closed biome still gets its header.
                foreach (int biome in recipes.Select(r => ItemBiome.Of(r)).Distinct().OrderBy(b => b))
                    CraftingList.BiomesInList.Add(biome);
                // The recipes list is changed in place, so the game builds rows only for open
                // biomes.
                recipes.RemoveAll(r => CraftingList.Collapsed.Contains(ItemBiome.Of(r)));
            }

            private static void Postfix(InventoryGui __instance)
            {
                // A layout error is logged as a warning instead of escaping from the game's
                // UpdateRecipeList.
                try
                {
                    CraftingList.Layout(__instance);
                }
                catch (Exception ex)
                {
                    Jotunn.Logger.LogWarning((object)("Lista de fabricação: " + ex.Message));
                }
            }
        }

        internal enum Category
        {
            /// <summary>
            /// All is 0, so it sorts first, and CategoryOf never returns it. Health, Stamina, Eitr
            /// and Balanced are assigned only to food.
            /// </summary>
            All,
            /// <summary>Ferramentas e tochas.</summary>
            Tools,
            Weapons,
            Armor,
            Accessories,
            Consumables,
            Materials,
            Health,
            Stamina,
            Eitr,
            Balanced,
        }

        /// <summary>Uma linha de bioma: seta, nome e o traço que vai até a borda.</summary>
        private sealed class Header
        {
            public RectTransform Root;
            public RectTransform Arrow;
            public TMP_Text Name;
            public RectTransform Line;
            public int Biome;

            public void Set(int biome, bool open)
            {
                // Activation is needed because GetHeader may return a header that an earlier pass
                // hid.
                this.Biome = biome;
                this.Root.gameObject.SetActive(true);
                // The text key is runas_biome_ followed by the biome number.
                this.Name.text = RunasDeYggdrasil.Text.Texts.T("runas_biome_" + biome.ToString());
                // An open biome keeps the arrow pointing down; a closed one rotates it 90 degrees
                // about Z so it points right.
                this.Arrow.localEulerAngles = new Vector3(0.0f, 0.0f, open ? 0.0f : 90f);
            }
        }

        /// <summary>Faz o traço começar depois do texto: o texto não se sabe a largura antes de renderizar.</summary>
        private sealed class HeaderLine : MonoBehaviour
        {
            public TMP_Text Name;
            public RectTransform Line;

            private void LateUpdate()
            {
                if (this.Name == null || this.Line == null)
                    return;
                // The line starts 8 units after the name's measured width. offsetMin is rewritten
                // only when that start moves by more than half a unit.
                float start = NameX + this.Name.preferredWidth + 8f;
                if (Mathf.Abs(this.Line.offsetMin.x - start) > 0.5f)
                    this.Line.offsetMin = new Vector2(start, -1f);
                // The line is 2 units tall and ends 10 units before the right edge.
                this.Line.offsetMax = new Vector2(-10f, 1f);
            }
        }

        /// <summary>Acompanha o botão Reparar da janela aberta e só mostra a coluna quando a fabricação está visível.</summary>
        private sealed class CategoryFollower : MonoBehaviour
        {
            public InventoryGui Gui;
            public CanvasGroup Group;
            public bool Wanted;

            private void LateUpdate()
            {
                if (this.Gui == null)
                    return;
                // Alpha and raycasts are toggled instead of deactivating the object, so this
                // LateUpdate keeps running and can show the column again.
                bool visible = this.Wanted && this.Gui.m_crafting != null && this.Gui.m_crafting.gameObject.activeInHierarchy;
                this.Group.alpha = visible ? 1f : 0.0f;
                this.Group.blocksRaycasts = this.Group.interactable = visible;
                // The column is placed again on every visible frame, so it follows the repair
                // button of whichever window is open.
                if (visible)
                    CraftingList.PlaceCategoryRoot(this.Gui);
            }
        }
    }
}
