// Stands in for the game's PlayerController: the local player's keys (movement, hotbar), taken only while no window,
// text field or menu has them.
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

    private bool IsLocal() => m_character != null && m_character == Player.m_localPlayer && !m_character.IsDead();

    /// <summary>The keys drive the character through Player.SetControls, as long as both take input.</summary>
    public void FixedUpdate()
    {
        if (!IsLocal()) return;
        bool take = TakeInput() && m_character.TakeInput();
        Vector3 dir = Vector3.zero;
        if (take)
        {
            Transform t = m_character.transform;
            if (ZInput.GetButton("Forward")) dir += t.forward;
            if (ZInput.GetButton("Backward")) dir -= t.forward;
            if (ZInput.GetButton("Right")) dir += t.right;
            if (ZInput.GetButton("Left")) dir -= t.right;
        }
        m_character.SetControls(dir.normalized,
            take && ZInput.GetButtonDown("Attack"), take && ZInput.GetButton("Attack"),
            take && ZInput.GetButtonDown("SecondaryAttack"), take && ZInput.GetButton("SecondaryAttack"),
            take && ZInput.GetButtonDown("Block"), take && ZInput.GetButton("Block"),
            take && ZInput.GetButtonDown("Jump"), take && ZInput.GetButton("Crouch"),
            take && ZInput.GetButton("Run"), take && ZInput.GetButton("AutoRun"));
    }

    /// <summary>The hotbar keys use the item in that column of the inventory's first row.</summary>
    public void Update()
    {
        if (!IsLocal() || !TakeInput() || !m_character.TakeInput()) return;
        for (int i = 0; i < HotkeyBar.Slots; i++)
            if (ZInput.GetButtonDown("Hotbar" + (i + 1))) m_character.UseHotbarItem(i + 1);
    }
}
