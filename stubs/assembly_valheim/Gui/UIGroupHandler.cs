// Stands in for the game's UIGroupHandler: a component on a group of GUI elements (the mod only removes it from copies).
using UnityEngine;

public partial class UIGroupHandler : MonoBehaviour
{
}
