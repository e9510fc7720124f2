using System.Collections.Generic;
using UnityEngine;
using WELVARIO.TNDS;

namespace WELVARIO.DiemDo
{
    public class BoxAnswer : MonoBehaviour
    {
        public GameObject blocker;
        public List<AnswerItem> items;

        /// <summary>
        /// Expects items to hold at least as many entries as answerInfos.
        /// </summary>
        public void SetData(AnswerInfo[] answerInfos, System.Action<AnswerInfo> OnChoose)
        {
            for (int i = 0; i < answerInfos.Length; i++)
            {
                items[i].SetData(i, answerInfos[i], OnChoose);
                items[i].gameObject.SetActive(true);
            }
        }
    }
}
