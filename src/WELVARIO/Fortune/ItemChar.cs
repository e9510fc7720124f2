/*
 * One letter button in the letter picker. It shows a CharSelectInfo's letter, colors its
 * background by status, dims itself when disabled, and passes clicks to a callback. ExecuteFirst
 * passes the letter to the scene's BoxChar and FortuneWheelGame instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace WELVARIO.Fortune
{
    public class ItemChar : BaseItem<CharSelectInfo>
    {
        public Text charText;
        public ProceduralImage bg;
        public GameObject chooseObject;
        public Color right;
        public Color wrong;
        public Color choosed;
        public GameObject block;
        
        protected Color defaultColor;
        private Action<CharSelectInfo> _onClick;

        private void Awake()
        {
            // Kept so SetData can go back to the inspector color for the DEFAULT and SELECTING
            // states.
            defaultColor = bg.color;
        }

        public override void SetData(CharSelectInfo data)
        {
            base.SetData(data);
            charText.text = data.value;
            chooseObject.SetActive(data.status == CharStatus.SELECTING);

            // RIGHT, WRONG and SELECTED each map to their color; any other status uses the default
            // color.
            bg.color = data.status == CharStatus.RIGHT ? right :
            data.status == CharStatus.WRONG ? wrong :
            data.status == CharStatus.SELECTED ? choosed : defaultColor;

            // The blocker shows for every status except DEFAULT and SELECTING.
            block.SetActive((data.status != CharStatus.DEFAULT && data.status!= CharStatus.SELECTING));

        }

        public void SetOnClick(Action<CharSelectInfo> onClick)
        {
            _onClick = onClick;
        }
        /// <summary>
        /// Changes only the alpha (0.5 when dimmed). A later SetData assigns a fresh color and so
        /// replaces it.
        /// </summary>
        public void Enable(bool enable)
        {
            var c = bg.color;
            c.a = (enable ? 1 : 0.5f);
            bg.color = c;
        }
        public void OnClick()
        {
            _onClick?.Invoke(Data);
        }

        public override void ExecuteFirst()
        {
            Debug.Log("ItemChar ExecuteFirst called: " + Data.value);
            // Finds the first BoxChar and game in the scene, and skips either step when none is
            // found.
            var box = FindFirstObjectByType<BoxChar>();
            if (box != null)
            {
                box.SelectChar(Data);
                box.SelectFinalChar(Data);
            }
            var game = FindFirstObjectByType<FortuneWheelGame>();
            if (game != null)
            {
                game.ChooseChar(Data);
            }
        }
    }
}
