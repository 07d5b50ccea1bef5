// Stands in for the game's PlayerController: the local player's keys (movement, hotbar), taken only while no window,
// text field or menu has them.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
    public Player m_character;

    // Whether the keys move the character now (so letting go of them stops it, and nothing else is overridden).
    private bool m_moving;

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

    private bool IsLocal() => m_character != null && m_character == Player.m_localPlayer && !m_character.IsDead();

    /// <summary>The movement keys walk the character the way it faces (sideways for left and right).</summary>
    public void FixedUpdate()
    {
        if (!IsLocal()) return;
        Vector3 dir = Vector3.zero;
        if (TakeInput())
        {
            Transform t = m_character.transform;
            if (ZInput.GetButton("Forward")) dir += t.forward;
            if (ZInput.GetButton("Backward")) dir -= t.forward;
            if (ZInput.GetButton("Right")) dir += t.right;
            if (ZInput.GetButton("Left")) dir -= t.right;
        }
        if (dir != Vector3.zero)
        {
            m_character.SetMoveDir(dir.normalized);
            m_moving = true;
        }
        else if (m_moving)
        {
            m_character.SetMoveDir(Vector3.zero);
            m_moving = false;
        }
    }

    /// <summary>The hotbar keys use the item in that column of the inventory's first row.</summary>
    public void Update()
    {
        if (!IsLocal() || !TakeInput()) return;
        for (int i = 0; i < HotkeyBar.Slots; i++)
        {
            if (!ZInput.GetButtonDown("Hotbar" + (i + 1))) continue;
            Inventory inventory = m_character.GetInventory();
            ItemDrop.ItemData item = inventory.GetItemAt(i, 0);
            if (item != null) m_character.UseItem(inventory, item, false);
        }
    }
}
