/*
 * Shows the answers of a question on the prepared AnswerItem slots. Each slot slides in from 250
 * units to the left while fading in, and each one starts 0.2 s after the one before it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace WELVARIO.QuizKS
{
    public class BoxAnswer : MonoBehaviour
    {
        public List<AnswerItem> items;
        public GameObject blocker;

        public void SetData(AnswerInfo[] answerInfos, Action<AnswerInfo> OnChoose)
        {
            // Slots are matched to answers by position, so there must be at least as many items as
            // answers. Answer 2, for example, begins moving at 0.4 s.
            for (var i = 0; i < answerInfos.Length; i++)
            {
                var item = items[i];
                item.SetData(i, answerInfos[i], OnChoose);
                var group = item.GetComponent<CanvasGroup>();
                group.alpha = 0;
                var move = item.transform.Find("Move");
                move.localPosition = new Vector3(-250, 0, 0);
                move.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.OutExpo).SetDelay(item.Index * 0.2f);
                DOTween.To(() => group.alpha, (x) => group.alpha = x, 1f, 0.5f).SetDelay(item.Index * 0.2f);
            }
        }
    }
}
