using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// A ghost of an item's icon that slides sideways and fades out. It lives on the root canvas,
    /// drawn above everything else.
    /// </summary>
    internal sealed class ItemGhost : MonoBehaviour
    {
        private const float Duration = 0.15f;
        private const float Distance = 48f;

        private Image _image;
        private Vector3 _start;
        private float _direction;
        private float _time;

        /// <param name="direction">-1 goes to the left, 1 to the right.</param>
        public static void Play(InventoryGrid grid, Vector2i pos, float direction)
        {
            if (grid == null) return;
            InventoryElement element = null;
            foreach (var e in grid.m_elements)
            {
                // The first element whose slot matches x and y wins.
                if (e != null && e.Position.x == pos.x && e.Position.y == pos.y) { element = e; break; }
            }
            // Slots with no icon sprite get no ghost.
            if (element == null || element.m_icon == null || element.m_icon.sprite == null) return;
            var canvas = element.GetComponentInParent<Canvas>();
            if (canvas == null) return;

            var original = element.m_icon;
            var go = new GameObject("RdY_Fantasma", typeof(RectTransform), typeof(Image));
            var rt = (RectTransform)go.transform;
            // Parented to the root canvas and placed last so no panel clips it or draws over it.
            rt.SetParent(canvas.rootCanvas.transform, false);
            rt.SetAsLastSibling();
            // Where the icon is, and the same size on screen: the icon's rect alone ignores the
            // difference in scale between the icon and the canvas.
            rt.position = original.rectTransform.position;
            rt.rotation = original.rectTransform.rotation;
            var scale = original.rectTransform.lossyScale;
            var parent = rt.parent.lossyScale;
            // Example: an icon rect 64 wide with lossy scale 1.5 under a root canvas at 0.75
            // becomes 128 canvas units wide.
            rt.sizeDelta = new Vector2(
                original.rectTransform.rect.width * scale.x / parent.x,
                original.rectTransform.rect.height * scale.y / parent.y);

            var image = go.GetComponent<Image>();
            image.sprite = original.sprite;
            image.preserveAspect = original.preserveAspect;
            image.raycastTarget = false;

            var ghost = go.AddComponent<ItemGhost>();
            ghost._image = image;
            ghost._start = rt.position;
            // Kept in world units: 48 canvas units times the canvas scale, signed by direction.
            ghost._direction = direction * Distance * parent.x;
        }

        private void Update()
        {
            _time += Time.unscaledDeltaTime;
            // ease-out: it leaves running and stops
            float k = Mathf.Clamp01(_time / Duration);
            // At k 0.5 it has already covered 75% of the distance.
            transform.position = _start + new Vector3(_direction * (1f - (1f - k) * (1f - k)), 0f, 0f);
            _image.color = new Color(1f, 1f, 1f, 1f - k);
            // Destroys itself after 0.15 unscaled seconds, paused or not.
            if (k >= 1f) Destroy(gameObject);
        }
    }
}
