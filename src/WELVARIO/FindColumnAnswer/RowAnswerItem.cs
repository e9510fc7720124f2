/*
 * Shows one question row as letter cells built from its correct answer, passes any cell click up
 * as the whole row, and sets cell states to mirror the row, open it fully or reveal only the main
 * letter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace WELVARIO.FindColumnAnswer
{
    public class RowAnswerItem : MonoBehaviour
    {
        [SerializeField] public RowAnswer row;
        private QuestionRow _data;
        private Action<QuestionRow> _onClick;

        public QuestionRow Data => _data;

        public void SetData(int index, QuestionRow data, Action<QuestionRow> onClick)
        {
            _data = data;
            _onClick = onClick;

            var charInfos = new List<CharInfo>();
            // Takes the first answer with isCorrect set; the row needs one, since its answer text
            // is read next.
            var correctAnswer = Array.Find(data.answers, x => x.isCorrect);
            var letters = StringExtensions.ClearWhiteSpace(correctAnswer.answer);

            for (int i = 0; i < letters.Length; i++)
            {
                // The main letter is chosen by its position in the string ClearWhiteSpace returns.
                charInfos.Add(new CharInfo() { value = letters.Substring(i, 1), mainChar = i == correctAnswer.indexMainChar });
            }

            // Every cell click reports the whole QuestionRow, not the cell.
            row.SetData(index, charInfos, charInfo => onClick?.Invoke(data));  //tách từ form đáp án
        }

        public void UpdateState()
        {
            foreach (var x in row.GetItemsActive())
            {
                // Copies the row's state into each visible cell before it refreshes.
                x.Data.state = Data.rowState;
                x.UpdateState();
            }
        }

        public void Open()
        {
            foreach (var x in row.GetItemsActive())
            {
                x.Data.state = RowState.RESULT_COMPLETE;
                x.UpdateState();
            }
        }

        public void ShowMainChar()
        {
            foreach (var x in row.GetItemsActive())
            {
                if (x.Data.mainChar)
                {
                    x.OpenMain();
                }
            }
        }
    }
}
