/*
 * Builds one row of letter cells, reusing pooled CharItem cells and instantiating more from the
 * prefab when the word is longer than the pool. After filling the cells, it repositions every
 * ILayoutGroup on the attachment and shifts the attachment sideways by the main letter's column.
 * Each cell appears through a DOTween sequence whose delay and slide direction depend on whether
 * the row number is even or odd. Callers then refresh or query the visible cells through
 * UpdateState and GetItemsActive.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using System;

namespace WELVARIO.FindColumnAnswer
{
    public class RowAnswer : MonoBehaviour
    {
        public GameObject attachment;
        public CharItem prefabItem;
        [SerializeField] public List<CharItem> items;
        [SerializeField] public AnimationCurve curve;
        /// <summary>
        /// Row number; its parity picks the slide direction and the reveal order.
        /// </summary>
        public int _index;

        private List<CharInfo> _data;

        public int Index => _index;
        public List<CharInfo> Data => _data;

        private void CreateChildren(Action<CharInfo> onClick)
        {
            // Hides the whole pool first, so cells left over from a longer word stay hidden.
            foreach (var x in items)
            {
                x.gameObject.SetActive(false);
            }

            // A reused cell gets its own position; new cells continue from the last reused one.
            var index = -1;
            var charWasNotCreated = new List<CharInfo>();
            for (int i = 0; i < _data.Count; i++)
            {
                var x = _data[i];
                if (i + 1 <= items.Count)
                {
                    var charItem = items[i];
                    charItem.gameObject.SetActive(true);
                    index = i;
                    SetDataItem(index, x, charItem, onClick);
                }
                else
                {
                    charWasNotCreated.Add(x);
                }
            }

            foreach (var x in charWasNotCreated)
            {
                index++;
                var item = Instantiate(prefabItem, attachment.transform);
                item.SetData(index, x, onClick);
                item.gameObject.SetActive(true);
                SetDataItem(index, x, item, onClick);
                items.Add(item);
            }

            // Re-lays out the attachment after cells are added or hidden.
            foreach (var child in attachment.GetComponents<MonoBehaviour>().OfType<ILayoutGroup>())
            {
                child.Reposition();
            }
        }

        public void SetData(int index, List<CharInfo> data, Action<CharInfo> onClick)
        {
            _index = index;
            _data = data;
            CreateChildren(onClick);

            Vector2 cellSize = attachment.GetComponent<UIGrid>().CellSize;

            // With 5 cells 100 wide and the main letter at index 1, posX = 4*100/2 - 100 = 100;
            // with no main letter FindIndex gives -1, so posX = 300.
            float posX = (data.Count - 1) * cellSize.x / 2 - data.FindIndex(x => x.mainChar) * cellSize.x;

            attachment.transform.localPosition = new Vector3(posX, 0f, 0f);
        }

        public void UpdateState()
        {
            foreach (var x in GetItemsActive())
            {
                x.UpdateState();
            }
        }

        public List<CharItem> GetItemsActive()
        {
            // Checks activeSelf, which ignores whether parent objects are active.
            return items.FindAll(x => x.gameObject.activeSelf);
        }

        public void SetDataItem(int index, CharInfo charInfo, CharItem item, Action<CharInfo> onClick)
        {
            item.SetData(index, charInfo, onClick);
            var itemIndex = item.Index;
            // A negative index skips the reveal animation and leaves the cell as SetData left it.
            if (itemIndex < 0)
            {
                return;
            }
            //khi hiện chữ -> xuất hiện tuần tự từ trái qua phải
            item.imageCellBackground.transform.localPosition = new Vector3(100 * (_index % 2 == 0 ? 1 : -1), 0, 0);
            var sq = DOTween.Sequence();
            // Even rows reveal left to right at 0.1 s per cell; odd rows count down from the
            // word's length, so they reveal right to left.
            sq.AppendInterval(0.1f * (_index % 2 == 0 ? itemIndex : (_data.Count - itemIndex)));
            // Join runs the slide alongside the 0.5 s fade; on an odd row of 5 letters, cell 1
            // starts after 0.1*(5-1) = 0.4 s.
            sq.Append(item.GetComponent<CanvasGroup>().DOFade(1, 0.5f).From(0));
            sq.Join(item.imageCellBackground.transform.DOLocalMoveX(0f, 0.5f).SetEase(curve));
        }
    }
}
