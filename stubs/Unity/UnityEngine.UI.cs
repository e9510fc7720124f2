// Stand-in for UnityEngine.UI (uGUI): graphics, selectables and their events. Button clicks,
// Slider/Toggle/InputField values with their onValueChanged events, selection and navigation work;
// layout, masking, raycasts and rendering are plain state (nothing is laid out or drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityStandIn;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public float alphaHitTestMinimumThreshold { get => m_AlphaHitTestMinimumThreshold; set => m_AlphaHitTestMinimumThreshold = value; }
        public float preferredWidth => m_Sprite == null ? 0f : m_Sprite.rect.width;
        public float preferredHeight => m_Sprite == null ? 0f : m_Sprite.rect.height;

        public void SetNativeSize()
        {
            if (m_Sprite != null) rectTransform.sizeDelta = new Vector2(preferredWidth, preferredHeight);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>The active, enabled Selectables of the scene, in hierarchy order.</summary>
        public static Selectable[] allSelectablesArray =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<Selectable>()).Where(s => s.enabled).ToArray();
        public static int allSelectableCount => allSelectablesArray.Length;

        // Explicit navigation when set; otherwise, with no layout to go by, the next (or previous)
        // interactable Selectable in hierarchy order stands in for the one below (or above).
        public Selectable FindSelectableOnUp() => selectOnUp != null ? selectOnUp : Neighbour(-1);
        public Selectable FindSelectableOnDown() => selectOnDown != null ? selectOnDown : Neighbour(+1);
        /// <summary>
        /// Left and right give null unless set explicitly; Unity's automatic navigation finds the
        /// nearest Selectable on screen in that direction.
        /// </summary>
        public Selectable FindSelectableOnLeft() => selectOnLeft != null ? selectOnLeft : null;
        public Selectable FindSelectableOnRight() => selectOnRight != null ? selectOnRight : null;

        Selectable Neighbour(int step)
        {
            var all = allSelectablesArray;
            var i = Array.IndexOf(all, this);
            if (i < 0) return null;
            for (i += step; i >= 0 && i < all.Length; i += step)
                if (all[i].interactable) return all[i];
            return null;
        }

        /// <summary>Makes this the current EventSystem's selected object (nothing happens without an EventSystem).</summary>
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject);
        }

        /// <summary>Called by EventSystem.SetSelectedGameObject when this becomes selected.</summary>
        internal virtual void OnSelected() { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MaxValue = 1f, m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float v)
        {
            // The lower bound is always 0; Unity clamps to minValue..maxValue and rounds when
            // wholeNumbers is on.
            v = Math.Max(0f, Math.Min(v, m_MaxValue));
            if (v == m_Value) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    public class Outline : Shadow { }

    public class Mask : UIBehaviour { }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        public RectTransform content { get => m_Content; set => m_Content = value; }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] AspectMode m_AspectMode;
        [SerializeField] float m_AspectRatio = 1f;
        public AspectMode aspectMode { get => m_AspectMode; set => m_AspectMode = value; }
        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing is laid out in the stand-in.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Host side: the object the pointer is over (null: over nothing). There is no layout, so a
        /// raycast finds this object, when it is active and under this raycaster, then each of its
        /// ancestors up to the raycaster that carries an enabled Graphic, topmost first.
        /// </summary>
        public static GameObject Hovered;
        static GraphicRaycaster() { Engine.ResetHooks += () => Hovered = null; }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hovered = Hovered;
            if (hovered == null || !hovered.activeInHierarchy || !hovered.transform.IsChildOf(transform)) return;
            resultAppendList.Add(new RaycastResult { gameObject = hovered });
            for (var t = hovered.transform.parent; t != null && t.IsChildOf(transform); t = t.parent)
                if (t.GetComponents<Graphic>().Any(g => g.enabled))
                    resultAppendList.Add(new RaycastResult { gameObject = t.gameObject });
        }
    }
}
