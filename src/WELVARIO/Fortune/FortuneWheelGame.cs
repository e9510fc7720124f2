/*
 * Runs a team word-guessing game on a wheel of fortune: it loads questions from a JSON file in the
 * lesson's current folder, lets the host pick a team count, and then each team spins and picks
 * letters to reveal a hidden answer. Awake copies the slice values and rates into the spinner and
 * hooks CheckResultSpin and OnFinishSpin into it. OnFinishSpin sets cacheScore and countTurn. A
 * letter pick goes to FindCharInAnswer, whose animation ends in FinalEffect, which applies the
 * score and keeps or passes the turn. These fields carry state between steps, so they are reset in
 * StartNewGame and NextTurn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace WELVARIO.Fortune
{
    /// <summary>
    /// Needs LoadGameAssets to finish before the sound fields hold clips; until then they stay
    /// null.
    /// </summary>
    public class FortuneWheelGame : MonoBehaviour
    {
        public AssetReferenceT<AudioClip> winSoundRef;
        public AssetReferenceT<AudioClip> loseSoundRef;
        public AssetReferenceT<AudioClip> clickSoundRef;

        private AudioClip _winSound;
        private AudioClip _loseSound;
        private AudioClip _clickSound;

        public WheelContainer container;  
        public Button[] tabChooses;
        public BoxUsers boxUsers;
        public UIElement popUpChooseUsers;
        public UIElement popUpEnd;
        public UIElement popUpAttention;
        public BoxCharAnswer boxAnswer;
        public BoxChar boxChooseChar;
        public Text questionLabel;
        public Text currentScoreTeam;
        public SpinWheelManager spin;
        public Image winOutLineBoxEffect;
        public GameObject loseEffect;
        public GameObject blockTouchChar;
        public GameObject blockSpin;
        public BoxUser[] usersFinal;
        /// <summary>
        /// Every handle that a load callback receives is kept here so OnDestroy can release it.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>>
            _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();
        private void OnDestroy()
        {
            foreach (var audioClip in _handleAudioClips)
            {
                Addressables.Release(audioClip);
            }
        }

        /// <summary>
        /// The team whose turn it is, as tracked by boxUsers.
        /// </summary>
        public UserInfo CurrentTurn => boxUsers.CurrentTurn;

        private void Awake()
        {
            var indexButton = 0;
            foreach (Button tabButton in tabChooses)
            {
                // Copies the loop counter so each listener keeps its own index; capturing
                // indexButton itself would give every button the final count. Tab 2 calls
                // ChooseUserCount(2), which makes 3 teams.
                int tabIndex = indexButton;
                tabButton.onClick.AddListener(() =>
                {
                    ChooseUserCount(tabIndex);
                });
                indexButton++;
            }

            
            // Runs over spin.items, so container.slices needs at least as many entries as the
            // spinner. A rate of 0.125 becomes a chance of 12, because the cast truncates.
            for (int i = 0; i < spin.items.Count; i++)
            {
                spin.items[i].text = container.slices[i].value;
                spin.items[i].chance = (int)(container.slices[i].rate * 100);
            }
            // Runs after the loop so the spinner is generated from the copied texts and chances.
            spin.AutoGenerateSpin();
            spin.onFinish = OnFinishSpin;
            spin.conditionResult = CheckResultSpin;
            
        }

        /// <summary>
        /// Expects a UserInfo passed as object; any other type fails the cast. Each new turn must
        /// spin first, so the spin block is lifted while the letter buttons are blocked and dimmed.
        /// </summary>
        public void UpdateTurn(object user)
        {
            var userInfo = (UserInfo)user;
            currentScoreTeam.gameObject.SetActive(true);
            currentScoreTeam.text = StringUtil.AddDotMoney(userInfo.score);
            
            blockSpin.SetActive(false);
            blockTouchChar.SetActive(true);
            for (int i = 0; i < boxChooseChar.Items.Count; i++)
            {
                boxChooseChar.Items[i].Enable(false);
            }

        }
       
        /// <summary>
        /// A team with a score of 0 cannot accept a DIVINE or DOUBLE slice; every other slice, and
        /// every slice for a scoring team, returns true.
        /// </summary>
        public bool CheckResultSpin(int index)
        {
            var sliceResult = container.slices[index];
            if (CurrentTurn.score == 0)
            {
                if (sliceResult.type == WheelType.DIVINE || sliceResult.type == WheelType.DOUBLE )
                {
                    return false;
                }
                
            }
            return true;
        }

        /// <summary>
        /// Every .json file in the folder is parsed and each one overwrites loadedData, so the last
        /// file read is the one used. With no data the lesson moves to its next part.
        /// </summary>
        public void StartNewGame()
        {
            validateChar = 0;

            string path = LessonScene.Instance.GetCurrentPath();

            if (System.IO.Directory.Exists(path))
            {
                var files = new System.IO.DirectoryInfo(path).GetFiles();

                foreach (var file in files)
                {
                    if (file.Extension == ".json")
                    {
                        string json = System.IO.File.ReadAllText(file.FullName);
                        loadedData = JsonUtility.FromJson<QuestionWheelContainerJson>(json);
                    }
                }
            }

            if (loadedData == null || loadedData.data.Count == 0)
            {
                LessonScene.Instance.NextPart();
                return;
            }
            container.SetData(loadedData);
            popUpEnd.Close();
            popUpAttention.Close();
            validateChar = 0;
            
            countTurn = 1;
            cacheScore = 0;
            // A copy, so the removals in PickRandomQuestion leave container.questions whole for a
            // replay.
            questions = new List<QuestionWheel>(container.questions);
            popUpChooseUsers.Show();
        }
        /// <summary>
        /// Tab index n makes n+1 teams with ids "1" to "n+1" and gives the first team the turn.
        /// Letter buttons start dimmed until a spin finishes.
        /// </summary>
        public void ChooseUserCount(int index)
        {
            List<UserInfo> users = new List<UserInfo>();
            for (int i = 0; i < index + 1; i++)
            {
                users.Add(new UserInfo()
                {
                    id = (i+1).ToString(),
                    score = 0,
                    turn = (i == 0),
                });
            }

            boxUsers.DataSource = users;
            PickRandomQuestion();

            popUpChooseUsers.Close();
            boxUsers.SetCurrentTurn(0);
            boxUsers.UpdateTurn(true);
            boxChooseChar.ReloadData();
            boxChooseChar.SetEvents(ChooseChar);
            for (int i = 0; i < boxChooseChar.Items.Count; i++)
            {
                boxChooseChar.Items[i].Enable(false);
            }

            Singleton<AudioManager>.Instance.PlayEffectSound(_clickSound);
        }

        /// <summary>
        /// Each team starts with one spin of credit.
        /// </summary>
        public void NextTurn()
        {
            countTurn = 1;
           boxUsers.NextTurn();
        }
        
        private QuestionWheel _question;
        private List<QuestionWheel> questions = new List<QuestionWheel>();

        protected QuestionWheelContainerJson loadedData;
        
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so any index in the list can be drawn.
        /// The list must not be empty. Removing the drawn entry stops a question from coming back
        /// before the next StartNewGame.
        /// </summary>
        public void PickRandomQuestion()
        {
            int random = Random.Range(0, questions.Count);
            SetQuestionInfo(questions[random]);
            questions.RemoveAt(random);
        }
        
        public void SetQuestionInfo(QuestionWheel question)
        {
            _question = question;
            questionLabel.text = _question.question;
            List<CharAnswerInfo> dataItems = new List<CharAnswerInfo>();
            
            var words = question.answer.Split(' ');
            int total = 0;
            
            // A single word gets 100 columns so it stays on one row.
            if(words.Length <= 1)
            {
                boxAnswer.attachment.GetComponent<UIGrid>().col = 100;
            }
            else
            {
                // Sets columns to the letters of the words that fit before limitCol is passed.
                // With limitCol 8 and words of 4, 3, 5 letters, totals run 4, 7, 12, so col
                // becomes 7. If every word fits, col is left as it was; a first word longer than
                // limitCol gets a line of its own.
                for (int i = 0; i < words.Length; i++)
                {
                    total += words[i].Length;
                    if (total > boxAnswer.limitCol)
                    {
                        boxAnswer.attachment.GetComponent<UIGrid>().col = i == 0 ? total : total - words[i].Length;
                        break;
                    }
                }
            }

            // One closed cell for each character of the answer after
            // StringExtensions.ClearWhiteSpace, so the cell count sets how many matches end the
            // round.
            string answer = StringExtensions.ClearWhiteSpace(question.answer);
            for (int i = 0; i < answer.Length; i++)
            {
                dataItems.Add(new CharAnswerInfo()
                {
                    strValue = answer.Substring(i, 1),
                    open = false
                });
            }

            boxAnswer.DataSource = dataItems;
        }
        
        private void Update()
        {
            // Paging works at any time, even in the middle of a game.
            if (Input.GetKeyDown(KeyCode.RightArrow) ||
                Input.GetKeyUp(KeyCode.PageDown))
            {
                LessonScene.Instance.NextPart();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow) ||
                Input.GetKeyUp(KeyCode.PageUp))
            {
                LessonScene.Instance.PrevPart();
            }

        }

        public void ShowAnswer()
        {
            Debug.Log("312321123");
            // Cells are staggered by 0.1 s, and each one grows for 0.25 s, shows its own letter in
            // upper case, then shrinks for 0.25 s. With 5 cells the last one starts at 0.4 s and
            // finishes at 0.9 s.
            var items = boxAnswer.GetItemsActive();
            for (int i = 0; i < items.Count; i++)
            {
                var seq = DOTween.Sequence();
                var item = items[i];
                item.transform.localScale = Vector3.one;
                seq.AppendInterval(i * 0.1f);
                seq.Append(item.transform.DOScale(1.25f, 0.25f));
                seq.AppendCallback(() =>
                {
                    item.ValidateCharValue(item.Data.strValue.ToUpper());
                });
                seq.Append(item.transform.DOScale(1f, 0.25f));

                // Only the last cell's sequence carries the end steps, because it finishes last;
                // the popup follows FinalEffect by 2 s.
                if (i == items.Count - 1)
                {
                    seq.AppendCallback(FinalEffect);
                    seq.AppendInterval(2f);
                    seq.AppendCallback(ShowFinalPopup);
                }
            }
        }

        public void NextPart()
        {
            LessonScene.Instance.NextPart();
        }

        public void StartView()
        {
            StartNewGame();
        }
        public void ShowFinalPopup()
        {
            // Sorts the live team list in place, highest score first, so slot 0 gets the leader.
            boxUsers.DataSource.Sort((a, b) =>
            {
                return b.score.CompareTo(a.score);
            });
            for (int i = 0; i < usersFinal.Length; i++)
            {
                if (boxUsers.DataSource.Count > i)
                {
                    usersFinal[i].SetData(boxUsers.DataSource[i]);

                }
                else
                { 
                    // Unused slots get a zero-score placeholder numbered by slot. With 2 teams and
                    // 3 slots, the third slot shows id "3".
                    usersFinal[i].SetData(new UserInfo()
                        {id = (i+1).ToString(), turn = false, score = 0});   
                }
            }

            popUpEnd.Show();
            
            StartCoroutine(DelayAction(5f, () =>
            {
            }));

        }

        public void ShowBoxAttention()
        {
            Debug.Log("ShowBoxAttention");
            popUpAttention.Show();
        }

        public void StartRoll()
        {
            Debug.Log("Start roll");
            // Cleared so a score from an earlier spin cannot carry over into this one.
            cacheScore = 0;
            spin.OnSpinButtonClick();
            blockSpin.SetActive(true);
            
            Singleton<AudioManager>.Instance.PlayEffectSound(_clickSound);
        }

        public void PlaySoundClick()
        {
            Singleton<AudioManager>.Instance.PlayEffectSound(_clickSound);
        }
        public void Replay()
        {
            StartNewGame();
        }
        
        public void OnFinishSpin(int index)
        {
            // The score label shows the slice text until the turn changes.
            currentScoreTeam.text = spin.items[index].text;
            WheelSlice result = container.slices[index];
            // A spin costs one turn. MORE_TURN gives it back and LOST_TURN takes one more, so a
            // negative count passes the turn on.
            countTurn--;
            if (result.type == WheelType.SCORE)
            {
                // A value such as "+100" becomes 100. Text that is not a number throws
                // FormatException.
                cacheScore = int.Parse(result.value.Replace("+", ""));
                if (cacheScore > 0)
                {
                    Singleton<AudioManager>.Instance.PlayEffectSound(_winSound);
                }
            }
            
            else if (result.type == WheelType.DOUBLE)
            {
                // DOUBLE awards the team's current score for each matched letter: a team with 200
                // that matches one letter goes to 400.
                cacheScore = CurrentTurn.score;
                if(cacheScore > 0)
                {
                    Singleton<AudioManager>.Instance.PlayEffectSound(_winSound);
                }
            }
            else if (result.type == WheelType.DIVINE)
            {
                // Integer division: a score of 250 gives -125, and a score of 1 gives 0.
                // FinalEffect applies this only on a miss.
                cacheScore = -CurrentTurn.score/2;

            }
            else if (result.type == WheelType.MORE_TURN)
            {
                countTurn++;
                Singleton<AudioManager>.Instance.PlayEffectSound(_winSound);

            }
            else if (result.type == WheelType.LOST_TURN)
            {
                countTurn--;
                Singleton<AudioManager>.Instance.PlayEffectSound(_loseSound);
            }
            
            // From a count of 1, LOST_TURN leaves -1: the letters stay blocked and the turn passes
            // after 2 s. MORE_TURN leaves 1, so a later match raises it to 2.
            if (countTurn < 0)
            {
                StartCoroutine(DelayAction(2,()=>
                {
                    NextTurn();
                }));
                return;
            }
            
            blockTouchChar.SetActive(false);
            for (int i = 0; i < boxChooseChar.Items.Count; i++)
            {
                boxChooseChar.Items[i].Enable(true);
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so a time scale of 0 holds the action back.
        /// </summary>
        public System.Collections.IEnumerator DelayAction(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }
        
        public void ChooseChar(object charObject)
        {
            // Blocks further picks until the next spin finishes and enables the letters again.
            blockTouchChar.SetActive(true);
            CharSelectInfo item = (CharSelectInfo)charObject;
            FindCharInAnswer(item.value);
            
            Singleton<AudioManager>.Instance.PlayEffectSound(_clickSound);
        }
        
        
        /// <summary>
        /// Spins the current team may still take. A spin subtracts 1 and a matched pick adds 1, so
        /// each correct letter earns another spin.
        /// </summary>
        protected int countTurn = 1;

        public void FindCharInAnswer(string strValue)
        {
            // Only this pick's matches are collected here. validateChar keeps the total for the
            // whole question.
            itemValidate.Clear();
            var items = boxAnswer.GetItemsActive();
            for (int i = 0; i < items.Count; i++)
            {
                var seq = DOTween.Sequence();
                var item = items[i];
                item.transform.localScale = Vector3.one;
                seq.AppendInterval(i * 0.1f);
                seq.Append(item.transform.DOScale(1.25f, 0.25f));
                seq.AppendCallback(() =>
                {
                    var result = item.ValidateCharValue(strValue);

                    if (result)
                    {
                        validateChar++;
                        itemValidate.Add(item);
                        Singleton<AudioManager>.Instance.PlayEffectSound(_winSound);
                    }
                });
                seq.Append(item.transform.DOScale(1f, 0.25f));

                // FinalEffect sits on the last cell's sequence. Start delays grow with the index,
                // so by then every earlier cell's check callback has run. With no active cells it
                // never runs.
                if (i == items.Count - 1)
                {
                    seq.AppendCallback(FinalEffect);
                }
            }
        }

        /// <summary>
        /// Points from the latest spin: multiplied by the matches on a hit, or applied as a penalty
        /// on a miss when negative.
        /// </summary>
        protected int cacheScore;


        /// <summary>
        /// Cells revealed so far in the current question; matching the cell count ends the round.
        /// </summary>
        protected int validateChar = 0;
        protected List<ItemCharAnswer> itemValidate = new List<ItemCharAnswer>();
        public void FinalEffect()
        {
            foreach (var item in itemValidate)
            {
                item.EffectColor();
            }

            if (itemValidate.Count > 0)
            {
                // The count is copied because itemValidate is cleared at the end of this method,
                // well before the 3.25 s flash sequence calls back.
                var countValidate = itemValidate.Count;
                countTurn++;
                winOutLineBoxEffect.gameObject.SetActive(true);
                var seq = DOTween.Sequence();
                // Four red-green-blue cycles plus a white step make 13 tweens of 0.25 s, 3.25 s in
                // all, before the score is applied.
                for (int i = 0; i < 4; i++)
                {
                    seq.Append(winOutLineBoxEffect.DOColor(Color.red, 0.25f));
                    seq.Append(winOutLineBoxEffect.DOColor(Color.green, 0.25f));
                    seq.Append(winOutLineBoxEffect.DOColor(Color.blue, 0.25f));
                }

                seq.Append(winOutLineBoxEffect.DOColor(Color.white, 0.25f));
                seq.AppendCallback(() =>
                {
                    winOutLineBoxEffect.gameObject.SetActive(false);
                    // A SCORE slice of 100 with 3 matched letters adds 300. DIVINE's halving is for a
                    // miss only, so a match adds nothing there.
                    cacheScore = Mathf.Max(cacheScore, 0) * countValidate;
                    CurrentTurn.score += cacheScore;
                    // Refreshes only the row bound to the current team. Find returns null if no
                    // row is bound to it.
                    boxUsers.Items.Find((x) => (x.Data != null && x.Data == CurrentTurn)).UpdateScore();
                    if (validateChar == boxAnswer.DataSource.Count)
                    {
                        ShowFinalPopup();
                        return;
                    }

                    CheckNextTurn();
                });
            }
            else
            {
                // On a miss only a negative (DIVINE) score is applied, and countTurn is not
                // changed here.
                Singleton<AudioManager>.Instance.PlayEffectSound(_loseSound);
            
                if (cacheScore < 0)
                {
                    CurrentTurn.score += cacheScore;
                    boxUsers.Items.Find((x) => (x.Data != null && x.Data == CurrentTurn)).UpdateScore();
                }

                loseEffect.SetActive(true);
            }

            itemValidate.Clear();
        }

        public void CheckNextTurn()
        {
            // No spin credit left passes the turn to the next team; otherwise the current team
            // keeps the turn.
            if (countTurn <= 0)
            {
                NextTurn();
                return;
            }
            boxUsers.UpdateTurn(true);
        }

        /// <summary>
        /// A null reference or an invalid key returns without calling onComplete. Otherwise the
        /// callback gets the handle even when loading fails, with a default result.
        /// </summary>
        public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, Action<AsyncOperationHandle<T>, T> onComplete)  where T : UnityEngine.Object
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid())
                return;

            var handler = assetRef.LoadAssetAsync<T>();
            await handler.Task;
            onComplete?.Invoke(handler, handler.Status == AsyncOperationStatus.Succeeded ? handler.Result : default);
        }

        /// <summary>
        /// The three clips load one after another, and each handle is stored whether or not its
        /// clip loaded.
        /// </summary>
        private async Task LoadAssetsAsync()
        {
            await LoadAssetAsync<AudioClip>(winSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                
                // The implicit bool of a Unity object also rejects a destroyed object.
                if (clip != null && clip)
                    _winSound = clip;
            });
            
            await LoadAssetAsync<AudioClip>(loseSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                
                if (clip != null && clip)
                    _loseSound = clip;
            });
            
            await LoadAssetAsync<AudioClip>(clickSoundRef, (handle, clip) =>
            {
                _handleAudioClips.Add(handle);
                
                if (clip != null && clip)
                    _clickSound = clip;
            });
        }

        /// <summary>
        /// Callers should await this before playing sounds, since the clip fields fill as each load
        /// completes.
        /// </summary>
        public Task LoadGameAssets()
        {
            Debug.Log("Start load FORTUNE_WHEEL game assets...");
            return LoadAssetsAsync();
        }
        
    }
}
