/*
 * Runs one quiz part of a lesson. PreloadGameData reads the first JSON file in the lesson folder
 * into the container and starts loading each question's audio. InitGame then builds the answer
 * sprites from image files and, by default, StartGame begins the round. PickQuestion takes
 * questions from the front of the container. ChooseAnswer scores a choice, enlarges the right
 * answer and moves on after 5 s; the third wrong answer on a question triggers
 * AutoChooseRightAnswer. While question audio plays on music channel 2, the background and
 * channels 0 and 1 are muted. OnDisable clears the round's state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using WELVARIO.QuizKS;
using static AssetUtil;
using DG.Tweening;
using EasyLayoutNS;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using System.Runtime.CompilerServices;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace WELVARIO.QuizMN

{
    public class QuizMNGame : MonoBehaviour
    {
        /// <summary>
        /// Every handle is kept, including failed loads, because LoadAssetAsync passes the handle
        /// on regardless of status. OnDestroy releases them all.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();
        private List<AsyncOperationHandle<Sprite>> _handleSprites = new List<AsyncOperationHandle<Sprite>>();

        public QuizMNContainer container;
        public SpriteCollection spriteCollection;

        public BoxAnswer boxAnswer;
        public TextMeshProUGUI wrongLabel;
        public TextMeshProUGUI rightLabel;
        public TextMeshProUGUI mainQuestionLabel;

        [Header("Sound")]
        public AssetReferenceT<AudioClip> clickSoundRef;
        public AssetReferenceT<AudioClip> typerSoundRef;
        public AssetReferenceT<AudioClip>[] rightSoundRefs;
        public AssetReferenceT<AudioClip>[] wrongSoundRefs;
        [Header("Background")]
        public AssetReferenceT<Sprite>[] backgroundRefs;

        public GameObject endGame;
        public EasyLayout layout;
        public Image image;

        public Button audioButton;
        public Button skipButton;

        private AudioClip _clickSound;
        private AudioClip _typerSound;
        private List<AudioClip> _rightSounds = new List<AudioClip>();
        private List<AudioClip> _wrongSounds = new List<AudioClip>();
        private List<Sprite> _background = new List<Sprite>();
        private int _intRights;
        private int _intWrongs;
        /// <summary>
        /// Wrong answers on the current question only; PickQuestion resets it to 0. _intWrongs is
        /// the running total shown in wrongLabel.
        /// </summary>
        private int _countWrongs;
        private Question _currentQuestion;
        private AudioSource _sourceTyper;
        /// <summary>
        /// Question clips keyed by the question's audio file name, filled by LoadAudioCoroutine.
        /// </summary>
        public Dictionary<string, AudioClip> _audioQuestions = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Only the latest question-audio wait is tracked, so that it can be cancelled.
        /// </summary>
        private Coroutine _bgAudioCoroutine;

        protected QuestionContainerJson _loadedData;

        private void OnEnable()
        {
            if (image && !image.IsDestroyed())
            {
                image.sprite = _background.GetRandom();
            }
        }

        private void OnDisable()
        {
            // Counters and the loaded data are cleared, so the next visit starts from zero.
            _loadedData = null;
            _currentQuestion = null;
            _intRights = 0;
            _intWrongs = 0;
            _countWrongs = 0;
            if (_sourceTyper && _sourceTyper.isPlaying)
            {
                _sourceTyper.Stop();
            }
            // Cancelling the wait also cancels the unmute in its callback, so the sounds are
            // unmuted directly below.
            StopBgAudioCoroutine();
            UnmuteSounds();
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
            // Right arrow acts on key press and PageDown on key release; both advance the same way
            // as NextPart.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
            {
                AudioManager.Instance.PlayTapSound();
                NextPart();
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
            {
                AudioManager.Instance.PlayTapSound();
                // Going back calls LessonScene directly and leaves endGame as it is, unlike
                // NextPart.
                LessonScene.Instance.PrevPart();
            }
        }

        private void StopBgAudioCoroutine()
        {
            if (_bgAudioCoroutine != null)
            {
                StopCoroutine(_bgAudioCoroutine);
                _bgAudioCoroutine = null;
            }
        }

        public void NextPart()
        {
            endGame.SetActive(false);
            LessonScene.Instance.NextPart();
        }

        private void UnmuteSounds()
        {
            if (AudioManager.Instance.IsBackgroundEnabled())
            {
                AudioManager.Instance.ResetBackgroundVolume();
            }
            // Channels 0 and 1 go back to full volume. Channel 2, which plays the question audio,
            // is left untouched.
            AudioManager.Instance.SetVolumeMusicChannels(new List<int>() { 0, 1 }, 1);
        }

        private void MuteSounds()
        {
            if (AudioManager.Instance.IsBackgroundEnabled())
            {
                AudioManager.Instance.SetBackgroundVolume(0, false);
            }
            // Only channels 0 and 1 and the background are silenced, so the question audio on
            // channel 2 stays audible.
            AudioManager.Instance.SetVolumeMusicChannels(new List<int>() { 0, 1 }, 0);
        }

        public IEnumerator DelayAction(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }

        public void StartTyperSound()
        {
            // Nothing plays when action sounds are disabled or the typer clip failed to load.
            if (!AudioManager.Instance.IsActionEnabled() || !_typerSound) return;

            // The looping source is created once on a new GameObject and reused on later calls.
            if (!_sourceTyper)
            {
                var typerObject = new GameObject();
                _sourceTyper = typerObject.AddComponent<AudioSource>();
                _sourceTyper.clip = _typerSound;
                _sourceTyper.loop = true;
            }
            _sourceTyper.Play();
        }

        public void StopTyperSound()
        {
            if (_sourceTyper)
            {
                _sourceTyper.Stop();
            }
        }

        public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, Action<AsyncOperationHandle<T>, T> onComplete) where T : UnityEngine.Object
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid()) return;
            var handler = assetRef.LoadAssetAsync<T>();
            await handler.Task;
            // The handle is passed even on failure, so callers can store it for release; the asset
            // argument is null unless the load succeeded. Invalid references return early and call
            // nothing.
            onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : null);
        }

        /// <summary>
        /// Loads the assets one after another, not in parallel.
        /// </summary>
        public async Task LoadAssetsAsync()
        {
            await LoadAssetAsync(typerSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _typerSound = clip;
                }
            });

            foreach (var bgRef in backgroundRefs)
            {
                await LoadAssetAsync(bgRef, (handle, sprite) =>
                {
                    _handleSprites.Add(handle);
                    if (sprite != null && sprite)
                    {
                        _background.Add(sprite);
                    }
                });
            }

            foreach (var wrongRef in wrongSoundRefs)
            {
                await LoadAssetAsync(wrongRef, (handle, clip) =>
                {
                    _handleAudioClips.Add(handle);
                    if (clip != null && clip)
                    {
                        _wrongSounds.Add(clip);
                    }
                });
            }

            foreach (var rightRef in rightSoundRefs)
            {
                await LoadAssetAsync(rightRef, (handle, clip) =>
                {
                    _handleAudioClips.Add(handle);
                    if (clip != null && clip)
                    {
                        _rightSounds.Add(clip);
                    }
                });
            }

            await LoadAssetAsync(clickSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clickSound = clip;
                }
            });
        }

        /// <summary>
        /// Used both by the skip button and after the third wrong answer. Once the end screen is
        /// shown, it only advances the lesson.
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
            // Find returns null when no item is marked correct, so every question needs at least
            // one correct answer.
            var item = boxAnswer.items.Find(x => x.Data.isCorrect == true);
            var rightAnswer = item.Data;
            if (rightAnswer.isCorrect)
            {
                // The position of the right answer in the question picks the layout corner the
                // enlarged item grows from; index 2, for example, gives LowerLeft. Any other index
                // keeps the current corner.
                var index = Array.FindIndex<AnswerInfo>(_currentQuestion.answer, x => x.answer == rightAnswer.answer);
                switch (index)
                {
                    case 0:
                        layout.GroupPosition = Anchors.UpperLeft;
                        break;
                    case 1:
                        layout.GroupPosition = Anchors.UpperRight;
                        break;
                    case 2:
                        layout.GroupPosition = Anchors.LowerLeft;
                        break;
                    case 3:
                        layout.GroupPosition = Anchors.LowerRight;
                        break;
                    default:
                        break;
                }
                // The item grows to twice its size in 0.5 s; the layout is flagged on every frame
                // and recalculated once at the end.
                boxAnswer.items.Find(x => x.Data.answer == rightAnswer.answer).transform
                    .DOScale(2f, 0.5f).OnUpdate(delegate
                    {
                        layout.NeedUpdateLayout();
                    }).OnComplete(delegate
                    {
                        layout.UpdateLayout();
                    });

                if (container.Questions.Count <= 0)
                {
                    // On the last question the end screen shows and skip stays disabled for 3 s
                    // before it is enabled again. The blocker stays on.
                    endGame.SetActive(true);
                    skipButton.enabled = false;
                    skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Tiếp Theo";
                    StartCoroutine(DelayAction(3f, () =>
                    {
                        skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Tiếp Theo";
                        skipButton.enabled = true;
                    }));
                    return;
                }
                // The next question comes and the blocker lifts at 5 s, so the grown answer can't
                // be clicked again before then.
                StartCoroutine(DelayAction(5f, () =>
                {
                    // Stops a still-pending unmute from the previous question before PickQuestion
                    // starts the next one's audio.
                    StopBgAudioCoroutine();
                    PickQuestion();
                }));
                StartCoroutine(DelayAction(5f, () =>
                {
                    boxAnswer.blocker.SetActive(false);
                }));
            }
        }

        /// <summary>
        /// Passed through BoxAnswer to every AnswerItem and called from its ExecuteFirst. Input is
        /// blocked at once. The result is applied after 2.1 s for a right answer and after 2 s for
        /// a wrong one, around the time the item's own 2 s clock ends and its blinking starts.
        /// </summary>
        public void ChooseAnswer(AnswerInfo answerInfo)
        {
            boxAnswer.blocker.SetActive(true);
            skipButton.enabled = false;
            AudioManager.Instance.PlayEffectSound(_clickSound);
            if (answerInfo.isCorrect)
            {
                StartCoroutine(DelayAction(2.1f, () =>
                 {
                     _intRights++;
                     rightLabel.text = _intRights.ToString();
                     var index = Array.FindIndex<AnswerInfo>(_currentQuestion.answer, x => x.answer == answerInfo.answer);

                     switch (index)
                     {
                         case 0:
                             layout.GroupPosition = Anchors.UpperLeft;
                             break;
                         case 1:
                             layout.GroupPosition = Anchors.UpperRight;
                             break;
                         case 2:
                             layout.GroupPosition = Anchors.LowerLeft;
                             break;
                         case 3:
                             layout.GroupPosition = Anchors.LowerRight;
                             break;
                         default:
                             break;
                     }
                     boxAnswer.items.Find(x => x.Data.answer == answerInfo.answer).transform
                         .DOScale(2f, 0.5f).OnUpdate(delegate
                         {
                             layout.NeedUpdateLayout();
                         }).OnComplete(delegate
                         {
                             layout.UpdateLayout();
                         });

                     // Unlike the skip path, the end screen here enables skip at once. The blocker
                     // stays on, so only skip or the keys can continue.
                     if (container.Questions.Count <= 0)
                     {
                         endGame.SetActive(true);
                         skipButton.enabled = true;
                         skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Tiếp Theo";
                         return;
                     }
                     StartCoroutine(DelayAction(5f, () =>
                      {
                          StopBgAudioCoroutine();
                          PickQuestion();
                      }));
                     StartCoroutine(DelayAction(5f, () =>
                     {
                         boxAnswer.blocker.SetActive(false);
                     }));
                 }));
            }
            else
            {
                // The per-question count rises at once, so the 5 s check below can spot the third
                // miss. The shown total changes only after 2 s.
                _countWrongs++;
                StartCoroutine(DelayAction(2f, () =>
                {
                    _intWrongs++;
                    // Skip comes back after the first and second misses only. On the third, skip
                    // stays off and AutoChooseRightAnswer runs at 5 s.
                    if (_countWrongs < 3)
                    {
                        skipButton.enabled = true;
                    }
                    wrongLabel.text = _intWrongs.ToString();
                    AudioManager.Instance.PlayEffectSound(_wrongSounds.GetRandom());
                }));
                StartCoroutine(DelayAction(5f, () =>
                {
                    boxAnswer.blocker.SetActive(false);
                    if (_countWrongs == 3)
                    {
                        AutoChooseRightAnswer();
                    }
                }));
            }
        }

        /// <summary>
        /// Calls must be made only while container.Questions has entries. StartGame is reached
        /// through InitGame's count check, and the answer paths check the count before scheduling
        /// this.
        /// </summary>
        public void PickQuestion()
        {
            // An answer tapped within the first second keeps skip off until its own callbacks.
            StartCoroutine(DelayAction(1, () =>
            {
                skipButton.enabled = !boxAnswer.blocker.activeSelf;
            }));
            // The corner and scale left over from the previous question's enlarged answer are
            // reset before the new answers are shown.
            layout.GroupPosition = Anchors.UpperLeft;
            foreach (var answer in boxAnswer.items)
            {
                answer.transform.localScale = Vector3.one;
            }
            layout.NeedUpdateLayout();
            layout.UpdateLayout();
            _countWrongs = 0;

            // The question is removed as it is taken, so Questions.Count is the number still to
            // come.
            var question = container.Questions[0];
            _currentQuestion = question;
            container.Questions.RemoveAt(0);
            boxAnswer.SetData(question.answer, ChooseAnswer);
            mainQuestionLabel.text = question.question;
            PlayAudioCurentQuestion();
        }

        private IEnumerator LoadAudioCoroutine(string key, string path)
        {
            // A clip already stored is not loaded again.
            if (_audioQuestions.ContainsKey(key))
            {
                yield break;
            }
            var loader = new AudioClipLoader(path);
            yield return loader;
            // Another load of the same file may have finished first.
            if (loader.Result.Error == false && !_audioQuestions.ContainsKey(key))
            {
                // Added only when the loader reports no error, so failed files leave no entry and
                // their questions play silently.
                _audioQuestions.Add(key, loader.AudioClip);
            }
        }

        public void PlayAudioCurentQuestion()
        {
            // Audio plays only if its clip has already finished loading; otherwise the question
            // shows without sound and the audio button keeps its state.
            if (_audioQuestions.ContainsKey(_currentQuestion.questionAudio))
            {
                audioButton.enabled = false;
                MuteSounds();
                // The wait equals the clip length in seconds; for a 4.5 s clip, for example, the
                // button and the muted channels come back at 4.5 s.
                _bgAudioCoroutine = StartCoroutine(DelayAction(_audioQuestions[_currentQuestion.questionAudio].length, () =>
                {
                    audioButton.enabled = true;
                    UnmuteSounds();
                }));
                AudioManager.Instance.PlayMusicChannel(_audioQuestions[_currentQuestion.questionAudio], 2);
            }
        }

        private void LoadQuestionData()
        {
            Debug.Log("Bắt đầu tải dữ liệu câu hỏi.");

            var directory = new DirectoryInfo(LessonScene.Instance.GetCurrentPath());
            if (!directory.Exists)
            {
                Debug.Log("Thư mục câu hỏi không tồn tại.");
                return;
            }

            // Takes whichever JSON file GetFiles returns first. If the folder or the file is
            // missing, _loadedData stays as it was.
            var configFile = directory.GetFiles("*.json").FirstOrDefault();
            if (configFile == null)
            {
                Debug.Log("Không tìm thấy file cấu hình câu hỏi.");
                return;
            }

            var json = File.ReadAllText(configFile.FullName);
            // JsonUtility fills the fields of QuestionContainerJson from the file's matching keys.
            _loadedData = JsonUtility.FromJson<QuestionContainerJson>(json);
        }

        public Task LoadGameAssets()
        {
            Debug.Log("Start load QuizMN game assets...");
            // Assets load one after another. OnDestroy releases them once the object goes away.
            return LoadAssetsAsync();
        }

        [ContextMenu("StartGame")]
        public void StartGame()
        {
            wrongLabel.text = "0";
            rightLabel.text = "0";
            _intRights = 0;
            _intWrongs = 0;
            endGame.SetActive(false);
            boxAnswer.blocker.SetActive(false);
            skipButton.GetComponentInChildren<TextMeshProUGUI>().text = "Đáp Án";
            skipButton.enabled = true;
            PickQuestion();
        }

        public void PreloadGameData()
        {
            LoadQuestionData();
            // The container is replaced only when the file gave at least one question; otherwise
            // it keeps its existing questions.
            if (_loadedData != null && _loadedData.data.Count > 0)
            {
                container.SetData(_loadedData);
            }
            // When LessonScene is not there, audio paths are built on the persistent data folder
            // instead.
            var path = LessonScene.Instance ? LessonScene.Instance.GetCurrentPath() : Application.persistentDataPath + "/";
            foreach (var question in container.Questions)
            {
                if (!string.IsNullOrEmpty(question.questionAudio))
                {
                    // The audio name is appended to the folder path, for example ".../lesson/"
                    // plus "q1.mp3", so the path must end with a separator.
                    var audioPath = path + question.questionAudio;
                    LessonScene.Instance.AddIgnorePath(audioPath);
                    // Run on LessonScene, because coroutines on this object stop when it is
                    // deactivated; the loads continue while this part is hidden.
                    LessonScene.Instance.StartCoroutine(LoadAudioCoroutine(question.questionAudio, audioPath));
                }
            }
        }

        public void InitGame(bool isStart = true)
        {
            // A part with no questions is passed over at once. With isStart false, only the
            // sprites are built.
            if (container.Questions.Count == 0)
            {
                LessonScene.Instance.NextPart();
                return;
            }
            PreloadGame();
            if (isStart)
            {
                StartGame();
            }
        }

        [ContextMenu("Preload")]
        public void PreloadGame()
        {
            // The sprites of an earlier visit are made from files here, so they are destroyed too.
            foreach (var sprite in spriteCollection.Values.Values)
            {
                Destroy(sprite.texture);
                Destroy(sprite);
            }
            spriteCollection.Values.Clear();
            // Each answer text is used as an image file name relative to the lesson folder, and as
            // the key of its sprite.
            if (!container.Questions.Any()) return;
            var path = LessonScene.Instance ? LessonScene.Instance.GetCurrentPath() : Application.persistentDataPath + "/";
            foreach (var item in container.Questions)
            {
                foreach (var answer in item.answer)
                {
                    // Answers shared by several questions are loaded only once.
                    if (!spriteCollection.Values.ContainsKey(answer.answer))
                    {
                        // ReadAllBytes throws if the named image file does not exist.
                        var fileData = File.ReadAllBytes(path + answer.answer);
                        // LoadImage replaces the 2x2 placeholder with the image's own size. The
                        // sprite covers the whole texture, with a centered pivot.
                        var tex = new Texture2D(2, 2);
                        tex.LoadImage(fileData);
                        spriteCollection.Values.Add(answer.answer, Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
                    }
                }
            }
        }
    }
}
