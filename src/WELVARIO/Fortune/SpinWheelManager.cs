using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace WELVARIO.Fortune
{
    /// <summary>
    /// The wheel, one segment per item. A spin draws an index weighted by chance, draws again while
    /// conditionResult refuses it, turns the wheel until that segment is under the pointer, then
    /// calls onFinish with it.
    /// </summary>
    public class SpinWheelManager : MonoBehaviour
    {
        public List<SpinItem> items = new List<SpinItem>();
        public Transform wheel;
        public Image prefabSegment;
        public float duration = 4f;
        public int rounds = 5;

        public Action<int> onFinish;
        public Func<int, bool> conditionResult;

        /// <summary>
        /// Segment i is turned by -i steps of 360/items.Count degrees from the pointer at the top.
        /// </summary>
        public void AutoGenerateSpin()
        {
            for (int i = 0; i < items.Count; i++)
            {
                var segment = Instantiate(prefabSegment, wheel);
                segment.color = items[i].color;
                segment.sprite = items[i].icon;
                segment.GetComponentInChildren<Text>().text = items[i].text;
                segment.transform.localEulerAngles = new Vector3(0, 0, -i * 360f / items.Count);
            }
        }

        public void OnSpinButtonClick()
        {
            int index;
            do
            {
                index = RandomIndex();
            } while (conditionResult != null && !conditionResult(index));

            wheel.localEulerAngles = Vector3.zero;
            wheel.DORotate(new Vector3(0, 0, 360f * rounds + index * 360f / items.Count), duration, RotateMode.FastBeyond360)
                .SetEase(Ease.OutQuad)
                .OnComplete(() => onFinish?.Invoke(index));
        }

        private int RandomIndex()
        {
            int total = 0;
            foreach (var item in items)
            {
                total += item.chance;
            }
            int value = Random.Range(0, total);
            int index = 0;
            while (value >= items[index].chance)
            {
                value -= items[index].chance;
                index++;
            }
            return index;
        }
    }
}
