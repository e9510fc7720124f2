using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using WELVARIO.QuizMN;

namespace WELVARIO.QuizKS
{
    /// <summary>
    /// Runs one text quiz part: reads the questions from the lesson folder, keeps right and wrong
    /// totals for the part, reveals the right answer on skip, and ends on a panel whose button goes
    /// to the next part.
    /// </summary>
    public class QuizKSGame : MonoBehaviour
    {
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();
        private List<AsyncOperationHandle<Sprite>> _handleSprites = new List<AsyncOperationHandle<Sprite>>();

        public QuizMNContainer container;
        public BoxAnswer boxAnswer;
        public TextMeshProUGUI wrongLabel;
        public TextMeshProUGUI rightLabel;
        public TextMeshProUGUI mainQuestionLabel;

        [Header("Sound")]
        public AssetReferenceT<AudioClip> clickSoundRef;
        public AssetReferenceT<AudioClip>[] wrongSoundRefs;
        [Header("Background")]
        public AssetReferenceT<Sprite>[] backgroundRefs;

        public GameObject endGame;
        public Image image;
        public Button skipButton;

        private AudioClip _clickSound;
        private List<AudioClip> _wrongSounds = new List<AudioClip>();
        private List<Sprite> _background = new List<Sprite>();
        private int _intRights;
        private int _intWrongs;

        private void OnEnable()
        {
            if (image && !image.IsDestroyed())
            {
                image.sprite = _background.GetRandom();
            }
        }

        private void OnDestroy()
        {
            foreach (var handle in _handleSprites)
            {
                Addressables.Release(handle);
            }
            foreach (var handle in _handleAudioClips)
            {
                Addressables.Release(handle);
            }
        }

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

        public IEnumerator DelayAction(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }

        /// <summary>
        /// A failed load still calls onComplete, with the handle for release and a null asset.
        /// </summary>
        private async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, Action<AsyncOperationHandle<T>, T> onComplete) where T : UnityEngine.Object
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid()) return;
            var handler = assetRef.LoadAssetAsync<T>();
            await handler.Task;
            onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : null);
        }

        /// <summary>
        /// Runs on the inactive instance, so it awaits the loads instead of starting a coroutine.
        /// </summary>
        public async Task LoadGameAssets()
        {
            Debug.Log("Start load QuizKS game assets...");
            await LoadAssetAsync(clickSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                    _clickSound = clip;
            });
            foreach (var wrongRef in wrongSoundRefs)
            {
                await LoadAssetAsync(wrongRef, (handle, clip) =>
                {
                    _handleAudioClips.Add(handle);
                    if (clip != null && clip)
                        _wrongSounds.Add(clip);
                });
            }
            foreach (var bgRef in backgroundRefs)
            {
                await LoadAssetAsync(bgRef, (handle, sprite) =>
                {
                    _handleSprites.Add(handle);
                    if (sprite != null && sprite)
                        _background.Add(sprite);
                });
            }
        }

        /// <summary>
        /// Reads the first *.json file of the part's folder. With no folder or file there are no
        /// questions, and InitGame moves on.
        /// </summary>
        public void LoadData()
        {
            Debug.Log("Bắt đầu tải dữ liệu câu hỏi.");
            var directory = new DirectoryInfo(LessonScene.Instance.GetCurrentPath());
            var jsonFile = directory.Exists ? directory.GetFiles("*.json").FirstOrDefault() : null;
            if (jsonFile == null)
            {
                Debug.Log("Không tìm thấy file cấu hình câu hỏi.");
                container.Questions = new List<Question>();
                return;
            }
            container.SetData(JsonUtility.FromJson<QuestionContainerJson>(File.ReadAllText(jsonFile.FullName)));
        }

        public void InitGame()
        {
            if (container.Questions.Count == 0)
            {
                NextPart();
                return;
            }
            wrongLabel.text = "0";
            rightLabel.text = "0";
            _intRights = 0;
            _intWrongs = 0;
            endGame.SetActive(false);
            skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Đáp Án";
            PickQuestion();
        }

        /// <summary>
        /// Takes the first remaining question, so each is shown once.
        /// </summary>
        public void PickQuestion()
        {
            var question = container.Questions[0];
            container.Questions.RemoveAt(0);
            boxAnswer.SetData(question.answer, ChooseAnswer);
            mainQuestionLabel.text = question.question;
            boxAnswer.blocker.SetActive(false);
            skipButton.enabled = true;
        }

        /// <summary>
        /// Called from AnswerItem.ExecuteFirst as soon as an item is tapped. The result is counted
        /// when the item's 2 s clock ends; after a wrong one, another answer may be tried once its
        /// 3 s of flashes are over.
        /// </summary>
        public void ChooseAnswer(AnswerInfo answerInfo)
        {
            boxAnswer.blocker.SetActive(true);
            skipButton.enabled = false;
            AudioManager.Instance.PlayEffectSound(_clickSound);
            StartCoroutine(DelayAction(2f, () =>
            {
                if (answerInfo.isCorrect)
                {
                    _intRights++;
                    rightLabel.text = _intRights.ToString();
                    NextQuestion();
                    return;
                }
                _intWrongs++;
                wrongLabel.text = _intWrongs.ToString();
                AudioManager.Instance.PlayEffectSound(_wrongSounds.GetRandom());
                StartCoroutine(DelayAction(3f, () =>
                {
                    boxAnswer.blocker.SetActive(false);
                    skipButton.enabled = true;
                }));
            }));
        }

        /// <summary>
        /// The skip button: flashes the right answer and moves on. On the end panel it goes to the
        /// next part instead.
        /// </summary>
        public void AutoChooseRightAnswer()
        {
            AudioManager.Instance.PlayEffectSound(_clickSound);
            if (endGame.activeSelf)
            {
                NextPart();
                return;
            }
            boxAnswer.blocker.SetActive(true);
            skipButton.enabled = false;
            boxAnswer.items.Find(x => x.Data.isCorrect).Choose();
            NextQuestion();
        }

        /// <summary>
        /// Leaves the right answer on screen for 5 s, then shows the next question, or the end panel
        /// after the last one.
        /// </summary>
        private void NextQuestion()
        {
            StartCoroutine(DelayAction(5f, () =>
            {
                if (container.Questions.Count > 0)
                {
                    PickQuestion();
                    return;
                }
                endGame.SetActive(true);
                skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Tiếp Theo";
                skipButton.enabled = true;
            }));
        }
    }
}
