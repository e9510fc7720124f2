/*
 * Drives one answer button of a four-option quiz. SetData fills its text, its A–D bullet and its
 * callback. ExecuteFirst reports the choice, runs a two-second clock and then calls Choose to
 * flash the result. Start loads the sound references one after another into _sounds, and OnDestroy
 * releases the kept handles. Choose and ChooseRight build DOTween sequences that blink the item
 * three times before it settles on a final color, playing a random loaded clip on each correct
 * blink, and SetColor applies each color while switching the text between a fixed tint and white.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.TNDS
{
    /// <summary>
    /// Serializable pair of answer text and whether it is the right one; Choose and ChooseRight
    /// branch on isCorrect.
    /// </summary>
    [Serializable]
    public class AnswerInfo
    {
        public string answer;
        public bool isCorrect;
    }

    public class AnswerItem : MonoBehaviour
    {
        /// <summary>
        /// The 0–3 position given to SetData, which also picks the bullet letter.
        /// </summary>
        private int _index;
        private AnswerInfo _data;
        private Action<AnswerInfo> _onChoose;
        public Text bulletLabel;
        public Text contentLabel;

        /// <summary>
        /// rightColor and wrongColor are the blink colors; any color equal to defaultColor also
        /// gives the text SetColor's fixed tint instead of white.
        /// </summary>
        public Color wrongColor;
        public Color rightColor;
        public Color defaultColor;
        public Graphic targetColor;

        /// <summary>
        /// Optional; when assigned, ExecuteFirst shows it draining over the same two seconds that
        /// ChooseDelay waits.
        /// </summary>
        public Image clock;

        /// <summary>
        /// Loaded in order by Start; null, invalid or failed entries are skipped, so _sounds can be
        /// shorter than this list or empty.
        /// </summary>
        public List<AssetReferenceT<AudioClip>> soundRefs;

        public int Index => _index;
        public AnswerInfo Data => _data;

        /// <summary>
        /// A failed load is released at once and not recorded, and onCompleted is skipped.
        /// </summary>
        public IEnumerator LoadAsset(AssetReferenceT<AudioClip> assetRef, Action<AudioClip> onCompleted)
        {
            // A null or invalid key ends the coroutine with no load, no handle and no callback.
            if (assetRef == null || !assetRef.RuntimeKeyIsValid())
                yield break;

            var handler = assetRef.LoadAssetAsync<AudioClip>();
            yield return handler;
            if (handler.Status != AsyncOperationStatus.Succeeded)
            {
                Addressables.Release(handler);
                yield break;
            }

            // Only successful handles are kept, and OnDestroy releases each kept one.
            _handleAudioClips.Add(handler);
            onCompleted.Invoke(handler.Result);
        }

        private IEnumerator LoadAssets()
        {
            foreach (var cRef in soundRefs)
            {
                // Yielding the nested coroutine waits for each load before the next starts, so
                // _sounds keeps the order of soundRefs.
                yield return LoadAsset(cRef, clip =>
                {
                    _sounds.Add(clip);
                });
            }
        }

        private void Start()
        {
            // Clips arrive over later frames, and _sounds stays empty until the first load
            // succeeds.
            StartCoroutine(LoadAssets());
        }

        private void OnDestroy()
        {
            foreach (var handle in _handleAudioClips)
            {
                Addressables.Release(handle);
            }
        }

        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new List<AsyncOperationHandle<AudioClip>>();
        private List<AudioClip> _sounds = new List<AudioClip>();

        /// <summary>
        /// Resets the color and clock before showing the text. When bulletLabel is assigned, index
        /// must be 0–3, or the four-entry letter lookup throws IndexOutOfRangeException.
        /// </summary>
        public void SetData(int index, AnswerInfo data, Action<AnswerInfo> onChoose)
        {
            _index = index;
            _data = data;
            _onChoose = onChoose;
            ResetBegin();
            contentLabel.text = data.answer;
            if (bulletLabel)
            {
                bulletLabel.text = (new String[]
                {
                    "A"
                    , "B"
                    , "C"
                    , "D"
                })[index];
            }
        }

        public void ResetBegin()
        {
            SetColor(defaultColor);
            if (clock)
                clock.gameObject.SetActive(false);
        }

        public void SetColor(Color color)
        {
            // Comparing against defaultColor picks the text color: the fixed tint on the default
            // background, white on any other.
            if (color == defaultColor)
            {
                contentLabel.color = new Color(0.28f, 0.55f, 0.69f);
            }
            else
            {
                contentLabel.color = Color.white;
            }

            targetColor.color = color;
        }

        /// <summary>
        /// Reports the choice at once, and Choose reveals the result after the two-second delay.
        /// With a clock, its fill runs from 1 to 0 over those same 2 seconds.
        /// </summary>
        public void ExecuteFirst()
        {
            _onChoose?.Invoke(_data);
            if (clock)
            {
                clock.gameObject.SetActive(true);
                clock.DOFillAmount(0, 2).From(1);
            }

            StartCoroutine(ChooseDelay());
        }

        public IEnumerator ChooseDelay()
        {
            yield return new WaitForSeconds(2f);
            Choose();
        }

        /// <summary>
        /// Blinks three times, each 0.5 s in the right or wrong color and 0.5 s in the default,
        /// then ends on that color. A correct item also plays a random clip at the start of each
        /// blink.
        /// </summary>
        public void Choose()
        {
            var s = DOTween.Sequence();
            // Each pass appends one callback and two 0.5 s intervals, so the blinks start at 0, 1
            // and 2 s and the final color is set at 3 s.
            for (int i = 0; i < 3; i++)
            {
                if (Data.isCorrect)
                {
                    s.AppendCallback(() =>
                    {
                        SetColor(rightColor);
                        Singleton<AudioManager>.Instance.PlayEffectSound(_sounds.GetRandom());
                    });
                }
                else
                {
                    s.AppendCallback(() =>
                    {
                        SetColor(wrongColor);
                    });
                }

                s.AppendInterval(0.5f);
                s.AppendCallback(() => { SetColor(defaultColor); });
                s.AppendInterval(0.5f);
            }

            if (Data.isCorrect)
            {
                s.AppendCallback(() =>
                {
                    SetColor(rightColor);
                });
            }
            else
            {
                s.AppendCallback(() =>
                {
                    SetColor(wrongColor);
                });
            }
        }


        /// <summary>
        /// Like Choose, but always ends on rightColor. A correct item blinks right with sounds,
        /// while an incorrect one stays default through the six intervals before turning
        /// right-colored. A clip also plays at the moment of the call, before the sequence's first
        /// callback.
        /// </summary>
        public void ChooseRight()
        {
            var s = DOTween.Sequence();
            for (int i = 0; i < 3; i++)
            {
                if (Data.isCorrect)
                {
                    s.AppendCallback(() =>
                    {
                        SetColor(rightColor);
                        Singleton<AudioManager>.Instance.PlayEffectSound(_sounds.GetRandom());
                    });
                }

                s.AppendInterval(0.5f);
                s.AppendCallback(() => { SetColor(defaultColor); });
                s.AppendInterval(0.5f);
            }

            s.AppendCallback(() =>
            {
                SetColor(rightColor);
            });
            Singleton<AudioManager>.Instance.PlayEffectSound(_sounds.GetRandom());
        }
    }
}
