using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WELVARIO.FindColumnAnswer
{
    /// <summary>
    /// The board: one RowAnswerItem per row, the keyword column running down through them.
    /// </summary>
    public class BoxRowAnswer : MonoBehaviour
    {
        public List<RowAnswerItem> items;

        /// <summary>
        /// The items list needs at least as many entries as rows; the items left over are hidden.
        /// </summary>
        public void SetData(List<QuestionRow> rows, Action<QuestionRow> onChoose)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].gameObject.SetActive(i < rows.Count);
                if (i < rows.Count)
                {
                    items[i].SetData(i, rows[i], onChoose);
                    items[i].UpdateState();
                }
            }
        }

        /// <summary>
        /// Marks the chosen row as selecting and every other unsolved row as normal again.
        /// </summary>
        public void ChooseRow(QuestionRow row)
        {
            foreach (var item in GetItemsActive())
            {
                if (item.Data.rowState != RowState.RESULT_COMPLETE)
                {
                    item.Data.rowState = item.Data == row ? RowState.SELECTING : RowState.NORMAL;
                }
                item.UpdateState();
            }
        }

        public void Open(QuestionRow row)
        {
            row.rowState = RowState.RESULT_COMPLETE;
            GetItemsActive().First(x => x.Data == row).Open();
        }

        public bool CheckOpenAll()
        {
            return GetItemsActive().All(x => x.Data.rowState == RowState.RESULT_COMPLETE);
        }

        /// <summary>
        /// Reveals the keyword column: the main letter of every row.
        /// </summary>
        public void ShowFinalAnswer()
        {
            foreach (var item in GetItemsActive())
            {
                item.ShowMainChar();
            }
        }

        private List<RowAnswerItem> GetItemsActive()
        {
            return items.FindAll(x => x.gameObject.activeSelf);
        }
    }
}
