// Stand-in for UnityEngine.Rendering (the scriptable render pipeline hooks). Nothing is rendered
// here, so beginCameraRendering is never raised; subscribing and unsubscribing just work.
using System;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }
}
