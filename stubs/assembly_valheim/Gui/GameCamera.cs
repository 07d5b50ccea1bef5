// Stands in for the game's GameCamera: the camera behind the player, its zoom distance, shake and mouse capture.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GameCamera : MonoBehaviour
{
    private static GameCamera m_instance;

    public static GameCamera instance => m_instance;

    public float m_distance = 4f;
    public float m_minDistance = 1f;
    public float m_maxDistance = 6f;
    public float m_zoomSens = 10f;

    /// <summary>The strongest shake felt at the camera now; it fades over time.</summary>
    public float m_shakeIntensity;
    public float m_shakeFadeSpeed = 4f;

    public bool m_mouseCapture;

    public void Awake()
    {
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public void LateUpdate()
    {
        UpdateMouseCapture();
        if (!InventoryGui.IsVisible() && !Menu.IsVisible() && !Console.IsVisible())
        {
            float scroll = ZInput.GetMouseScrollWheel();
            if (scroll != 0f)
                m_distance = Mathf.Clamp(m_distance - scroll * m_zoomSens * 0.1f, m_minDistance, m_maxDistance);
        }
        m_shakeIntensity = Mathf.Max(0f, m_shakeIntensity - m_shakeFadeSpeed * Time.deltaTime);
    }

    /// <summary>The cursor is free while a window that needs it is open, locked and hidden otherwise.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        bool free = InventoryGui.IsVisible() || Menu.IsVisible() || Console.IsVisible() || TextInput.IsVisible()
                    || StoreGui.IsVisible() || Minimap.IsOpen() || (Chat.instance != null && Chat.instance.HasFocus());
        m_mouseCapture = !free;
        if (free)
        {
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }
        else
        {
            ZCursor.LockState = CursorLockMode.Locked;
            ZCursor.Hide();
        }
    }

    /// <summary>A shake from a point: full strength at the camera's place, none past the range.</summary>
    public void AddShake(Vector3 point, float range, float strength, bool continous)
    {
        if (range <= 0f) return;
        float distance = Vector3.Distance(point, transform.position);
        if (distance > range) return;
        float felt = strength * (1f - distance / range);
        m_shakeIntensity = Mathf.Max(m_shakeIntensity, felt);
    }
}
