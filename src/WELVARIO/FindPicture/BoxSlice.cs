/*
 * Coordinates a group of SliceItems. SetData routes every item's pick through ChooseSlice, which
 * forwards it to the caller's action and leaves only the picked active item enabled. Later calls
 * re-enable unopened items or open one or all of them, and every one of these calls skips inactive
 * items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WELVARIO.FindPicture
{
    public class BoxSlice : MonoBehaviour
    {
        public List<SliceItem> items;

        private System.Action<SliceInfo> _onSliceChoose;

        public void ChooseSlice(SliceInfo sliceInfo)
        {
            // The outside callback runs before any item changes state.
            _onSliceChoose?.Invoke(sliceInfo);

            foreach (var item in GetItemsActive())
            {
                if (item.Data != sliceInfo)
                {
                    item.Disable();
                }
                else
                {
                    item.Enable();
                }
            }
        }

        public void SetData(List<SliceInfo> sliceInfos, System.Action<SliceInfo> action)
        {
            _onSliceChoose = action;
            for (int i = 0; i < sliceInfos.Count; i++)
            {
                // Each item gets ChooseSlice rather than action, so the box can update the sibling
                // items. sliceInfos must not be longer than items.
                items[i].SetData(sliceInfos[i], ChooseSlice);
            }
        }

        private List<SliceItem> GetItemsActive()
        {
            return items.FindAll(x => x.gameObject.activeSelf);
        }

        /// <summary>
        /// Opened items stay as they are; only unopened active ones are enabled again.
        /// </summary>
        public void EnableAll()
        {
            foreach (var item in GetItemsActive())
            {
                if (!item.Opened)
                {
                    item.Enable();
                }
            }
        }

        public void Open(SliceInfo slice)
        {
            // Does nothing when no active item holds this slice.
            var item = GetItemsActive().FirstOrDefault(x => x.Data == slice);
            item?.Open();
        }

        public void OpenAll()
        {
            foreach (var item in GetItemsActive())
            {
                if (!item.Opened)
                {
                    item.Open();
                }
            }
        }
    }
}
