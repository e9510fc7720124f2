using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace WELVARIO.Fortune
{
    [Serializable]
    public class CharAnswerInfo
    {
        public string strValue;
        public bool open;
    }

    /// <summary>
    /// One cell of the answer board: blank until its letter is opened.
    /// </summary>
    public class ItemCharAnswer : BaseAnswerItem<CharAnswerInfo>
    {
        public Text charText;
        public Image bg;
        public Color effectColor = Color.green;

        public override void SetData(CharAnswerInfo data)
        {
            base.SetData(data);
            charText.text = data.open ? data.strValue.ToUpper() : "";
        }

        /// <summary>
        /// Opens the cell when its letter is ch, given in upper case. A cell already open gives
        /// false, so each letter is counted once.
        /// </summary>
        public bool ValidateCharValue(string ch)
        {
            if (Data.open || Data.strValue.ToUpper() != ch)
            {
                return false;
            }
            Data.open = true;
            SetData(Data);
            return true;
        }

        public void EffectColor()
        {
            bg.DOColor(effectColor, 0.25f).SetLoops(4, LoopType.Yoyo);
        }
    }
}
