// Stand-in for the EasyLayout package (EasyLayoutNS): a layout group; nothing is laid out, so it
// only keeps its settings.
using UnityEngine;
using UnityEngine.UI;

namespace EasyLayoutNS
{
    public enum Anchors { UpperLeft, UpperRight, LowerLeft, LowerRight }

    public class EasyLayout : LayoutGroup
    {
        [SerializeField] Anchors m_GroupPosition;
        public Anchors GroupPosition { get => m_GroupPosition; set => m_GroupPosition = value; }
        public void NeedUpdateLayout() { }
        public void UpdateLayout() { }
    }
}
