// Stand-in for the UI Gradient package (JoshH.UI): a mesh effect that tints a graphic with a
// gradient; nothing is drawn, so it only keeps its gradient.
using UnityEngine;
using UnityEngine.UI;

namespace JoshH.UI
{
    public class UIGradient : BaseMeshEffect
    {
        [SerializeField] Gradient m_LinearGradient = new Gradient();
        public Gradient LinearGradient { get => m_LinearGradient; set => m_LinearGradient = value; }
    }
}
