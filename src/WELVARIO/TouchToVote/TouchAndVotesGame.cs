/*
 * Holds serializable question-list shapes and the component for one answer row of a voting screen.
 * A row is filled by Create and SetIndex, toggled by ChangeSelection, and locked and revealed by
 * CheckAction. Show and Hide slide the panel, and Hide ends in Clear, which resets the row and
 * deactivates it. IsUsed is true from Create until Clear, so a caller can tell which rows are free
 * for reuse. While the row is selected, its slider drives the fill mask and the vote count.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace WELVARIO.TouchToVote
{
    /// <summary>
    /// Serializable so Unity serializers can fill it from data whose keys match these field names.
    /// </summary>
    [System.Serializable]
    public class QuestionJson
    {
        public bool answer_last;
        public string question;
        public string answer;
        public string[] wrong;
    }

    [System.Serializable]
    public class QuestionContainerJson
    {
        public System.Collections.Generic.List<QuestionJson> data;
    }

    public class TouchAndVoteAnswer : MonoBehaviour
    {
        [Header("UI References")] 
        public GameObject panel;
        public Text textValue;
        public Text textName;
        public Text textVoted;
        public Image imageValue;
        public Image imageBG;
        public Image imageName;
        public Image imageVoted;
        public Image imageMask;

        public Slider slider;
        
        [Header("Audio")]
        public AudioClip[] audioClips;

        private readonly Color _colorDefault = new Color(72/255f, 189/255f, 1, 1);
        private readonly Color _colorDefault2 = new Color(29/255f, 143/255f, 207/255f, 1);
        private readonly Color _colorPicked = new Color(212/255f, 124/255f, 252/255f, 1);
        private readonly Color _colorCorrect = new Color(6/255f, 207/255f, 91/255f, 1);
        private readonly Color _colorWrong = new Color(255/255f, 78/255f, 111/255f, 1);
        
        private bool _isSelected;
        private bool _isCorrect;
        private bool _isAnswered;

        /// <summary>
        /// Set by Create and cleared by Clear.
        /// </summary>
        public bool IsUsed { get; private set; }

        private void Awake()
        {
            // Only a selected row follows the slider. The value is scaled by 50 and truncated, so
            // 0.5 shows 25.
            slider.onValueChanged.AddListener(_ =>
            {
                if (_isSelected)
                {
                    imageMask.fillAmount = slider.value;
                    
                    textVoted.text = ((int)(slider.value * 50)).ToString();
                }
            });
        }

        public void Create(string value, Color color)
        {
            imageVoted.color = color;
            
            textVoted.text = "";
            textValue.text = value;

            IsUsed = true;
        }

        /// <summary>
        /// Indexes 0 to 2 get A to C; any other index, negative ones included, gets D.
        /// </summary>
        public void SetIndex(int index)
        {
            switch (index)
            {
                case 0:
                    imageName.color = new Color(111/255f, 168/255f, 1, 1);
                    textName.text = "A";
                    break;
                
                case 1:
                    imageName.color = new Color(1, 167/255f, 95/255f, 1);
                    textName.text = "B";
                    break;
                
                case 2:
                    imageName.color = new Color(78/255f, 224/255f, 159/255f, 1);
                    textName.text = "C";
                    break;
                
                default:
                    imageName.color = new Color(196/255f, 117/255f, 226/255f, 1);
                    textName.text = "D";
                    break;
            }
        }

        public void SetCorrect()
        {
            _isCorrect = true;
        }

        /// <summary>
        /// Ignored after CheckAction. Selecting shows one vote with a 0.02 fill. Copying that fill
        /// into the slider fires the listener, which writes (int)(0.02 × 50) = 1, so the count
        /// stays consistent.
        /// </summary>
        public void ChangeSelection()
        {
            if(_isAnswered)
                return;
            
            _isSelected = !_isSelected;

            if (_isSelected)
            {
                imageBG.color = _colorDefault2;
                imageValue.color = _colorPicked;
                
                textVoted.text = "1";
                
                imageMask.fillAmount = 0.02f;
            }
            else
            {
                imageBG.color = _colorDefault;
                imageValue.color = _colorDefault;

                imageMask.fillAmount = 0;
                

                textVoted.text = "";
            }

            slider.value = imageMask.fillAmount;
        }

        /// <summary>
        /// Starts the panel 2000 units to the left, slides it in after the delay, and plays
        /// audioClips[0] on arrival, so that array needs at least one clip.
        /// </summary>
        public void Show(float delay = 0)
        {
            var rect = panel.GetComponent<RectTransform>();
            
            rect.anchoredPosition = new Vector2(-2000, rect.anchoredPosition.y);
            DOTween.Sequence().AppendInterval(delay).Append(rect.DOAnchorPosX(0, 0.5f)).AppendCallback(() =>
            {
                
                Singleton<AudioManager>.Instance.PlayEffectSound(audioClips[0]);
            }).Play();
        }

        /// <summary>
        /// Plays the sound first, then slides the panel out and calls Clear, which also deactivates
        /// the row.
        /// </summary>
        public void Hide(float delay = 0)
        {
            DOTween.Sequence().AppendInterval(delay).AppendCallback(() =>
            {
                Singleton<AudioManager>.Instance.PlayEffectSound(audioClips[0]);
            }).Append(panel.transform.DOLocalMoveX(2000, 0.5f)).AppendCallback(Clear).Play();
        }

        /// <summary>
        /// Locks the row. An unselected row shows a count of 0, and every row shows a full mask.
        /// </summary>
        public void CheckAction()
        {
            _isAnswered = true;
            
            if (!_isSelected)
            {
                imageValue.color = _colorPicked;
                textVoted.text = "0";
            }
            else
            {
                // Deselecting before the slider is set to 1 keeps the listener from overwriting
                // the count with 50.
                _isSelected = false;
            }

            imageMask.fillAmount = 1;
            slider.value = 1;
            
            // The correct row flashes green: a 0.6 s pair of tweens looped three times in yoyo.
            // Any other row fades to the wrong colour over 1 s.
            if (_isCorrect)
            {
                DOTween.Sequence()
                    .Append(imageValue.DOColor(_colorCorrect, 0.3f))
                    .Append(imageValue.DOColor(_colorPicked, 0.3f))
                    .SetLoops(3, LoopType.Yoyo)
                    .Play();
            }
            else
            {
                imageValue.DOColor(_colorWrong, 1);
            }
        }

        /// <summary>
        /// Resets the row's state and visuals, then deactivates the GameObject.
        /// </summary>
        public void Clear()
        {
            IsUsed = false;
            
            _isSelected = false;
            _isCorrect = false;
            _isAnswered = false;
            
            textValue.text = "";
            textName.text = "";
            textVoted.text = "";
            slider.value = 0;
            imageMask.fillAmount = 0;
            imageBG.color = _colorDefault;
            imageValue.color = _colorDefault;

            gameObject.SetActive(false);
        }
    }

}
