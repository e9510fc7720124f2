// Stand-in for the namespaces that the code only names in a `using` and never uses: the Audio,
// Playables and Serialization modules of UnityEngine, Addressables' ResourceLocations, Gpm.WebView
// (GPM WebView) and Michsky.MUIP (Modern UI Pack). A namespace exists only while it holds a type,
// so each has one empty marker.
namespace UnityEngine.Audio { public static class StandInMarker { } }
namespace UnityEngine.Playables { public static class StandInMarker { } }
namespace UnityEngine.Serialization { public static class StandInMarker { } }
namespace UnityEngine.ResourceManagement.ResourceLocations { public static class StandInMarker { } }
namespace Gpm.WebView { public static class StandInMarker { } }
namespace Michsky.MUIP { public static class StandInMarker { } }
