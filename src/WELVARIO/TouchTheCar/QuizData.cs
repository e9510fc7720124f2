/*
 * Serializable quiz records: one question, its answer, a flag placing it last, and wrong options.
 */
using System.Collections.Generic;

namespace WELVARIO.TouchTheCar
{
    [System.Serializable]
    public class QuizData
    {
        public string question;
        public string answer;
        public bool answer_last;
        public List<string> wrong;
    }

    [System.Serializable]
    public class QuizPlay
    {
        public List<QuizData> data;
    }
}
