/*
 * Runtime question built from QuestionJson: the prompt text and its answers in display order.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TNKS
{
    [Serializable]
    public class Question
    {
        public string question;
        public AnswerInfo[] answer;
    }
}
