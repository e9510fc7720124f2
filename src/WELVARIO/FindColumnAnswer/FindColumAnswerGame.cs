/*
 * Runs one round of a row-and-column answer game. RestartGame reads the first JSON file in the
 * lesson's folder, passes it to the container and shows a popup with the main question; when that
 * popup starts closing, StartGame fills the row board with a deep copy of the sub-questions.
 * Picking a row slides the answer panel in. Picking an answer blocks input, and delayed coroutines
 * then play the right or wrong sound, open the row and raise the blocker once boxRows.CheckOpenAll
 * returns true. Arrow and page keys step the lesson forward or back, and three sound clips are
 * loaded at Start and released on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using WELVARIO.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using DG.Tweening;
using System.IO;
using System.Linq;
using System;
using System.Runtime.Serialization;

namespace WELVARIO.FindColumnAnswer
{
    public class FindColumnAnswerGame : MonoBehaviour
    {
        public FindColumAnswerContainer container;
        public Text questionLabel;
        public Text mainQuestionLabel;
        public BoxRowAnswer boxRows;
        public BoxAnswer boxAnswers;
        public UIElement popupMainQuestion;
        public GameObject blocker;
        public AssetReferenceT<AudioClip> soundClickRef;
        public AssetReferenceT<AudioClip> soundRightRef;
        public AssetReferenceT<AudioClip> soundWrongRef;

        private QuestionRow _choosedRow;
        private QuestionContainerJson _loadedData;
        /// <summary>
        /// Set as soon as an answer is chosen; only the correct-answer path, five seconds later,
        /// and RestartGame clear it.
        /// </summary>
        private bool _isBlockChoosedQuestion;

        private AsyncOperationHandle<AudioClip> _handleSoundClick;
        private AsyncOperationHandle<AudioClip> _handleSoundRight;
        private AsyncOperationHandle<AudioClip> _handleSoundWrong;
        private AudioClip _soundClick;
        private AudioClip _soundRight;
        private AudioClip _soundWrong;

        /// <summary>
        /// Writes obj with DataContractSerializer into memory and reads it back, giving a fresh
        /// object graph; T must be serializable by that serializer.
        /// </summary>
        public T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(ms, obj);
                ms.Position = 0;

                return (T)serializer.ReadObject(ms);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            LoadAssets();
        }

        private void OnDestroy()
        {
            ReleaseAssets();
        }

        public void RestartGame()
        {
            // Cancels pending DelayAction callbacks from an earlier round so they cannot unblock
            // or show the blocker in the new one.
            StopAllCoroutines();
            _isBlockChoosedQuestion = false;
            blocker.SetActive(false);
            boxAnswers.gameObject.SetActive(false);

            // Short-circuiting means Count is read only after a load succeeded; a missing folder,
            // a missing file or an empty list skips straight to the next lesson part.
            if (!LoadQuestionData() || _loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
                return;
            }

            container.SetData(_loadedData);
            questionLabel.text = "Chọn 1 hàng ngang để bắt đầu";
            mainQuestionLabel.text = container.mainQuestion?.question ?? "";
            boxRows.gameObject.SetActive(false);
            popupMainQuestion.Show();
            // StartGame runs when the popup begins to close; ShowPopupQuestion removes this
            // listener so reopening the popup does not rebuild the board.
            popupMainQuestion.onStartClose.AddListener(StartGame);
        }

        public void StartGame()
        {
            gameObject.SetActive(true);
            boxRows.gameObject.SetActive(true);
            // Puts x back to 0 because ChooseRow slides the rows to -280.
            boxRows.transform.localPosition = new Vector3(0, boxRows.transform.localPosition.y, boxRows.transform.localPosition.z);
            // The board gets a clone, so state changes on its rows leave the container's
            // sub-questions unchanged.
            boxRows.SetData(DeepClone(container.subQuestion).ToList(), ChooseRow);
            boxAnswers.gameObject.SetActive(false);
        }

        public void ChooseRow(QuestionRow rowInfo)
        {
            if (_isBlockChoosedQuestion)
            {
                return;
            }

            // Unblocks the answer panel before the early returns, so clicking even a completed row
            // clears it.
            boxAnswers.blocker.SetActive(false);
            AudioManager.Instance.PlayEffectSound(_soundClick);

            // Completed rows still play the click but do not open answers.
            if (rowInfo.rowState == RowState.RESULT_COMPLETE)
            {
                return;
            }

            _choosedRow = rowInfo;
            boxAnswers.gameObject.SetActive(true);

            boxAnswers.SetData(rowInfo.answers, ChooseAnswer);
            // The panel starts off to the right at x 1500 and eases to 555 over 0.5 s while the
            // rows ease to -280.
            boxAnswers.transform.localPosition = new Vector3(1500, boxAnswers.transform.localPosition.y, boxAnswers.transform.localPosition.z);

            boxAnswers.transform.DOLocalMoveX(555f, 0.5f).SetEase(Ease.OutExpo);
            boxRows.transform.DOLocalMoveX(-280f, 0.5f).SetEase(Ease.OutExpo);
            boxRows.ChooseRow(rowInfo);
            questionLabel.text = rowInfo.question;
        }

        public void ChooseAnswer(AnswerInfo answerInfo)
        {
            // Both the panel blocker and the flag stop further input until the delayed callbacks
            // below run.
            boxAnswers.blocker.SetActive(true);
            _isBlockChoosedQuestion = true;
            AudioManager.Instance.PlayEffectSound(_soundClick);
            if (answerInfo.isCorrect)
            {
                // Correct answers: at 2 s the right sound plays and the row opens; if every row is
                // then open, the blocker rises at 3 s; the flag clears at 5 s, while the panel
                // blocker stays on until the next ChooseRow.
                StartCoroutine(DelayAction(2f, () =>
                {
                    AudioManager.Instance.PlayEffectSound(_soundRight);
                    boxRows.Open(_choosedRow);
                    if (boxRows.CheckOpenAll())
                    {
                        StartCoroutine(DelayAction(1, () =>
                        {
                            blocker.SetActive(true);
                        }));
                    }
                }));

                //reset chọn answer mới
                StartCoroutine(DelayAction(5f, () =>
                {
                    _isBlockChoosedQuestion = false;
                }));
                return;
            }

            // Wrong answers: the wrong sound plays at 2 s and the panel is unblocked at 5 s, while
            // the flag stays set.
            StartCoroutine(DelayAction(2f, () =>
            {
                AudioManager.Instance.PlayEffectSound(_soundWrong);
            }));

            StartCoroutine(DelayAction(5f, () =>
            {
                boxAnswers.blocker.SetActive(false);
            }));
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, and the wait ends early only if StopAllCoroutines runs
        /// or the object is disabled or destroyed.
        /// </summary>
        public IEnumerator DelayAction(float sec, System.Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }

        public void ShowFinalAnswer()
        {
            AudioManager.Instance.PlayEffectSound(_soundClick);
            boxRows.ShowFinalAnswer();
            StartCoroutine(DelayAction(2f, () =>
            {
                blocker.SetActive(true);
            }));
        }

        void Update()
        {
            // Arrows act on key press but Page Down and Page Up on key release; both checks run
            // every frame.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
            {
                AudioManager.Instance.PlayTapSound();
                LessonScene.Instance.NextPart();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
            {
                AudioManager.Instance.PlayTapSound();
                LessonScene.Instance.PrevPart();
            }
        }

        public void ShowPopupQuestion()
        {
            AudioManager.Instance.PlayEffectSound(_soundClick);
            // With the listener removed, closing this reopened popup only hides it and does not
            // restart the round.
            popupMainQuestion.onStartClose.RemoveListener(StartGame);
            popupMainQuestion.Show();
        }

        private bool LoadQuestionData()
        {
            Debug.Log("Bắt đầu tải dữ liệu câu hỏi.");

            var dir = new DirectoryInfo(LessonScene.Instance.GetCurrentPath());

            if (!dir.Exists)
            {
                Debug.Log("Thư mục câu hỏi không tồn tại.");
                return false;
            }

            // Takes the first *.json file GetFiles returns, and GetFiles does not guarantee any
            // order.
            var configFile = dir.GetFiles("*.json").FirstOrDefault();

            if (configFile == null)
            {
                Debug.Log("Không tìm thấy file cấu hình câu hỏi.");
                return false;
            }

            var text = File.ReadAllText(configFile.FullName);

            // JsonUtility fills public fields by name, so the JSON keys must match data, type, q,
            // a, r and keywordPosition.
            _loadedData = JsonUtility.FromJson<QuestionContainerJson>(text);
            return true;
        }

        private void LoadAssets()
        {
            // Each handle is stored for ReleaseAssets, and each clip field stays null until its
            // load completes.
            AudioClipLoader.Load(soundClickRef, ref _handleSoundClick, clip => _soundClick = clip);
            AudioClipLoader.Load(soundRightRef, ref _handleSoundRight, clip => _soundRight = clip);
            AudioClipLoader.Load(soundWrongRef, ref _handleSoundWrong, clip => _soundWrong = clip);
        }

        private void ReleaseAssets()
        {
            // A handle stays default when its reference was invalid, so only real loads are
            // released.
            if (_handleSoundClick.IsValid())
            {
                Addressables.Release(_handleSoundClick);
            }
            if (_handleSoundRight.IsValid())
            {
                Addressables.Release(_handleSoundRight);
            }
            if (_handleSoundWrong.IsValid())
            {
                Addressables.Release(_handleSoundWrong);
            }
            _soundClick = null;
            _soundRight = null;
            _soundWrong = null;
        }
    }

    /// <summary>
    /// Root of the question JSON file: the list of questions plus a type string.
    /// </summary>
    [Serializable]
    public class QuestionContainerJson
    {
        public List<QuestionJson> data;
        public string type;
    }

    [Serializable]
    public class QuestionJson
    {
        public string q;
        public string[] a;
        public string r;
        public string keywordPosition;
    }

    /// <summary>
    /// One row on the board; rowState is what ChooseRow checks for RESULT_COMPLETE.
    /// </summary>
    [Serializable]
    public class QuestionRow
    {
        public string question;
        public AnswerInfo[] answers;
        public RowState rowState;
    }

    public enum RowState
    {
        NORMAL,
        SELECTING,
        SELECTED,
        RESULT_COMPLETE
    }

}
