// Stand-in for the game's buildable piece (Piece, Requirement) and build menu (PieceTable).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc,
        Crafting,
        BuildingWorkbench,
        BuildingStonecutter,
        Furniture
    }

    [Flags]
    public enum UsageTagFlags
    {
        None = 0,
        Container = 1,
        Dresser = 2,
        DisallowCover = 4
    }

    public enum ComfortGroup
    {
        None,
        Fire,
        Bed,
        Banner,
        Chair,
        Table
    }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        /// <summary>How many are needed at a quality: the base amount for the first (and for pieces), the per-level amount above.</summary>
        public int GetAmount(int qualityLevel)
        {
            return qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
        }
    }

    /// <summary>Every piece in the world.</summary>
    public static List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category = PieceCategory.Misc;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new EffectList();
    public bool m_isUpgrade;
    public UsageTagFlags m_usage = UsageTagFlags.None;
    public int m_comfort;
    public ComfortGroup m_comfortGroup = ComfortGroup.None;
    public bool m_canBeRemoved = true;

    /// <summary>The build tool's repair entry: using it repairs the piece looked at instead of placing one.</summary>
    public bool m_repairPiece;

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public long m_creator;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            s_allPieces.Add(this);
            m_creator = m_nview.GetZDO().GetLong("creator");
        }
    }

    public void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("creator", uid);
    }

    public long GetCreator() => m_creator;

    public bool IsPlacedByPlayer() => m_creator != 0L;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanBeRemoved() => m_canBeRemoved;

    /// <summary>The resources marked to come back fall to the ground where the piece stood.</summary>
    public void DropResources()
    {
        foreach (Requirement req in m_resources)
        {
            if (req.m_resItem == null || !req.m_recover || req.m_amount <= 0) continue;
            ItemDrop.ItemData item = req.m_resItem.m_itemData.Clone();
            item.m_dropPrefab = req.m_resItem.gameObject;
            int left = req.m_amount;
            int max = Mathf.Max(1, item.m_shared.m_maxStackSize);
            while (left > 0)
            {
                int amount = Mathf.Min(left, max);
                ItemDrop.DropItem(item, amount, transform.position + Vector3.up * 0.5f, Quaternion.identity);
                left -= amount;
            }
        }
    }

    /// <summary>Adds to <paramref name="pieces"/> every piece within <paramref name="radius"/> of <paramref name="p"/>.</summary>
    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in s_allPieces)
            if (piece != null && Vector3.Distance(piece.transform.position, p) < radius) pieces.Add(piece);
    }
}

public partial class PieceTable : MonoBehaviour
{
    /// <summary>The prefabs of the pieces in the menu.</summary>
    public List<GameObject> m_pieces = new List<GameObject>();

    [NonSerialized] public int m_selectedPiece;

    public Piece GetSelectedPiece()
    {
        if (m_selectedPiece < 0 || m_selectedPiece >= m_pieces.Count || m_pieces[m_selectedPiece] == null) return null;
        return m_pieces[m_selectedPiece].GetComponent<Piece>();
    }

    public void SetSelectedPiece(Piece piece)
    {
        if (piece == null) return;
        int index = m_pieces.FindIndex(p => p != null && (p == piece.gameObject || p.name == piece.gameObject.name));
        if (index >= 0) m_selectedPiece = index;
    }
}
