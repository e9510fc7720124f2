/*
 * Drives one answer button. SetData binds an answer and a click callback. ExecuteFirst reports the
 * pick, runs a two-second clock, then Choose flashes the button's colour to show right or wrong.
 * Sounds for correct answers load from Addressables on Start, and their handles are kept so
 * OnDestroy can release them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using WELVARIO.QuizKS;

namespace WELVARIO.QuizMN
{
    public class AnswerItem : MonoBehaviour
    {
        public Image image;
        public SpriteCollection spriteCollection;
        public Color wrongColor;
        public Color rightColor;
        public Color defaultColor;
        public Graphic targetColor;
        public Image clock;

        /// <summary>
        /// Each valid reference is loaded into _sounds, one at a time in list order.
        /// </summary>
        public List<AssetReferenceT<AudioClip>> soundRefs;
        /// <summary>
        /// Only successfully loaded handles are stored here, so OnDestroy releases each one once;
        /// failed loads are released inside LoadAsset.
        /// </summary>
        private List<AsyncOperationHandle<AudioClip>> _handleAudioClips = new();
        private List<AudioClip> _sounds = new();

        private int _index;
        private AnswerInfo _data;
        private Action<AnswerInfo> _onClick;

        public AnswerInfo Data => _data;
        public int Index => _index;


        /// <summary>
        /// An empty or invalid reference ends without calling onCompleted, so that entry adds no
        /// sound.
        /// </summary>
        public IEnumerator LoadAsset(AssetReferenceT<AudioClip> assetRef, Action<AudioClip> onCompleted)
        {
            if (assetRef == null || assetRef.RuntimeKeyIsValid() == false)
                yield break;
            var handler = assetRef.LoadAssetAsync<AudioClip>();
            yield return handler;
            if (handler.Status != AsyncOperationStatus.Succeeded)
            {
                Addressables.Release(handler);
                yield break;
            }

            _handleAudioClips.Add(handler);
            onCompleted.Invoke(handler.Result);
        }

        private IEnumerator LoadAssets()
        {
            foreach (var soundRef in soundRefs)
            {
                yield return LoadAsset(soundRef, (clip) => {
                    _sounds.Add(clip);
                });
            }
        }

        void Start()
        {
            StartCoroutine(LoadAssets());
        }

        void OnDestroy()
        {
            foreach (var handler in _handleAudioClips)
            {
                Addressables.Release(handler);
            }
        }

        public void SetData(int index, AnswerInfo data, Action<AnswerInfo> onClick)
        {
            _index = index;
            _data = data;
            _onClick = onClick;
            ResetBegin();
            // The answer string is the key into spriteCollection.Values, so every answer needs a
            // matching sprite entry.
            image.SetSprite(spriteCollection.Values[data.answer], new Vector2(520, 320));
        }

        public void ResetBegin()
        {
            targetColor.color = defaultColor;
            if (clock)
                clock.gameObject.SetActive(false);
        }

        public void ExecuteFirst()
        {
            // The callback fires before the reveal, so the caller learns the choice at once while
            // this item animates.
            _onClick?.Invoke(_data);
            if (clock)
            {
                clock.gameObject.SetActive(true);
                // The clock drains from full to empty over 2 seconds, matching the ChooseDelay
                // wait, so the reveal starts as it empties.
                clock.DOFillAmount(0f, 2).From(1f, true);
            }
            StartCoroutine(ChooseDelay());
        }

        public void SetColor(Color color)
        {
            targetColor.color = color;
        }

        public IEnumerator ChooseDelay()
        {
            yield return new WaitForSeconds(2);
            Choose();
        }

        /// <summary>
        /// Queues three cycles of result colour for 0.5 s, then default for 0.5 s, so flashing
        /// lasts 3 s before the result colour stays. A correct answer plays a random loaded clip on
        /// each of the three flashes; a wrong one is silent.
        /// </summary>
        public void Choose()
        {
            var seq = DOTween.Sequence();
            for (int i = 0; i < 3; i++)
            {
                if (Data.isCorrect)
                    seq.AppendCallback(() =>
                    {
                        SetColor(rightColor);
                        Singleton<AudioManager>.Instance.PlayEffectSound(_sounds.GetRandom());
                    });
                else
                    seq.AppendCallback(() => SetColor(wrongColor));

                seq.AppendInterval(0.5f);
                seq.AppendCallback(() => SetColor(defaultColor));
                seq.AppendInterval(0.5f);
            }
            if (Data.isCorrect)
                seq.AppendCallback(() => SetColor(rightColor));
            else
                seq.AppendCallback(() => SetColor(wrongColor));
        }
    }
}
