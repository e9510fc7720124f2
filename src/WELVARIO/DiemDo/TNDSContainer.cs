using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WELVARIO.TNDS;

namespace WELVARIO.DiemDo
{
    [CreateAssetMenu(fileName = "TNDSContainer", menuName = "Scriptable Objects/TNDSContainer")]
    public class TNDSContainer : ScriptableObject
    {
        [System.NonSerialized] List<Question> _runtimeQuestion;
        public List<Question> Questions { get => _runtimeQuestion; set => _runtimeQuestion = value; }

        /// <summary>
        /// Shuffles the questions (the passed list itself) and the answers of each; an answer is
        /// correct when it equals r exactly.
        /// </summary>
        public void SetData(QuestionContainerJson json)
        {
            json.data.ShuffleInPlace();
            Questions = json.data.Select(x => new Question()
            {
                question = x.q,
                answer = x.a.Select(a => new AnswerInfo() { answer = a, isCorrect = a == x.r }).Shuffle().ToArray()
            }).ToList();
        }
    }
}
