/*
 * Fills the answer items from an array and staggers their entrance. Each of the first four
 * containers fades in and slides to local x 0, with the fourth appearing first and the first
 * appearing last.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace WELVARIO.FindPicture
{
    public class BoxAnswer : MonoBehaviour
    {
        public AnimationCurve curve;
        public GameObject blocker;
        public List<AnswerItem> items;

        /// <summary>
        /// answerInfos must not be longer than items. Items past answerInfos.Length are left as
        /// they were.
        /// </summary>
        public void SetData(AnswerInfo[] answerInfos, System.Action<AnswerInfo> OnChoose)
        {
            for (int i = 0; i < answerInfos.Length; i++)
            {
                items[i].SetData(answerInfos[i], i, OnChoose);
                items[i].gameObject.SetActive(true);

                if (items[i].container)
                {
                    // n sets the delay: item 0 waits 0.3 s and item 3 starts at once. Items from
                    // index 4 get a negative n, skip the animation and keep their current alpha.
                    var n = 3 - i;
                    if (n >= 0)
                    {
                        items[i].container.GetComponent<CanvasGroup>().alpha = 0;
                        var sPosX = 0;
                        var sequence = DOTween.Sequence();
                        sequence.AppendInterval(0.1f * n);
                        sequence.Append(items[i].container.GetComponent<CanvasGroup>().DOFade(1, 0.5f).From(0));
                        // The slide runs for the same half second as the fade and is shaped by
                        // curve.
                        sequence.Join(items[i].container.transform.DOLocalMoveX(sPosX, 0.5f).SetEase(curve));
                    }
                }
            }
        }

        public List<AnswerItem> GetItemsActive()
        {
            return items.FindAll(x => x.gameObject.activeSelf);
        }
    }
}
