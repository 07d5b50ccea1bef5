// Stand-in for Unity's EventSystem, input module and graphic raycaster: the host's pointer events go to the handlers of the object under the pointer.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        // Pointer state, shared by every event system (there is one pointer).
        private static GameObject s_Hovered;
        private static GameObject s_Selected;
        private static readonly Dictionary<PointerEventData.InputButton, GameObject> s_Pressed = new Dictionary<PointerEventData.InputButton, GameObject>();
        private static GameObject s_LastClicked;
        private static float s_LastClickTime = float.NegativeInfinity;
        private static int s_ClickCount;

        /// <summary>Longest gap between two clicks that still counts them as one multi-click.</summary>
        private const float MultiClickTime = 0.3f;

        /// <summary>The enabled event system (the first one enabled); null until the host creates one.</summary>
        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>Whether the pointer is over a UI object (the one the host last moved it onto).</summary>
        public bool IsPointerOverGameObject() => s_Hovered != null && s_Hovered.activeInHierarchy;

        // ---- selection (Selectable.Select, input fields) ----

        internal static GameObject SelectedObject => s_Selected != null ? s_Selected : null;

        /// <summary>Selects an object: the previously selected selectable is told it lost the selection, the new one that it has it.</summary>
        internal static void SetSelected(GameObject go)
        {
            if (go == null) go = null; // a destroyed object counts as none
            if (s_Selected == go) return;
            GameObject old = s_Selected;
            s_Selected = go;
            if (old != null)
                foreach (Selectable s in old.GetComponents<Selectable>()) s.OnDeselected();
            if (go != null && s_Selected == go)
                foreach (Selectable s in go.GetComponents<Selectable>()) s.OnSelected();
        }

        // ---- host API: the player's pointer ----

        /// <summary>
        /// Host: the topmost UI object at a screen point that takes pointer rays: an enabled raycast-target graphic on a
        /// canvas, not blocked by a canvas group, inside its masks. Later canvases (by sorting order) and later objects in
        /// the hierarchy are on top.
        /// </summary>
        public static GameObject Raycast(Vector2 screenPosition)
        {
            Graphic best = null;
            List<int> bestPath = null;
            int bestOrder = 0;
            foreach (Graphic g in Graphic.s_Active.ToArray())
            {
                if (g == null || !g.isActiveAndEnabled) continue;
                Canvas canvas = g.canvas;
                if (canvas == null) continue;
                canvas.rootCanvas.Drive();
                if (!g.HitBy(screenPosition, canvas.EventCamera)) continue;
                int order = canvas.EffectiveSortingOrder;
                List<int> path = HierarchyPath(g.transform);
                if (best == null || order > bestOrder || (order == bestOrder && ComparePaths(path, bestPath) > 0))
                {
                    best = g;
                    bestPath = path;
                    bestOrder = order;
                }
            }
            return best != null ? best.gameObject : null;
        }

        /// <summary>Host: moves the pointer to a screen point; what it leaves gets exit events, what it enters gets enter events.</summary>
        public static GameObject Move(Vector2 screenPosition)
        {
            Input.mousePosition = screenPosition;
            GameObject target = Raycast(screenPosition);
            Hover(target, screenPosition);
            return target;
        }

        /// <summary>Host: puts the pointer on an object (its centre on the screen), as moving the mouse onto it would.</summary>
        public static void Enter(GameObject target)
        {
            if (target == null) { Exit(); return; }
            Vector2 position = ScreenCentre(target);
            Input.mousePosition = position;
            Hover(target, position);
        }

        /// <summary>Host: the pointer leaves the UI.</summary>
        public static void Exit() => Hover(null, Input.mousePosition);

        /// <summary>Host: presses a button on an object: it (or the nearest parent with a handler) gets OnPointerDown.</summary>
        public static void Down(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null) return;
            if (s_Hovered != target) Enter(target);
            PointerEventData data = NewData(target, button);

            // A press on something that is not selectable drops the selection, as the input module does.
            GameObject selectable = Handler<Selectable>(target);
            if (selectable != s_Selected) SetSelected(null);

            GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown(d));
            s_Pressed[button] = pressed ?? Handler<IPointerClickHandler>(target);
        }

        /// <summary>
        /// Host: releases a button over an object: the pressed object gets OnPointerUp, and a click when the release is on
        /// the same object that took the press (clicks within 0.3 s of each other count up clickCount).
        /// </summary>
        public static void Up(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null) return;
            s_Pressed.TryGetValue(button, out GameObject pressed);
            s_Pressed.Remove(button);
            if (pressed == null || !pressed) return;
            PointerEventData data = NewData(target, button);
            Execute<IPointerUpHandler>(pressed, data, (h, d) => h.OnPointerUp(d));

            GameObject clickHandler = Handler<IPointerClickHandler>(target);
            if (clickHandler == null || clickHandler != pressed) return;
            float now = Time.unscaledTime;
            s_ClickCount = s_LastClicked == pressed && now - s_LastClickTime < MultiClickTime ? s_ClickCount + 1 : 1;
            s_LastClicked = pressed;
            s_LastClickTime = now;
            data.clickCount = s_ClickCount;
            Execute<IPointerClickHandler>(pressed, data, (h, d) => h.OnPointerClick(d));
        }

        /// <summary>Host: a click on an object: the pointer moves onto it, presses and releases the button there.</summary>
        public static void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null) return;
            Down(target, button);
            Up(target, button);
        }

        /// <summary>Host: a click at a screen point, on whatever UI object is there; returns that object (null: none).</summary>
        public static GameObject ClickAt(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            GameObject target = Move(screenPosition);
            Click(target, button);
            return target;
        }

        /// <summary>Host: drags over an object by a screen-pixel delta with a button held.</summary>
        public static void Drag(GameObject target, Vector2 delta, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null) return;
            if (s_Hovered != target) Enter(target);
            PointerEventData data = NewData(target, button);
            data.position += delta;
            data.delta = delta;
            data.dragging = true;
            Input.mousePosition = data.position;
            GameObject handler = Handler<IDragHandler>(target);
            if (handler != null) Execute<IDragHandler>(handler, data, (h, d) => h.OnDrag(d));
        }

        // ---- delivery (what Unity's ExecuteEvents does) ----

        private static PointerEventData NewData(GameObject target, PointerEventData.InputButton button)
        {
            Canvas canvas = Canvas.Of(target.transform);
            return new PointerEventData(current)
            {
                button = button,
                position = Input.mousePosition,
                pointerEnter = s_Hovered,
                pressEventCamera = canvas != null ? canvas.EventCamera : null,
            };
        }

        /// <summary>Moves the hover: exit events up the old object's parents and enter events up the new one's, short of the parents they share.</summary>
        private static void Hover(GameObject target, Vector2 position)
        {
            GameObject old = s_Hovered != null ? s_Hovered : null;
            if (old == target) return;
            Transform common = CommonParent(old != null ? old.transform : null, target != null ? target.transform : null);
            var data = new PointerEventData(current) { position = position, pointerEnter = old };

            s_Hovered = null;
            for (Transform t = old != null ? old.transform : null; t != null && t != common; t = t.parent)
                Execute<IPointerExitHandler>(t.gameObject, data, (h, d) => h.OnPointerExit(d));
            s_Hovered = target;
            if (target == null) return;
            Canvas canvas = Canvas.Of(target.transform);
            data.pressEventCamera = canvas != null ? canvas.EventCamera : null;
            data.pointerEnter = target;
            var chain = new List<Transform>();
            for (Transform t = target.transform; t != null && t != common; t = t.parent) chain.Add(t);
            foreach (Transform t in chain)
                Execute<IPointerEnterHandler>(t.gameObject, data, (h, d) => h.OnPointerEnter(d));
        }

        private static Transform CommonParent(Transform a, Transform b)
        {
            if (a == null || b == null) return null;
            for (Transform x = a; x != null; x = x.parent)
                if (b.IsChildOf(x)) return x;
            return null;
        }

        /// <summary>Whether a component should get events: a behaviour only while active and enabled.</summary>
        private static bool Receives(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        /// <summary>Calls the handler on every component of the object that has it; true when one did.</summary>
        private static bool Execute<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : class
        {
            if (go == null || !go) return false;
            bool handled = false;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T handler) || !Receives(c)) continue;
                handled = true;
                try
                {
                    call(handler, data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handled;
        }

        /// <summary>Delivers to the object or the nearest parent with a handler; returns the object that took it.</summary>
        private static GameObject ExecuteHierarchy<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : class
        {
            GameObject handler = Handler<T>(target);
            if (handler != null) Execute(handler, data, call);
            return handler;
        }

        /// <summary>The object itself or the nearest parent with a component of type T that receives events.</summary>
        private static GameObject Handler<T>(GameObject target) where T : class
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
                foreach (Component c in t.GetComponents<Component>())
                    if (c is T && Receives(c)) return t.gameObject;
            return null;
        }

        /// <summary>Host: centre of an object's rectangle on the screen (its position for a plain Transform).</summary>
        public static Vector2 ScreenCentre(GameObject go)
        {
            Canvas canvas = Canvas.Of(go.transform);
            canvas?.rootCanvas.Drive();
            Camera cam = canvas != null ? canvas.EventCamera : null;
            if (go.transform is RectTransform rt)
            {
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                return RectTransformUtility.WorldToScreenPoint(cam, (corners[0] + corners[2]) * 0.5f);
            }
            return RectTransformUtility.WorldToScreenPoint(cam, go.transform.position);
        }

        /// <summary>Sibling indices from the root down: later paths are drawn later, so on top.</summary>
        private static List<int> HierarchyPath(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        private static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }
    }
}
