/*
 * Runs a multiple-choice quiz part inside a lesson. InitGame reads the first .json file that
 * GetFiles returns from the lesson's current folder and passes it to the container. StartGame then
 * resets the scores, and PickQuestion takes questions off the front of container.Questions one at
 * a time. Answer clicks come back through ChooseAnswer, which blocks input and uses DelayAction
 * coroutines to update the right and wrong counters and then show the next question or the end
 * panel. AutoChooseRightAnswer reveals the correct item and advances the same way, or moves on
 * once the end panel is up. LoadGameAssets loads the sounds and backgrounds through Addressables,
 * and OnDestroy releases their handles.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using WELVARIO.DiemDo;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TNDS
{
    public class TNDSGame : MonoBehaviour
    {
        public TNDSContainer container;
        public BoxAnswer boxAnswer;
        public Button skipButton;
        public TextMeshProUGUI wrongLabel;
        public TextMeshProUGUI rightLabel;
        public TextMeshProUGUI mainQuestionLabel;
        
        public AssetReferenceT<AudioClip> clickSoundRef;
        public AssetReferenceT<AudioClip> typerSoundRef;
        public AssetReferenceT<AudioClip>[] rightSoundRefs;
        public AssetReferenceT<AudioClip>[] wrongSoundRefs;
        public AssetReferenceT<Sprite>[] backgroundRefs;
        
        public Dictionary<string, AudioClip> _audioQuestions = new Dictionary<string, AudioClip>();
        private AudioClip _clickSound;
        private AudioClip _typerSound;
        /// <summary>
        /// Running score counters, reset to zero by both StartGame and OnDisable. For example, two
        /// wrong tries and then a right answer leave the labels at 2 and 1.
        /// </summary>
        private int _intRights = 0;
        private int _intWrongs = 0;
        /// <summary>
        /// Every load that reaches its callback adds its handle here, even when loading failed, so
        /// OnDestroy can release each one.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();
        private List<AsyncOperationHandle<Sprite>> _handleSprites = new List<AsyncOperationHandle<Sprite>>();
        private List<AudioClip> _rightSounds = new List<AudioClip>();
        private List<AudioClip> _wrongSounds = new List<AudioClip>();
        private List<Sprite> _background = new List<Sprite>();
        
        private Question _currentQuestion;
        /// <summary>
        /// Created lazily by StartTyperSound on its own root GameObject and reused after that,
        /// which is why OnDestroy destroys that GameObject explicitly.
        /// </summary>
        private AudioSource _sourceTyper;
        protected QuestionContainerJson _loadedData;
        
        public GameObject endGame;
        public Image image;

        private void Update()
        {
            // RightArrow acts on press and PageDown on release. Both go through NextPart, which
            // also hides the end panel, while going back calls LessonScene directly and leaves the
            // panel as it is.
            if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
            {
                NextPart();
            }
            if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
            {
                LessonScene.Instance.PrevPart();
            }
        }

        void OnEnable()
        {
            // Each time the object is enabled it picks a random background from the sprites that
            // LoadAssetsAsync has added so far.
            if (image && !image.IsDestroyed())
            {
                image.sprite = _background.GetRandom();
            }
        }
        
        private void OnDisable()
        {
            // Clearing the loaded data and question means the next InitGame reads the JSON from
            // disk again.
            _loadedData = null;
            _currentQuestion = null;
            _intRights = 0;
            _intWrongs = 0;

            if (_sourceTyper && _sourceTyper.isPlaying)
            {
                _sourceTyper.Stop();
            }
            
            UnmuteSounds();
        }

        private void OnDestroy()
        {
            // Giải phóng tất cả bộ nhớ của Sprite
            foreach (var asyncOperationHandle in _handleSprites)
            {
                Addressables.Release(asyncOperationHandle);
            }
            
            // Giải phóng tất cả bộ nhớ của AudioClip
            foreach (var audioHandle in _handleAudioClips)
            {
                Addressables.Release(audioHandle);
            }
            // The typer source is not a child of this object, so destroying this object would not
            // remove it.
            if (_sourceTyper) Destroy(_sourceTyper.gameObject);
        }

        public void NextPart()
        {
            endGame.SetActive(false); // Ẩn bảng kết thúc game
            
            // Gọi đến hàm này nếu muốn chuyển đến phần tiếp theo trong bài học
            LessonScene.Instance.NextPart();
        }
        
        private void UnmuteSounds()
        {
            // Nếu background đang được bật thì mới reset volume
            if (AudioManager.Instance.IsBackgroundEnabled())
            {
                AudioManager.Instance.ResetBackgroundVolume();
            }
            // Music channels 0 and 1 go back to full volume 1, whatever level they had before
            // MuteSounds zeroed them.
            AudioManager.Instance.SetVolumeMusicChannels(new() { 0, 1 }, 1f);
        }
        
        private void MuteSounds()
        {
            // The background volume is only touched when background audio is enabled, matching the
            // check in UnmuteSounds.
            if (AudioManager.Instance.IsBackgroundEnabled())
            {
                AudioManager.Instance.SetBackgroundVolume(0, false);
            }
            AudioManager.Instance.SetVolumeMusicChannels(new() { 0, 1 }, 0f);
        }
        
        /// <summary>
        /// These delays run as coroutines on this component, so deactivating its GameObject stops
        /// any pending delay and its callback never runs.
        /// </summary>
        public IEnumerator DelayAction(float sec,System.Action action)
        {
            yield return new WaitForSeconds(sec);
            
            action?.Invoke();
        }
        
        public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, System.Action<AsyncOperationHandle<T>, T> onComplete) where T : Object
        {
            // A null reference or invalid key returns without calling onComplete, so nothing is
            // added to the handle lists for that entry.
            if (assetRef == null || !assetRef.RuntimeKeyIsValid())
                return;

            var handler = assetRef.LoadAssetAsync<T>();
            await handler.Task;

            // A failed load still calls onComplete, with a null asset, so the caller can keep the
            // handle and release it later.
            onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : null);
        }

        /// <summary>
        /// The loads run one after another in a fixed order.
        /// </summary>
        public async Task LoadAssetsAsync()
        {
            // Each await finishes before the next load starts, so the typer sound is ready first
            // and the click sound last.
            await LoadAssetAsync(typerSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                // Unity's bool conversion also rejects destroyed objects, so only a live clip is
                // stored.
                if (clip != null && clip)
                    _typerSound = clip;
            });

            foreach (var spriteRef in backgroundRefs)
            {
                await LoadAssetAsync(spriteRef, (handle, sprite) =>
                {
                    _handleSprites.Add(handle);
                    if (sprite != null && sprite)
                        _background.Add(sprite);
                });
            }
            
            foreach (var wrongSoundRef in wrongSoundRefs)
            {
                await LoadAssetAsync(wrongSoundRef, (handle, clip) =>
                {
                    _handleAudioClips.Add(handle);
                    if (clip != null && clip)
                        _wrongSounds.Add(clip);
                });
            }
            foreach (var rightSoundRef in rightSoundRefs)
            {
                await LoadAssetAsync(rightSoundRef, (handle, clip) =>
                {
                    _handleAudioClips.Add(handle);
                    if (clip != null && clip)
                        _rightSounds.Add(clip);
                });
            }
            
            await LoadAssetAsync(clickSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                    _clickSound = clip;
            });
        }
        
        public void StartTyperSound()
        {
            // Returns silently when the action sound setting is off or the typer clip did not
            // load.
            if (!AudioManager.Instance.IsActionEnabled() || !_typerSound) return;

            if (!_sourceTyper)
            {
                _sourceTyper = new GameObject().AddComponent<AudioSource>();
                _sourceTyper.clip = _typerSound;
                _sourceTyper.loop = true;
            }

            // The clip loops, so it keeps playing until StopTyperSound or OnDisable stops it.
            _sourceTyper.Play();
        }
        
        public void StopTyperSound()
        {
            if (_sourceTyper)
            {
                _sourceTyper.Stop();
            }
        }

        public Task LoadGameAssets()
        {
            Debug.Log("Start load TNDS game assets...");
            return LoadAssetsAsync();
        }

        void LoadQuestionData()
        {
            Debug.Log("Bắt đầu tải dữ liệu câu hỏi.");

            DirectoryInfo directory = new DirectoryInfo(LessonScene.Instance.GetCurrentPath());

            if (!directory.Exists)
            {
                Debug.Log("Thư mục câu hỏi không tồn tại.");
                return;
            }

            // Only one JSON file is used, and any others in the folder are ignored.
            FileInfo jsonFile = directory.GetFiles("*.json").FirstOrDefault();

            if (jsonFile == null)
            {
                Debug.Log("Không tìm thấy file cấu hình câu hỏi.");
                return;
            }
            
            string json = File.ReadAllText(jsonFile.FullName);
            // JsonUtility fills a new QuestionContainerJson, replacing whatever data was loaded
            // before.
            _loadedData = JsonUtility.FromJson<QuestionContainerJson>(json);
        }

        public void InitGame()
        {
            LoadQuestionData();
            // Missing or empty data skips this part entirely and moves on to the next lesson part.
            if (_loadedData == null || _loadedData.data.Count == 0)
            {
                NextPart();
                return;
            }

            // PickQuestion reads container.Questions, so the data has to be handed to the
            // container before StartGame runs.
            container.SetData(_loadedData);
            StartGame();
        }
        
        [ContextMenu("StartGame")]
        public void StartGame()
        {
            wrongLabel.text = "0";
            rightLabel.text = "0";
            _intRights = 0;
            _intWrongs = 0;
            endGame.SetActive(false);
            // Lifting the blocker makes the answer items clickable again after a previous round.
            boxAnswer.blocker.SetActive(false);

            PickQuestion();
        }
        
        public void PickQuestion()
        {
            // The skip control stays disabled for the first 2 seconds of each question.
            // ChooseAnswer and AutoChooseRightAnswer turn it off, and it only comes back through
            // this delay, unless an answer is being shown by then, or their own delayed callbacks.
            StartCoroutine(DelayAction(2f, () => skipButton.enabled = !boxAnswer.blocker.activeSelf));
            // Takes and removes the front question, so the list shrinks by one per pick. A Count
            // of 0 afterwards means the question now shown is the last one.
            var question = container.Questions[0];
            container.Questions.RemoveAt(0);
            // The answer box calls ChooseAnswer when the player clicks an item.
            boxAnswer.SetData(question.answer, ChooseAnswer);
            mainQuestionLabel.text = question.question;
        }
        
        public void ChooseAnswer(AnswerInfo answerInfo)
        {
            // The blocker goes up at once so the player can't click a second answer during the
            // delays that follow.
            boxAnswer.blocker.SetActive(true);
            skipButton.enabled = false;

            AudioManager.Instance.PlayEffectSound(_clickSound);

            if (answerInfo.isCorrect)
            {
                // Timing for a right answer, counted from the click: the score updates at 2 s, and
                // the next question appears and the blocker lifts at 7 s (2 + 5). Until then the
                // player sees the revealed answer with input still blocked.
                StartCoroutine(DelayAction(2f, () =>
                {
                    _intRights += 1;
                    rightLabel.text = _intRights.ToString();
                    AudioManager.Instance.PlayEffectSound(_rightSounds.GetRandom());
                    
                    // On the last question the end panel appears and the skip control is relabeled
                    // and enabled. The blocker stays on, so no more answers can be clicked.
                    if (container.Questions.Count <= 0)
                    {
                        endGame.SetActive(true);
                        skipButton.enabled = true;
                        skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Tiếp Theo";
                        return;
                    }

                    // Two separate 5-second coroutines, both started at the 2-second mark, pick
                    // the next question and lift the blocker.
                    StartCoroutine(DelayAction(5f, PickQuestion));
                    
                    StartCoroutine(DelayAction(5, () =>
                    {
                        boxAnswer.blocker.SetActive(false);
                    }));
                }));
            }
            else
            {
                // A wrong answer keeps the same question. The score and sound come at 2 s and the
                // blocker and skip come back at 5 s, so the player can try again or skip. No new
                // question is picked.
                StartCoroutine(DelayAction(2f, () =>
                {
                    _intWrongs += 1;
                    wrongLabel.text = _intWrongs.ToString();

                    AudioManager.Instance.PlayEffectSound(_wrongSounds.GetRandom());
                }));
                
                StartCoroutine(DelayAction(5f, () =>
                {
                    boxAnswer.blocker.SetActive(false);
                    skipButton.enabled = true;
                }));
            }
        }

        public void AutoChooseRightAnswer()
        {
            // Chuyển Phần
            if (endGame.activeSelf)
            {
                NextPart();
                return;
            }
            
            // The skip control is turned off at once so repeated calls can't reveal or advance
            // twice during the delay.
            skipButton.enabled = false;
            
            // Câu cuối cùng
            if (container.Questions.Count <= 0)
            {
                // Reveals the first item whose data is marked correct. No score is added on this
                // path.
                boxAnswer.items.Find(x => x.Data.isCorrect).ChooseRight();
                skipButton.enabled = false;
                skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Tiếp Theo";
                
                // After 3 seconds the end panel appears and the skip control comes back, so the
                // next call takes the branch that goes to NextPart.
                StartCoroutine(DelayAction(3f, () =>
                {
                    skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Tiếp Theo";
                    endGame.SetActive(true);
                    skipButton.enabled = true;
                }));
                
                return;
            }
            
            // Câu hỏi bình thường
            boxAnswer.items.Find(x => x.Data.isCorrect).ChooseRight();

            // For an ordinary question the next one appears 3 seconds after the reveal, and at the
            // same moment the blocker lifts and the skip control returns.
            StartCoroutine(DelayAction(3f, PickQuestion));
            
            StartCoroutine(DelayAction(3f, () =>
            {
                boxAnswer.blocker.SetActive(false);
                skipButton.enabled = true;
            }));
        }
    }
}
