/*
 * Hands an array of answers to the answer slots by position, all sharing one choose callback;
 * TNKSGame toggles blocker to stop further picks.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TNKS
{
    public class BoxAnswer : MonoBehaviour
    {
        public List<AnswerItem> items;
        public GameObject blocker;


        public void SetData(AnswerInfo[] answerInfos, Action<AnswerInfo> onChoose)
        {
            // items needs at least as many entries as answerInfos, and any extra items keep their
            // previous data.
            for (int i = 0; i < answerInfos.Length; i++)
            {
                items[i].SetData(i, answerInfos[i], onChoose);
            }
        }
    }
}
