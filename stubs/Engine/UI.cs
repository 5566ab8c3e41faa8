// Stand-in for the engine's UI system: UnityEngine.Events (UnityEvent), UnityEngine.EventSystems
// (pointer handlers, EventTrigger) and UnityEngine.UI (Graphic, Image, RawImage, Button,
// ScrollRect, GridLayoutGroup, AspectRatioFitter). EngineStandIn.Pointer plays the event system's
// part: it hands pointer presses, drags and hovers to the objects under the pointer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType(), true);
            copy.listeners.AddRange(listeners);
            return copy;
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent<T0>)Activator.CreateInstance(GetType(), true);
            copy.listeners.AddRange(listeners);
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5,
        Drop = 6, Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11,
        InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
    }

    public class UIBehaviour : MonoBehaviour { }

    /// <summary>Runs the callbacks listed for each pointer event that reaches its object.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        internal bool Handles(EventTriggerType type) => triggers.Exists(e => e.eventID == type);

        void Execute(EventTriggerType type, BaseEventData data)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == type) e.callback.Invoke(data);
        }

        public void OnPointerDown(PointerEventData d) => Execute(EventTriggerType.PointerDown, d);
        public void OnPointerUp(PointerEventData d) => Execute(EventTriggerType.PointerUp, d);
        public void OnPointerClick(PointerEventData d) => Execute(EventTriggerType.PointerClick, d);
        public void OnPointerEnter(PointerEventData d) => Execute(EventTriggerType.PointerEnter, d);
        public void OnPointerExit(PointerEventData d) => Execute(EventTriggerType.PointerExit, d);
        public void OnBeginDrag(PointerEventData d) => Execute(EventTriggerType.BeginDrag, d);
        public void OnDrag(PointerEventData d) => Execute(EventTriggerType.Drag, d);
        public void OnEndDrag(PointerEventData d) => Execute(EventTriggerType.EndDrag, d);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    /// <summary>Takes the presses on its object, so they do not reach handlers further up.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable = true;
        /// <summary>
        /// Pressing does nothing here, while the engine's Selectable changes its colour or sprite
        /// to show the press.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) { }
        public void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    /// <summary>Moves its content with the pointer while dragged; Clamped keeps the content's edges
    /// inside the view, the other types let it go past.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public bool horizontal = true, vertical = true;
        /// <summary>
        /// Elastic acts like Unrestricted here: content dragged past the edges stays there, while
        /// the engine springs it back when the drag ends; there is no inertia either.
        /// </summary>
        public MovementType movementType = MovementType.Elastic;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public void OnBeginDrag(PointerEventData eventData) { }
        public void OnEndDrag(PointerEventData eventData) { }

        public void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            Vector2 d = eventData.delta;
            Vector2 move = new Vector2(horizontal ? d.x : 0, vertical ? d.y : 0);
            content.anchoredPosition += move;
            if (movementType == MovementType.Clamped) Clamp();
            // Passes the content's anchored position, where the engine passes the normalized
            // scroll position from 0 to 1.
            onValueChanged.Invoke(content.anchoredPosition);
        }

        void Clamp()
        {
            Rect view = ((RectTransform)transform).rect;
            Rect c = content.rect;
            Vector3 min = transform.InverseTransformPoint(content.TransformPoint(new Vector3(c.x, c.y, 0)));
            Vector3 max = transform.InverseTransformPoint(content.TransformPoint(new Vector3(c.xMax, c.yMax, 0)));
            Vector2 fix = Vector2.zero;
            if (max.y - min.y > view.height)
            {
                if (min.y > view.y) fix.y = view.y - min.y;
                if (max.y < view.yMax) fix.y = view.yMax - max.y;
            }
            else fix.y = view.yMax - max.y;
            if (max.x - min.x > view.width)
            {
                if (min.x > view.x) fix.x = view.x - min.x;
                if (max.x < view.xMax) fix.x = view.xMax - max.x;
            }
            content.anchoredPosition += fix;
        }
    }

    public class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Only holds the settings; unlike the engine, nothing here places the children in cells.
        /// </summary>
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }

    /// <summary>
    /// Does nothing here, where the engine resizes the rect to keep an aspect ratio.
    /// </summary>
    public class AspectRatioFitter : UIBehaviour { }
}

namespace EngineStandIn
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>The event system's part: presses, releases, drags and hovers of the one pointer,
    /// handed to the first object up the hierarchy that handles each event.</summary>
    public static class Pointer
    {
        static GameObject pressed, dragging, hovered;
        static Vector2 last;

        public static void Press(GameObject target, Vector2 position)
        {
            Move(position);
            Device.MouseDown = true;
            pressed = target;
            dragging = null;
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(Data()));
        }

        public static void DragTo(Vector2 position)
        {
            Vector2 delta = position - last;
            Move(position);
            if (pressed == null) return;
            if (dragging == null)
            {
                // Any movement while pressed starts a drag, unlike the engine's event system,
                // which waits for the pointer to pass its drag threshold.
                dragging = Handler<IDragHandler>(pressed) ?? Handler<IBeginDragHandler>(pressed);
                if (dragging != null) Send<IBeginDragHandler>(dragging, h => h.OnBeginDrag(Data()));
            }
            if (dragging != null) Send<IDragHandler>(dragging, h => h.OnDrag(new PointerEventData { position = position, delta = delta }));
        }

        public static void Release(Vector2 position)
        {
            Move(position);
            Device.MouseDown = false;
            var target = pressed;
            pressed = null;
            if (target == null) return;
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(Data()));
            if (dragging != null) Send<IEndDragHandler>(dragging, h => h.OnEndDrag(Data()));
            else Send<IPointerClickHandler>(target, h => h.OnPointerClick(Data()));
            dragging = null;
        }

        /// <summary>Moves the pointer and sends enter and exit to the topmost graphic under it.</summary>
        public static void Move(Vector2 position)
        {
            last = position;
            Device.MousePosition = position;
            var over = Raycast(position);
            if (over == hovered) return;
            var previous = hovered;
            hovered = over;
            // Exit and enter each go to one handler, the first found up from the object, while the
            // engine sends them to every object between the old or new object and their common
            // parent.
            if (previous) Send<IPointerExitHandler>(previous, h => h.OnPointerExit(Data()));
            if (over) Send<IPointerEnterHandler>(over, h => h.OnPointerEnter(Data()));
        }

        static PointerEventData Data() => new PointerEventData { position = last };

        /// <summary>The last-drawn active graphic that contains the point (root canvases drawn by
        /// sortingOrder).</summary>
        public static GameObject Raycast(Vector2 position)
        {
            GameObject hit = null;
            void Walk(Transform t)
            {
                if (!t.gameObject.activeSelf) return;
                var g = t.gameObject.GetComponent<Graphic>();
                if (g != null && g.raycastTarget && t is RectTransform rt && rt.rect.Contains(rt.InverseTransformPoint(position))) hit = t.gameObject;
                foreach (Transform child in t) Walk(child);
            }
            var roots = Array.FindAll(Runtime.AllObjects(), go => go.transform.parent == null);
            foreach (var go in roots.OrderBy(go => go.GetComponent<Canvas>() is Canvas c ? c.sortingOrder : 0))
                Walk(go.transform);
            return hit;
        }

        static GameObject Handler<T>(GameObject start) where T : class
        {
            for (var t = start ? start.transform : null; t != null; t = t.parent)
                foreach (var c in t.gameObject.GetComponents<T>())
                    if (c is UnityEngine.Behaviour b && b.isActiveAndEnabled && (!(c is EventTrigger et) || et.Handles(TypeOf<T>()))) return t.gameObject;
            return null;
        }

        static EventTriggerType TypeOf<T>()
        {
            if (typeof(T) == typeof(IPointerDownHandler)) return EventTriggerType.PointerDown;
            if (typeof(T) == typeof(IPointerUpHandler)) return EventTriggerType.PointerUp;
            if (typeof(T) == typeof(IPointerClickHandler)) return EventTriggerType.PointerClick;
            if (typeof(T) == typeof(IPointerEnterHandler)) return EventTriggerType.PointerEnter;
            if (typeof(T) == typeof(IPointerExitHandler)) return EventTriggerType.PointerExit;
            if (typeof(T) == typeof(IBeginDragHandler)) return EventTriggerType.BeginDrag;
            if (typeof(T) == typeof(IDragHandler)) return EventTriggerType.Drag;
            return EventTriggerType.EndDrag;
        }

        static void Send<T>(GameObject start, Action<T> call) where T : class
        {
            var target = Handler<T>(start);
            if (target == null) return;
            foreach (var c in target.GetComponents<T>())
            {
                if (c is EventTrigger et && !et.Handles(TypeOf<T>())) continue;
                try { call(c); } catch (Exception e) { Runtime.Report(e); }
            }
        }
    }
}
