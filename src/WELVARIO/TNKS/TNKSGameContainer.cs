/*
 * Holds the poll's runtime data: SetData turns parsed JSON into a shuffled queue of Questions that
 * TNKSGame consumes from the front, and keeps the final texts indexed by answer position.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace WELVARIO.TNKS
{
    [CreateAssetMenu(fileName = "TNKSGameContainer", menuName = "Scriptable Objects/TNKSGameContainer")]
    public class TNKSGameContainer : ScriptableObject
    {
        private List<Question> _questions;
        private string[] _finals;

        /// <summary>
        /// Not serialized, so the queue exists only at runtime and stays null until SetData or
        /// OnAfterDeserialize assigns it.
        /// </summary>
        [NonSerialized] private List<Question> _runtimeQuestion;

        public List<Question> Questions
        {
            get => _runtimeQuestion;
            set => _runtimeQuestion = value;
        }

        public string[] Finals => _finals;

        /// <summary>
        /// Replaces any previous queue. ShuffleInPlace is called on json.data itself before
        /// conversion, and Questions follows the order that results.
        /// </summary>
        public void SetData(QuestionContainerJson json)
        {
            Questions = new List<Question>();
            json.data.ShuffleInPlace();
            foreach (var e in json.data)
            {
                Questions.Add(ConvertFrom(e));
            }

            _finals = json.final;
        }

        /// <summary>
        /// Each answer string becomes an AnswerInfo in the same order, so positions stay aligned
        /// with the A–D slots and tallies.
        /// </summary>
        public Question ConvertFrom(QuestionJson json)
        {
            return new Question
            {
                answer = json.a.Select(t => new AnswerInfo
                {
                    answer = t
                }).ToArray(),
                question = json.q
            };
        }

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// The runtime list is a separate copy, so removals during play leave _questions unchanged.
        /// </summary>
        public void OnAfterDeserialize()
        {
            _runtimeQuestion = new List<Question>(_questions);
        }
    }
}
