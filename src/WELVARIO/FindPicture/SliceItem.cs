using UnityEngine;
using UnityEngine.UI;

namespace WELVARIO.FindPicture
{
    /// <summary>
    /// One question of the part and the piece of the picture that it opens. BoxSlice matches it
    /// by reference.
    /// </summary>
    [System.Serializable]
    public class SliceInfo
    {
        public string q;
        public string[] a;
        /// <summary>
        /// The right answer's text; it must equal an entry of a exactly.
        /// </summary>
        public string r;
    }

    /// <summary>
    /// A tile over one piece of the picture. The tile is its button, and opening hides it.
    /// </summary>
    public class SliceItem : MonoBehaviour
    {
        public Button button;
        private SliceInfo _data;
        private System.Action<SliceInfo> _onChoose;

        public SliceInfo Data => _data;
        public bool Opened { get; private set; }

        public void SetData(SliceInfo sliceInfo, System.Action<SliceInfo> onChoose)
        {
            _data = sliceInfo;
            _onChoose = onChoose;
            Opened = false;
            button.gameObject.SetActive(true);
        }

        public void OnClick()
        {
            _onChoose?.Invoke(_data);
        }

        public void Enable()
        {
            button.interactable = true;
        }

        public void Disable()
        {
            button.interactable = false;
        }

        public void Open()
        {
            Opened = true;
            button.gameObject.SetActive(false);
        }
    }
}
