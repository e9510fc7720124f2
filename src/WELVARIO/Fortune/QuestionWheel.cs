/*
 * Serializable shapes for Unity's JsonUtility: a container with a type string and a list of
 * short-keyed question and answer entries, plus the question and answer pair the game shows.
 */
using System;
using System.Collections.Generic;

namespace WELVARIO.Fortune
{
    [Serializable]
    public class QuestionWheel
    {
        public string question;
        public string answer;
    }
    [Serializable]
    public class QuestionWheelContainerJson
    {
        public List<QuestionWheelJson> data;
        public string type;
    }

    [Serializable]
    public class QuestionWheelJson
    {
        public string q;
        public string a;
    }
}
