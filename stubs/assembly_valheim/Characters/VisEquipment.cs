// Stand-in for the game's worn look (VisEquipment) and animation events holder (CharacterAnimEvent).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class VisEquipment : MonoBehaviour
{
    public static readonly int s_skinColorID = "_SkinColor".GetStableHashCode();

    public bool m_isPlayer;
    public bool m_isArmorStand;

    /// <summary>The model the items hang under.</summary>
    public GameObject m_visual;

    public SkinnedMeshRenderer m_bodyModel;

    /// <summary>Colliders the cloth of a cape keeps out of.</summary>
    public List<MagicaCloth2.ColliderComponent> m_clothColliders = new List<MagicaCloth2.ColliderComponent>();

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public int m_modelIndex;

    // What each slot should show (item prefab name hashes, 0 for nothing).
    [NonSerialized] public int m_rightItem;
    [NonSerialized] public int m_leftItem;
    [NonSerialized] public int m_rightBackItem;
    [NonSerialized] public int m_leftBackItem;
    [NonSerialized] public int m_chestItem;
    [NonSerialized] public int m_legItem;
    [NonSerialized] public int m_helmetItem;
    [NonSerialized] public int m_shoulderItem;
    [NonSerialized] public int m_shoulderItemVariant;
    [NonSerialized] public int m_utilityItem;
    [NonSerialized] public int m_trinketItem;
    [NonSerialized] public int m_hairItem;
    [NonSerialized] public int m_beardItem;

    // What each slot shows now, and its objects.
    [NonSerialized] public int m_currentRightItemHash;
    [NonSerialized] public int m_currentLeftItemHash;
    [NonSerialized] public int m_currentRightBackItemHash;
    [NonSerialized] public int m_currentLeftBackItemHash;
    [NonSerialized] public int m_currentChestItemHash;
    [NonSerialized] public int m_currentLegItemHash;
    [NonSerialized] public int m_currentHelmetItemHash;
    [NonSerialized] public int m_currentShoulderItemHash;
    [NonSerialized] public int m_currentUtilityItemHash;
    [NonSerialized] public int m_currentTrinketItemHash;
    [NonSerialized] public GameObject m_rightItemInstance;
    [NonSerialized] public GameObject m_leftItemInstance;
    [NonSerialized] public GameObject m_rightBackItemInstance;
    [NonSerialized] public GameObject m_leftBackItemInstance;
    [NonSerialized] public GameObject m_helmetItemInstance;
    [NonSerialized] public List<GameObject> m_chestItemInstances = new List<GameObject>();
    [NonSerialized] public List<GameObject> m_legItemInstances = new List<GameObject>();
    [NonSerialized] public List<GameObject> m_shoulderItemInstances = new List<GameObject>();
    [NonSerialized] public List<GameObject> m_utilityItemInstances = new List<GameObject>();
    [NonSerialized] public List<GameObject> m_trinketItemInstances = new List<GameObject>();

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>() ?? GetComponentInParent<ZNetView>();
        if (m_visual == null) m_visual = gameObject;
    }

    public void Update()
    {
        CustomUpdate(Time.deltaTime);
    }

    /// <summary>Each frame: the shown items follow what the slots should show.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomUpdate(float deltaTime)
    {
        UpdateEquipmentVisuals();
    }

    public void SetRightItem(int hash) => m_rightItem = hash;
    public void SetLeftItem(int hash) => m_leftItem = hash;
    public void SetRightBackItem(int hash) => m_rightBackItem = hash;
    public void SetLeftBackItem(int hash) => m_leftBackItem = hash;
    public void SetChestItem(int hash) => m_chestItem = hash;
    public void SetLegItem(int hash) => m_legItem = hash;
    public void SetHelmetItem(int hash) => m_helmetItem = hash;
    public void SetUtilityItem(int hash) => m_utilityItem = hash;
    public void SetTrinketItem(int hash) => m_trinketItem = hash;
    public void SetHairItem(int hash) => m_hairItem = hash;
    public void SetBeardItem(int hash) => m_beardItem = hash;

    public void SetShoulderItem(int hash, int variant, int itemQuality)
    {
        m_shoulderItem = hash;
        m_shoulderItemVariant = variant;
    }

    /// <summary>The body model (0 and 1: the two bodies).</summary>
    public void SetModel(int index) => m_modelIndex = index;

    public int GetModelIndex() => m_modelIndex;

    /// <summary>Makes the objects of every slot whose item changed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEquipmentVisuals()
    {
        // Hair and beard hashes are stored but never attached, and the shoulder variant is not
        // applied, whereas the game shows all of these.
        SetOne(m_rightItem, ref m_currentRightItemHash, ref m_rightItemInstance);
        SetOne(m_leftItem, ref m_currentLeftItemHash, ref m_leftItemInstance);
        SetOne(m_rightBackItem, ref m_currentRightBackItemHash, ref m_rightBackItemInstance);
        SetOne(m_leftBackItem, ref m_currentLeftBackItemHash, ref m_leftBackItemInstance);
        SetOne(m_helmetItem, ref m_currentHelmetItemHash, ref m_helmetItemInstance);
        SetMany(m_chestItem, ref m_currentChestItemHash, m_chestItemInstances);
        SetMany(m_legItem, ref m_currentLegItemHash, m_legItemInstances);
        SetMany(m_shoulderItem, ref m_currentShoulderItemHash, m_shoulderItemInstances);
        SetMany(m_trinketItem, ref m_currentTrinketItemHash, m_trinketItemInstances);
        // CustomUpdate ignores deltaTime, and no slot hash is read from the network object, so
        // only locally set items appear; the game's VisEquipment also takes the hashes of
        // non-owned characters from their synced data.
        SetUtilityEquipped(m_utilityItem);
    }

    /// <summary>Shows the utility item of that hash; false when it already showed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetUtilityEquipped(int hash)
    {
        if (m_currentUtilityItemHash == hash) return false;
        SetMany(hash, ref m_currentUtilityItemHash, m_utilityItemInstances);
        return true;
    }

    public void SetOne(int wanted, ref int current, ref GameObject instance)
    {
        if (wanted == current) return;
        if (instance != null) Destroy(instance);
        instance = wanted != 0 ? AttachItem(wanted) : null;
        current = wanted;
    }

    public void SetMany(int wanted, ref int current, List<GameObject> instances)
    {
        if (wanted == current) return;
        foreach (GameObject go in instances)
            if (go != null) Destroy(go);
        instances.Clear();
        if (wanted != 0)
        {
            GameObject go = AttachItem(wanted);
            if (go != null) instances.Add(go);
        }
        current = wanted;
    }

    /// <summary>The worn object of an item: a copy of its prefab's "attach" child, else a plain object of its name.</summary>
    public GameObject AttachItem(int itemHash)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemHash) : null;
        if (prefab == null) return null;
        Transform parent = m_visual != null ? m_visual.transform : transform;
        Transform attach = prefab.transform.Find("attach");
        GameObject go;
        if (attach != null)
        {
            bool saved = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = true;
            try { go = Instantiate(attach.gameObject, parent, false); }
            finally { ZNetView.m_forceDisableInit = saved; }
        }
        else
        {
            go = new GameObject(prefab.name);
            go.transform.SetParent(parent, false);
        }
        return go;
    }
}

public partial class CharacterAnimEvent : MonoBehaviour
{
    [NonSerialized] public Character m_character;
    [NonSerialized] public Animator m_animator;

    public void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_animator = GetComponent<Animator>();
    }

    public void FixedUpdate()
    {
        CustomFixedUpdate(Time.deltaTime);
    }

    /// <summary>
    /// Moves the humanoid's current attack along at the animator's speed (the swing's events come from here); out of
    /// an attack the animator plays at normal speed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float dt)
    {
        if (!(m_character is Humanoid humanoid) || humanoid.IsDead()) return;
        if (humanoid.m_currentAttack == null)
        {
            if (m_animator != null) m_animator.speed = 1f;
            return;
        }
        humanoid.m_currentAttack.Update(dt * (m_animator != null ? m_animator.speed : 1f));
    }
}
