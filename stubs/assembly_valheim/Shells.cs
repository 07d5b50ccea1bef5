// Type shells for the game stand-in, to be filled from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class InventoryGui : MonoBehaviour
{
    public partial struct RecipeDataPair
    {
    }
}
public partial class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
    }
}
public partial class InventoryElement : MonoBehaviour
{
}
public partial class BuildUi : MonoBehaviour
{
}
public partial class Hud : MonoBehaviour
{
}
public partial class UITooltip : MonoBehaviour
{
}
public partial class FejdStartup : MonoBehaviour
{
}
public partial class HotkeyBar : MonoBehaviour
{
}
public partial class DamageText : MonoBehaviour
{
    public partial class WorldTextInstance
    {
    }
}
public partial class SkillsDialog : MonoBehaviour
{
}
public partial class EnemyHud : MonoBehaviour
{
    public partial class HudData
    {
    }
}
public partial class PlayerController : MonoBehaviour
{
}
public partial class GuiBar : MonoBehaviour
{
}
public partial class GameCamera : MonoBehaviour
{
}
public partial class MessageHud : MonoBehaviour
{
}
public static partial class ZCursor
{
}
public partial class TextInput : MonoBehaviour
{
}
public partial class Menu : MonoBehaviour
{
}
public partial class StoreGui : MonoBehaviour
{
}
public partial class UIGroupHandler : MonoBehaviour
{
}
public partial class BuildUiTagButton : MonoBehaviour
{
}
public partial class BuildUiPieceButton : MonoBehaviour
{
}
public partial class UIInputHandler : MonoBehaviour
{
}
