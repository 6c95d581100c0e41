// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// UI: Canvas, Graphic/Text/Image, Selectable/Button/InputField/Dropdown, ScrollRect, and the pointer events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        [SerializeField] Camera worldCamera_;

        public Camera worldCamera
        {
            get { return worldCamera_; }
            set { worldCamera_ = value; }
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color color_ = Color.white;
        [SerializeField] bool raycastTarget_ = true;

        public virtual Color color
        {
            get { return color_; }
            set { color_ = value; }
        }

        public bool raycastTarget
        {
            get { return raycastTarget_; }
            set { raycastTarget_ = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string text_ = "";
        [SerializeField] int fontSize_ = 14;

        public virtual string text
        {
            get { return text_; }
            set { text_ = value ?? ""; }
        }

        public int fontSize
        {
            get { return fontSize_; }
            set { fontSize_ = value; }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite sprite_;
        [SerializeField] float fillAmount_ = 1f;
        [SerializeField] bool preserveAspect_;

        public Sprite sprite
        {
            get { return sprite_; }
            set { sprite_ = value; }
        }

        public float fillAmount
        {
            get { return fillAmount_; }
            set { fillAmount_ = Mathf.Clamp01(value); }
        }

        public bool preserveAspect
        {
            get { return preserveAspect_; }
            set { preserveAspect_ = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool interactable_ = true;
        [SerializeField] Graphic targetGraphic_;

        public bool interactable
        {
            get { return interactable_; }
            set { interactable_ = value; }
        }

        public Graphic targetGraphic
        {
            get { return targetGraphic_; }
            set { targetGraphic_ = value; }
        }

        // The target graphic as an Image, else the Image on the same GameObject.
        public Image image
        {
            get
            {
                Image img = targetGraphic_ as Image;
                if (img != null)
                {
                    return img;
                }
                return gameObject_ != null ? gameObject_.GetComponent<Image>() : null;
            }
            set
            {
                targetGraphic_ = value;
            }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent onClick_ = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return onClick_; }
            set { onClick_ = value; }
        }

        // Engine-side: a player's click; does nothing unless interactable, active and enabled.
        public void Click()
        {
            if (!interactable || !isActiveAndEnabled)
            {
                return;
            }
            try
            {
                onClick_.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] string text_ = "";
        SubmitEvent onEndEdit_ = new SubmitEvent();
        OnChangeEvent onValueChanged_ = new OnChangeEvent();

        public string text
        {
            get { return text_; }
            set
            {
                value = value ?? "";
                if (value == text_)
                {
                    return;
                }
                text_ = value;
                onValueChanged_.Invoke(text_);
            }
        }

        public SubmitEvent onEndEdit
        {
            get { return onEndEdit_; }
            set { onEndEdit_ = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return onValueChanged_; }
            set { onValueChanged_ = value; }
        }
    }

    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] int value_;
        DropdownEvent onValueChanged_ = new DropdownEvent();

        public int value
        {
            get { return value_; }
            set
            {
                if (value == value_)
                {
                    return;
                }
                value_ = value;
                onValueChanged_.Invoke(value_);
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return onValueChanged_; }
            set { onValueChanged_ = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public abstract class AbstractEventData
    {
        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }

        public void Reset()
        {
            used = false;
        }
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem eventSystem_;

        public BaseEventData(EventSystem eventSystem)
        {
            eventSystem_ = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData() : base(null)
        {
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public int pointerId { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem current_;

        public static EventSystem current
        {
            get
            {
                if (current_ == null)
                {
                    current_ = Object.FindObjectOfType<EventSystem>();
                }
                return current_;
            }
            set
            {
                current_ = value;
            }
        }
    }

    // Engine-side: the start sends pointer events to every handler component of a GameObject.
    public static class ExecuteEvents
    {
        public static bool PointerDown(GameObject go, Vector2 screenPos)
        {
            return Send<IPointerDownHandler>(go, screenPos, Vector2.zero, (h, d) => h.OnPointerDown(d));
        }

        public static bool PointerUp(GameObject go, Vector2 screenPos)
        {
            return Send<IPointerUpHandler>(go, screenPos, Vector2.zero, (h, d) => h.OnPointerUp(d));
        }

        public static bool PointerClick(GameObject go, Vector2 screenPos)
        {
            return Send<IPointerClickHandler>(go, screenPos, Vector2.zero, (h, d) => h.OnPointerClick(d));
        }

        public static bool BeginDrag(GameObject go, Vector2 screenPos)
        {
            return Send<IBeginDragHandler>(go, screenPos, Vector2.zero, (h, d) => h.OnBeginDrag(d));
        }

        public static bool Drag(GameObject go, Vector2 screenPos, Vector2 delta)
        {
            return Send<IDragHandler>(go, screenPos, delta, (h, d) => h.OnDrag(d));
        }

        public static bool EndDrag(GameObject go, Vector2 screenPos)
        {
            return Send<IEndDragHandler>(go, screenPos, Vector2.zero, (h, d) => h.OnEndDrag(d));
        }

        static bool Send<T>(GameObject go, Vector2 screenPos, Vector2 delta, Action<T, PointerEventData> call)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = screenPos;
            data.pressPosition = screenPos;
            data.delta = delta;
            bool handled = false;
            foreach (T handler in go.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled)
                {
                    continue;
                }
                handled = true;
                try
                {
                    call(handler, data);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            return handled;
        }
    }
}
