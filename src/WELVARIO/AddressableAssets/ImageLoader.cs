/*
 * Keeps a sibling Image's sprite in step with an Addressables sprite reference. Enabling the
 * object starts a load; disabling it releases the asset and forgets the key, so the next enable
 * loads again. A load starts only when the reference's key differs from the stored one, and a
 * missing or invalid reference empties the Image instead. On success the sprite is assigned and a
 * UIAlphaButton on the same object, if present, is told to apply its alpha. A static helper offers
 * the same callback-style load for other callers.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace WELVARIO.AddressableAssets
{
    /// <summary>
    /// OnEnable also runs in the editor, so sprites appear outside play mode too.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(Image))]
    public class ImageLoader : MonoBehaviour
    {
        public AssetReferenceSprite addressableSprite;
        private Image _image;

        private AsyncOperationHandle<Sprite> _spriteHandle;
        private object _currentKey;  //lưu giá trị đã set

        private void OnEnable()
        {
            Load();
        }

        private void OnDisable()
        {
            ReleaseSprite();
        }

        private void Load()
        {
            if (!_image)
            {
                _image = GetComponent<Image>();
            }

            LoadOrUpdateSprite();
        }

        private void LoadOrUpdateSprite()
        {
            if (addressableSprite != null && addressableSprite.RuntimeKeyIsValid())
            {
                // The keys are compared as object references; a repeated load with the same key
                // keeps the handle already in flight.
                if (_currentKey != addressableSprite.RuntimeKey)
                {
                    ReleaseSprite();
                    _currentKey = addressableSprite.RuntimeKey;
                    _spriteHandle = addressableSprite.LoadAssetAsync<Sprite>();
                    _spriteHandle.Completed += OnSpriteLoaded;
                }
            }
            else
            {
                ReleaseSprite();

                // The Image can already be gone during teardown, so it is not touched then.
                if (_image.IsDestroyed())
                    return;

                // Reset Image về trạng thái rỗng
                _image.sprite = null;
            }
        }

        private void ReleaseSprite()
        {
            // Releases only when a load actually started, so repeated calls stay harmless.
            if (_spriteHandle.IsValid())
            {
                addressableSprite.ReleaseAsset();
            }

            // Resetting the handle makes IsValid false, so the next ReleaseSprite skips the
            // release.
            _spriteHandle = default;
            _currentKey = null;
        }

        private void OnSpriteLoaded(AsyncOperationHandle<Sprite> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                if (_image.IsDestroyed())
                    return;

                _image.sprite = handle.Result;

                // Runs after the sprite changes so the button's alpha handling sees the new
                // sprite.
                var alphaButton = _image.GetComponent<UIAlphaButton>();

                if (alphaButton)
                {
                    alphaButton.ApplyAlpha();
                }
            }
            else if (handle.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError($"Không thể tải sprite từ địa chỉ: {_currentKey}", this);
            }
        }

        /// <summary>
        /// Same callback-style load as AudioClipLoader.Load; onLoaded gets null when the load does
        /// not succeed.
        /// </summary>
        public static void LoadSprite(AssetReferenceT<UnityEngine.Sprite> spriteRef, ref AsyncOperationHandle<UnityEngine.Sprite> handle, Action<UnityEngine.Sprite> onLoaded)
        {
            if (spriteRef == null || !spriteRef.RuntimeKeyIsValid())
            {
                return;
            }

            handle = spriteRef.LoadAssetAsync<UnityEngine.Sprite>();
            handle.Completed += h => onLoaded?.Invoke(h.Status == AsyncOperationStatus.Succeeded ? h.Result : null);
        }
    }
}
