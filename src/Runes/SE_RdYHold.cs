/*
 * A status effect is registered twice, as stun and as freeze. While either is active, movement
 * speed is forced to zero and Humanoid.StartAttack returns false for non-players. The freeze
 * variant also sets the character's first child Animator to speed 0 and restores that speed in
 * Stop. Apply passes the wanted seconds as the skillLevel argument, and SetLevel turns that into
 * the time to live.
 */
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Agarrar e Congelar: nenhuma velocidade e nenhum ataque; no congelamento
/// a animação fica parada.
/// </summary>
internal class SE_RdYHold : StatusEffect
{
    public const string StunName = "RdY_Atordoado";
    public const string FreezeName = "RdY_Congelado";
    public static readonly int StunHash = StringExtensionMethods.GetStableHashCode(StunName);
    public static readonly int FreezeHash = StringExtensionMethods.GetStableHashCode(FreezeName);

    public bool m_freezeAnimation;
    private float _animatorSpeed = 1f;
    private Animator _animator;

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        base.SetLevel(itemLevel, skillLevel);
        // The skill level is read as a duration with a floor of 0.05 s, so 0 becomes 0.05 and 2
        // stays 2. Resetting m_time restarts the countdown.
        m_ttl = Mathf.Max(0.05f, skillLevel);
        m_time = 0f;
    }

    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        base.ModifySpeed(baseSpeed, ref speed, character, dir);
        // Base runs first, then its result is overwritten, so a held character never moves.
        speed = 0f;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (!m_freezeAnimation || m_character == null) return;
        // The Animator is looked up once, and its speed at that moment is saved so that Stop can
        // put it back.
        if (_animator == null)
        {
            _animator = m_character.GetComponentInChildren<Animator>();
            if (_animator != null) _animatorSpeed = _animator.speed;
        }
        if (_animator != null) _animator.speed = 0f;
    }

    public override void Stop()
    {
        // If the saved speed was 0, for example because the animator was already stopped, 1 is
        // restored instead so the creature does not stay still.
        if (_animator != null) _animator.speed = _animatorSpeed > 0f ? _animatorSpeed : 1f;
        base.Stop();
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    private static class NoAttackPatch
    {
        private static bool Prefix(Humanoid __instance, ref bool __result)
        {
            if (__instance.IsPlayer() || !IsHeld(__instance)) return true;
            // Setting __result to false and skipping the original means the attack never starts.
            __result = false;
            return false;
        }
    }

    public static void Register()
    {
        Add(StunName, "$runas_se_stun", false);
        Add(FreezeName, "$runas_se_freeze", true);
    }

    private static void Add(string name, string token, bool freeze)
    {
        var se = ScriptableObject.CreateInstance<SE_RdYHold>();
        se.name = name;
        se.m_name = token;
        // This is only a default; Apply overrides it through SetLevel.
        se.m_ttl = 3f;
        se.m_freezeAnimation = freeze;
        ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
    }

    public static void Apply(Character target, bool freeze, float seconds)
    {
        if (target == null || target.IsPlayer() || target.IsDead()) return;
        // With resetTime true, applying it again restarts the timer with the new seconds.
        target.GetSEMan().AddStatusEffect(freeze ? FreezeHash : StunHash, true, 0, seconds);
    }

    public static bool IsHeld(Character c) =>
        c != null && (c.GetSEMan().HaveStatusEffect(StunHash) || c.GetSEMan().HaveStatusEffect(FreezeHash));
    public static bool IsFrozen(Character c) =>
        c != null && c.GetSEMan().HaveStatusEffect(FreezeHash);
}
