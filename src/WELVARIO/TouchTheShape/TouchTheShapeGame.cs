/*
 * Runs a quiz of up to four slots, in which answer cards slide in, shapes flip into view, and
 * touching a shape greys out its card. OnEnable reads the quiz JSON from the lesson's current
 * folder. StartView records the resting positions of the question box, answer cards and shapes,
 * and then LoadQuestionData animates each question in. The one answer button alternates between
 * two actions: revealing the correct slot, which clears the others and moves the right card and
 * shape to the centre, and advancing to the next question or the next lesson part. Audio clips and
 * face sprites come from Addressables through LoadGameAssets, and OnDestroy releases their
 * handles, so they must be loaded before StartView uses them.
 */
using DG.Tweening;
using WELVARIO.TouchTheChild;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TouchTheShape
{
    public class TouchTheShapeGame : MonoBehaviour
    {
        [Header("Audios")] public AssetReferenceT<AudioClip> clipQuestionShowRef, clipAnswerSlideRef, clipAnswerShowRef, clipAnswerClickRef, clipShapeShowRef;
        public AssetReferenceT<AudioClip>[] clipsConragRefs;
        /// <summary>
        /// Every handle returned by an audio load is kept here, failed ones included, so OnDestroy
        /// can release each of them.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();

        /// <summary>
        /// Null until LoadGameAssets fills them; a reference that is missing or fails to load
        /// leaves its field null.
        /// </summary>
        private AudioClip _clipQuestionShow, _clipAnswerSlide, _clipAnswerShow, _clipAnswerClick, _clipShapeShow;
        private List<AudioClip> _clipsConrags = new List<AudioClip>();
        [Header("Game ui")] public GameObject boxQuestion;
        public Text textQuestion, textButton;

        [Header("Shapes")] public GameObject[] shapes;
        public Image[] shapeFaces, shapeIcons;
        public AssetReferenceT<Sprite>[] faceSpriteRefs;
        private List<AsyncOperationHandle<Sprite>> _handleSprites = new List<AsyncOperationHandle<Sprite>>();

        /// <summary>
        /// Filled in the order of faceSpriteRefs, skipping failed loads. Index 0 is the face shown
        /// when a question appears, and index 1 is the face swapped in on the correct shape after
        /// the reveal.
        /// </summary>
        private List<Sprite> _faceSprites = new List<Sprite>();

        [Header("Answers")] public GameObject[] answers;
        public Image[] answerBG, answerShapes;
        public Text[] textAnswers;

        private QuizPlay loadedData;
        /// <summary>
        /// Position in loadedData.data of the question on screen; StartView resets it to 0 and
        /// NextQuestion advances it.
        /// </summary>
        private int indexQuestion;
        /// <summary>
        /// Slots already touched for the current question; a slot in this list ignores further
        /// touches until LoadQuestionData clears the list.
        /// </summary>
        private List<int> removedShapes = new List<int>();
        /// <summary>
        /// Slot holding the real answer; LoadQuestionData picks it, and the reveal and exit
        /// animations act on this slot.
        /// </summary>
        private int indexCorrect = 3;
        /// <summary>
        /// isAnswered switches the answer button from reveal to advance; canControl only becomes
        /// true in StartView and gates keyboard navigation in Update.
        /// </summary>
        private bool isAnswered, canControl;
        /// <summary>
        /// Resting local positions captured once by StartView; animations measure their off-screen
        /// starts and their end points from these.
        /// </summary>
        private List<Vector3> answerPoints = new List<Vector3>();
        private List<Vector3> shapePoints = new List<Vector3>();
        private Vector3 questionPoint;

        /// <summary>
        /// Card colours for slots 0 to 3 in order; the fifth, grey entry marks a touched card in
        /// OnClickedShape.
        /// </summary>
        private Color[] colorsAnswer = new Color[]
        {
            new Color(233f / 255f, 51f / 255f, 214f / 255f),
            new Color(248f / 255f, 43f / 255f, 106f / 255f),
            new Color(247f / 255f, 93f / 255f, 39f / 255f),
            new Color(247f / 255f, 147f / 255f, 39f / 255f),
            new Color(125f / 255f, 125f / 255f, 125f / 255f),
        };

        /// <summary>
        /// Parses every .json file in the lesson's current folder as a QuizPlay, so when there are
        /// several JSON files the one enumerated last wins. If nothing usable is found, the lesson
        /// moves on at once.
        /// </summary>
        private void OnEnable()
        {
            var currentFolder = LessonScene.Instance.GetCurrentPath();

            if (Directory.Exists(currentFolder))
            {
                var folder = new DirectoryInfo(currentFolder);

                foreach (var file in folder.GetFiles())
                {
                    // The extension check is an exact, case-sensitive string comparison.
                    if (file.Extension == ".json")
                    {
                        var loadedJson = File.ReadAllText(file.FullName);
                        loadedData = JsonUtility.FromJson<QuizPlay>(loadedJson);
                    }
                }
            }

            // A missing folder, no JSON file or an empty data list all skip this part of the
            // lesson.
            if (loadedData == null || loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
            }

            indexCorrect = 0;
        }

        /// <summary>
        /// Releases every Addressables handle collected during loading, whether or not its load
        /// succeeded.
        /// </summary>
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

        /// <summary>
        /// Entry point for showing the quiz: resets to the first question and turns on the
        /// arrow-key navigation in Update.
        /// </summary>
        public void StartView()
        {
            // Positions are read only on the first call, while the objects still sit at their
            // layout positions; later calls would otherwise record where the last animation left
            // them.
            if (answerPoints.Count == 0)
            {
                questionPoint = boxQuestion.transform.localPosition;

                foreach (var ans in answers)
                {
                    answerPoints.Add(ans.transform.localPosition);
                }

                foreach (var s in shapes)
                {
                    shapePoints.Add(s.transform.localPosition);
                }
            }

            canControl = true;

            indexQuestion = 0;
            LoadQuestionData();
        }

        /// <summary>
        /// Builds one question: up to three wrong options plus the answer fill slots from 0 upward.
        /// Staged tweens then bring in the question, the cards, their text and the shapes, and
        /// touch input is re-enabled after five seconds.
        /// </summary>
        private void LoadQuestionData()
        {
            if (loadedData == null || loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
                return;
            }

            // Touch is blocked while the entry animations play; the five-second sequence at the
            // end turns it back on.
            LessonScene.Instance.EnableTouched(false);

            isAnswered = false;
            // Resets the shared button to its reveal label, since OnCongratulation changes it.
            textButton.text = "Đáp án";

            removedShapes.Clear();

            var currentData = loadedData.data[indexQuestion];

            // The options are copied so that shuffling and trimming never alter the loaded quiz
            // data.
            var wrongs = new List<string>();

            foreach (var wrong in currentData.wrong)
            {
                wrongs.Add(wrong);
            }

            wrongs.ShuffleInPlace();

            // Keeps at most three wrong options so that, with the answer added, no more than four
            // slots are used; for example, five wrong options are shuffled and cut to three,
            // giving four cards.
            while (wrongs.Count > 3)
            {
                wrongs.RemoveAt(wrongs.Count - 1);
            }

            // With answer_last, the answer goes after all wrong options, for example slot 3 when
            // three remain. Otherwise Random.Range, whose upper bound is exclusive, picks any slot
            // from 0 to wrongs.Count inclusive.
            if (currentData.answer_last)
            {
                indexCorrect = wrongs.Count;
            }
            else
            {
                indexCorrect = UnityEngine.Random.Range(0, wrongs.Count + 1);
            }

            wrongs.Insert(indexCorrect, currentData.answer);

            Singleton<AudioManager>.Instance.PlayEffectSound(_clipQuestionShow);
            //Question data
            textQuestion.text = currentData.question;
            // The question box starts 500 units above its resting point and drops back in half a
            // second, while its text fades in after a 0.75 second pause.
            boxQuestion.transform.localPosition = new Vector3(questionPoint.x, questionPoint.y + 500f, questionPoint.z);
            boxQuestion.transform.DOLocalMoveY(questionPoint.y, 0.5f);
            DOTween.Sequence()
                .Append(textQuestion.DOFade(0, 0))
                .AppendInterval(0.75f)
                .Append(textQuestion.DOFade(1, 0.5f)).Play();

            for (int i = 0; i < wrongs.Count; i++)
            {
                var answer = answers[i];
                var answerShape = answerShapes[i];
                var textAnswer = textAnswers[i];
                var shape = shapes[i].transform;

                answerBG[i].color = colorsAnswer[i];

                // Slots are staggered by 0.25 seconds: for slot 2, delay is 1.0, so the card
                // slides in at 1.0 s, its text and shape image fade in at 2.5 s, and the shape
                // starts flipping at 3.0 s.
                float delay = 0.5f + (i * 0.25f);

                // Cards start 1500 units left of their resting point; both x and y are restored
                // because the reveal moves the correct card vertically.
                answer.transform.localPosition =
                    new Vector3(answerPoints[i].x - 1500f, answerPoints[i].y, answerPoints[i].z); //Default point
                answer.transform.localScale = Vector3.one;

                DOTween.Sequence()
                    .AppendInterval(delay)
                    .AppendCallback(() =>
                    {
                        Singleton<AudioManager>.Instance.PlayEffectSound(_clipAnswerSlide);
                    })
                    .Append(answer.transform.DOLocalMoveX(answerPoints[i].x, 0.5f))
                    .Play();

                textAnswer.text = wrongs[i];

                DOTween.Sequence()
                    .Append(answerShape.DOFade(0, 0))
                    .Join(textAnswer.DOFade(0, 0))
                    .AppendInterval(delay + 1.5f)
                    .AppendCallback(() =>
                    {
                        Singleton<AudioManager>.Instance.PlayEffectSound(_clipAnswerShow);
                    })
                    .Append(textAnswer.DOFade(1, 0.2f))
                    .Join(answerShape.DOFade(1, 0.2f))
                    .Play();

                // Faces and icons are restored to full opacity and normal scale because the
                // removal and exit animations fade them out and enlarge them to 1.5.
                shapeFaces[i].transform.localScale = Vector3.one;
                shapeFaces[i].DOFade(1, 0);
                // Requires at least one loaded face sprite.
                shapeFaces[i].sprite = _faceSprites[0];

                shapeIcons[i].transform.localScale = Vector3.one;
                shapeIcons[i].DOFade(1, 0);

                shape.gameObject.GetComponent<Animator>().Play("ShapeIdle");

                // Puts the shape back in its slot, since the reveal moves the correct one to the
                // centre.
                shape.localPosition =
                    shapePoints[i];

                // Shapes begin collapsed horizontally and flip open, shut, open, shut and open,
                // ending at full width 1.5 seconds after they start.
                shape.localScale = new Vector3(0, 1, 1);

                DOTween.Sequence()
                    .AppendInterval(delay + 2)
                    .AppendCallback(() =>
                    {
                        Singleton<AudioManager>.Instance.PlayEffectSound(_clipShapeShow);
                    })
                    .Append(shape.DOScaleX(1, 0.3f))
                    .Append(shape.DOScaleX(0, 0.3f))
                    .Append(shape.DOScaleX(1, 0.3f))
                    .Append(shape.DOScaleX(0, 0.3f))
                    .Append(shape.DOScaleX(1, 0.3f))
                    .Play();
            }

            // Five seconds covers the longest entry sequence for four slots: the last shape starts
            // flipping at 3.25 s and finishes at 4.75 s.
            DOTween.Sequence()
                .AppendInterval(5)
                .AppendCallback(() =>
                {
                    LessonScene.Instance.EnableTouched(true);
                })
                .Play();
        }

        /// <summary>
        /// Touch handler for a shape slot: greys the card and shakes the shape once per slot per
        /// question, and does nothing after the reveal.
        /// </summary>
        public void OnClickedShape(int index)
        {
            if (isAnswered) return;

            if (removedShapes.Count > 0)
            {
                foreach (var removed in removedShapes)
                {
                    if (index == removed) return;
                }
            }

            removedShapes.Add(index);

            Singleton<AudioManager>.Instance.PlayEffectSound(_clipAnswerClick);

            var shape = shapes[index];
            var card = answerBG[index];
            // The fifth, grey colour marks the slot as touched; OnCongratulation restores the
            // correct card's own colour if it was touched.
            card.color = colorsAnswer[4];

            shape.GetComponent<Animator>().Play("ShapeShake");
        }

        /// <summary>
        /// Clears every slot except the correct one, always walking all four slots, and each
        /// cleared card leaves 0.35 seconds after the one before it. With delay 1 and correct slot
        /// 1, slot 0's card leaves at 1.35 s, slot 2's at 1.70 s and slot 3's at 2.05 s.
        /// </summary>
        private void RemovedAllIncorrect(float delay = 0)
        {
            for (int i = 0; i < 4; i++)
            {
                if (i == indexCorrect) continue;

                var shape = shapes[i];
                var icon = shapeIcons[i];
                var face = shapeFaces[i];
                shape.GetComponent<Animator>().Play("ShapeIdle");
                // Icon and face swell and fade together, then the shape flips shut, open and shut
                // again, ending collapsed.
                DOTween.Sequence()
                    .AppendInterval(delay)
                    .Append(icon.DOFade(0, 0.5f))
                    .Join(icon.transform.DOScale(1.5f, 0.5f).SetEase(Ease.InBack))
                    .Join(face.DOFade(0, 0.5f))
                    .Join(face.transform.DOScale(1.5f, 0.5f).SetEase(Ease.InBack))
                    .Append(shape.transform.DOScaleX(0, 0.3f))
                    .Append(shape.transform.DOScaleX(1, 0.3f))
                    .Append(shape.transform.DOScaleX(0, 0.3f))
                    .Play();

                delay += 0.35f;
                //Answer
                var answer = answers[i];
                DOTween.Sequence()
                    .AppendInterval(delay)
                    .Append(answer.transform.DOLocalMoveX(answerPoints[i].x - 1500f, 0.5f)).Play();
            }
        }

        /// <summary>
        /// The first press of the shared button reveals the answer; the press after that moves on.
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

        private void OnAnswered()
        {
            isAnswered = true;
            OnCongratulation(1);
        }

        /// <summary>
        /// Reveals the correct slot: the wrong slots start clearing after the given delay, and 1.5
        /// seconds later a random congratulation clip plays while the question box moves down. The
        /// correct card then moves below the box and regains its colour while its shape grows to
        /// 1.75 at the centre. Touch stays blocked until the face, the button label and the shake
        /// have been switched at the end.
        /// </summary>
        void OnCongratulation(float delay)
        {
            LessonScene.Instance.EnableTouched(false);
            isAnswered = true;

            RemovedAllIncorrect(delay);

            // The correct card's height is measured from the question box's resting height, 625
            // units below it, while the box itself drops 250.
            var shape = shapes[indexCorrect];
            var face = shapeFaces[indexCorrect];
            var answer = answers[indexCorrect];
            var card = answerBG[indexCorrect];
            shape.GetComponent<Animator>().Play("ShapeIdle");
            //Question data
            DOTween.Sequence()
            .AppendInterval(delay + 1.5f)
            .AppendCallback(() =>
            {
                Singleton<AudioManager>.Instance.PlayEffectSound(_clipsConrags.GetRandom());
            })
            .Append(boxQuestion.transform.DOLocalMoveY(questionPoint.y - 250f, 0.4f))
            .Append(answer.transform.DOLocalMoveY(questionPoint.y - 625f, 0.4f))
            .Join(card.DOColor(colorsAnswer[indexCorrect], 0.4f))
            .Join(shape.transform.DOLocalMove(Vector3.zero, 0.5f))
            .Join(shape.transform.DOScale(1.75f, 0.5f))
            .AppendCallback(() =>
            {
                    // Requires a second loaded face sprite.
                    face.sprite = _faceSprites[1];
            })
            .AppendCallback(() =>
            {
                shape.GetComponent<Animator>().Play("ShapeShake");
            })
            .AppendCallback(() =>
            {
                textButton.text = "Tiếp theo";
            })
            .AppendCallback(() =>
            {
                LessonScene.Instance.EnableTouched(true);
            })
            .Play();
        }

        /// <summary>
        /// Sends the question box and the correct card off to the left while the correct shape
        /// collapses. It then loads the next question or, after the last one, re-enables touch and
        /// moves to the next lesson part.
        /// </summary>
        private void NextQuestion()
        {
            LessonScene.Instance.EnableTouched(false);

            //Question data
            DOTween.Sequence()
                .Append(boxQuestion.transform.DOLocalMoveX(questionPoint.x - 1500f, 0.5f))
                .Append(answers[indexCorrect].transform.DOLocalMoveX(answerPoints[indexCorrect].x - 1500f, 0.5f))
                .Join(shapeFaces[indexCorrect].DOFade(0, 0.5f))
                .Join(shapeFaces[indexCorrect].transform.DOScale(1.5f, 0.5f).SetEase(Ease.InBack))
                .Join(shapeIcons[indexCorrect].DOFade(0, 0.5f))
                .Join(shapeIcons[indexCorrect].transform.DOScale(1.5f, 0.5f).SetEase(Ease.InBack))
                .Join(shapes[indexCorrect].transform.DOScaleX(0, 0.5f))
                .AppendCallback(() =>
                {
                    // The index advances only once the exit animation finishes, so
                    // LoadQuestionData reads the next entry.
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

        /// <summary>
        /// Keyboard navigation between lesson parts, active only after StartView; the arrow keys
        /// react on press and Page Up and Page Down on release.
        /// </summary>
        void Update()
        {
            if (!canControl) return;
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

        public void PlayEffect()
        {
            Singleton<AudioManager>.Instance.PlayTapSound();
        }

        /// <summary>
        /// Loads one Addressables asset and hands the handle and result to the callback. A null or
        /// invalid reference returns without calling it. A failed load passes the default value, so
        /// the caller still receives the handle to release.
        /// </summary>
        public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, Action<AsyncOperationHandle<T>, T> onComplete)
            where T : UnityEngine.Object
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid()) return;
            var handler = assetRef.LoadAssetAsync<T>();
            await handler.Task;
            onComplete?.Invoke(handler, handler.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded
                ? handler.Result
                : default(T));
        }

        /// <summary>
        /// Loads run one after another.
        /// </summary>
        private async Task LoadAssetsAsync()
        {
            // Each load is awaited before the next starts, so the order in _clipsConrags and
            // _faceSprites follows the order of their references, less any that failed.
            await LoadAssetAsync(clipQuestionShowRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                // The implicit bool test also rejects Unity objects that have been destroyed.
                if (clip != null && clip)
                {
                    _clipQuestionShow = clip;
                }
            });
            await LoadAssetAsync(clipAnswerSlideRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipAnswerSlide = clip;
                }
            });
            await LoadAssetAsync(clipAnswerShowRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipAnswerShow = clip;
                }
            });
            await LoadAssetAsync(clipAnswerClickRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipAnswerClick = clip;
                }
            });
            await LoadAssetAsync(clipShapeShowRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _clipShapeShow = clip;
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
                    }
                });
            }
            // Sprite order matters: LoadQuestionData uses index 0 and OnCongratulation uses index
            // 1.
            foreach (var faceRef in faceSpriteRefs)
            {
                await LoadAssetAsync(faceRef, (handle, sprite) =>
                {
                    _handleSprites.Add(handle);
                    if (sprite != null && sprite)
                    {
                        _faceSprites.Add(sprite);
                    }
                });
            }
        }

        /// <summary>
        /// Public hook for preloading; it returns the task so a caller can wait until every clip
        /// and sprite is loaded before calling StartView.
        /// </summary>
        public Task LoadGameAssets()
        {
            Debug.Log("Start load TOUCH_THE_SHAPE game assets...");
            return LoadAssetsAsync();
        }
    }
}
