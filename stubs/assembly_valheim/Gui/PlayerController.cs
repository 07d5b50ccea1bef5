// Stands in for the game's PlayerController: decides whether the keys go to the local player this frame.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
    public Player m_character;

    public void Awake()
    {
        if (m_character == null) m_character = GetComponent<Player>();
    }

    /// <summary>False while a window, a text field or the menu has the keyboard.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        if (Console.IsVisible() || Menu.IsVisible() || TextInput.IsVisible() || StoreGui.IsVisible()
            || Minimap.InTextInput() || InventoryGui.IsVisible())
            return false;
        if (Chat.instance != null && Chat.instance.HasFocus()) return false;
        return true;
    }
}
