/*
 * Runs a four-option poll inside a lesson part. InitGame reads the first JSON file in the lesson's
 * current folder, the container shuffles it into a queue, and StartGame resets four per-position
 * tallies and shows the first question. ChooseAnswer counts each pick by answer position, blocks
 * further picks and fades the other options, and NexQuestion then pops the next question. Once the
 * queue is empty, NexQuestion shows result pages ranked from most to least picked, each with its
 * final text, count and percentage, and moves to the next lesson part when the pages run out.
 * Audio clips load separately through LoadGameAssets and are released in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TNKS
{
    public class TNKSGame : MonoBehaviour
    {
        // questions
        public TNKSGameContainer container;

        //box Answer
        public BoxAnswer boxAnswer;

        //Ending game
        public GameObject boxFinal;

        //Question
        public TextMeshProUGUI mainQuestionLabel;
        public TextMeshProUGUI leftQuestionLabel;
        /// <summary>
        /// Indexed by answer position 0–3, like _countChoosed; StartGame writes one per tally, so
        /// at least four labels are needed.
        /// </summary>
        public TextMeshProUGUI[] choosedAnswerLabels;
        public TextMeshProUGUI buttonSkipLabel;

        //button skip
        public Image btnSkipColor;
        public Color defaultColor;
        public Color endColor;

        //final
        public TextMeshProUGUI contentFinalLabel;
        public TextMeshProUGUI answerTypeLabel;
        public TextMeshProUGUI percentLabel;
        public TextMeshProUGUI countChooseLabel;

        //frame
        public Image image;
        public Color[] frameBG;

        //Blocker
        public GameObject blocker;

        //Assets
        public AssetReferenceT<AudioClip> clickSoundRef;
        public AssetReferenceT<AudioClip> typerSoundRef;
        public AssetReferenceT<AudioClip>[] answerSoundRefs;
        public AssetReferenceT<AudioClip>[] infoSoundRefs;
        private List<AudioClip> _answerSounds = new List<AudioClip>();
        private List<AudioClip> _infoSounds = new List<AudioClip>();
        /// <summary>
        /// Four tallies, one per answer position. They stay null until StartGame creates them, so
        /// ChooseAnswer and the result pages depend on StartGame having run.
        /// </summary>
        private Gate[] _countChoosed = new Gate[4];
        /// <summary>
        /// Every handle from LoadAssetsAsync, failed ones included, kept for release in OnDestroy.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();

        //Contents
        private QuestionContainerJson _loadedData;
        private Question _mainQuestion; //main question
        /// <summary>
        /// Picks across all questions; the denominator for the result percentages.
        /// </summary>
        private int _totalAnswerCount = 0;
        /// <summary>
        /// Rank of the sorted tallies that the result page shows; 0 is the most picked.
        /// </summary>
        private int _curentPageFinal = 0;


        private AudioSource _sourceTyper;
        private AudioClip _clickSound;
        private AudioClip _typerSound;

        private void OnEnable()
        {
            // GetRandom on an empty list depends on that helper; the list is empty when no sound
            // has loaded.
            image.color = frameBG.GetRandom();
            if (Singleton<AudioManager>.Instance)
            {
                Singleton<AudioManager>.Instance.PlayEffectSound(_infoSounds.GetRandom());
            }
        }

        private void OnDisable()
        {
            if (_sourceTyper && _sourceTyper.isPlaying)
            {
                _sourceTyper.Stop();
            }
        }

        private void OnDestroy()
        {
            foreach (var handle in _handleAudioClips)
            {
                Addressables.Release(handle);
            }
        }

        /// <summary>
        /// Right arrow or Page Down moves to the next lesson part and Left arrow or Page Up moves
        /// back, each with a tap sound, whatever the poll's state.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
            {
                Singleton<AudioManager>.Instance.PlayTapSound();
                NextPart();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
            {
                Singleton<AudioManager>.Instance.PlayTapSound();
                LessonScene.Instance.PrevPart();
            }
        }


        /// <summary>
        /// The looping source is created on a new GameObject on first use and reused afterwards.
        /// Nothing plays when actions are disabled or the typer clip did not load.
        /// </summary>
        public void StartTyperSound()
        {
            if (!Singleton<AudioManager>.Instance.IsActionEnabled())
                return;
            if (!_typerSound)
                return;
            if (!_sourceTyper)
            {
                var go = new GameObject();
                _sourceTyper = go.AddComponent<AudioSource>();
                _sourceTyper.clip = _typerSound;
                _sourceTyper.loop = true;
            }

            _sourceTyper.Play();
        }

        public void StopTyperSound()
        {
            if (!_sourceTyper)
                return;
            _sourceTyper.Stop();
        }

        public void SetPixelPerfect(bool perfect)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            if (!canvas)
                return;
            canvas.pixelPerfect = perfect;
        }

        /// <summary>
        /// The returned task finishes once every clip has been tried, one after another.
        /// </summary>
        public Task LoadGameAssets()
        {
            Debug.Log("Start load TNDS game assets...");
            return LoadAssetsAsync();
        }

        private void NextPart()
        {
            LessonScene.Instance.NextPart();
        }

        IEnumerator DelayAction(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }

        /// <summary>
        /// Calls onComplete even when loading fails, passing the handle and a null clip, so callers
        /// still record the handle. A null or invalid key returns without calling it.
        /// </summary>
        private async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, Action<AsyncOperationHandle<T>, T> onComplete) where T : UnityEngine.Object
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid())
                return;
            AsyncOperationHandle<T> handler = assetRef.LoadAssetAsync<T>();
            await handler.Task;
            onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : default);
        }

        /// <summary>
        /// Loads info clips, then answer clips, then the click and typer clips, awaiting each load
        /// so the lists keep reference order. A failed clip is left out of its list or leaves its
        /// field unset.
        /// </summary>
        private async Task LoadAssetsAsync()
        {
            //load audios
            foreach (var cRef in infoSoundRefs)
            {
                await LoadAssetAsync(cRef,
                    (handle, clip) =>
                    {
                        _handleAudioClips.Add(handle);
                        if (clip != null && clip)
                        {
                            _infoSounds.Add(clip);
                        }
                    });
            }

            foreach (var cRef in answerSoundRefs)
            {
                await LoadAssetAsync(cRef,
                    (handle, clip) =>
                    {
                        _handleAudioClips.Add(handle);
                        if (clip != null && clip)
                        {
                            _answerSounds.Add(clip);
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

            await LoadAssetAsync(typerSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                if (clip != null && clip)
                {
                    _typerSound = clip;
                }
            });
        }

        /// <summary>
        /// Records one pick. The full-screen blocker stays up for 1 s, after which a random answer
        /// clip plays, while boxAnswer.blocker stays up until NexQuestion clears it.
        /// </summary>
        public void ChooseAnswer(AnswerInfo answerInfo)
        {
            blocker.SetActive(true);
            StartCoroutine(DelayAction(1.0f, () =>
            {
                blocker.SetActive(false);
                Singleton<AudioManager>.Instance.PlayEffectSound(_answerSounds.GetRandom());
            }));


            _totalAnswerCount++;

            boxAnswer.blocker.SetActive(true);
            Singleton<AudioManager>.Instance.PlayEffectSound(_clickSound);
            // The position is found by matching text within the current question, so when two
            // answers share the same text the first one gets the count.
            var index = Array.FindIndex(_mainQuestion.answer, x => x.answer == answerInfo.answer);
            // For example, picking the third option raises _countChoosed[2] and updates its label.
            _countChoosed[index].countChoose++;
            choosedAnswerLabels[index].text = _countChoosed[index].countChoose.ToString();
            // Every other option fades out over 0.5 s, leaving only the picked one visible.
            foreach (var cAnswer in boxAnswer.items)
            {
                if (cAnswer.Index != index)
                {
                    cAnswer.ShowAnswer(false, false);
                }
            }

            buttonSkipLabel.text = "Tiếp Theo";
        }


        /// <summary>
        /// Reads the first *.json file that GetFiles returns in the lesson's current folder. If the
        /// folder or file is missing, it logs and returns without touching _loadedData.
        /// </summary>
        private void LoadQuestionData()
        {
            Debug.Log("Bắt đầu tải dữ liệu câu hỏi.");
            string directoryPath = LessonScene.Instance.GetCurrentPath();
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            if (!directoryInfo.Exists)
            {
                Debug.Log("Thư mục câu hỏi không tồn tại.");
                return;
            }

            // Tìm file cấu hình trong thư mục
            var configFile = directoryInfo.GetFiles("*.json").FirstOrDefault();
            if (configFile == null)
            {
                Debug.Log("Không tìm thấy file cấu hình câu hỏi.");
                return;
            }

            // Đọc dữ liệu từ file JSON
            string jsonContent = File.ReadAllText(configFile.FullName);


            // Phân tích dữ liệu JSON
            _loadedData = JsonUtility.FromJson<QuestionContainerJson>(jsonContent);
        }

        #region public

        /// <summary>
        /// Resets the counters, blockers, button and result box, creates four zeroed tallies with
        /// indexGate 0–3 and shows the first queued question. It does not refill the queue.
        /// </summary>
        [ContextMenu("StartGame")]
        public void StartGame()
        {
            _totalAnswerCount = 0;
            _curentPageFinal = 0;
            blocker.SetActive(false);
            btnSkipColor.color = defaultColor;
            boxAnswer.blocker.SetActive(false);
            boxFinal.SetActive(false);
            btnSkipColor.GetComponentInChildren<Button>().enabled = true;


            for (int i = 0; i < _countChoosed.Length; i++)
            {
                _countChoosed[i] = new Gate
                {
                    indexGate = i,
                    countChoose = 0
                };
                choosedAnswerLabels[i].text = "0";
            }

            NexQuestion();
        }

        /// <summary>
        /// With no data or no questions, the part is skipped through NextPart; otherwise the
        /// container is filled before StartGame reads from it.
        /// </summary>
        public void InitGame()
        {
            LoadQuestionData();

            if (_loadedData == null || _loadedData.data.Count == 0)
            {
                NextPart();
                return;
            }

            container.SetData(_loadedData);
            StartGame();
        }

        /// <summary>
        /// The same button serves for skipping, moving on and paging through results, all through
        /// NexQuestion.
        /// </summary>
        public void OnSkipClicked()
        {
            Singleton<AudioManager>.Instance.PlayEffectSound(_clickSound);
            NexQuestion();
        }

        /// <summary>
        /// Handles three states: a question is waiting, the queue has just run out (first result
        /// page), or results are already showing (next page).
        /// </summary>
        public void NexQuestion()
        {
            //reset
            if (container.Questions.Count > 0)
            {
                if (!boxAnswer.gameObject.activeSelf)
                {
                    boxAnswer.gameObject.SetActive(true);
                }

                boxAnswer.blocker.SetActive(false);
                foreach (var cAnswer in boxAnswer.items)
                {
                    cAnswer.ShowAnswer(true, true);
                }

                // The count is taken before removal, so it includes the question now shown: 5
                // queued shows 5, and the last question shows 1.
                leftQuestionLabel.text = container.Questions.Count.ToString();
                var curentQuestion = container.Questions[0];
                _mainQuestion = curentQuestion;
                // Removing from the front consumes the container's list, so no question repeats
                // until SetData refills it.
                container.Questions.RemoveAt(0);
                boxAnswer.SetData(curentQuestion.answer, ChooseAnswer);
                mainQuestionLabel.text = curentQuestion.question;
                buttonSkipLabel.text = "Bỏ Qua";
            }
            else
            {
                leftQuestionLabel.text = "0";
                // The first call with an empty queue opens the results on rank 0, and later calls
                // take the other branch.
                if (!boxFinal.activeSelf)
                {
                    boxAnswer.gameObject.SetActive(false);
                    boxFinal.SetActive(true);

                    // Chuyển sang List để dễ dàng sắp xếp và lọc
                    var sortedGates = new List<Gate>(_countChoosed);

                    // Sắp xếp theo countChoose giảm dần
                    sortedGates.Sort((a, b) => b.countChoose.CompareTo(a.countChoose));
                     // Lấy giá trị cao nhất
                    contentFinalLabel.text = container.Finals[sortedGates[_curentPageFinal].indexGate];
                    var arrBullet = new string[]
                    {
                        "A"
                        , "B"
                        , "C"
                        , "D"
                    };
                    answerTypeLabel.text = "";
                    percentLabel.text = "";
                    countChooseLabel.text = "";
                    // Labels are filled after short delays so they appear one after another, and
                    // keep this page's entry, whatever page is shown by then.
                    var page = sortedGates[_curentPageFinal];
                    StartCoroutine(DelayAction(0.1f, () => { countChooseLabel.text = page.countChoose.ToString(); }));
                    // The letter is the gate's original position. For example, counts A=2, B=5,
                    // C=0, D=1 sort to B, A, D, C, so page 0 shows Finals[1] with letter B and
                    // count 5.
                    answerTypeLabel.text = "Đáp Án: " + arrBullet[sortedGates[_curentPageFinal].indexGate];
                    // The percentage is truncated: 5 of 8 picks gives 62.5, shown as 62%, and no
                    // picks at all shows 0%.
                    StartCoroutine(DelayAction(0.2f, () => { percentLabel.text = (_totalAnswerCount == 0 ? "0" : ((int)(((float)page.countChoose / _totalAnswerCount) * 100)).ToString()) + "%"; }));
                }
                else
                {
                    var sortedGates = new List<Gate>(_countChoosed);
                    // List.Sort is not stable, so positions with tied counts may come in any
                    // order.
                    sortedGates.Sort((a, b) => b.countChoose.CompareTo(a.countChoose));
                    // Advances first, then checks: running past Finals, or reaching a rank whose
                    // final text is empty, ends the results through NextPart.
                    _curentPageFinal++;
                    if (_curentPageFinal >= container.Finals.Length ||
                        (_curentPageFinal < sortedGates.Count && string.IsNullOrEmpty(container.Finals[sortedGates[_curentPageFinal].indexGate])))
                    {
                        NextPart();
                        return;
                    }

                    if (_curentPageFinal >= container.Finals.Length)
                    {
                        btnSkipColor.color = endColor;
                        btnSkipColor.GetComponentInChildren<Button>().enabled = false;
                        StartCoroutine(DelayAction(2.0f, () =>
                        {
                            btnSkipColor.color = defaultColor;
                            btnSkipColor.GetComponentInChildren<Button>().enabled = true;
                            buttonSkipLabel.text = "Tiếp Theo";
                        }));
                    }

                    // When the rank after this one has empty text, this is the last page. The
                    // button is dimmed and disabled for 2 s and then restored with the next-step
                    // label. In the example above with Finals[3] empty, page 1 (A) triggers this
                    // because page 2 is D.
                    if ((_curentPageFinal + 1) < sortedGates.Count && string.IsNullOrEmpty(container.Finals[sortedGates[_curentPageFinal + 1].indexGate]))
                    {
                        btnSkipColor.color = endColor;
                        btnSkipColor.GetComponentInChildren<Button>().enabled = false;
                        StartCoroutine(DelayAction(2.0f, () =>
                        {
                            btnSkipColor.color = defaultColor;
                            btnSkipColor.GetComponentInChildren<Button>().enabled = true;
                            buttonSkipLabel.text = "Tiếp Theo";
                        }));
                    }

                    // Fills the result labels the same way as the first page, for the new rank.
                    contentFinalLabel.text = container.Finals[sortedGates[_curentPageFinal].indexGate];
                    var arrBullet = new string[]
                    {
                        "A"
                        , "B"
                        , "C"
                        , "D"
                    };
                    answerTypeLabel.text = "";
                    percentLabel.text = "";
                    countChooseLabel.text = "";
                    // The delayed labels keep this page's entry, whatever page is shown by then.
                    var page = sortedGates[_curentPageFinal];
                    StartCoroutine(DelayAction(0.1f, () => { countChooseLabel.text = page.countChoose.ToString(); }));
                    answerTypeLabel.text = "Đáp Án: " + arrBullet[sortedGates[_curentPageFinal].indexGate];
                    StartCoroutine(DelayAction(0.2f, () => { percentLabel.text = (_totalAnswerCount == 0 ? "0" : ((int)(((float)page.countChoose / _totalAnswerCount) * 100)).ToString()) + "%"; }));
                }
            }
        }

        #endregion
    }
}
