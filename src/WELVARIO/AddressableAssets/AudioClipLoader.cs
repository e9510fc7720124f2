/*
 * Starts an Addressables load of an audio clip into the caller's handle field, then reports the
 * clip, or null on failure.
 */
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace WELVARIO.AddressableAssets
{
    public class AudioClipLoader
    {
        public static void Load(AssetReferenceT<UnityEngine.AudioClip> soundRef, ref AsyncOperationHandle<UnityEngine.AudioClip> handle, Action<UnityEngine.AudioClip> onLoaded)
        {
            // A missing or invalid reference leaves the handle untouched and never calls onLoaded.
            if (soundRef == null || !soundRef.RuntimeKeyIsValid())
            {
                return;
            }

            handle = soundRef.LoadAssetAsync<UnityEngine.AudioClip>();
            handle.Completed += h => onLoaded?.Invoke(h.Status == AsyncOperationStatus.Succeeded ? h.Result : null);
        }
    }
}
