/*
 * Quiz data read from JSON: question text q, answer texts a and right answer r, which
 * TNDSContainer turns into Questions whose correct answer equals r.
 */
using System;
using System.Collections.Generic;
using WELVARIO.TNDS;

namespace WELVARIO.DiemDo
{
    [Serializable]
    public class Question
    {
        public string question;
        public AnswerInfo[] answer;
    }

    [Serializable]
    public class QuestionContainerJson
    {
        public List<QuestionJson> data;
    }

    [Serializable]
    public class QuestionJson
    {
        public string q;
        public string[] a;
        public string r;
    }
}
