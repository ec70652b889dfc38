// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): graphics keep their
// state, the EventSystem raycasts the pointer over them and sends down, drag, drop and click.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary> A call set up in the scene (target object and method name, an optional argument); copies with Instantiate. </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary> What the scene would hold: calls target.methodName(), or with the argument when the method takes one. </summary>
        public void AddPersistentListener(Object target, string methodName, string argument = null) =>
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

        protected void InvokePersistent(object eventArg)
        {
            foreach (var call in persistentCalls.ToList())
            {
                if (!call.target) continue;
                var m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(x => x.Name == call.methodName).OrderBy(x => x.GetParameters().Length).First();
                var ps = m.GetParameters();
                object arg = ps.Length == 0 ? null : call.argument == null ? eventArg
                    : ps[0].ParameterType == typeof(int) ? int.Parse(call.argument)
                    : ps[0].ParameterType == typeof(bool) ? bool.Parse(call.argument) : (object)call.argument;
                try { m.Invoke(call.target, ps.Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var l in listeners.ToList()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var l in listeners.ToList()) l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
        Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, delta, pressPosition;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    /// <summary> Something that takes pointer events of some types (EventTrigger takes all). </summary>
    internal interface IPointerHandler
    {
        bool Takes(EventTriggerType type);
        void Take(EventTriggerType type, PointerEventData data);
    }

    public class EventTrigger : MonoBehaviour, IPointerHandler
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        bool IPointerHandler.Takes(EventTriggerType type) => true;
        void IPointerHandler.Take(EventTriggerType type, PointerEventData data)
        {
            foreach (var e in triggers.Where(e => e.eventID == type).ToList()) e.callback.Invoke(data);
        }
    }

    /// <summary> Reads the pointer each frame, raycasts it over the graphics that take raycasts and sends the events
    /// to the nearest handler above the hit, as Unity's input module does. </summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current;
        /// <summary>
        /// Unity's pixelDragThreshold also starts at 10 but can be changed per EventSystem; this
        /// stub fixes it.
        /// </summary>
        const float dragThreshold = 10f;
        GameObject pressed, dragged;
        bool dragging;
        PointerEventData data;

        protected void OnEnable() { current = this; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // In this stub hits are ordered only by reverse scene order, and CanvasGroups are not
            // consulted. Unity's graphic raycaster sorts by canvas sorting order and draw depth,
            // and skips graphics under a CanvasGroup that does not block raycasts.
            foreach (var g in Engine.SceneObjects().Reverse())
            {
                var graphic = g.GetComponent<Graphic>();
                if (graphic != null && graphic.raycastTarget && graphic.isActiveAndEnabled && ((RectTransform)g.transform).worldRect.Contains(eventData.position))
                    raycastResults.Add(new RaycastResult { gameObject = g });
            }
        }

        GameObject Hit(Vector2 position)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        static GameObject Handler(GameObject from, EventTriggerType type)
        {
            for (var t = from?.transform; t != null; t = t.parent)
                if (t.gameObject.components.OfType<IPointerHandler>().Any(h => ((Behaviour)h).isActiveAndEnabled && h.Takes(type))) return t.gameObject;
            return null;
        }

        static void Send(GameObject target, EventTriggerType type, PointerEventData data)
        {
            if (target == null) return;
            foreach (var h in target.components.OfType<IPointerHandler>().ToList())
                if (((Behaviour)h).isActiveAndEnabled && h.Takes(type)) h.Take(type, data);
        }

        protected void Update()
        {
            Vector2 position = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                data = new PointerEventData(this) { position = position, pressPosition = position };
                var hit = Hit(position);
                pressed = Handler(hit, EventTriggerType.PointerClick);
                dragged = Handler(hit, EventTriggerType.BeginDrag);
                dragging = false;
                Send(Handler(hit, EventTriggerType.PointerDown), EventTriggerType.PointerDown, data);
            }
            else if (Input.GetMouseButton(0) && data != null)
            {
                data.delta = position - data.position;
                data.position = position;
                if (!dragging && dragged != null && (position - data.pressPosition).magnitude >= dragThreshold)
                {
                    dragging = true;
                    Send(dragged, EventTriggerType.BeginDrag, data);
                }
                if (dragging) Send(dragged, EventTriggerType.Drag, data);
            }
            else if (Input.GetMouseButtonUp(0) && data != null)
            {
                data.position = position;
                var hit = Hit(position);
                Send(Handler(hit, EventTriggerType.PointerUp), EventTriggerType.PointerUp, data);
                if (dragging)
                {
                    Send(dragged, EventTriggerType.EndDrag, data);
                    Send(Handler(hit, EventTriggerType.Drop), EventTriggerType.Drop, data);
                }
                else if (pressed != null && pressed == Handler(hit, EventTriggerType.PointerClick))
                    Send(pressed, EventTriggerType.PointerClick, data);
                data = null;
                dragging = false;
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class CanvasRenderer : Component { }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public class Font : Object { }

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;

        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public struct ColorBlock
    {
        public Color highlightedColor, pressedColor;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors;
    }

    public class Button : Selectable, IPointerHandler
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        bool IPointerHandler.Takes(EventTriggerType type) => type == EventTriggerType.PointerClick;

        /// <summary> A click calls onClick unless the button, or a CanvasGroup above it, is not interactable. </summary>
        void IPointerHandler.Take(EventTriggerType type, PointerEventData data)
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.interactable) return;
            if (interactable) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        /// <summary>
        /// In this stub this is a plain field: setting it neither clamps it to the options nor
        /// raises a change event, both of which Unity's value property does.
        /// </summary>
        public int value;
    }

    /// <summary> Drags move its content on the allowed axes; once let go the content glides on and slows down. The content
    /// stays within its bounds: from where the scene put it (its start) it scrolls over its size less the viewport's and no
    /// further, as Unity's clamped movement does for a content laid out from its start edge. </summary>
    public class ScrollRect : UIBehaviour, IPointerHandler
    {
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public Vector2 velocity;
        [NonSerialized] bool dragging;
        [NonSerialized] Vector2 start;

        protected void Awake()
        {
            if (content != null) start = content.anchoredPosition;
        }

        bool IPointerHandler.Takes(EventTriggerType type) => type == EventTriggerType.BeginDrag || type == EventTriggerType.Drag || type == EventTriggerType.EndDrag;
        void IPointerHandler.Take(EventTriggerType type, PointerEventData data)
        {
            dragging = type != EventTriggerType.EndDrag;
            if (type != EventTriggerType.Drag) return;
            var delta = new Vector2(horizontal ? data.delta.x : 0, vertical ? data.delta.y : 0);
            // This stub takes the velocity straight from the last drag step. Unity eases it each
            // frame toward the content's latest movement.
            velocity = delta / Mathf.Max(Time.deltaTime, 1e-4f);
            Move(delta);
        }

        protected void LateUpdate()
        {
            if (dragging || content == null) return;
            // 0.135 matches Unity's default decelerationRate, but this stub cannot change it, and
            // it has no switch to turn inertia off.
            velocity = velocity * (float)Math.Pow(0.135f, Time.deltaTime);
            if (velocity.magnitude < 1f) velocity = Vector2.zero;
            Move(velocity * Time.deltaTime);
        }

        /// <summary> Moves the content within its bounds; at a bound it stops. </summary>
        void Move(Vector2 delta)
        {
            Vector2 size = Vector3.Scale(content.sizeDelta, content.localScale), view = (viewport ?? (RectTransform)transform).sizeDelta;
            var to = content.anchoredPosition + delta;
            var bounded = new Vector2(Mathf.Clamp(to.x, start.x - Math.Max(0, size.x - view.x), start.x), Mathf.Clamp(to.y, start.y - Math.Max(0, size.y - view.y), start.y));
            if (bounded != to) velocity = Vector2.zero;
            content.anchoredPosition = bounded;
        }
    }

    public class GridLayoutGroup : Behaviour
    {
        /// <summary>
        /// In this stub this only holds the cell size and no children are arranged, while Unity's
        /// GridLayoutGroup places them in a grid.
        /// </summary>
        public Vector2 cellSize = new Vector2(100, 100);
    }

    public class LayoutElement : Behaviour { }
}
