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

        public virtual Color color
        {
            get { return color_; }
            set { color_ = value; }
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

        public virtual string text
        {
            get { return text_; }
            set { text_ = value ?? ""; }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite sprite_;

        public Sprite sprite
        {
            get { return sprite_; }
            set { sprite_ = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool interactable_ = true;

        public bool interactable
        {
            get { return interactable_; }
            set { interactable_ = value; }
        }

        // The Image on the same GameObject (no target graphic is set here).
        public Image image
        {
            get
            {
                return gameObject_ != null ? gameObject_.GetComponent<Image>() : null;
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
        [SerializeField] string text_ = "";

        public string text
        {
            get { return text_; }
            set { text_ = value ?? ""; }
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
                // Any integer is stored, with no clamping and no option list, and onValueChanged
                // fires only when it differs from the current value; Unity's Dropdown clamps the
                // value to its option indices.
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
        }
    }

    /// <summary>
    /// Has no members in this stub; Unity's ScrollRect carries content, scrolling and normalized
    /// position properties.
    /// </summary>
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

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    // Engine-side: the start sends pointer events to every handler component of a GameObject.
    public static class ExecuteEvents
    {
        public static bool PointerDown(GameObject go, Vector2 screenPos)
        {
            return Send<IPointerDownHandler>(go, (h, d) => h.OnPointerDown(d));
        }

        static bool Send<T>(GameObject go, Action<T, PointerEventData> call)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            PointerEventData data = new PointerEventData();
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
