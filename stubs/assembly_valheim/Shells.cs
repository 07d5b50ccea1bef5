// Type shells for the game stand-in, to be filled from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    public enum Faction
    {
    }
}
public partial class Humanoid : Character
{
}
public partial class Player : Humanoid
{
    public enum RequirementMode
    {
    }
    [Serializable] public partial class Food
    {
    }
}
public partial class ItemDrop : MonoBehaviour
{
    [Serializable] public partial class ItemData
    {
        [Serializable] public partial class SharedData
        {
        }
        public enum ItemType
        {
        }
    }
}
public partial class Inventory
{
}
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
public partial class Container : MonoBehaviour
{
}
public partial class HitData
{
    [Serializable] public partial struct DamageTypes
    {
    }
}
[Serializable] public partial class Attack
{
}
[Serializable] public partial struct Vector2i
{
}
public partial class CraftingStation : MonoBehaviour
{
}
public partial class VisEquipment : MonoBehaviour
{
}
public partial class Smelter : MonoBehaviour
{
    [Serializable] public partial class ItemConversion
    {
    }
}
public partial class SEMan
{
}
public partial class ZPackage
{
}
public partial class BuildUi : MonoBehaviour
{
}
public partial class Projectile : MonoBehaviour
{
}
public partial class CharacterDrop : MonoBehaviour
{
    [Serializable] public partial class Drop
    {
    }
}
public partial class Hud : MonoBehaviour
{
}
public partial class Fireplace : MonoBehaviour
{
}
public partial class ZNetView : MonoBehaviour
{
}
public partial class Piece : MonoBehaviour
{
    [Flags] public enum UsageTagFlags
    {
    }
    [Serializable] public partial class Requirement
    {
    }
}
public partial class BaseAI : MonoBehaviour
{
}
public partial class MonsterAI : BaseAI
{
}
[Serializable] public partial class EffectList
{
}
public partial class WearNTear : MonoBehaviour
{
}
public partial class UITooltip : MonoBehaviour
{
}
public partial class StationExtension : MonoBehaviour
{
}
public partial class FejdStartup : MonoBehaviour
{
}
public partial struct ZDOID
{
}
public partial class HotkeyBar : MonoBehaviour
{
}
public partial class Game : MonoBehaviour
{
}
public partial class CharacterAnimEvent : MonoBehaviour
{
}
public partial class ZNetScene : MonoBehaviour
{
}
public partial class Recipe : ScriptableObject
{
}
public partial class DamageText : MonoBehaviour
{
    public enum TextType
    {
    }
    public partial class WorldTextInstance
    {
    }
}
public partial class TombStone : MonoBehaviour
{
}
public partial class StatusEffect : ScriptableObject
{
}
public partial class SkillsDialog : MonoBehaviour
{
}
public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
    }
}
public partial class SE_Stats : StatusEffect
{
}
public partial class SE_Wet : SE_Stats
{
}
public partial class SE_Rested : SE_Stats
{
}
public partial interface Interactable
{
}
public partial interface Hoverable
{
}
public partial interface IPlaced
{
}
public partial class EnemyHud : MonoBehaviour
{
    public partial class HudData
    {
    }
}
public partial class ZDO
{
}
public partial class PlayerController : MonoBehaviour
{
}
public partial class Heightmap : MonoBehaviour
{
    [Flags] public enum Biome
    {
    }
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
public partial class ObjectDB : MonoBehaviour
{
}
public partial class ZRoutedRpc
{
}
public static partial class Utils
{
}
public partial class ZoneSystem : MonoBehaviour
{
}
public partial class EnvMan : MonoBehaviour
{
}
public partial class WorldGenerator
{
}
public partial class PrivateArea : MonoBehaviour
{
}
public partial class ZNet : MonoBehaviour
{
}
public static partial class ZDOVars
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
public static partial class ZLog
{
}
public partial class ZDOMan
{
}
public partial class StoreGui : MonoBehaviour
{
}
public enum GlobalKeys
{
}
public static partial class StringExtensionMethods
{
}
public partial class Incinerator : MonoBehaviour
{
}
public partial class ZSFX : MonoBehaviour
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
public partial class CircleProjector : MonoBehaviour
{
}
public partial class ZSyncTransform : MonoBehaviour
{
}
public partial class Trader : MonoBehaviour
{
}
public partial class EffectArea : MonoBehaviour
{
}
public partial class UIInputHandler : MonoBehaviour
{
}
public partial class PieceTable : MonoBehaviour
{
}
[Serializable] public partial class DropTable
{
}
