// Stand-in for the Procedural UI Image package: an Image with rounded corners; nothing is drawn,
// so it is a plain Image.
namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image { }
}
