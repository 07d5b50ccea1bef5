// Stands in for the game's ZCursor: the mouse cursor's lock mode and visibility, kept as set.
using UnityEngine;

public static partial class ZCursor
{
    public static CursorLockMode LockState { get; set; } = CursorLockMode.None;

    public static bool Visible { get; set; } = true;

    public static void Show() => Visible = true;

    public static void Hide() => Visible = false;
}
