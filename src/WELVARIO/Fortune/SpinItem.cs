/*
 * One wheel entry's label, icon, weight and color; FortuneWheelGame fills in the text and the
 * chance from the wheel slices.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace WELVARIO.Fortune
{
    [System.Serializable]
    public class SpinItem
    {
        public string text;
        public Sprite icon;
        public int chance = 1;
        public Color color = Color.white;
    }

}
