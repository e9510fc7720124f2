/*
 * Runs a four-choice quiz inside a lesson part. Questions come from a JSON file in the lesson
 * folder, answers slide in beside kid figures, and the button reveals the correct one with a
 * scripted celebration. LoadGameAssets fills the audio clips from Addressables, and OnDestroy
 * releases each recorded handle. StartView opens the first question, and AnswerClicked then
 * alternates between reveal (OnAnswered, OnCongratulation) and advance (NextQuestion), which calls
 * LoadQuestionData again or hands over with NextPart. Touch is switched off through
 * LessonScene.EnableTouched while tween sequences run, and back on when they end.
 */
using DG.Tweening;
using WELVARIO.TouchTheCar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TouchTheChild
{
    public class TouchTheChildGame : MonoBehaviour
    {
        [Header("Audios")]
        public AssetReferenceT<AudioClip> clipQuestionShowRef;
        public AssetReferenceT<AudioClip> clipAnswerShowRef;
        public AssetReferenceT<AudioClip> clipKidShowRef;
        public AssetReferenceT<AudioClip> clipClickedRef;
        public AssetReferenceT<AudioClip>[] clipsConragRefs;
        private AudioClip _clipQuestionShow;
        private AudioClip _clipAnswerShow;
        private AudioClip _clipKidShow;
        private AudioClip _clipClicked;
        /// <summary>
        /// Every handle passed to a load callback, failed loads included, so OnDestroy can release
        /// them all.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();
        /// <summary>
        /// Celebration clips that loaded, in the order of clipsConragRefs. Failed loads are
        /// skipped, so indices need not match the references.
        /// </summary>
        private List<AudioClip> _clipsConrags = new List<AudioClip>();

        [Header("Game ui")]
        public GameObject boxQuestion;
        public Text textQuestion;
        public Text textButton;

        [Header("Kids")]
        public GameObject[] kids;
        public Image[] kidColorImages;
        public List<Text> kidNameTexts;

        [Header("Answers")]
        public GameObject[] answers;
        public Text[] textAnswers;

        [Header("Ending")]
        public GameObject resultImage;
        public Text resultText;
        public GameObject teacherFace;

        /// <summary>
        /// Quiz parsed from the last .json file read in OnEnable. It stays null when the folder or
        /// any JSON file is missing.
        /// </summary>
        private QuizPlay loadedData;
        /// <summary>
        /// Slot (0 to 3) of the correct answer for the current question. The initial 3 is replaced
        /// with 0 in OnEnable and recomputed in each LoadQuestionData.
        /// </summary>
        private int indexQuestion, indexCorrect = 3;
        /// <summary>
        /// False while a question waits for its reveal. True afterwards, which blocks kid taps and
        /// makes AnswerClicked advance instead of reveal.
        /// </summary>
        private bool isAnswered;
        /// <summary>
        /// Kid indices already tapped in the current question, so each kid is marked at most once.
        /// Cleared for every new question.
        /// </summary>
        private List<int> removedKids = new List<int>();
        /// <summary>
        /// Resting local positions of answers and kids, captured once in StartView and used as home
        /// positions that tweens return to or offset from.
        /// </summary>
        private List<Vector3> answerPoints = new List<Vector3>();
        private List<Vector3> kidPoints = new List<Vector3>();

        /// <summary>
        /// Set in StartView, and lets Update react to the arrow and page keys.
        /// </summary>
        private bool canControl;

        private void OnEnable()
        {
            // Every .json file in the folder is parsed in turn, and each one overwrites
            // loadedData, so only the last file GetFiles returns is used.
            string folderPath = LessonScene.Instance.GetCurrentPath();
            if (Directory.Exists(folderPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    if (fileInfo.Extension == ".json")
                    {
                        string dataAsJson = File.ReadAllText(fileInfo.FullName);
                        loadedData = JsonUtility.FromJson<QuizPlay>(dataAsJson);
                    }
                }
            }

            // With no quiz to show, the lesson skips straight to its next part.
            if (loadedData == null || loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
            }

            indexCorrect = 0;
        }

        private void OnDestroy()
        {
            // Releases each Addressables handle once, so the loaded clips can be unloaded.
            foreach (var handle in _handleAudioClips)
            {
                Addressables.Release(handle);
            }
        }

        #region logic

        public void StartView()
        {
            // Positions are captured only on the first call, while every object still sits where
            // the scene placed it. Later calls would otherwise record positions left behind by
            // tweens.
            if (answerPoints.Count == 0)
            {
                foreach (var answer in answers)
                {
                    answerPoints.Add(answer.transform.localPosition);
                }

                foreach (var kid in kids)
                {
                    kidPoints.Add(kid.transform.localPosition);
                }
            }
            canControl = true;
            indexQuestion = 0;
            LoadQuestionData();
        }

        /// <summary>
        /// Builds one question from loadedData[indexQuestion] and stages all entry tweens. Touch
        /// stays off until the last kid has appeared.
        /// </summary>
        private void LoadQuestionData()
        {
            if (loadedData == null || loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
                return;
            }
            LessonScene.Instance.EnableTouched(false);
            Singleton<AudioManager>.Instance.PlayEffectSound(_clipQuestionShow);
            isAnswered = false;
            textButton.text = "Đáp án";
            removedKids.Clear();

            QuizData currentData = loadedData.data[indexQuestion];
            textQuestion.text = currentData.question;

            // Offsets the box 200 units above its current y, so the tween slides it down to 0.
            boxQuestion.transform.localPosition = new Vector3(0, boxQuestion.transform.localPosition.y + 200, boxQuestion.transform.localPosition.z);
            boxQuestion.transform.DOLocalMoveY(0, 0.5f);

            // Up to three shuffled wrong answers are kept, then the correct one is inserted,
            // giving at most four options.
            List<string> allAnswers = new List<string>();
            foreach (string wrong in currentData.wrong)
            {
                allAnswers.Add(wrong);
            }

            allAnswers.ShuffleInPlace();

            while (allAnswers.Count > 3)
            {
                allAnswers.RemoveAt(allAnswers.Count - 1);
            }

            // answer_last puts the correct answer after the kept wrong ones. Otherwise the
            // exclusive upper bound of Random.Range yields any slot from 0 to the count. With
            // three wrong answers the slot is 3, or a random slot from 0 to 3.
            if (currentData.answer_last)
            {
                indexCorrect = allAnswers.Count;
            }
            else
            {
                indexCorrect = UnityEngine.Random.Range(0, allAnswers.Count + 1);
            }
            allAnswers.Insert(indexCorrect, currentData.answer);

            // The result text shows the letter of the correct slot, for example slot 2 gives C.
            string[] nameKeys = { "A", "B", "C", "D" };
            teacherFace.GetComponent<Animator>().Play("TeacherIdle");
            resultText.text = nameKeys[indexCorrect];

            // Each option resets its answer and kid from the cached home positions, which undoes
            // the drops and scale-outs of the previous question.
            for (int i = 0; i < allAnswers.Count; i++)
            {
                textAnswers[i].text = allAnswers[i];

                var answer = answers[i];
                answer.transform.localPosition = new Vector3(answerPoints[i].x + 2000, answerPoints[i].y, answerPoints[i].z);
                answer.transform.localScale = Vector3.one;
                // Answers enter in pairs: the delays for slots 0 to 3 are 0.5, 0.75, 1.0 and 1.25
                // seconds.
                DOTween.Sequence()
                    .AppendInterval(0.5f + (i / 2) * 0.5f + (i % 2) * 0.25f)
                    .Append(answer.transform.DOLocalMoveX(answerPoints[i].x, 0.5f))
                    .AppendCallback(() =>
                    {
                        Singleton<AudioManager>.Instance.PlayEffectSound(_clipAnswerShow);
                    })
                    .Play();

                var kid = kids[i];
                kid.transform.localPosition = kidPoints[i];
                kid.GetComponent<Animator>().Play("KidIdle");
                kidColorImages[i].color = Color.white;
                kidNameTexts[i].color = Color.red;
                kid.transform.localScale = Vector3.zero;
                // Kids pop in at 1.5, 2.0, 2.5 and 3.0 seconds. With the 0.4 second scale, the
                // last one finishes at 3.4.
                DOTween.Sequence()
                    .AppendInterval(1.5f + (0.5f * i))
                    .Append(kid.transform.DOScale(1, 0.4f).SetEase(Ease.OutBack))
                    .AppendCallback(() =>
                    {
                        Singleton<AudioManager>.Instance.PlayEffectSound(_clipKidShow);
                    })
                    .Play();
            }

            // Re-enables touch at 3.5 seconds, just after the last kid tween ends.
            DOTween.Sequence()
                .AppendInterval(3.5f)
                .AppendCallback(() =>
                {
                    LessonScene.Instance.EnableTouched(true);
                })
                .Play();
        }

        /// <summary>
        /// Marks a tapped kid as a wrong guess with a shake and swapped colours. Taps after the
        /// reveal, or on a kid already marked, do nothing.
        /// </summary>
        public void OnClickedKid(int index)
        {
            if (isAnswered)
                return;

            if (removedKids.Count > 0)
            {
                foreach (var removedKid in removedKids)
                {
                    if (index == removedKid)
                        return;
                }
            }

            removedKids.Add(index);

            Singleton<AudioManager>.Instance.PlayEffectSound(_clipClicked);
            kids[index].GetComponent<Animator>().Play("KidShake");
            kidColorImages[index].color = Color.red;
            kidNameTexts[index].color = Color.white;
        }

        /// <summary>
        /// Shakes each non-correct kid of the four slots and drops it 600 units, staggering each
        /// kid by 0.35 seconds. Each answer scales out at the following step. With delay 3, the
        /// kids start at 3.0, 3.35 and 3.7, and their answers at 3.35, 3.7 and 4.05.
        /// </summary>
        private void RemovedAllIncorrect(float delay = 0)
        {
            for (int i = 0; i < 4; i++)
            {
                if (i == indexCorrect)
                    continue;

                var kid = kids[i];
                kid.GetComponent<Animator>().Play("KidShake");
                DOTween.Sequence()
                    .AppendInterval(delay)
                    .Append(kid.transform.DOLocalMoveY(kid.transform.localPosition.y - 600f, 1f).SetEase(Ease.OutBack))
                    .Play();
                delay += 0.35f;

                var answer = answers[i];
                DOTween.Sequence()
                    .AppendInterval(delay)
                    .Append(answer.transform.DOScale(0, 0.5f))
                    .Play();
            }
        }

        /// <summary>
        /// The same button first reveals, then advances, switched by isAnswered.
        /// </summary>
        public void AnswerClicked()
        {
            if (isAnswered)
            {
                NextQuestion();
            }
            else
            {
                OnAnswered();
            }
        }

        /// <summary>
        /// Sets isAnswered before any tween starts, so kid taps stop at once.
        /// </summary>
        private void OnAnswered()
        {
            isAnswered = true;
            RemovedAllIncorrect(1.5f);

            OnCongratulation(3);
        }

        /// <summary>
        /// Stages the reveal starting delay seconds from now. It ends by relabelling the button and
        /// re-enabling touch, after which the next press goes to NextQuestion.
        /// </summary>
        private void OnCongratulation(float delay)
        {
            LessonScene.Instance.EnableTouched(false);
            isAnswered = true;
            RemovedAllIncorrect(delay);

            var answer = answers[indexCorrect];
            DOTween.Sequence()
                .AppendInterval(delay + 0.5f)
                .Append(answer.transform.DOLocalMoveX(0, 0.5f))
                .Play();

            var kid = kids[indexCorrect];
            // The correct kid moves to the x of slot 0 over indexCorrect * 0.25 seconds, so slot 0
            // moves instantly and slot 3 takes 0.75 seconds. The teacher and result image then
            // slide in, the answer letter blinks twice, and the kid bounces four times, each step
            // in order.
            DOTween.Sequence()
                .AppendInterval(delay + 1)
                .Append(kid.transform.DOLocalMoveX(kidPoints[0].x, indexCorrect * 0.25f))
                .Append(teacherFace.transform.DOLocalMoveY(0, 0.5f))
                .Append(resultImage.transform.DOLocalMoveY(0, 0.25f))
                .AppendCallback(() =>
                {
                    // Plays a celebration clip chosen by GetRandom from the ones that loaded.
                    Singleton<AudioManager>.Instance.PlayEffectSound(_clipsConrags.GetRandom());
                })
                .Append(resultText.DOFade(0f, 0.25f))
                .Append(resultText.DOFade(1f, 0.25f))
                .Append(resultText.DOFade(0f, 0.25f))
                .Append(resultText.DOFade(1f, 0.25f))
                .AppendCallback(() =>
                {
                    teacherFace.GetComponent<Animator>().Play("TeacherShake");
                })
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y + 50f, 0.4f))
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y, 0.4f))
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y + 50f, 0.4f))
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y, 0.4f))
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y + 50f, 0.4f))
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y, 0.4f))
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y + 50f, 0.4f))
                .Append(kid.transform.DOLocalMoveY(kidPoints[0].y, 0.4f))
                .AppendCallback(() =>
                {
                    // The button is relabelled only after the whole celebration, together with
                    // touch being re-enabled.
                    textButton.text = "Tiếp theo";
                })
                .AppendCallback(() =>
                {
                    LessonScene.Instance.EnableTouched(true);
                })
                .Play();
        }

        /// <summary>
        /// Clears the reveal in order: the question box goes up, the correct answer and result
        /// image go out, then the kid and teacher drop. After a 0.5 second pause it loads the next
        /// question, or after the last one re-enables touch and calls NextPart.
        /// </summary>
        private void NextQuestion()
        {
            LessonScene.Instance.EnableTouched(false);

            var kid = kids[indexCorrect];
            DOTween.Sequence()
                .Append(boxQuestion.transform.DOLocalMoveY(boxQuestion.transform.localPosition.y + 200, 0.5f))
                .Append(answers[indexCorrect].transform.DOScale(0, 0.5f))
                .Join(resultImage.transform.DOLocalMoveY(-700, 0.25f))
                .Append(kid.transform.DOLocalMoveY(kid.transform.localPosition.y - 600, 1).SetEase(Ease.OutBack))
                .Join(teacherFace.transform.DOLocalMoveY(-700, 1).SetEase(Ease.OutBack))
                .AppendInterval(0.5f)
                .AppendCallback(() =>
                {
                    // indexQuestion advances only after the exit tweens, so LoadQuestionData reads
                    // the next entry.
                    indexQuestion++;
                    if (indexQuestion < loadedData.data.Count)
                    {
                        LoadQuestionData();
                    }
                    else
                    {
                        LessonScene.Instance.EnableTouched(true);
                        LessonScene.Instance.NextPart();
                    }
                })
                .Play();
        }
        #endregion

        #region Controll
        /// <summary>
        /// While canControl is set, right arrow (on press) or Page Down (on release) goes to the
        /// next lesson part, and left arrow or Page Up goes to the previous one.
        /// </summary>
        private void Update()
        {
            if (canControl)
            {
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

        #endregion
        public void PlayEffect()
        {
            Singleton<AudioManager>.Instance.PlayTapSound();
        }

        #region load asset
        /// <summary>
        /// Returns without calling onComplete when the reference is null or its key is invalid, so
        /// no handle is recorded for it. Otherwise the callback always gets the handle, with the
        /// result on success and default on failure.
        /// </summary>
        public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, System.Action<AsyncOperationHandle<T>, T> onComplete) where T : UnityEngine.Object
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid())
                return;

            var handler = assetRef.LoadAssetAsync<T>();

            await handler.Task;

            onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : default);
        }

        /// <summary>
        /// Loads the clips one after another, each awaited before the next starts. Each callback
        /// records the handle and keeps the clip only when Unity reports it as a live object.
        /// </summary>
        private async Task LoadAssetsAsync()
        {
            await LoadAssetAsync(clipQuestionShowRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipQuestionShow = clip;
                }
            });

            await LoadAssetAsync(clipAnswerShowRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipAnswerShow = clip;
                };
            });

            await LoadAssetAsync(clipKidShowRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipKidShow = clip;
                };
            });

            await LoadAssetAsync(clipClickedRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipClicked = clip;
                }
            });

            foreach (var clipRef in clipsConragRefs)
            {
                await LoadAssetAsync(clipRef, (handle, clip) =>
                {
                    _handleAudioClips.Add(handle);
                    if (clip != null && clip)
                    {
                        _clipsConrags.Add(clip);
                    };
                });
            }
        }

        /// <summary>
        /// The clip fields stay unset until the returned task completes.
        /// </summary>
        public Task LoadGameAssets()
        {
            Debug.Log("Start load TOUCH_THE_SHAPE game assets...");
            return LoadAssetsAsync();
        }
        #endregion
    }
}
