using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    // The vanilla ScrollRect moves `scrollSensitivity` * `wheelDelta.y` in ONE jump.
    //
    // This scrolls a FIXED pixel step per notch, regardless of how many rows the list holds. It
    // eases toward a target rather than snapping, and refuses to scroll past either end.
    internal sealed class SmoothScroll : MonoBehaviour, IScrollHandler
    {
        private const float Step = 96f;
        private const float Speed = 14f; // ease rate; higher = snappier.
        private ScrollRect _scroll;
        private float _target;
        private bool _moving;

        public static void Attach(ScrollRect scroll)
        {
            if (scroll == null || scroll.GetComponent<SmoothScroll>() != null) return;
            var s = scroll.gameObject.AddComponent<SmoothScroll>();
            s._scroll = scroll;
            // Zero sensitivity disables the ScrollRect's own wheel jump, so only this component
            // moves the list.
            scroll.scrollSensitivity = 0f;
        }

        // Content height beyond the viewport.
        private float Overflow()
        {
            var content = _scroll.content;
            var viewport = _scroll.viewport != null ? _scroll.viewport : (RectTransform)_scroll.transform;
            if (content == null) return 0f;
            return content.rect.height - viewport.rect.height;
        }

        public void OnScroll(PointerEventData e)
        {
            if (_scroll == null || !_scroll.vertical) return;
            float overflow = Overflow();
            if (overflow <= 0f) return; // the list already fits.

            // Start from the current position when idle, so a drag made since the last ease
            // doesn't snap back.
            if (!_moving) _target = _scroll.verticalNormalizedPosition;

            float delta = e.scrollDelta.y;
            if (Mathf.Approximately(delta, 0f)) return;

            // One notch per tick, so a fast flick still covers several.
            float notches = Mathf.Sign(delta) * Mathf.Max(1f, Mathf.Abs(delta));
            // 1 is the top. With 480 px of overflow, one notch moves 96/480 = 0.2; Clamp01 stops
            // at either end.
            _target = Mathf.Clamp01(_target + (notches * Step) / overflow);
            _moving = true;
        }

        private void Update()
        {
            if (!_moving || _scroll == null) return;

            float current = _scroll.verticalNormalizedPosition;
            // Frame-rate independent: at 60 fps this covers about 21% of the remaining gap per
            // frame. Unscaled time keeps it moving at timeScale 0.
            float next = Mathf.Lerp(current, _target, 1f - Mathf.Exp(-Time.unscaledDeltaTime * Speed));
            if (Mathf.Abs(next - _target) < 0.001f) { next = _target; _moving = false; }
            _scroll.verticalNormalizedPosition = next;
            _scroll.velocity = Vector2.zero; // nothing of the drag inertia survives.
        }
    }
}
