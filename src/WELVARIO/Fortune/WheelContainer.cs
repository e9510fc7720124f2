/*
 * Holds the wheel game's questions and slices as a ScriptableObject asset created from the asset
 * menu. The questions can be rebuilt from parsed JSON through SetData.
 */
using UnityEngine;

namespace WELVARIO.Fortune
{
    public class UserInfo
    {
        public string id;
        public int score;
        public bool turn;
    }

    [CreateAssetMenu(fileName = "WheelContainer", menuName = "Scriptable Objects/WheelContainer")]
    public class WheelContainer : ScriptableObject
    {
        public QuestionWheel[] questions;
        public WheelSlice[] slices;

        /// <summary>
        /// Replaces questions with a new array holding one QuestionWheel per json.data entry,
        /// taking q as question and a as answer. slices is left unchanged, and an empty data list
        /// yields an empty array.
        /// </summary>
        public void SetData(QuestionWheelContainerJson json)
        {
            var questionList = new System.Collections.Generic.List<QuestionWheel>();
            for (var i = 0; i < json.data.Count; i++)
            {
                questionList.Add(new QuestionWheel()
                {
                    question = json.data[i].q,
                    answer = json.data[i].a
                });
            }

            questions = questionList.ToArray();
        }
    }

    [System.Serializable]
    public class WheelSlice
    {
        public WheelType type;
        public string value;
        public float rate;
    }
}
