/*
 * Builds two tabs of the altar table: one turns stored trophies into volatile Eitr, the other
 * restores worn enhancements or combines upgrades and runes into the next tier. Trophy groups are
 * rebuilt from the altar store on every refresh, and the shared ExtractQueue dictionary holds how
 * many of each prefab are queued; card clicks change the queue and then call RefreshExtract again.
 * DoExtract takes the queued trophies from the store, clears the queue and hands out Eitr.
 * RefreshRestore lists the picks, settles the shared _craft selection (frozen while _restoring)
 * and _restoreTier, and then calls RefreshRestorePanel, which shows costs and enables the button.
 */
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Mesa das Runas de Yggdrasil: extração de Eitr dos troféus e transmutação
    /// de quebrados, melhorias e runas.
    /// </summary>
    internal static partial class RuneTable
    {
        // --- troféus ----------------------------------------------------------

        private static List<TrophyGroup> Trophies() =>
            AltarStore.Items().Where(i => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy
                                          && i.m_dropPrefab != null)
                .GroupBy(i => i.m_dropPrefab.name)
                .Select(g => new TrophyGroup
                {
                    Prefab = g.Key,
                    Item = g.First(),
                    Count = g.Sum(i => i.m_stack),
                    Value = Enhancements.ExtractValue(g.First()),
                    Biome = Enhancements.TrophyBiome(g.Key),
                    Boss = Enhancements.IsBossTrophy(g.Key)
                })
                .Where(g => g.Value > 0)
                .ToList();

        /// <summary>
        /// A prefab with no entry reads as 0; the remove handlers delete an entry instead of
        /// storing 0, so any entry present means at least one trophy is queued.
        /// </summary>
        private static int QueuedTrophies(string prefab) =>
            ExtractQueue.TryGetValue(prefab, out int n) ? n : 0;

        private static void RefreshExtract()
        {
            // Returns early so refreshes that come before the list exists do nothing.
            if (_extractList == null) return;
            ClearChildren(_extractList);

            // Groups are recomputed from the altar store each time, so counts always match what is
            // stored now.
            List<TrophyGroup> groups = Trophies();

            // Fila que não cabe mais (troféu esgotado em outro uso) encolhe.
            foreach (string key in ExtractQueue.Keys.ToList())
            {
                // Queue entries are reconciled with current stock: a prefab no longer stored is
                // dropped, and a count above the stack is clamped, e.g. 5 queued with only 3
                // stored becomes 3.
                TrophyGroup g = groups.FirstOrDefault(x => x.Prefab == key);
                if (g == null) ExtractQueue.Remove(key);
                else if (ExtractQueue[key] > g.Count) ExtractQueue[key] = g.Count;
            }

            // The method carries on after the empty text, so the side panel, the total and the
            // button still get reset.
            if (groups.Count == 0)
                EmptyText(_extractList, Texts("runas_ext_none"));

            // esquerda: troféus para escolher
            List<TrophyGroup> bosses = groups.Where(g => g.Boss)
                .OrderBy(g => Enhancements.BossOrder(g.Prefab)).ToList();
            // Boss trophies get their own collapsible block, ordered by BossOrder and followed by
            // a separator.
            if (bosses.Count > 0)
            {
                // A category is open unless its key is in CollapsedCats; the header rebuilds the
                // tab through RefreshExtract when toggled.
                bool open = !CollapsedCats.Contains("ext.boss");
                CategoryHeader("ext.boss", Texts("runas_ext_bosses"), open, content: _extractList,
                    rebuild: RefreshExtract);
                if (open)
                {
                    RectTransform b = WorkGrid(_extractList, new Vector2(SquareSize, SquareSize));
                    foreach (TrophyGroup g in bosses) TrophyCard(b, g, boss: true);
                }
                Separator(_extractList);
            }

            // The other trophies are grouped by biome number in ascending order; biome 3, for
            // example, uses key "ext.3" and text token "runas_biome_3".
            foreach (IGrouping<int, TrophyGroup> biome in groups.Where(g => !g.Boss)
                .GroupBy(g => g.Biome).OrderBy(b => b.Key))
            {
                string key = "ext." + biome.Key;
                bool open = !CollapsedCats.Contains(key);
                CategoryHeader(key, Texts("runas_biome_" + biome.Key), open, true, _extractList,
                    rebuild: RefreshExtract);
                if (!open) continue;

                RectTransform grid = WorkGrid(_extractList, new Vector2(SquareSize, SquareSize),
                    22, false);
                foreach (TrophyGroup g in biome.OrderBy(x => NameOf(x.Item)))
                    TrophyCard(grid, g, boss: false);
            }

            // direita: o que está na fila
            ClearChildren(_extractSide);
            Sprite eitrIcon = EitrIcon();
            int queued = 0;
            // Only queued groups are listed: bosses first by boss order, then the rest by biome,
            // then by name.
            foreach (TrophyGroup g in groups.Where(g => QueuedTrophies(g.Prefab) > 0)
                .OrderBy(g => g.Boss ? 0 : 1).ThenBy(
                    g => g.Boss ? Enhancements.BossOrder(g.Prefab) : g.Biome)
                .ThenBy(g => NameOf(g.Item)))
            {
                int n = QueuedTrophies(g.Prefab);
                // Each row adds count times value to the total, e.g. 4 trophies worth 15 show "×4
                // = 60" and add 60.
                queued += n * g.Value;
                IconRow(_extractSide, g.Item.GetIcon(), NameOf(g.Item),
                    "<color=#C8C8CC>×" + n + " =</color> <color=#FFFFFF>" + n * g.Value + "</color>",
                    eitrIcon, 15f);
            }
            // Every listed group has a queue count of at least 1 and a Value above 0, so a total
            // of 0 means nothing is queued.
            if (queued == 0) EmptyText(_extractSide, Texts("runas_ext_none_selected"));

            _extractTotal.text = Texts("runas_ext_total", queued);
            // The extract button is active only when the queue is worth some Eitr.
            PaintButton(_extractButton, _extractText, queued > 0);
        }

        /// <summary>
        /// A card shows how many are still free (stack minus queued) and how many are queued; the
        /// first callback adds to the queue and the second removes from it.
        /// </summary>
        private static void TrophyCard(RectTransform grid, TrophyGroup g, bool boss)
        {
            int n = QueuedTrophies(g.Prefab);
            SquareCard(grid, g.Item.GetIcon(), NameOf(g.Item),
                boss ? GroundLooks.Purple : GroundLooks.Blue,
                g.Value.ToString(), EitrIcon(), g.Count - n, n, false,
                () =>
                {
                    int q = QueuedTrophies(g.Prefab);
                    // Shift queues the whole stack at once, but only for non-boss trophies;
                    // otherwise one is added, capped at the stack. With 3 stored and 3 queued the
                    // next value equals the current one, so nothing refreshes.
                    int next = ShiftDown && !g.Boss ? g.Count : Mathf.Min(g.Count, q + 1);
                    if (next == q) return;
                    ExtractQueue[g.Prefab] = next;
                    RefreshExtract();
                },
                () =>
                {
                    int q = QueuedTrophies(g.Prefab);
                    if (q == 0) return;
                    // Shift clears the whole entry; reaching 0 removes the key so the dictionary
                    // never holds zero counts.
                    int next = ShiftDown ? 0 : q - 1;
                    if (next == 0) ExtractQueue.Remove(g.Prefab);
                    else ExtractQueue[g.Prefab] = next;
                    RefreshExtract();
                }, 1f);
        }

        /// <summary>
        /// Needs a local player and a non-empty queue; each queued prefab is matched against
        /// freshly computed groups before anything is taken.
        /// </summary>
        private static void DoExtract()
        {
            Player player = Player.m_localPlayer;
            if (player == null || ExtractQueue.Count == 0) return;

            List<TrophyGroup> groups = Trophies();
            int taken = 0, value = 0;
            foreach (KeyValuePair<string, int> pair in ExtractQueue.ToList())
            {
                TrophyGroup g = groups.FirstOrDefault(x => x.Prefab == pair.Key);
                if (g == null) continue;
                // The amount is clamped to the current stack, in case the store changed after the
                // queue was built.
                int n = Mathf.Min(pair.Value, g.Count);
                // If Take reports failure, the entry adds neither to the count nor to the Eitr
                // value.
                if (!AltarStore.Take(i => i.m_dropPrefab != null
                                          && i.m_dropPrefab.name == pair.Key, n)) continue;
                taken += n;
                value += n * g.Value;
            }
            // The queue is cleared before payment, so entries that failed or vanished are dropped
            // too.
            ExtractQueue.Clear();
            Enhancements.Give(player, "RdY_EitrVolatil", value);
            // The effect and the message appear only when at least one trophy was taken; e.g. 2
            // trophies worth 10 report value 20 and count 2.
            if (taken > 0)
                AltarFx.AtAltar(AltarFx.Action.Extract, _station);
            if (taken > 0)
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
                    Texts("runas_ext_done", value, taken), 0, null, false, true);
            RefreshExtract();
        }

        // --- transmutação -----------------------------------------------------

        private static int Have(CraftPick p) => AltarStore.Count(p.Match);
        /// <summary>
        /// Worn picks use the worn icon at tier 0, upgrades use their own tier, and runes look up
        /// the item prefab for their tier; the null-conditional chain yields null if ObjectDB or
        /// any part of the prefab is missing.
        /// </summary>
        private static Sprite CraftIcon(CraftPick p) =>
            p.Type == Craft.Worn ? Enhancements.IconOf(p.Kind, true, 0)
            : p.Type == Craft.Upgrade ? Enhancements.IconOf(p.Kind, false, p.Tier)
            : ObjectDB.instance?.GetItemPrefab(p.Rune.PrefabName(p.RuneTier))
                ?.GetComponent<ItemDrop>()?.m_itemData?.GetIcon();
        /// <summary>
        /// Worn names append "_worn" to the tier-0 token; rune names join the rune's display name
        /// with the tier text.
        /// </summary>
        private static string CraftName(CraftPick p) =>
            p.Type == Craft.Worn ? Texts(Enhancements.NameToken(p.Kind, 0) + "_worn")
            : p.Type == Craft.Upgrade ? Texts(Enhancements.NameToken(p.Kind, p.Tier))
            : p.Rune.DisplayName + " " + Texts("runas_tier_" + p.RuneTier);

        /// <summary>
        /// Returns how many crafts can be done now, capped at 5 in batch mode and 1 otherwise.
        /// </summary>
        private static int CraftAmount(CraftPick p, bool batch)
        {
            int want = batch ? 5 : 1;
            int have = Have(p);
            // Upgrades and runes are limited by full combine sets: with 7 stored and a
            // CombineCount of 3, batch gives 2 and single gives 1.
            if (p.Type != Craft.Worn)
                return Mathf.Max(0, Mathf.Min(want, have / Enhancements.CombineCount));

            // Worn restores are also limited by Eitr and by material of the chosen tier, each
            // divided by its per-restore cost; the smallest of stored count, Eitr sets, material
            // sets and the cap wins.
            int eitr = Enhancements.EitrIn((Inventory)null) / Enhancements.RestoreEitr;
            int material = Enhancements.MaterialIn((Inventory)null, _restoreTier)
                           / Enhancements.RestoreMaterial;
            return Mathf.Max(0, Mathf.Min(want, Mathf.Min(have, Mathf.Min(eitr, material))));
        }

        private static void RefreshRestore()
        {
            if (_restoreList == null) return;
            ClearChildren(_restoreList);

            // The tier is re-resolved only while no restore is running, so an in-progress restore
            // keeps its tier.
            if (!_restoring) _restoreTier = ResolveTier();

            // Quebrados primeiro, depois melhorias e runas; cada grupo é
            // recolhível como as expedições.
            List<CraftPick> order = new List<CraftPick>();
            // One worn pick per EnhancementKind that has stored items.
            List<CraftPick> worn = Enum.GetValues(typeof(EnhancementKind)).Cast<EnhancementKind>()
                .Select(k => new CraftPick { Type = Craft.Worn, Kind = k })
                .Where(p => Have(p) > 0).ToList();

            List<CraftPick> upgrades = new List<CraftPick>();
            // For each kind, upgrade tiers 0 through 5 are checked, and only tiers present in the
            // store are kept.
            foreach (EnhancementKind k in Enum.GetValues(typeof(EnhancementKind)))
                for (int f = 0; f < 6; f++)
                {
                    CraftPick p = new CraftPick { Type = Craft.Upgrade, Kind = k, Tier = f };
                    if (Have(p) > 0) upgrades.Add(p);
                }

            List<RuneDefinition> runeOrder = RuneCatalog.All.ToList();
            // Every stored rune below Superior becomes a pick, deduplicated by RuneToken and
            // sorted by its position in the catalog.
            List<CraftPick> runes = AltarStore.Items().Select(i =>
                    !RuneItems.TryGetRune(i, out RuneDefinition rd, out RuneTier rt)
                        || rt == RuneTier.Superior
                    ? null
                    : new CraftPick { Type = Craft.Rune, Rune = rd, RuneTier = rt })
                .Where(p => p != null).GroupBy(p => p.RuneToken).Select(g => g.First())
                .OrderBy(p => runeOrder.IndexOf(p.Rune)).ToList();

            order.AddRange(worn);
            order.AddRange(upgrades);
            order.AddRange(runes);

            // A selection still in the list is kept; otherwise the first pick is chosen (null when
            // the list is empty). During a restore the selection is left as it is.
            if (_craft == null || !order.Any(p => p.Same(_craft)))
                if (!_restoring) _craft = order.FirstOrDefault();

            // Category returns without output for empty lists, so this text is the only thing
            // shown when nothing qualifies.
            if (order.Count == 0) EmptyText(_restoreList, Texts("runas_res_none"));

            // Categories always appear in this order: worn, upgrades, runes; the rune body splits
            // minor and common tiers into sections.
            Category("res.worn", "runas_res_cat_worn", worn);
            Category("res.upgrade", "runas_res_cat_upgrade", upgrades);
            Category("res.runes", "runas_res_cat_runes", runes, runeList =>
            {
                // Menores e comuns, cada qual em seu grupo.
                List<CraftPick> minors = runeList.Where(p => p.RuneTier == RuneTier.Menor).ToList();
                List<CraftPick> commons = runeList.Where(p => p.RuneTier == RuneTier.Comum).ToList();
                if (minors.Count > 0)
                {
                    SectionTitle(_restoreList, Texts("runas_res_runes_minor"));
                    CraftGrid(minors);
                }
                // The separator appears only when both rune sections are present.
                if (minors.Count > 0 && commons.Count > 0) Separator(_restoreList);
                if (commons.Count > 0)
                {
                    SectionTitle(_restoreList, Texts("runas_res_runes_common"));
                    CraftGrid(commons);
                }
            });

            // The panel is refreshed last, after _craft and _restoreTier are settled.
            RefreshRestorePanel();
        }

        /// <summary>Uma faixa de categoria e, abaixo dela, a lista do que couber.</summary>
        private static void Category(string key, string token, List<CraftPick> picks,
                                     Action<List<CraftPick>> body = null)
        {
            // Empty categories produce no header at all.
            if (picks.Count == 0) return;
            bool open = !CollapsedCats.Contains(key);
            CategoryHeader(key, Texts(token), open, content: _restoreList,
                rebuild: RefreshRestore);
            if (!open) return;
            // A custom body replaces the default single grid.
            if (body != null) body(picks);
            else CraftGrid(picks);
        }

        private static void CraftGrid(List<CraftPick> picks)
        {
            RectTransform grid = WorkGrid(_restoreList, new Vector2(SquareSize, SquareSize), 22, false);
            foreach (CraftPick p in picks)
            {
                // Affordability is judged for a single craft, whatever the Shift state.
                bool none = CraftAmount(p, batch: false) == 0;
                // Quebrados em vermelho; o que não dá para fazer agora fica apagado.
                Color color = p.Type == Craft.Worn
                    ? (none ? new Color(0.55f, 0.17f, 0.15f) : new Color(0.90f, 0.38f, 0.33f))
                    : (none ? new Color(0.60f, 0.60f, 0.63f) : Color.white);
                // Cards show the stored count with no queue, highlight the current selection, and
                // pass 0.75 instead of 1 for crafts that cannot be done now.
                SquareCard(grid, CraftIcon(p), CraftName(p), color, null, null, Have(p), 0,
                    p.Same(_craft), () =>
                    {
                        // Selection is locked while restoring, and clicking the selected card does
                        // nothing.
                        if (_restoring || p.Same(_craft)) return;
                        _craft = p;
                        RefreshRestore();
                    }, null, none ? 0.75f : 1f);
            }
        }

        private static void RefreshRestorePanel()
        {
            if (_restorePanel == null) return;
            ClearChildren(_restorePanel);
            // Shift is read once, so the costs and the button label use the same batch mode.
            bool batch = ShiftDown;

            // With nothing selected, a prompt is shown, the default label is restored and the
            // button is disabled.
            if (_craft == null)
            {
                PanelText(_restorePanel, Texts("runas_res_select"), 15f, Muted, "Roboto.ttf");
                _restoreText.text = Texts("runas_res_button");
                PaintButton(_restoreButton, _restoreText, false);
                return;
            }
            CraftPick p = _craft;

            // Título: ícone e nome da coisa escolhida.
            GameObject header = new GameObject("Item", typeof(RectTransform),
                typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            RectTransform hr = (RectTransform)header.transform;
            hr.SetParent(_restorePanel, false);
            header.GetComponent<LayoutElement>().minHeight = 44f;
            HorizontalLayoutGroup hz = header.GetComponent<HorizontalLayoutGroup>();
            hz.childAlignment = TextAnchor.MiddleLeft;
            hz.spacing = BraidHeight;
            hz.childControlWidth = hz.childControlHeight = true;
            hz.childForceExpandWidth = hz.childForceExpandHeight = false;
            InlineIcon(hr, CraftIcon(p), 40f);
            TMP_Text title = EquipmentPanel.NewText(hr, CraftName(p), 18f, Gold,
                TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
            title.textWrappingMode = TextWrappingModes.Normal;
            title.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;

            Color value = new Color(0.85f, 0.85f, 0.88f);
            Color muted = new Color(0.72f, 0.72f, 0.76f);

            // Worn items show the effect at the chosen tier, the "+tier%" bonus, a material
            // picker, and then the costs.
            if (p.Type == Craft.Worn)
            {
                // Quebrado: custa material do bioma e Eitr.
                PanelText(_restorePanel, Enhancements.SentenceText(p.Kind, _restoreTier,
                    "#8FC8FF"), 14f, value, "Roboto.ttf");
                PanelText(_restorePanel, Texts("runas_res_bonus", "<color=" + QueueHex + ">+"
                                                                  + _restoreTier + "%</color>"),
                    14f, value, "Roboto.ttf");
                Spacer(_restorePanel, 4f);
                PanelText(_restorePanel, Texts("runas_res_material"), 15f, Gold, "Alegreya.ttf");
                GameObject pick = new GameObject("Material", typeof(RectTransform),
                    typeof(LayoutElement));
                RectTransform pr = (RectTransform)pick.transform;
                pr.SetParent(_restorePanel, false);
                pick.GetComponent<LayoutElement>().minHeight = 34f;
                MaterialMenu(pr);

                // O preço fica atrás do material.
                Spacer(_restorePanel, 4f);
                PanelText(_restorePanel, Texts("runas_res_costs"), 15f, Gold, "Alegreya.ttf");
                // At least one set is priced, so an unaffordable restore still shows single-set
                // costs, each compared with what is stored.
                int sets = Mathf.Max(1, CraftAmount(p, batch));
                Cost(CraftIcon(p), CraftName(p), sets,
                    Have(p));
                Cost(Enhancements.MaterialIcon(_restoreTier),
                    Enhancements.MaterialName(_restoreTier), sets * Enhancements.RestoreMaterial,
                    Enhancements.MaterialIn((Inventory)null, _restoreTier));
                Cost(EitrIcon(), Texts("runas_item_eitr_volatil"),
                    sets * Enhancements.RestoreEitr, Enhancements.EitrIn((Inventory)null));
            }
            else
            {
                // Melhoria ou runa: várias iguais viram uma do nível seguinte.
                CraftPick result = p.Type == Craft.Upgrade
                    ? new CraftPick
                    {
                        Type = Craft.Upgrade,
                        Kind = p.Kind,
                        Tier = p.Tier + 1
                    }
                    : new CraftPick
                    {
                        Type = Craft.Rune,
                        Rune = p.Rune,
                        RuneTier = (RuneTier)((int)p.RuneTier + 1)
                    };
                // The current effect is shown in neutral text and the next-tier effect in a
                // highlight colour.
                string sixCurrent = p.Type == Craft.Upgrade
                    ? Enhancements.SentenceText(p.Kind, p.Tier, "#E6E6E9")
                    : RuneEffect(p.Rune, p.RuneTier);
                string sixNext = p.Type == Craft.Upgrade
                    ? Enhancements.SentenceText(p.Kind, p.Tier + 1, "#8FC8FF")
                    : "<color=" + QueueHex + ">" + RuneEffect(p.Rune, result.RuneTier) + "</color>";
                PanelText(_restorePanel, Texts("runas_res_current", sixCurrent), 13.5f, muted, "Roboto.ttf");
                Spacer(_restorePanel, 4f);
                PanelText(_restorePanel, Texts("runas_res_result"), 15f, Gold, "Alegreya.ttf");
                IconRow(_restorePanel, CraftIcon(result), CraftName(result), "", null, 14.5f);
                PanelText(_restorePanel, sixNext, 13.5f, value, "Roboto.ttf");
                PanelText(_restorePanel, Texts("runas_res_combine", Enhancements.CombineCount),
                    CardSlot, Muted, "Roboto.ttf");
                Spacer(_restorePanel, 4f);
                PanelText(_restorePanel, Texts("runas_res_costs"), 15f, Gold, "Alegreya.ttf");
                int sets = Mathf.Max(1, CraftAmount(p, batch));
                // Each set uses CombineCount copies, so the need is sets times CombineCount
                // against the stored count.
                Cost(CraftIcon(p), CraftName(p), sets * Enhancements.CombineCount,
                    Have(p));
            }

            // The label shows at least 1 in batch mode, but the button is enabled only when no
            // restore is running and at least one craft is possible.
            int n = CraftAmount(p, batch);
            string suffix = p.Type == Craft.Worn ? "runas_res_button" : "runas_res_upgrade";
            _restoreText.text = batch ? Texts(suffix + "_n", Mathf.Max(1, n))
                                      : Texts(suffix);
            PaintButton(_restoreButton, _restoreText, !_restoring && n > 0);
        }

        /// <summary>
        /// The rune value is formatted with up to two decimals and inserted into the rune's
        /// property text.
        /// </summary>
        private static string RuneEffect(RuneDefinition rune, RuneTier tier) =>
            Texts(rune.PropertyToken, rune.Value(tier).ToString("0.##"));

        /// <summary>
        /// A cost row shows need / have, with have in red when it is below need.
        /// </summary>
        private static void Cost(Sprite icon, string name, int need, int have)
        {
            IconRow(_restorePanel, icon, name,
                "<color=#E6E6E9>×" + need
                + "</color> <color=#9A9AA0>/</color> <color="
                + (have >= need
                    ? "#E6E6E9"
                    : RedHex)
                + ">" + have + "</color>", null, 14.5f);
        }

        /// <summary>
        /// A material counts as known only with a local player and a non-null token that the player
        /// has discovered.
        /// </summary>
        private static bool MaterialKnown(int biome)
        {
            Player player = Player.m_localPlayer;
            string token = Enhancements.MaterialTokenOf(biome);
            return player != null && token != null && player.IsKnownMaterial(token);
        }

        /// <summary>
        /// True when the stored material of that biome covers one restore.
        /// </summary>
        private static bool MaterialEnough(int biome) =>
            Enhancements.MaterialIn((Inventory)null, biome) >= Enhancements.RestoreMaterial;

        /// <summary>
        /// Biomes 0 to 6 are filtered by knowledge; if none are known, biome 0 is returned so the
        /// list is never empty.
        /// </summary>
        private static List<int> KnownMaterials()
        {
            List<int> known = Enumerable.Range(0, 7).Where(MaterialKnown).ToList();
            return known.Count > 0 ? known : new List<int> { 0 };
        }
    }
}
