// Stands in for the game's UIGroupHandler: a group of GUI elements that has the (gamepad) focus or not.
using UnityEngine;

public partial class UIGroupHandler : MonoBehaviour
{
    public GameObject m_enableWhenActiveAndGamepad;
    public bool m_active;

}
