// Stands in for the game's UIGroupHandler: a group of GUI elements that has the (gamepad) focus or not.
using UnityEngine;

public partial class UIGroupHandler : MonoBehaviour
{
    public GameObject m_enableWhenActiveAndGamepad;
    public bool m_active;
    public int m_groupPriority;

    public void SetActive(bool active)
    {
        m_active = active;
        if (m_enableWhenActiveAndGamepad != null)
            m_enableWhenActiveAndGamepad.SetActive(active && ZInput.IsGamepadActive());
    }

    public bool IsActive() => m_active;
}
