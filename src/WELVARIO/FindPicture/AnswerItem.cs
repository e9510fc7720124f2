/*
 * Shows one quiz answer option. It fills its labels from an AnswerInfo, reports a pick through the
 * callback given to SetData, and then shows whether the pick was right by flashing its gradients.
 * ExecuteFirst is the entry point for a pick: it fires the callback at once, drains the clock over
 * two seconds, and only then runs Choose. A sound, played only for correct answers, is loaded from
 * an addressable reference in Start and released in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using JoshH.UI;
using WELVARIO.AddressableAssets;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.FindPicture
{
    /// <summary>
    /// Marked serializable so Unity can store it in inspector fields. isCorrect decides whether
    /// Choose flashes rightColor with sound or wrongColor.
    /// </summary>
    [System.Serializable]
    public class AnswerInfo
    {
        public string answer;
        public bool isCorrect;
    }

    public class AnswerItem : MonoBehaviour
    {
        public Gradient wrongColor;
        public Gradient rightColor;
        public Gradient defaultColor;
        public Text answerLabel;
        public Text bulletLabel;

        public UIGradient[] targetColor;
        public Image clock;
        public GameObject container;
        private AnswerInfo _data;
        private System.Action<AnswerInfo> _onClick;

        public AnswerInfo Data => _data;

        public AssetReferenceT<AudioClip> soundRef;
        private AsyncOperationHandle<AudioClip> _handleSound;
        private AudioClip _soundEffect;

        void Start()
        {
            // Load fills _handleSound by ref so OnDestroy can release it. Until the callback runs,
            // _soundEffect stays null and Choose plays no sound.
            AudioClipLoader.Load(soundRef, ref _handleSound, (clip) => { _soundEffect = clip; });
        }

        void OnDestroy()
        {
            // Releases only a handle that was actually created, so destroying the item before
            // Start has loaded anything skips the release.
            if (_handleSound.IsValid())
            {
                Addressables.Release(_handleSound);
            }
        }

        /// <summary>
        /// When bulletLabel is set, index must be 0 to 3, since it picks A to D from a four-letter
        /// array. ResetBegin runs first so that a reused item drops the colour and clock from its
        /// previous round.
        /// </summary>
        public void SetData(AnswerInfo answerInfo, int index, System.Action<AnswerInfo> onClick)
        {
            _data = answerInfo;
            _onClick = onClick;
            ResetBegin();
            answerLabel.text = _data.answer;
            if (bulletLabel)
                bulletLabel.text = new string[] { "A", "B", "C", "D" }[index];
        }

        public void ResetBegin()
        {
            SetColor(defaultColor);
            if (clock)
                clock.gameObject.SetActive(false);
        }

        public void SetColor(Gradient gradient)
        {
            foreach (var item in targetColor)
            {
                item.LinearGradient = gradient;
            }
        }

        public void ExecuteFirst()
        {
            _onClick?.Invoke(_data);

            if (clock)
            {
                clock.gameObject.SetActive(true);
                // The fill goes from full to empty in two seconds, matching the wait in
                // ChooseDelay.
                clock.DOFillAmount(0, 2).From(1);
            }

            StartCoroutine(ChooseDelay());
        }

        public IEnumerator ChooseDelay()
        {
            yield return new WaitForSeconds(2);
            Choose();
        }

        /// <summary>
        /// Builds three one-second flashes, each half a second in the highlight gradient and half
        /// in defaultColor, then leaves the highlight on, about three seconds in all. A correct
        /// answer plays its sound on each of the three flashes.
        /// </summary>
        public void Choose()
        {
            var sequence = DOTween.Sequence();
            for (int i = 0; i < 3; i++)
            {
                if (Data.isCorrect)
                {
                    sequence.AppendCallback(() =>
                    {
                        SetColor(rightColor);
                        if (_soundEffect)
                        {
                            Singleton<AudioManager>.Instance.PlayEffectSound(_soundEffect);
                        }
                    });
                }
                else
                {
                    sequence.AppendCallback(() => SetColor(wrongColor));
                }

                sequence.AppendInterval(0.5f);
                sequence.AppendCallback(() => SetColor(defaultColor));
                sequence.AppendInterval(0.5f);
            }

            if (Data.isCorrect)
            {
                sequence.AppendCallback(() => SetColor(rightColor));
            }
            else
            {
                sequence.AppendCallback(() => SetColor(wrongColor));
            }
        }
    }
}
