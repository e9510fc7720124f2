/*
 * Serializable quiz records: each entry pairs a question and its answer with wrong options and a
 * flag that puts the answer last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WELVARIO.TouchTheChild
{
    [Serializable]
    public class QuizData
    {
        public string question;
        public string answer;
        public bool answer_last;
        public List<string> wrong;
    }

    [Serializable]
    public class QuizPlay
    {
        public List<QuizData> data;
    }
}
