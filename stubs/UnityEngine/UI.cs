// Stand-in for the Unity engine: UnityEvent, event-system interfaces, UI components as plain holders.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<Delegate> calls = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    // Made on first use when the scene has none. The pointer is never over the UI.
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
            set => s_Current = value;
        }
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
        protected override void OnEnable() { base.OnEnable(); s_Current = this; }
        protected override void OnDisable() { if (s_Current == this) s_Current = null; base.OnDisable(); }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize = 14;
        /// <summary>
        /// A rough guess of half the font size per character and one font size per line, unlike
        /// Unity, which measures the laid-out glyphs.
        /// </summary>
        public float preferredWidth => text.Length * fontSize * 0.5f;
        public float preferredHeight => fontSize * text.Split('\n').Length;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public override void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Selectable : UIBehaviour { }

    public class Slider : Selectable
    {
        /// <summary>
        /// A plain property here, unlike Unity's Slider, which clamps the value to its range and
        /// raises onValueChanged.
        /// </summary>
        public float value { get; set; }
    }

    public class InputField : Selectable
    {
        public Text textComponent;
        public Graphic placeholder;
        [SerializeField] string m_Text = "";
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight = -1;
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public Constraint constraint;
        public int constraintCount = 2;
    }

    // A LayoutElement's preferred height first, then a Text's, else 0.
    public static class LayoutUtility
    {
        public static float GetPreferredHeight(RectTransform rect)
        {
            foreach (var e in rect.GetComponents<LayoutElement>())
                if (e.enabled && e.preferredHeight >= 0) return e.preferredHeight;
            var t = rect.GetComponent<Text>();
            return t != null ? t.preferredHeight : 0f;
        }
    }
}
