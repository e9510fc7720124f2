/*
 * Sets the sibling Image's alpha hit-test threshold at start, so clicks on pixels more transparent
 * than the threshold pass through.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlphaButton : MonoBehaviour
{
    public float AlphaThreshold = 0.1f;

    void Start()
    {
        ApplyAlpha();
    }

    public void ApplyAlpha()
    {
        var image = GetComponent<Image>();
        if (image)
        {
            image.alphaHitTestMinimumThreshold = AlphaThreshold;
        }
    }
}
