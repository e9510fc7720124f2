/*
 * Serializable pair of an answer's text and whether it is the correct one.
 */
using System;

namespace WELVARIO.QuizKS
{
    [Serializable]
    public class AnswerInfo
    {
        public string answer;
        public bool isCorrect;
    }
}
