// Stand-in for the game's player (Player): local player, foods, stats and regen, carry weight, skills, weather, controls, death.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class Player : Humanoid
{
    [Serializable]
    public partial class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;

        /// <summary>Seconds of the food left.</summary>
        public float m_time;

        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    public static Player m_localPlayer;
    public static List<Player> s_players = new List<Player>();

    /// <summary>The SharedData fields of the equipment modifiers, in the order of m_equipmentModifierValues.</summary>
    public static FieldInfo[] s_equipmentModifierSourceFields =
    {
        typeof(ItemDrop.ItemData.SharedData).GetField(nameof(ItemDrop.ItemData.SharedData.m_movementModifier)),
        typeof(ItemDrop.ItemData.SharedData).GetField(nameof(ItemDrop.ItemData.SharedData.m_runStaminaModifier)),
        typeof(ItemDrop.ItemData.SharedData).GetField(nameof(ItemDrop.ItemData.SharedData.m_jumpStaminaModifier)),
        typeof(ItemDrop.ItemData.SharedData).GetField(nameof(ItemDrop.ItemData.SharedData.m_attackStaminaModifier))
    };

    public const int c_maxFoods = 3;
    public const float c_foodTickSeconds = 10f;

    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_maxCarryWeight = 300f;
    public float m_staminaRegen = 5f;
    public float m_staminaRegenDelay = 1f;
    public float m_eitrRegen = 2f;
    public float m_eitrRegenDelay = 1f;
    public float m_runStaminaDrain = 10f;
    public float m_jumpStaminaUsage = 10f;
    public string m_playerName = "Player";

    /// <summary>How near an item on the ground must be for the player to pick it up by walking by.</summary>
    public float m_autoPickupRange = 2f;

    /// <summary>The grave left on death (a plain one is made when none is set).</summary>
    public GameObject m_tombstone;

    [NonSerialized] public long m_playerID;
    [NonSerialized] public Skills m_skills;
    [NonSerialized] public ZSyncAnimation m_zanim;
    [NonSerialized] public Animator m_animator;
    [NonSerialized] public CapsuleCollider m_collider;
    [NonSerialized] public List<Food> m_foods = new List<Food>();
    [NonSerialized] public float m_foodRegenTimer;
    [NonSerialized] public float m_foodUpdateTimer;
    [NonSerialized] public float m_stamina;
    [NonSerialized] public float m_maxStamina;
    [NonSerialized] public float m_eitr;
    [NonSerialized] public float m_maxEitr;
    [NonSerialized] public float m_staminaRegenTimer;
    [NonSerialized] public float m_eitrRegenTimer;
    [NonSerialized] public float[] m_equipmentModifierValues = new float[s_equipmentModifierSourceFields.Length];
    [NonSerialized] public HashSet<string> m_knownMaterial = new HashSet<string>();
    [NonSerialized] public bool m_teleporting;
    [NonSerialized] public bool m_inDodge;
    [NonSerialized] public string m_emote = "";
    [NonSerialized] public Vector2 m_mouseLook;
    [NonSerialized] public bool m_interior;
    [NonSerialized] public bool m_inShelter;
    [NonSerialized] public CraftingStation m_currentStation;
    [NonSerialized] public bool m_noPlacementCost;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Awake()
    {
        base.Awake();
        m_skills = GetComponent<Skills>();
        if (m_skills == null) m_skills = gameObject.AddComponent<Skills>();
        m_zanim = GetComponent<ZSyncAnimation>();
        if (m_zanim == null) m_zanim = gameObject.AddComponent<ZSyncAnimation>();
        m_animator = GetComponentInChildren<Animator>();
        m_collider = GetComponent<CapsuleCollider>();
        m_faction = Faction.Players;
        m_playerID = ZDOMan.GetSessionID();
        m_inventory.m_name = "$inventory_player";
        m_inventory.m_onChanged += OnPlayerInventoryChanged;
        if (IsInWorld()) s_players.Add(this);
        float hp, stamina, eitr;
        GetTotalFoodValue(out hp, out stamina, out eitr);
        m_maxHealth = hp;
        m_currentHealth = hp;
        m_maxStamina = stamina;
        m_stamina = stamina;
        m_maxEitr = eitr;
        m_eitr = eitr;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    /// <summary>The game's "player spawned" moment: this becomes the local player; items outside the grid fall, the gear is set up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_localPlayer = this;
        DropInvalidItems();
        SetupEquipment();
    }

    public static List<Player> GetAllPlayers() => s_players;

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;

    /// <summary>Each frame: food, stats, weather, equipment modifiers, pickup, the Use key, removal, the build menu key, placement.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (IsDead()) return;
        float dt = Time.deltaTime;
        UpdateFood(dt, false);
        UpdateStats(dt);
        UpdateEnvStatusEffects(dt);
        UpdateModifiers();
        if (this != m_localPlayer) return;
        AutoPickup();
        UpdateUse();
        UpdateRemove();
        if (!InPlaceMode()) return;
        UpdateBuildMenu();
        UpdatePlacementGhost(false);
    }

    /// <summary>Picks up the items near the player that are picked up by walking by (after they have lain a moment).</summary>
    public void AutoPickup()
    {
        foreach (ItemDrop drop in ItemDrop.s_instances.ToArray())
        {
            if (drop == null || !drop.m_autoPickup || Time.time - drop.m_spawnTime < 0.5f) continue;
            if (Vector3.Distance(drop.transform.position, transform.position) > m_autoPickupRange) continue;
            // In the game, items in range are first pulled toward the player and picked up once
            // close; this stub picks them up where they lie.
            if (m_inventory.CanAddItem(drop.m_itemData)) Pickup(drop.gameObject, true, true);
        }
    }

    /// <summary>Whether the player takes input now (alive, not teleporting).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !IsDead() && !m_teleporting;

    /// <summary>Shows a message to this player (only the local player sees messages).</summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        // The game sends a message meant for another player to that player's client over the
        // network; this stub drops it.
        if (this == m_localPlayer && MessageHud.instance != null)
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    // ---- controls ----

    /// <summary>The player's input for this step: movement, attacks, block, jump, run, dodge.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge = false)
    {
        if (IsDead()) return;
        m_moveDir = movedir;
        m_run = run && movedir.sqrMagnitude > 0.01f && HaveStamina();
        SetBlocking(blockHold);
        if (attack) StartAttack(null, false);
        if (secondaryAttack) StartAttack(null, true);
        m_attackHold = attackHold;
        if (!attackHold) m_attackDrawTime = 0f;
        if (jump) Jump();
        m_inDodge = dodge;
    }

    public void Jump()
    {
        if (!IsOnGround()) return;
        float use = m_jumpStaminaUsage;
        float baseUse = use;
        m_seman.ModifyJumpStaminaUsage(baseUse, ref use);
        use *= 1f + m_equipmentModifierValues[2];
        if (!HaveStamina(use)) return;
        UseStamina(use);
        ForceJump(Vector3.up * m_jumpForce, false);
        RaiseSkill(Skills.SkillType.Jump);
    }

    public override void UpdateMotion(float dt)
    {
        if (m_run)
        {
            float drain = m_runStaminaDrain * dt;
            float baseDrain = drain;
            m_seman.ModifyRunStaminaDrain(baseDrain, ref drain, m_moveDir);
            drain *= 1f + m_equipmentModifierValues[1];
            // In the game the Run skill lowers this drain and rises while running; this stub does
            // neither.
            if (HaveStamina(drain)) UseStamina(drain);
            else m_run = false;
        }
        base.UpdateMotion(dt);
    }

    public void SetMouseLook(Vector2 mouseLook)
    {
        m_mouseLook += mouseLook;
        // The game clamps the pitch so the view cannot turn past straight up or down; this stub
        // adds mouse movement without a limit, so the view can roll over.
        Quaternion look = Quaternion.Euler(-m_mouseLook.y, m_mouseLook.x, 0f);
        m_lookDir = look * Vector3.forward;
    }

    /// <summary>Turns the body to where the player looks.</summary>
    public void FaceLookDirection()
    {
        SetLookDir(m_lookDir);
    }

    public bool IsTeleporting() => m_teleporting;

    public bool InDodge() => m_inDodge;

    public bool InEmote() => !string.IsNullOrEmpty(m_emote);

    public bool StartEmote(string emote, bool oneshot = true)
    {
        if (IsDead() || InAttack()) return false;
        m_emote = emote;
        m_zanim.SetTrigger("emote_" + emote);
        return true;
    }

    public void StopEmote()
    {
        if (!InEmote()) return;
        m_emote = "";
        m_zanim.SetTrigger("emote_stop");
    }

    /// <summary>Uses the item in hotbar cell <paramref name="index"/> (1 = the first cell of the top row).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(null, item, false);
    }

    // ---- food ----

    public List<Food> GetFoods() => m_foods;

    /// <summary>Max health, stamina and eitr: the base values plus what each food still gives.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (Food food in m_foods)
        {
            if (food.m_item.m_shared.m_name != item.m_shared.m_name) continue;
            if (food.m_time > item.m_shared.m_foodBurnTime / 2f)
            {
                if (showMessages) Message(MessageHud.MessageType.Center, "$msg_nomore " + item.m_shared.m_name);
                return false;
            }
            return true;
        }
        if (m_foods.Count < c_maxFoods) return true;
        foreach (Food food in m_foods)
            if (food.m_time < food.m_item.m_shared.m_foodBurnTime / 2f) return true;
        if (showMessages) Message(MessageHud.MessageType.Center, "$msg_isfull");
        return false;
    }

    /// <summary>Eats a food: it refreshes the same food or takes a free place (or the one most spent).</summary>
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, true)) return false;
        Food food = m_foods.Find(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        if (food == null)
        {
            if (m_foods.Count >= c_maxFoods)
            {
                Food spent = m_foods[0];
                foreach (Food f in m_foods)
                    if (f.m_time < spent.m_time) spent = f;
                m_foods.Remove(spent);
            }
            food = new Food { m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name, m_item = item.Clone() };
            m_foods.Add(food);
        }
        food.m_time = item.m_shared.m_foodBurnTime;
        food.m_health = item.m_shared.m_food;
        food.m_stamina = item.m_shared.m_foodStamina;
        food.m_eitr = item.m_shared.m_foodEitr;
        if (item.m_shared.m_consumeStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
        UpdateFood(0f, true);
        Message(MessageHud.MessageType.Center, "$msg_ate " + item.m_shared.m_name);
        return true;
    }

    /// <summary>
    /// Foods run down (giving less as they do) and end; every ten seconds their regen heals; max health, stamina
    /// and eitr follow the foods.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(float dt, bool forceUpdate)
    {
        m_foodUpdateTimer += dt;
        if (m_foodUpdateTimer >= 1f || forceUpdate)
        {
            float step = forceUpdate ? 0f : m_foodUpdateTimer;
            m_foodUpdateTimer = forceUpdate ? m_foodUpdateTimer : 0f;
            foreach (Food food in m_foods.ToArray())
            {
                food.m_time -= step;
                float fraction = food.m_item.m_shared.m_foodBurnTime > 0f ? Mathf.Clamp01(food.m_time / food.m_item.m_shared.m_foodBurnTime) : 0f;
                float strength = Mathf.Pow(fraction, 0.3f);
                food.m_health = food.m_item.m_shared.m_food * strength;
                food.m_stamina = food.m_item.m_shared.m_foodStamina * strength;
                food.m_eitr = food.m_item.m_shared.m_foodEitr * strength;
                if (food.m_time <= 0f)
                {
                    m_foods.Remove(food);
                    Message(MessageHud.MessageType.Center, "$msg_food_done");
                }
            }
            float hp, stamina, eitr;
            GetTotalFoodValue(out hp, out stamina, out eitr);
            SetMaxHealth(hp);
            m_maxStamina = stamina;
            m_stamina = Mathf.Min(m_stamina, m_maxStamina);
            m_maxEitr = eitr;
            m_eitr = Mathf.Min(m_eitr, m_maxEitr);
        }
        if (forceUpdate) return;
        m_foodRegenTimer += dt;
        if (m_foodRegenTimer >= c_foodTickSeconds)
        {
            m_foodRegenTimer = 0f;
            float regen = 0f;
            foreach (Food food in m_foods) regen += food.m_item.m_shared.m_foodRegen;
            if (regen > 0f)
            {
                float multiplier = 1f;
                m_seman.ModifyHealthRegen(ref multiplier);
                Heal(regen * multiplier, true);
            }
        }
    }

    // ---- stamina and eitr ----

    /// <summary>Stamina and eitr come back after a short pause since they were last used.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStats(float dt)
    {
        m_staminaRegenTimer -= dt;
        if (m_staminaRegenTimer <= 0f && m_stamina < m_maxStamina)
        {
            float multiplier = 1f;
            m_seman.ModifyStaminaRegen(ref multiplier);
            float rate = m_staminaRegen * (InAttack() ? 0.5f : 1f) * Game.m_staminaRegenRate;
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + rate * multiplier * dt);
        }
        m_eitrRegenTimer -= dt;
        if (m_eitrRegenTimer <= 0f && m_eitr < m_maxEitr)
        {
            float eitrMultiplier = 1f;
            m_seman.ModifyEitrRegen(ref eitrMultiplier);
            eitrMultiplier += GetEquipmentEitrRegenModifier();
            m_eitr = Mathf.Min(m_maxEitr, m_eitr + m_eitrRegen * eitrMultiplier * dt);
        }
    }

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public bool HaveStamina(float amount = 0f) => m_stamina > amount || m_noPlacementCost && amount <= 0f;

    public void UseStamina(float v)
    {
        if (v <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public bool HaveEitr(float amount = 0f) => m_eitr > amount;

    public void UseEitr(float v)
    {
        if (v <= 0f) return;
        m_eitr = Mathf.Max(0f, m_eitr - v);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }

    public void AddEitr(float v) => m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);

    // ---- equipment figures ----

    /// <summary>Sums each equipment modifier over what is worn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateModifiers()
    {
        for (int i = 0; i < m_equipmentModifierValues.Length; i++) m_equipmentModifierValues[i] = 0f;
        foreach (ItemDrop.ItemData item in GetEquipment())
            for (int i = 0; i < m_equipmentModifierValues.Length; i++)
                m_equipmentModifierValues[i] += (float)s_equipmentModifierSourceFields[i].GetValue(item.m_shared);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetEquipmentMovementModifier() => m_equipmentModifierValues[0];

    public override float GetSpeedFactor() => Mathf.Max(0f, 1f + GetEquipmentMovementModifier());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetEquipmentEitrRegenModifier()
    {
        float sum = 0f;
        foreach (ItemDrop.ItemData item in GetEquipment()) sum += item.m_shared.m_eitrRegenModifier;
        return sum;
    }

    /// <summary>A line for each equipment modifier the item has, with the total of what is worn.</summary>
    public void AppendEquipmentModifierTooltips(ItemDrop.ItemData item, StringBuilder sb)
    {
        for (int i = 0; i < s_equipmentModifierSourceFields.Length; i++)
        {
            FieldInfo field = s_equipmentModifierSourceFields[i];
            float value = (float)field.GetValue(item.m_shared);
            if (value == 0f) continue;
            string token = "$item_" + field.Name.Substring(2).ToLowerInvariant();
            sb.Append("\n" + token + ": <color=orange>" + (value * 100f).ToString("+0;-0") + "%</color> ($item_total: <color=yellow>"
                + (m_equipmentModifierValues[i] * 100f).ToString("+0;-0") + "%</color>)");
        }
    }

    /// <summary>The armour of everything worn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
            if (item != null) armor += item.GetArmor();
        return armor;
    }

    public override List<HitData.DamageModPair> GetDamageModifiers()
    {
        var list = new List<HitData.DamageModPair>(m_damageModifiers);
        foreach (ItemDrop.ItemData item in GetEquipment()) list.AddRange(item.m_shared.m_damageModifiers);
        return list;
    }

    /// <summary>The carry limit, raised by status effects (belts).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        m_seman.ModifyMaxCarryWeight(m_maxCarryWeight, ref limit);
        return limit;
    }

    // ---- skills ----

    public Skills GetSkills() => m_skills;

    public float GetSkillLevel(Skills.SkillType skill) => m_skills.GetSkillLevel(skill);

    public override float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);

    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);

    public void OnSkillLevelup(Skills.SkillType skill, float level)
    {
        Message(MessageHud.MessageType.TopLeft, "$msg_skillup $skill_" + skill.ToString().ToLowerInvariant() + ": " + (int)level);
    }

    /// <summary>Learns the materials of an item that entered the inventory.</summary>
    public void OnPlayerInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
            m_knownMaterial.Add(item.m_shared.m_name);
    }

    public bool IsKnownMaterial(string name) => m_knownMaterial.Contains(name);

    // ---- where ----

    public Heightmap.Biome GetCurrentBiome() => WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(transform.position) : Heightmap.Biome.Meadows;

    public bool InInterior() => m_interior;

    public bool InShelter() => m_inShelter || m_interior;

    public int GetComfortLevel() => SE_Rested.CalculateComfortLevel(InShelter(), transform.position);

    /// <summary>Cold, freezing and wet come from the weather (not under a roof, not by a fire); rest by a fire under a roof.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEnvStatusEffects(float dt)
    {
        bool nearFire = EffectArea.IsPointInsideArea(transform.position, EffectArea.Type.Heat, 1f) != null;
        bool cold = EnvMan.IsCold();
        bool freezing = EnvMan.IsFreezing();
        bool wet = EnvMan.IsWet();
        bool sheltered = InShelter();

        // In the game, frost resistance from worn gear turns Freezing into Cold; this stub ignores
        // the gear, so freezing weather always freezes away from a fire.
        if (freezing && !nearFire) m_seman.AddStatusEffect(SEMan.s_statusEffectFreezing);
        else m_seman.RemoveStatusEffect(SEMan.s_statusEffectFreezing);
        if (cold && !freezing && !nearFire && !sheltered) m_seman.AddStatusEffect(SEMan.s_statusEffectCold);
        else m_seman.RemoveStatusEffect(SEMan.s_statusEffectCold);
        if (wet && !sheltered) m_seman.AddStatusEffect(SEMan.s_statusEffectWet, true);
        // The game first gives Resting, which becomes Rested after a while by the fire; this stub
        // gives Rested at once.
        if (nearFire && sheltered && !m_seman.HaveStatusEffect(SEMan.s_statusEffectRested))
            m_seman.AddStatusEffect(SEMan.s_statusEffectRested);
    }

    // ---- death ----

    public override void OnDied()
    {
        // The game also lowers the player's skills on death; this stub leaves them as they were.
        CreateTombStone();
        m_foods.Clear();
        m_seman.RemoveAllStatusEffects();
        Message(MessageHud.MessageType.Center, "$msg_youdied");
    }

    /// <summary>Leaves a grave with everything the player carried (nothing when the inventory is empty).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateTombStone()
    {
        if (m_inventory.GetAllItems().Count == 0) return;
        UnequipAllItems();
        GameObject go;
        if (m_tombstone != null)
        {
            bool saved = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = false;
            try { go = Instantiate(m_tombstone, GetCenterPoint(), transform.rotation); }
            finally { ZNetView.m_forceDisableInit = saved; }
        }
        else
        {
            go = new GameObject("Player_tombstone");
            go.transform.position = GetCenterPoint();
            go.AddComponent<ZNetView>();
            // The grave's own use comes first (it takes everything back when it fits); its chest is the fallback.
            TombStone grave = go.AddComponent<TombStone>();
            Container chest = go.AddComponent<Container>();
            chest.m_name = "$piece_tombstone";
            grave.m_container = chest;
        }
        Container container = go.GetComponent<Container>();
        container.GetInventory().MoveInventoryToGrave(m_inventory);
        TombStone tomb = go.GetComponent<TombStone>();
        if (tomb != null) tomb.Setup(GetPlayerName(), GetPlayerID());
    }
}
