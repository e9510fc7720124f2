using System;
using System.Collections.Generic;
using UnityEngine;

namespace WELVARIO.Fortune
{
    [Serializable]
    public class CharSelectInfo
    {
        public string value;
        public CharStatus status;
    }

    /// <summary>
    /// The letter keys, one per letter of the Vietnamese alphabet. ItemChar derives from BaseItem,
    /// which BaseAnswersList does not take, so the keys are kept here.
    /// </summary>
    public class BoxChar : MonoBehaviour
    {
        public string letters = "AĂÂBCDĐEÊGHIKLMNOÔƠPQRSTUƯVXY";
        public ItemChar prefabItem;
        public GameObject attachment;

        public List<ItemChar> Items { get; } = new List<ItemChar>();

        /// <summary>
        /// Every key back to its letter in DEFAULT state; the keys are made on the first call.
        /// </summary>
        public void ReloadData()
        {
            for (int i = 0; i < letters.Length; i++)
            {
                if (i == Items.Count)
                {
                    Items.Add(Instantiate(prefabItem, attachment.transform));
                }
                Items[i].Index = i;
                Items[i].SetData(new CharSelectInfo() { value = letters.Substring(i, 1) });
            }
        }

        public void SetEvents(Action<object> onChoose)
        {
            foreach (var item in Items)
            {
                item.SetOnClick(x => onChoose(x));
            }
        }

        public void SelectChar(CharSelectInfo data)
        {
            SetStatus(data, CharStatus.SELECTING);
        }

        /// <summary>
        /// A SELECTED key stays blocked until ReloadData.
        /// </summary>
        public void SelectFinalChar(CharSelectInfo data)
        {
            SetStatus(data, CharStatus.SELECTED);
        }

        private void SetStatus(CharSelectInfo data, CharStatus status)
        {
            data.status = status;
            Items.Find(x => x.Data == data)?.SetData(data);
        }
    }
}
