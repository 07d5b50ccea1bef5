// Stand-in for the game's player, interaction part: the Use key on what the player looks at (m_hovering).
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player
{
    /// <summary>Seconds between two interactions while the Use key is held.</summary>
    public const float c_holdInteractInterval = 0.2f;

    [NonSerialized] public float m_lastHoverInteractTime;

    /// <summary>
    /// The Use key, while the player takes keys: a press interacts with what it looks at; holding the key interacts
    /// again as a hold every 0.2 s. AltPlace (shift) held makes it the alternative interaction.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateUse()
    {
        PlayerController controller = GetComponent<PlayerController>();
        if (!TakeInput() || (controller != null && !controller.TakeInput())) return;
        bool alt = ZInput.GetButton("AltPlace");
        if (ZInput.GetButtonDown("Use")) Interact(m_hovering, false, alt);
        else if (ZInput.GetButton("Use")) Interact(m_hovering, true, alt);
    }

    /// <summary>Interacts with the object (or the part of it) that can be used; a hold only once per interval.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(GameObject go, bool hold, bool alt)
    {
        if (go == null || IsDead() || InAttack()) return false;
        if (hold && Time.time - m_lastHoverInteractTime < c_holdInteractInterval) return false;
        Interactable interactable = go.GetComponentInParent<Interactable>();
        if (interactable == null) return false;
        m_lastHoverInteractTime = Time.time;
        return interactable.Interact(this, hold, alt);
    }
}
