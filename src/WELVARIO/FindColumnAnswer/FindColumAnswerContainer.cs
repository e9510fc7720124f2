using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WELVARIO.FindColumnAnswer
{
    [CreateAssetMenu(fileName = "FindColumAnswerContainer", menuName = "Scriptable Objects/FindColumAnswerContainer")]
    public class FindColumAnswerContainer : ScriptableObject
    {
        [NonSerialized] public QuestionRow mainQuestion;
        [NonSerialized] public List<QuestionRow> subQuestion;

        /// <summary>
        /// The entry without a keywordPosition is the main question, of which only the text is
        /// shown; every other entry is a row, in file order.
        /// </summary>
        public void SetData(QuestionContainerJson json)
        {
            mainQuestion = null;
            subQuestion = new List<QuestionRow>();
            foreach (var e in json.data)
            {
                if (string.IsNullOrEmpty(e.keywordPosition))
                {
                    mainQuestion = new QuestionRow { question = e.q };
                    continue;
                }

                // keywordPosition counts the letters of the answer from 1, spaces left out.
                var indexMainChar = int.Parse(e.keywordPosition) - 1;
                subQuestion.Add(new QuestionRow
                {
                    question = e.q,
                    answers = e.a.Select(x => new AnswerInfo { answer = x, isCorrect = x == e.r, indexMainChar = indexMainChar }).ToArray()
                });
            }
        }
    }
}
