/*
 * One answer slot of a four-option poll: SetData fills its text, A–D bullet and callback,
 * ExcuteFirst reports the pick and shows the chosen marker, and ShowAnswer hides that marker while
 * fading the text in or out.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Unity.VisualScripting;
using UnityEngine.UI;

namespace WELVARIO.TNKS
{
    [Serializable]
    public class AnswerInfo
    {
        public string answer;
    }

    public class AnswerItem : MonoBehaviour
    {
        public TextMeshProUGUI answerLabel;
        public Text bulletLabel;
        public GameObject chooseObject;
        private int _index;
        private AnswerInfo _data;
        public int Index => _index;
        public AnswerInfo Data => _data;

        private Action<AnswerInfo> _onChoose;

        /// <summary>
        /// When bulletLabel is assigned, index must be 0–3, since the letter comes from a
        /// four-entry array.
        /// </summary>
        public void SetData(int index, AnswerInfo answerInfo, Action<AnswerInfo> onChoose)
        {
            _index = index;
            _data = answerInfo;
            _onChoose = onChoose;


            answerLabel.text = answerInfo.answer;
            if (bulletLabel)
            {
                bulletLabel.text = (new String[]
                {
                    "A"
                    , "B"
                    , "C"
                    , "D"
                })[_index];
            }
        }

        public void ExcuteFirst()
        {
            // A slot with null or empty text cannot be chosen: no callback fires and no marker
            // appears.
            if (StringUtil.IsNullOrEmpty(answerLabel.text))
                return;

            _onChoose?.Invoke(_data);
            chooseObject.SetActive(true);
        }

        /// <summary>
        /// The marker is hidden in both modes. Immediate mode sets alpha to 1 or 0 at once;
        /// otherwise DOFade reaches it over 0.5 s.
        /// </summary>
        public void ShowAnswer(bool active, bool imediately)
        {
            chooseObject.SetActive(false);
            if (imediately)
            {
                var color = answerLabel.color;
                color.a = active ? 1 : 0;
                answerLabel.color = color;
                return;
            }

            answerLabel.DOFade(active ? 1 : 0, 0.5f);
        }
    }
}
