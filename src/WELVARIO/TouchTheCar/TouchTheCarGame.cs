/*
 * A quiz minigame: each question shows its answers in boxes, and a car per answer drives in so the
 * player can tap one to pick it. OnEnable reads the quiz JSON from the lesson's current folder.
 * LoadGameAssets loads clips and car sprites through Addressables and keeps every handle so
 * OnDestroy can release it. StartView then opens the first question, and the cycle runs
 * LoadQuestionData, then OnClickedCar or AnswerClicked, then OnCongratulation, then NextQuestion,
 * until the data runs out and the lesson moves to its next part. Sprites must finish loading
 * before a question is built, since each answer slot takes one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;


namespace WELVARIO.TouchTheCar
{
    public class TouchTheCarGame : MonoBehaviour
    {
        [Header("Audios")] 
        public AssetReferenceT<AudioClip> clipCorrectRef;
        public AssetReferenceT<AudioClip> clipSlideUpRef;
        public AssetReferenceT<AudioClip> clipSlideDownRef;
        public AssetReferenceT<AudioClip> clipDingRef;
        public AssetReferenceT<AudioClip> clipTrumpetRef;
        public AssetReferenceT<AudioClip>[] clipWrongRefs;
        
        private AudioClip _clipCorrect;
        private AudioClip _clipSlideUp;
        private AudioClip _clipSlideDown;
        private AudioClip _clipDing;
        private AudioClip _clipTrumpet;
        /// <summary>
        /// Holds the handle of every audio load that reached the callback, whether it succeeded or
        /// failed, so OnDestroy can release it.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();
        /// <summary>
        /// Holds only clips that loaded; one is picked at random for each wrong tap.
        /// </summary>
        private List<AudioClip> _clipWrongs = new List<AudioClip>();

        [Header("Game ui")] 
        public GameObject BoxQuestion;
        public Text TextQuestion;
        public Text TextButton;
        public GameObject Road;
        /// <summary>
        /// Reshuffled for every question, and read by answer slot, so it needs at least as many
        /// sprites as a question has answers.
        /// </summary>
        private List<Sprite> _carColorSprites = new List<Sprite>();
        private List<AsyncOperationHandle<Sprite>> _handleSprites = new List<AsyncOperationHandle<Sprite>>();
        
        [Header("Cars")]
        public GameObject[] Cars;
        public Image[] CarColorImages;
        public AssetReferenceT<Sprite>[] _carColorSpriteRefs;
        
        [Header("Answers")] 
        public GameObject[] Answers;
        public Text[] TextAnswers;

        private QuizPlay loadedData;
        /// <summary>
        /// Slots of cars already driven away in the current question; taps on them are ignored and
        /// RemovedAllIncorrectCars skips them.
        /// </summary>
        private List<int> removedCars = new List<int>();
        /// <summary>
        /// Slot of the correct answer; it also indexes Cars and Answers, since slots, boxes and
        /// cars share one index.
        /// </summary>
        private int indexCorrect = 3;
        private int indexQuestion;

        private Color colorDefault = new Color(226/255f, 57/255f, 147/255f, 1);
        private Color colorCorrect = new Color(6/255f, 207/255f, 91/255f, 1);
        private Color colorWrong = new Color(255/255f, 78/255f, 111/255f, 1);

        /// <summary>
        /// Once true, car taps are ignored and the answer button advances to the next question
        /// instead of revealing.
        /// </summary>
        private bool isAnswered = false;
        /// <summary>
        /// Set by StartView; until then Update ignores the navigation keys.
        /// </summary>
        private bool canControl;

        /// <summary>
        /// Counts taps in the current question; the third tap ends the question even when every tap
        /// was wrong.
        /// </summary>
        private int countChoose;


        /// <summary>
        /// Every .json file in the folder is parsed in turn, so when there are several, the last
        /// one enumerated is the one kept.
        /// </summary>
        private void OnEnable()
        {
            string path = LessonScene.Instance.GetCurrentPath();
            
            if (System.IO.Directory.Exists(path))
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                foreach (var file in files)
                {
                    if (file.Extension == ".json")
                    {
                        string json = System.IO.File.ReadAllText(file.FullName);
                        loadedData = JsonUtility.FromJson<QuizPlay>(json);
                    }
                        
                }
            }

            // Without usable data the lesson skips straight to its next part.
            if (loadedData == null || loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
            }

            indexCorrect = 0;
        }

        private void OnDestroy()
        {
            foreach (var handle in _handleAudioClips)
            {
                Addressables.Release(handle);
            }

            foreach (var handle in _handleSprites)
            {
                Addressables.Release(handle);
            }
        }

        public void StartView()
        {
            canControl = true;
            indexQuestion = 0;

            LoadQuestionData();
        }
        
        /// <summary>
        /// Builds one question from loadedData.data[indexQuestion], resets per-question state, and
        /// slides the question, answer boxes and cars in.
        /// </summary>
        void LoadQuestionData()
        {
            if (loadedData == null || loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
                return;
            }
            
            // Touch stays off until the cars finish arriving.
            LessonScene.Instance.EnableTouched(false);
            
            Singleton<AudioManager>.Instance.PlayEffectSound(_clipSlideUp);

            countChoose = 0;
            isAnswered = false;
            TextButton.text = "Đáp án";
            removedCars.Clear();
            
            var data = loadedData.data[indexQuestion];
            
            TextQuestion.text = data.question;
             
            // Places the question box at x = 700, off to the right, so it can slide in to 0 over
            // half a second.
            BoxQuestion.transform.localPosition = new Vector3(700, BoxQuestion.transform.localPosition.y, BoxQuestion.transform.localPosition.z);
            BoxQuestion.transform.DOLocalMoveX(0, 0.5f);
            
            List<string> answers = new List<string>();
            foreach (var item in data.wrong)
            {
                answers.Add(item);
            }
            
            // Shuffling before the trim means that, with five wrong answers, two random ones are
            // dropped; with fewer than three, fewer slots are filled.
            answers.ShuffleInPlace();

            while (answers.Count > 3)
            {
                answers.RemoveAt(answers.Count - 1);
            }

            // With three wrong answers, answer_last puts the correct one at index 3. Otherwise the
            // integer Range excludes its maximum, so 0 to 3 can come up, last slot included.
            if (data.answer_last)
            {
                indexCorrect = answers.Count;
            }
            else
            {
                indexCorrect = UnityEngine.Random.Range(0, answers.Count + 1);
            }
            
            answers.Insert(indexCorrect, data.answer);
            
            _carColorSprites.ShuffleInPlace();

            for (int i = 0; i < answers.Count; i++)
            {
                TextAnswers[i].text = answers[i];
                
                CarColorImages[i].sprite = _carColorSprites[i];
                
                var boxAnswer = Answers[i];
                
                boxAnswer.GetComponent<Image>().color = colorDefault;
                boxAnswer.transform.localPosition = new Vector3(700, boxAnswer.transform.localPosition.y,
                    boxAnswer.transform.localPosition.z);

                Sequence seq = DOTween.Sequence();
                // Staggers the boxes: box 0 starts moving at 0.5 s and box 2 at 1.0 s.
                seq.AppendInterval(0.5f + i * 0.25f);
                seq.Append(boxAnswer.transform.DOLocalMoveX(0, 0.5f));
                seq.Play();

                var car = Cars[i];
                
                car.transform.localScale = Vector3.one * 0.9f;
                // (i % 2 * 2) - 1 gives -1 for even slots and +1 for odd ones, and the y term
                // gives +200 for slots 0 and 1 and -200 for slots 2 and 3. For slot 3 the car
                // starts at (-1000, -200), off to the left, and drives to x = 200.
                car.transform.localPosition = new Vector3(-1200 + ((i % 2 * 2) - 1) * 200,
                    -((i / 2 * 2) - 1) * 200,
                    car.transform.localPosition.z);
                    
                car.GetComponent<Animator>().Play("CarRun");

                Sequence seqCar = DOTween.Sequence();
                seqCar.AppendInterval(0.5f);
                seqCar.Append(car.transform.DOLocalMoveX(((i % 2 * 2) - 1) * 200, 2f));
                // Every car arrives at 2.5 s, so touch is enabled as soon as the first of these
                // callbacks runs.
                seqCar.AppendCallback(() =>
                {
                    LessonScene.Instance.EnableTouched(true);
                    car.GetComponent<Animator>().Play("CarIdle");
                });
                seqCar.Play();
            }
        }

        /// <summary>
        /// The index is the car's slot, which is also its answer slot.
        /// </summary>
        public void OnClickedCar(int index)
        {
            if (isAnswered)
                return;

            if (removedCars.Count > 0)
            {
                foreach (var item in removedCars)
                {
                    if (index == item)
                    {
                        return;
                    }
                }
            }

            countChoose++;
            
            // A wrong tap sends that car back and flashes its box five times, for 0.3 s each,
            // ending on the wrong colour.
            if (index != indexCorrect)
            {
                Singleton<AudioManager>.Instance.PlayEffectSound(_clipWrongs.GetRandom());
                
                RemoveIncorrectCar(index);

                Sequence seq = DOTween.Sequence();
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorWrong, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorDefault, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorWrong, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorDefault, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorWrong, 0.3f));
                seq.Play();
            }
            else
            {
                Singleton<AudioManager>.Instance.PlayEffectSound(_clipDing);
                
                Sequence seq = DOTween.Sequence();
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorCorrect, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorDefault, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorCorrect, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorDefault, 0.3f));
                seq.Append(Answers[index].GetComponent<Image>().DOColor(colorCorrect, 0.3f));
                seq.Play();
            }

            // Any slot other than the correct one is wrong, so a third wrong tap means every wrong
            // car has already been removed.
            if (countChoose >= 3 || index == indexCorrect)
            {
                OnAnswered();
            }
        }

        /// <summary>
        /// Records the slot before animating, so repeated taps on it are rejected. The car then
        /// reverses back to its start x over 2 s, after the given delay.
        /// </summary>
        void RemoveIncorrectCar(int index, float delay = 0f)
        {
            removedCars.Add(index);
            
            var car = Cars[index];
                    
            car.GetComponent<Animator>().Play("CarBack");

            Sequence seqCar = DOTween.Sequence();
            seqCar.AppendInterval(delay);
            seqCar.Append(car.transform.DOLocalMoveX(-1200 + ((index % 2 * 2) - 1) * 200, 2f));
            seqCar.Play();
        }

        /// <summary>
        /// Walks the fixed four slots and sends away each wrong car not already in removedCars.
        /// </summary>
        void RemovedAllIncorrectCars(float delay = 0f)
        {
            for (int i = 0; i < 4; i++)
            {
                if (i != indexCorrect)
                {
                    bool isRemoved = false;
                    if (removedCars.Count > 0)
                    {
                        foreach (var item in removedCars)
                        {
                            if (item == i)
                            {
                                isRemoved = true;
                                break;
                            }
                        }
                    }
                    
                    if (!isRemoved)
                    {
                        RemoveIncorrectCar(i, delay);
                    }
                }
            }
        }

        /// <summary>
        /// The same button first reveals the answer, then advances to the next question.
        /// </summary>
        public void AnswerClicked()
        {
            if (isAnswered)
            {
                NextQuestion();
                
                return;
            }

            OnAnswered();
        }

        /// <summary>
        /// Wrong cars leave at once. Since that call records every one of them, the delayed call
        /// inside OnCongratulation finds nothing left to remove.
        /// </summary>
        void OnAnswered()
        {
            isAnswered = true;
            
            RemovedAllIncorrectCars();
            OnCongratulation(3f);
        }

        /// <summary>
        /// The timeline runs as follows. At 1.5 s the correct sound plays and the car moves to the
        /// centre while scaling to 1.3. After a 0.5 s pause it shifts to x = 100 and the boxes show
        /// their result colours. 1.75 s later the trumpet plays, and 2 s after that the button
        /// changes label. The whole sequence takes about 6.75 s.
        /// </summary>
        void OnCongratulation(float delay)
        {
            LessonScene.Instance.EnableTouched(false);

            isAnswered = true;

            RemovedAllIncorrectCars(delay);

            var correctCar = Cars[indexCorrect];
            
            Sequence seq = DOTween.Sequence();
            
            seq.AppendInterval(1.5f);
            
            seq.AppendCallback(() =>
            {
                Singleton<AudioManager>.Instance.PlayEffectSound(_clipCorrect);
            });
            
            seq.Append(correctCar.transform.DOLocalMove(Vector3.zero, 0.5f));
            seq.Join(correctCar.transform.DOScale(1.3f, 0.5f));
            
            seq.AppendInterval(0.5f);
            
            seq.Append(correctCar.transform.DOLocalMoveX(100, 0.5f));
            
            seq.AppendCallback(() =>
            {
                ShowAnsweredQuestion();
                correctCar.GetComponent<Animator>().Play("CarCongratulation");
            });
            
            seq.AppendInterval(1.75f);
            
            seq.AppendCallback(() =>
            {
                Singleton<AudioManager>.Instance.PlayEffectSound(_clipTrumpet);
                LessonScene.Instance.DisableTouched(2f);
            });
            
            seq.AppendInterval(2);
            
            seq.AppendCallback(() =>
            {
                // The label changes here, but isAnswered is already true, so pressing the button
                // earlier also advances.
                TextButton.text = "Tiếp theo";
            });
            
            seq.Play();
        }

        /// <summary>
        /// Slides the boxes out, drives the correct car off to x = 1600 over 3 s, and only then
        /// moves on to the next question or the next lesson part.
        /// </summary>
        void NextQuestion()
        {
            LessonScene.Instance.EnableTouched(false);

            var correctCar = Cars[indexCorrect];
            
            Sequence seq = DOTween.Sequence();
            
            seq.AppendCallback(() =>
            {
                RemoveCurrentQuestion();
                correctCar.GetComponent<Animator>().Play("CarRun");
            });
            
            seq.AppendInterval(1f);
            
            seq.AppendCallback(() =>
            {
                Road.SetActive(true);
                
                Singleton<AudioManager>.Instance.PlayEffectSound(_clipSlideDown);
            });

            seq.AppendInterval(0.5f);
            
            seq.Append(correctCar.transform.DOLocalMoveX(1600, 3f));

            seq.AppendInterval(0.5f);

            seq.AppendCallback(() =>
            {
                // The index is advanced only after the exit animation, so LoadQuestionData never
                // sees a half-finished question.
                indexQuestion++;
                Road.SetActive(false);

                if (indexQuestion < loadedData.data.Count)
                {
                    LoadQuestionData();
                }
                else
                {
                    // Touch is restored before the lesson leaves this game, because it was turned
                    // off at the start of this method.
                    LessonScene.Instance.EnableTouched(true);
                    LessonScene.Instance.NextPart();
                }
            });
            
            seq.Play();
        }

        /// <summary>
        /// Colours every box in Answers, including boxes not filled in the current question.
        /// </summary>
        void ShowAnsweredQuestion()
        {
            for (int i = 0; i < Answers.Length; i++)
            {
                var answer = Answers[i];
                if (i == indexCorrect)
                {
                    answer.GetComponent<Image>().DOColor(colorCorrect, 0.5f);
                }
                else
                {
                    answer.GetComponent<Image>().DOColor(colorWrong, 0.5f);
                }
            }
        }

        /// <summary>
        /// Moves the question box and the answer boxes back to x = 700; box i starts after (i + 1)
        /// × 0.25 s.
        /// </summary>
        void RemoveCurrentQuestion()
        {
            BoxQuestion.transform.DOLocalMoveX(700, 0.5f);

            for (int i = 0; i < Answers.Length; i++)
            {
                var answer = Answers[i];

                Sequence seq = DOTween.Sequence();
                seq.AppendInterval((i + 1) * 0.25f);
                seq.Append(answer.transform.DOLocalMoveX(700, 0.5f));
                seq.Play();
            }
        }

        private void Update()
        {
            if (canControl)
            {
                // The arrow keys act on key down and the page keys on key up, and each moves the
                // lesson by one part.
                if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
                {
                    Singleton<AudioManager>.Instance.PlayTapSound();
                    
                    LessonScene.Instance.NextPart();
                }

                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
                {
                    Singleton<AudioManager>.Instance.PlayTapSound();
                    
                    LessonScene.Instance.PrevPart();
                }
            }
        }
        
        /// <summary>
        /// When the reference is null or its key is invalid, the method returns without calling
        /// onComplete, so no handle is recorded. Otherwise it awaits the load, then passes the
        /// handle together with the result, or null if the load failed.
        /// </summary>
        public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, Action<AsyncOperationHandle<T>, T> onComplete) where T : UnityEngine.Object
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid()) return;
            
            var handler = assetRef.LoadAssetAsync<T>();
            
            await handler.Task;
            
            onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : null);
        }
        
        /// <summary>
        /// Loads one asset at a time, each awaited before the next starts. List order follows the
        /// reference order, minus any failed loads.
        /// </summary>
        private async Task LoadAssetsAsync()
        {
            await LoadAssetAsync(clipCorrectRef, (handle,clip) =>
            {
                _handleAudioClips.Add(handle);
                
                // Unity's bool conversion also rejects an object that has been destroyed.
                if (clip != null && clip)
                {
                    _clipCorrect = clip;
                }
            });
            
            await LoadAssetAsync(clipSlideUpRef, (handle,clip) =>
            {
                _handleAudioClips.Add(handle);
                
                if (clip != null && clip)
                {
                    _clipSlideUp = clip;
                }
            });
            
            await LoadAssetAsync(clipSlideDownRef, (handle,clip) =>
            {
                _handleAudioClips.Add(handle);
                
                if (clip != null && clip)
                {
                    _clipSlideDown = clip;
                }
            });
            
            await LoadAssetAsync(clipDingRef, (handle,clip) =>
            {
                _handleAudioClips.Add(handle);
                
                if (clip != null && clip)
                {
                    _clipDing = clip;
                }
            });
            
            await LoadAssetAsync(clipTrumpetRef, (handle,clip) =>
            {
                _handleAudioClips.Add(handle);
                
                if (clip != null && clip)
                {
                    _clipTrumpet = clip;
                }
            });

            foreach (var assetRef in clipWrongRefs)
            {
                await LoadAssetAsync(assetRef, (handle, clip) =>
                {
                    _handleAudioClips.Add(handle);
                    if (clip != null && clip)
                    {
                        _clipWrongs.Add(clip);
                    }
                });
            }
            
            foreach (var assetRef in _carColorSpriteRefs)
            {
                await LoadAssetAsync(assetRef, (handle, sprite) =>
                {
                    _handleSprites.Add(handle);
                    
                    if (sprite != null && sprite)
                    {
                        _carColorSprites.Add(sprite);
                    }
                });
            }
        }
        /// <summary>
        /// Returns the loading task so the caller can await it before calling StartView.
        /// </summary>
        public Task LoadGameAssets()
        {
            Debug.Log("Start load TOUCH_THE_CAR game assets...");
            
            return LoadAssetsAsync();
        }
    }
}
