/*
 * Fills the answer row. Each AnswerInfo goes to the item at the same position, which is reset to
 * full scale and faded and slid in from the left, staggered by index.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using WELVARIO.QuizKS;

namespace WELVARIO.QuizMN
{
    public class BoxAnswer : MonoBehaviour
    {
        public GameObject blocker;
        public List<AnswerItem> items;

        public void SetData(AnswerInfo[] answerInfos, System.Action<AnswerInfo> OnChoose)
        {
            // items must hold at least as many entries as answerInfos, or indexing fails.
            for (int i = 0; i < answerInfos.Length; i++)
            {
                var answerItem = items[i];
                answerItem.SetData(i, answerInfos[i], OnChoose);

                answerItem.gameObject.SetActive(true);
                answerItem.transform.localScale = Vector3.one;
                var group = answerItem.GetComponent<CanvasGroup>();
                group.alpha = 0;
                var move = answerItem.transform.Find("Move");
                var pos = move.localPosition;
                move.localPosition = pos + new Vector3(-250f, 0, 0);
                // The delay grows by 0.2 s per index, so index 2 starts 0.4 s after index 0.
                move.DOLocalMove(pos, 0.5f).SetEase(Ease.OutExpo)
                    .SetDelay(answerItem.Index * 0.2f);
                DOTween.To(() => group.alpha, (x) => group.alpha = x, 1f, 0.5f)
                    .SetDelay(answerItem.Index * 0.2f);
            }
        }
    }
}
