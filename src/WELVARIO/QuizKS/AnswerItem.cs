/*
 * One answer button of a quiz. SetData fills its text and letter bullet, stores the choice
 * callback and restores the default color. Start loads the feedback clips through Addressables,
 * one after another. ExecuteFirst reports the choice at once, runs a two-second clock and then
 * calls Choose. Choose blinks the button in the right or wrong color. The kept load handles are
 * released in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.QuizKS
{
    public class AnswerItem : MonoBehaviour
    {
        /// <summary>
        /// Only successful loads are stored here, so OnDestroy releases exactly the handles still
        /// held.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();

        public Color wrongColor;
        public Color rightColor;
        public Color defaultColor;
        public TextMeshProUGUI answerLabel;
        public Text bulletLabel;
        public Graphic targetColor;
        public Image clock;
        public List<AssetReferenceT<AudioClip>> soundRefs;
        private List<AudioClip> _sounds = new List<AudioClip>();
        private int _index;
        private AnswerInfo _data;
        private Action<AnswerInfo> _onChoose;
        public int Index => _index;
        public AnswerInfo Data => _data;

        public void SetData(int index, AnswerInfo data, Action<AnswerInfo> onChoose)
        {
            _index = index;
            _data = data;
            _onChoose = onChoose;
            ResetBegin();
            answerLabel.text = data.answer;
            if (bulletLabel)
            {
                // Only four letters exist, so an index of 4 or more makes this lookup throw; index
                // 2, for example, gives "C".
                var listAlphabetBullets = new string[4] { "A", "B", "C", "D" };
                bulletLabel.text = listAlphabetBullets[this.Index];
            }
        }

        /// <summary>
        /// Handles are stored only on success; a failed load is released at once and not passed to
        /// onCompleted.
        /// </summary>
        public IEnumerator LoadAsset(AssetReferenceT<AudioClip> assetRef, Action<AudioClip> onCompleted)
        {
            if (assetRef == null || !assetRef.RuntimeKeyIsValid()) yield break;
            var handler = assetRef.LoadAssetAsync<AudioClip>();
            yield return handler;
            if (handler.Status != AsyncOperationStatus.Succeeded)
            {
                Addressables.Release(handler);
                yield break;
            }
            _handleAudioClips.Add(handler);
            onCompleted(handler.Result);
        }

        private IEnumerator LoadAssets()
        {
            foreach (var item in soundRefs)
            {
                // Each load finishes before the next one starts. Failed or invalid references add
                // no clip, so _sounds can hold fewer entries than soundRefs.
                yield return LoadAsset(item, (clip) =>
                {
                    _sounds.Add(clip);
                });
            }
        }

        private void Start()
        {
            StartCoroutine(LoadAssets());
        }

        private void OnDestroy()
        {
            foreach (var handle in _handleAudioClips)
            {
                Addressables.Release(handle);
            }
        }

        public void ResetBegin()
        {
            targetColor.color = defaultColor;
            if (clock)
            {
                clock.gameObject.SetActive(false);
            }
        }

        public void ExecuteFirst()
        {
            // The owner is told of the choice before the clock appears. The color feedback only
            // comes two seconds later, through ChooseDelay.
            _onChoose?.Invoke(_data);
            if (clock)
            {
                clock.gameObject.SetActive(true);
                // The fill runs from 1 to 0 over 2 seconds, the same span that ChooseDelay waits
                // before calling Choose.
                clock.DOFillAmount(0, 2).From(1, true);
            }
            StartCoroutine(ChooseDelay());
        }

        public void SetColor(Color color)
        {
            targetColor.color = color;
        }

        public IEnumerator ChooseDelay()
        {
            yield return new WaitForSeconds(2f);
            Choose();
        }

        public void Choose()
        {
            var seq = DOTween.Sequence();
            // Each of the three rounds shows the result color for 0.5 s and then the default color
            // for 0.5 s, so the blinking lasts 3 s. A correct answer plays a random clip on every
            // flash, three times in all.
            for (var i = 0; i < 3; i++)
            {
                if (this.Data.isCorrect)
                {
                    seq.AppendCallback(() =>
                    {
                        SetColor(rightColor);
                        AudioManager.Instance.PlayEffectSound(_sounds.GetRandom());
                    });
                }
                else
                {
                    seq.AppendCallback(() =>
                    {
                        SetColor(wrongColor);
                    });
                }
                seq.AppendInterval(0.5f);
                seq.AppendCallback(() =>
                {
                    SetColor(defaultColor);
                });
                seq.AppendInterval(0.5f);
            }
            // After the blinking, the result color is set once more and stays.
            if (this.Data.isCorrect)
            {
                seq.AppendCallback(() =>
                {
                    SetColor(rightColor);
                });
                return;
            }
            seq.AppendCallback(() =>
            {
                SetColor(wrongColor);
            });
        }
    }
}
