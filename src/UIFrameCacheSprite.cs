/*
 * Swaps the sibling Image's sprite between preloaded frames. Only SetFrameIndex changes the
 * picture; setting CurrentIndex alone does not.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFrameCacheSprite : MonoBehaviour
{
    public Sprite[] frames;
    int currentIndex = 1;

    public int CurrentIndex { get { return currentIndex; } set { currentIndex = value;  } }

    public void SetFrameIndex(int index) {
        CurrentIndex = index;
        GetComponent<Image>().sprite = frames[index];
    }
}
