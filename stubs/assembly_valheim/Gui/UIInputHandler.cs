// Stands in for the game's UIInputHandler: turns pointer events on a GUI object into the callbacks its owner set.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class UIInputHandler : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler,
    IPointerEnterHandler, IPointerExitHandler
{
    public event Action<UIInputHandler> m_onLeftClick;
    public event Action<UIInputHandler> m_onRightClick;
    public event Action<UIInputHandler> m_onMiddleClick;
    public event Action<UIInputHandler> m_onLeftDown;
    public event Action<UIInputHandler> m_onRightDown;
    public event Action<UIInputHandler> m_onLeftUp;
    public event Action<UIInputHandler> m_onRightUp;
    public event Action<UIInputHandler> m_onPointerEnter;
    public event Action<UIInputHandler> m_onPointerExit;

    /// <summary>The object the pointer was over when the button went up (the release may be over another object).</summary>
    [NonSerialized] public GameObject m_releasedOver;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left) m_onLeftDown?.Invoke(this);
        else if (eventData.button == PointerEventData.InputButton.Right) m_onRightDown?.Invoke(this);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_releasedOver = eventData.pointerEnter;
        if (eventData.button == PointerEventData.InputButton.Left) m_onLeftUp?.Invoke(this);
        else if (eventData.button == PointerEventData.InputButton.Right) m_onRightUp?.Invoke(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        switch (eventData.button)
        {
            case PointerEventData.InputButton.Left:
                m_onLeftClick?.Invoke(this);
                break;
            case PointerEventData.InputButton.Right:
                m_onRightClick?.Invoke(this);
                break;
            default:
                m_onMiddleClick?.Invoke(this);
                break;
        }
    }

    public void OnPointerEnter(PointerEventData eventData) => m_onPointerEnter?.Invoke(this);

    public void OnPointerExit(PointerEventData eventData) => m_onPointerExit?.Invoke(this);
}
