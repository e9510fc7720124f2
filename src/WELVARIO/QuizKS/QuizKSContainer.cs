using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WELVARIO.QuizKS
{
    [CreateAssetMenu(fileName = "QuizKSContainer", menuName = "Scriptable Objects/QuizKSContainer")]
    public class QuizKSContainer : ScriptableObject
    {
        [System.NonSerialized] List<Question> _runtimeQuestion;
        public List<Question> Questions { get => _runtimeQuestion; set => _runtimeQuestion = value; }

        /// <summary>
        /// The questions and each question's answers come out shuffled; an answer is right when it
        /// equals r exactly.
        /// </summary>
        public void SetData(QuestionContainerJson json)
        {
            Questions = json.data.Shuffle().Select(x => new Question()
            {
                question = x.q,
                answer = x.a.Shuffle().Select(a => new AnswerInfo() { answer = a, isCorrect = a == x.r }).ToArray()
            }).ToList();
        }
    }
}
