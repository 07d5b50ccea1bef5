using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Sockets;
using RunasDeYggdrasil.Text;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// What happens when a rune is struck into a socket: which runewords the
/// sequence would open toward (or complete), and the insertion itself.
/// </summary>
internal sealed class InsertPreview
{
    public bool CanInsert;
    public string Reason;           // why the insertion cannot happen
    /// <summary>
    /// Stays -1 unless a free socket was found.
    /// </summary>
    public int SocketIndex = -1;
    public List<RunewordDefinition> Paths = new List<RunewordDefinition>();
    public RunewordDefinition Completes;
    public int SocketsToSeal;
}

internal static class RuneInsertion
{
    /// <summary>
    /// Length 1, so NextEmptySocket, which looks for length 0, never returns a sealed socket.
    /// </summary>
    public const string Sealed = "~";   // a spent socket no rune can enter
    private const string KeyWord = "RdY.Palavra";

    public static int NextEmptySocket(ItemDrop.ItemData item) =>
        SocketData.GetRunes(item).FindIndex(r => r.Length == 0);

    /// <summary>
    /// The id of the runeword an item forged into itself, or null.
    /// </summary>
    public static string GetRuneword(ItemDrop.ItemData item)
    {
        // A null item or an item with no custom data both give null.
        return item?.m_customData != null && item.m_customData.TryGetValue(KeyWord, out string w) ? w : null;
    }

    /// <summary>
    /// Ids inserted so far, in order, stopping at the first bad socket — a
    /// sealed socket never extends a sequence.
    /// </summary>
    public static List<string> InsertedIds(ItemDrop.ItemData item)
    {
        List<string> ids = new List<string>();
        foreach (string r in SocketData.GetRunes(item))
        {
            // Break, not continue: only an unbroken run from socket 0 counts as the sequence.
            if (!RuneSocket.TryDecode(r, out RuneDefinition d, out _)) break;
            ids.Add(d.Id);
        }
        return ids;
    }

    public static InsertPreview Preview(ItemDrop.ItemData item, RuneDefinition rune)
    {
        InsertPreview pv = new InsertPreview();
        // Unsupported items and socketless items report the same "full" reason.
        if (ItemClassifier.Classify(item) == SocketGroup.Excluido
            || SocketData.GetSocketCount(item) == 0)
        {
            pv.Reason = Texts.T("runas_ui_full");
            return pv;
        }
        pv.SocketIndex = NextEmptySocket(item);
        if (pv.SocketIndex < 0) { pv.Reason = Texts.T("runas_ui_full"); return pv; }
        if (!rune.Enabled) { pv.Reason = Texts.T("runas_ui_disabled"); return pv; }
        if (!RuneTargets.Allows(rune, item))
        {
            pv.Reason = Texts.T("runas_ui_notallowed", Texts.T(rune.TargetsToken));
            return pv;
        }
        // Insertion is allowed even when the sequence matches no runeword; Paths is then empty.
        pv.CanInsert = true;

        List<string> seq = InsertedIds(item);
        seq.Add(rune.Id);
        int sockets = SocketData.GetSocketCount(item);
        WeaponKind kind = WeaponKinds.Of(item);

        foreach (RunewordDefinition def in RunewordCatalog.All)
        {
            // A word longer than the item's socket count can never be finished on it.
            if (!def.Enabled || def.Kind != kind || def.Sequence.Length > sockets
                || !IsPrefix(seq, def.Sequence)) continue;

            if (seq.Count == def.Sequence.Length)
            {
                // If several words complete here, the last one in catalog order wins.
                pv.Completes = def;
                // Example: four sockets and a two-rune word leave 2 sockets to seal.
                pv.SocketsToSeal = sockets - seq.Count;
            }
            else
            {
                pv.Paths.Add(def);
            }
        }
        return pv;
    }

    /// <summary>
    /// Strikes the rune in. Returns whether it went in; the runeword it
    /// completed, if any, comes out in completed.
    /// </summary>
    public static bool Insert(Inventory inventory, ItemDrop.ItemData item,
        ItemDrop.ItemData runeItem, RunePlacement? placement, out RunewordDefinition completed)
    {
        completed = null;
        if (!RuneItems.TryGetRune(runeItem, out RuneDefinition rune, out RuneTier tier)
            || !inventory.ContainsItem(runeItem)) return false;

        InsertPreview pv = Preview(item, rune);
        if (!pv.CanInsert) return false;

        // Apply runs before the rune is removed, and the placement uses the socket index that
        // Preview chose.
        Apply(item, rune, tier, pv);
        if (placement.HasValue) RunePlacement.Set(item, pv.SocketIndex, placement.Value);
        completed = pv.Completes;

        inventory.RemoveItem(runeItem, 1);
        inventory.Changed(false, false);
        return true;
    }

    /// <summary>
    /// The item as it would look with the rune in — a clone, for the preview.
    /// </summary>
    public static ItemDrop.ItemData PreviewItem(ItemDrop.ItemData item,
        RuneDefinition rune, RuneTier tier)
    {
        InsertPreview pv = Preview(item, rune);
        if (!pv.CanInsert) return null;
        ItemDrop.ItemData c = item.Clone();
        // A new dictionary, so Apply on the clone never writes into the original item's data; null
        // becomes empty.
        c.m_customData = new Dictionary<string, string>(item.m_customData ?? new Dictionary<string, string>());
        Apply(c, rune, tier, pv);
        return c;
    }

    /// <summary>
    /// Completing a word records it on the item and seals every socket left
    /// empty.
    /// </summary>
    private static void Apply(ItemDrop.ItemData item, RuneDefinition rune, RuneTier tier, InsertPreview preview)
    {
        // The new rune is written first, so the sealing loop below skips its socket.
        SocketData.SetRune(item, preview.SocketIndex, RuneSocket.Encode(rune, tier));
        if (preview.Completes == null) return;

        item.m_customData[KeyWord] = preview.Completes.Id;
        List<string> runes = SocketData.GetRunes(item);
        for (int i = 0; i < runes.Count; i++)
            if (runes[i].Length == 0) SocketData.SetRune(item, i, Sealed);
    }

    private static bool IsPrefix(List<string> sequence, string[] word)
    {
        // This rejects a sequence longer than the word, keeping word[i] in range below. An empty
        // sequence is a prefix of every word.
        if (sequence.Count > word.Length) return false;
        return !sequence.Where((id, i) => !System.String.Equals(id, word[i],
            System.StringComparison.OrdinalIgnoreCase)).Any();
    }
}
