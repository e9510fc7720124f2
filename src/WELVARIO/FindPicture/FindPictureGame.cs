using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WELVARIO.FindPicture
{
    /// <summary>
    /// Runs one "find the final picture" part: the picture of the lesson folder lies under the
    /// slices. Choosing a slice asks its question; a right answer opens the slice, and the last one
    /// opens the whole picture.
    /// </summary>
    public class FindPictureGame : MonoBehaviour
    {
        public BoxSlice boxSlice;
        public BoxAnswer boxAnswer;
        public Image picture;
        public Text questionLabel;
        public GameObject endGame;

        private List<SliceInfo> _slices;
        private SliceInfo _currentSlice;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
            {
                NextPart();
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
            {
                LessonScene.Instance.PrevPart();
            }
        }

        public void NextPart()
        {
            endGame.SetActive(false);
            LessonScene.Instance.NextPart();
        }

        public IEnumerator DelayAction(float sec, System.Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }

        /// <summary>
        /// Reads the first *.json file of the part's folder; with no file or no slices it moves on.
        /// </summary>
        public void StartGame()
        {
            var path = LessonScene.Instance.GetCurrentPath();
            var jsonFile = Directory.Exists(path) ? new DirectoryInfo(path).GetFiles("*.json").FirstOrDefault() : null;
            var json = jsonFile == null ? null : JsonUtility.FromJson<QuestionContainerJson>(File.ReadAllText(jsonFile.FullName));
            if (json == null || json.data.Count == 0)
            {
                NextPart();
                return;
            }
            _slices = json.data;
            picture.sprite = AssetUtil.LoadSpriteFromFile(path + json.image);
            endGame.SetActive(false);
            boxAnswer.items.ForEach(x => x.gameObject.SetActive(false));
            questionLabel.text = "Chọn 1 mảnh ghép để trả lời";
            boxSlice.SetData(_slices, ChooseSlice);
            // Tiles beyond the questions have nothing to ask and start open.
            boxSlice.items.Skip(_slices.Count).ToList().ForEach(x => x.Open());
            boxSlice.EnableAll();
        }

        private void ChooseSlice(SliceInfo slice)
        {
            _currentSlice = slice;
            questionLabel.text = slice.q;
            boxAnswer.blocker.SetActive(false);
            boxAnswer.SetData(slice.a.Select(x => new AnswerInfo { answer = x, isCorrect = x == slice.r }).ToArray(), ChooseAnswer);
        }

        /// <summary>
        /// Waits out the item's 2 s clock and 3 s of flashes. A wrong answer leaves the slice closed,
        /// to be chosen again.
        /// </summary>
        private void ChooseAnswer(AnswerInfo answerInfo)
        {
            boxAnswer.blocker.SetActive(true);
            StartCoroutine(DelayAction(5f, () =>
            {
                boxAnswer.items.ForEach(x => x.gameObject.SetActive(false));
                if (answerInfo.isCorrect)
                {
                    boxSlice.Open(_currentSlice);
                    _slices.Remove(_currentSlice);
                }
                if (_slices.Count == 0)
                {
                    boxSlice.OpenAll();
                    questionLabel.text = "";
                    endGame.SetActive(true);
                    return;
                }
                questionLabel.text = "Chọn 1 mảnh ghép để trả lời";
                boxSlice.EnableAll();
            }));
        }
    }

    [System.Serializable]
    public class QuestionContainerJson
    {
        /// <summary>
        /// The picture's file name in the part's folder.
        /// </summary>
        public string image;
        public List<SliceInfo> data;
    }
}
