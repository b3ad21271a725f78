// Stand-in for Unity's ScrollRect (UnityEngine.UI): holds content/viewport and the normalized scroll position; in
// LateUpdate an inertial velocity moves the content and decays with decelerationRate, as in Unity. Drags from the
// event system start/stop that motion. No layout bounds are computed headless (the content moves unrestricted).
// Its settings are serialized fields, so game subclasses keep them when copied.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_NormalizedPosition;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public Scrollbar horizontalScrollbar { get => m_HorizontalScrollbar; set => m_HorizontalScrollbar = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                if (value.x == m_NormalizedPosition.x && value.y == m_NormalizedPosition.y) return;
                m_NormalizedPosition = value;
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(value.x);
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(value.y);
                m_OnValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => m_NormalizedPosition.x;
            set => normalizedPosition = new Vector2(value, m_NormalizedPosition.y);
        }

        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value);
        }

        public virtual void StopMovement() => m_Velocity = new Vector2(0f, 0f);

        protected virtual void LateUpdate()
        {
            if (m_Content == null || m_Dragging || !m_Inertia) return;
            float dt = Time.unscaledDeltaTime;
            if (dt <= 0f || (m_Velocity.x == 0f && m_Velocity.y == 0f)) return;
            float decay = (float)Math.Pow(m_DecelerationRate, dt);
            var v = m_Velocity;
            v.x = m_Horizontal ? v.x * decay : 0f;
            v.y = m_Vertical ? v.y * decay : 0f;
            if (Math.Abs(v.x) < 1f) v.x = 0f;
            if (Math.Abs(v.y) < 1f) v.y = 0f;
            m_Velocity = v;
            var p = m_Content.anchoredPosition;
            m_Content.anchoredPosition = new Vector2(p.x + v.x * dt, p.y + v.y * dt);
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || m_Content == null) return;
            var d = eventData.delta;
            var p = m_Content.anchoredPosition;
            m_Content.anchoredPosition = new Vector2(m_Horizontal ? p.x + d.x : p.x, m_Vertical ? p.y + d.y : p.y);
            float dt = Time.unscaledDeltaTime;
            if (dt > 0f) m_Velocity = new Vector2(m_Horizontal ? d.x / dt : 0f, m_Vertical ? d.y / dt : 0f);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }
    }
}
