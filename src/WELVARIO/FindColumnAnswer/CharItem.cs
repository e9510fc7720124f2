using System;
using UnityEngine.UI;

namespace WELVARIO.FindColumnAnswer
{
    /// <summary>
    /// One letter of a row; state follows the row, and mainChar marks the keyword column.
    /// </summary>
    [Serializable]
    public class CharInfo
    {
        public string value;
        public bool mainChar;
        public RowState state;
    }

    /// <summary>
    /// A letter cell: its background takes one frame per RowState, then one per RowState for a
    /// keyword letter; the letter shows once the row is solved, or alone when the keyword is
    /// revealed.
    /// </summary>
    public class CharItem : BaseItem<CharInfo>
    {
        public UIFrameCacheSprite imageCellBackground;
        public Text valueLabel;
        private Action<CharInfo> _onClick;

        public void SetData(int index, CharInfo data, Action<CharInfo> onClick)
        {
            Index = index;
            Data = data;
            _onClick = onClick;
            UpdateState();
        }

        public void UpdateState()
        {
            imageCellBackground.SetFrameIndex((int)Data.state + (Data.mainChar ? 4 : 0));
            valueLabel.text = Data.state == RowState.RESULT_COMPLETE ? Data.value : "";
        }

        public void OpenMain()
        {
            valueLabel.text = Data.value;
        }

        public override void ExecuteFirst()
        {
            _onClick?.Invoke(Data);
        }
    }
}
