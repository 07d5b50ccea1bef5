// Stands in for the game's ZInput: named buttons and keys, answered from UnityEngine.Input (the keys the host presses).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static partial class ZInput
{
    /// <summary>
    /// The key of each named button. Gamepad buttons ("Joy…") have no key here (no gamepad), so they are never
    /// pressed. A button may be rebound with SetButton.
    /// </summary>
    public static Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>(StringComparer.Ordinal)
    {
        ["Attack"] = KeyCode.Mouse0,
        ["SecondaryAttack"] = KeyCode.Mouse2,
        ["Block"] = KeyCode.Mouse1,
        ["Use"] = KeyCode.E,
        ["Hide"] = KeyCode.R,
        ["Jump"] = KeyCode.Space,
        ["Crouch"] = KeyCode.LeftControl,
        ["Run"] = KeyCode.LeftShift,
        ["AltPlace"] = KeyCode.LeftShift,
        ["ToggleWalk"] = KeyCode.C,
        ["AutoRun"] = KeyCode.Q,
        ["Sit"] = KeyCode.X,
        ["GP"] = KeyCode.F,
        ["Forward"] = KeyCode.W,
        ["Backward"] = KeyCode.S,
        ["Left"] = KeyCode.A,
        ["Right"] = KeyCode.D,
        ["Inventory"] = KeyCode.Tab,
        ["Map"] = KeyCode.M,
        ["Menu"] = KeyCode.Escape,
        ["Chat"] = KeyCode.Return,
        ["Console"] = KeyCode.F5,
        ["BuildMenu"] = KeyCode.Mouse1,
        ["Remove"] = KeyCode.Mouse2,
        ["Hotbar1"] = KeyCode.Alpha1,
        ["Hotbar2"] = KeyCode.Alpha2,
        ["Hotbar3"] = KeyCode.Alpha3,
        ["Hotbar4"] = KeyCode.Alpha4,
        ["Hotbar5"] = KeyCode.Alpha5,
        ["Hotbar6"] = KeyCode.Alpha6,
        ["Hotbar7"] = KeyCode.Alpha7,
        ["Hotbar8"] = KeyCode.Alpha8,
        ["JoyButtonA"] = KeyCode.None,
        ["JoyButtonB"] = KeyCode.None,
        ["JoyButtonX"] = KeyCode.None,
        ["JoyButtonY"] = KeyCode.None,
        ["JoyLStick"] = KeyCode.None,
        ["JoyRStick"] = KeyCode.None,
    };

    /// <summary>When false (a text field has the keyboard), buttons and keys read as not pressed.</summary>
    public static bool m_inputEnabled = true;

    public static KeyCode GetButtonKey(string name) =>
        m_buttons.TryGetValue(name, out KeyCode key) ? key : KeyCode.None;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButton(string name)
    {
        KeyCode key = GetButtonKey(name);
        return m_inputEnabled && key != KeyCode.None && Input.GetKey(key);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name)
    {
        KeyCode key = GetButtonKey(name);
        return m_inputEnabled && key != KeyCode.None && Input.GetKeyDown(key);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonUp(string name)
    {
        KeyCode key = GetButtonKey(name);
        return m_inputEnabled && key != KeyCode.None && Input.GetKeyUp(key);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKey(KeyCode key, bool logWarning = true) => m_inputEnabled && Input.GetKey(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => m_inputEnabled && Input.GetKeyDown(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) => m_inputEnabled && Input.GetKeyUp(key);

    /// <summary>The wheel's turn this frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => m_inputEnabled ? Input.mouseScrollDelta.y : 0f;

    /// <summary>The pointer's place on the screen.</summary>
    public static Vector2 pointerPosition => new Vector2(Input.mousePosition.x, Input.mousePosition.y);

}
