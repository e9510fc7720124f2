// Stand-in for UnityEngine.EventSystems: UIBehaviour (the base of every UI component), the
// EventSystem with its current selection, and the raycast types. No input is processed: the host
// selects through Selectable.Select and says what the pointer is over with GraphicRaycaster.Hovered.
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityStandIn;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> _enabled = new List<EventSystem>();
        static EventSystem() { Engine.ResetHooks += _enabled.Clear; }

        /// <summary>The EventSystem most recently enabled (null when none is).</summary>
        public static EventSystem current => _enabled.Count > 0 ? _enabled[_enabled.Count - 1] : null;

        [NonSerialized] GameObject m_CurrentSelected;
        public GameObject currentSelectedGameObject => m_CurrentSelected;

        /// <summary>Changes the selection; the newly selected Selectables hear of it (TMP_InputField raises onSelect).</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == m_CurrentSelected) return;
            m_CurrentSelected = selected;
            if (selected == null) return;
            foreach (var s in selected.GetComponents<Selectable>())
                if (s) s.OnSelected();
        }

        protected virtual void OnEnable() { _enabled.Remove(this); _enabled.Add(this); }
        protected virtual void OnDisable() => _enabled.Remove(this);
    }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
