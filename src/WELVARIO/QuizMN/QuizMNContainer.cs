/*
 * Asset that turns loaded question JSON into a shuffled runtime question list. Each question's
 * answers are also shuffled and marked correct by string match.
 */
using System.Collections.Generic;
using UnityEngine;
using WELVARIO.QuizKS;

namespace WELVARIO.QuizMN
{
    [CreateAssetMenu(fileName = "QuizMNContainer", menuName = "Scriptable Objects/QuizMNContainer")]
    public class QuizMNContainer : ScriptableObject
    {
        private List<Question> _questions;
        /// <summary>
        /// This field is not serialized, so Questions is null until SetData or OnAfterDeserialize
        /// assigns it.
        /// </summary>
        [System.NonSerialized] List<Question> _runtimeQuestion;
        public List<Question> Questions { get => _runtimeQuestion; set => _runtimeQuestion = value; }

        public void SetData(QuestionContainerJson json)
        {
            Questions = new List<Question>();
            // Shuffles the caller's own list, so json.data keeps the new order afterwards.
            json.data.ShuffleInPlace();
            for (int i = 0; i < json.data.Count; i++)
            {
                Questions.Add(ConvertFrom(json.data[i]));
            }
        }

        public Question ConvertFrom(QuestionJson json)
        {
            List<AnswerInfo> list = new();
            for (int i = 0; i < json.a.Length; i++)
            {
                // This is an exact string match. With a = ["cat","dog"] and r = "dog", only the
                // second answer is correct; if nothing matches, no answer is correct.
                list.Add(new AnswerInfo() { answer = json.a[i], isCorrect = json.a[i] == json.r });
            }

            list.ShuffleInPlace();

            return new Question()
            {
                answer = list.ToArray(),
                question = json.q,
                questionAudio = json.audio
            };
        }

        public void OnBeforeSerialize()
        {

        }

        public void OnAfterDeserialize()
        {
            _runtimeQuestion = new List<Question>(_questions);
        }
    }
}
