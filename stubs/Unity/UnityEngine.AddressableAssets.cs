// Stand-in for the Addressables package (UnityEngine.AddressableAssets and the parts of
// UnityEngine.ResourceManagement that the code names). There are no bundles or catalogs: an
// AssetReference holds a key, the host registers assets by key (Addressables.Register), and a load
// completes on the next frame with that asset. Art nobody registered (sprites, textures, audio and
// video clips) is a blank placeholder named after the key; anything else unregistered fails, as an
// unknown key does in Unity. Catalog checks answer "nothing to update" and download sizes are 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Video;
using UnityStandIn;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, object> _assets = new Dictionary<string, object>();
        static readonly List<Operation> _pending = new List<Operation>();

        static Addressables()
        {
            Engine.OnFrame += CompletePending;
            Engine.ResetHooks += () => { _assets.Clear(); _pending.Clear(); };
        }

        /// <summary>Host side: the asset that loads under this key (a prefab from Engine.NewPrefab, a Sprite…).</summary>
        public static void Register(string key, object asset) => _assets[key] = asset;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var name = (key is AssetReference r ? r.RuntimeKey : key)?.ToString() ?? "";
            return Start<TObject>(op =>
            {
                if (_assets.TryGetValue(name, out var asset) && asset is TObject found) op.Succeed(found);
                else if (Placeholder(typeof(TObject), name) is TObject blank) { _assets[name] = blank; op.Succeed(blank); }
                else
                {
                    op.Fail();
                    Debug.LogError("InvalidKeyException: No Location found for Key=" + name + ", Type=" + typeof(TObject).FullName);
                }
            });
        }

        static Object Placeholder(Type type, string key)
        {
            Object blank = null;
            if (type == typeof(Sprite)) blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Texture2D)) blank = new Texture2D(1, 1);
            else if (type == typeof(AudioClip)) blank = new AudioClip();
            else if (type == typeof(VideoClip)) blank = new VideoClip();
            if (blank != null) blank.name = key;
            return blank;
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() =>
            Start<IResourceLocator>(op => op.Succeed(new Locator()));

        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true) =>
            Start<List<string>>(op => op.Succeed(new List<string>()), autoReleaseHandle);

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true) =>
            Start<List<IResourceLocator>>(op => op.Succeed(new List<IResourceLocator>()), autoReleaseHandle);

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => Start<long>(op => op.Succeed(0L));

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid()) throw new Exception("Attempting to use an invalid operation handle");
            // Only flags the operation released, which makes every copy of its handle invalid and
            // drops the load if it is still pending; the asset stays registered and nothing is
            // unloaded, unlike Addressables, which lowers a reference count and unloads the asset
            // when the count reaches zero.
            handle.m_Op.Released = true;
        }

        static AsyncOperationHandle<T> Start<T>(Action<Operation<T>> resolve, bool autoRelease = false)
        {
            var op = new Operation<T>(resolve, autoRelease);
            _pending.Add(op);
            return new AsyncOperationHandle<T>(op);
        }

        /// <summary>Completes the loads started before this frame (a released one is dropped);
        /// their callbacks may start new ones.</summary>
        static void CompletePending()
        {
            foreach (var op in _pending.Where(o => o.StartFrame < Time.frameCount).ToList())
            {
                _pending.Remove(op);
                if (!op.Released) op.Complete();
            }
        }

        sealed class Locator : IResourceLocator { }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        [NonSerialized] Operation m_Operation;

        public AssetReference() { }
        public AssetReference(string key) { m_AssetGUID = key ?? ""; }

        public virtual object RuntimeKey => m_AssetGUID;
        /// <summary>
        /// Any non-empty key counts as valid here, unlike Addressables, where the key must parse as
        /// a GUID.
        /// </summary>
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            var handle = Addressables.LoadAssetAsync<TObject>(this);
            // A second load just replaces the kept operation, unlike Addressables, which logs an
            // error when an AssetReference that is already loaded is loaded again.
            m_Operation = handle.m_Op;
            return handle;
        }

        public virtual void ReleaseAsset()
        {
            if (m_Operation == null || m_Operation.Released) Debug.LogWarning("Cannot release a null or unloaded asset.");
            else m_Operation.Released = true;
            m_Operation = null;
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT() { }
        public AssetReferenceT(string key) : base(key) { }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject() { }
        public AssetReferenceGameObject(string key) : base(key) { }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite() { }
        public AssetReferenceSprite(string key) : base(key) { }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    /// <summary>
    /// Declares no members, unlike the Addressables interface, which has members such as Keys and
    /// Locate.
    /// </summary>
    public interface IResourceLocator { }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
    }

    /// <summary>The shared state behind every copy of a handle.</summary>
    internal abstract class Operation
    {
        internal readonly int StartFrame = Time.frameCount;
        internal bool Released;
        internal abstract void Complete();
    }

    internal sealed class Operation<T> : Operation
    {
        readonly Action<Operation<T>> _resolve;
        readonly bool _autoRelease;
        internal readonly TaskCompletionSource<T> Source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal Action<AsyncOperationHandle<T>> Completed;
        internal AsyncOperationStatus Status;
        internal T Result;
        internal bool IsDone;

        internal Operation(Action<Operation<T>> resolve, bool autoRelease) { _resolve = resolve; _autoRelease = autoRelease; }

        internal void Succeed(T result) { Result = result; Status = AsyncOperationStatus.Succeeded; }
        internal void Fail() { Result = default; Status = AsyncOperationStatus.Failed; }

        internal override void Complete()
        {
            _resolve(this);
            IsDone = true;
            var callbacks = Completed;
            Completed = null;
            if (callbacks != null)
                foreach (Action<AsyncOperationHandle<T>> callback in callbacks.GetInvocationList()) Notify(callback);
            Source.TrySetResult(Result);
            if (_autoRelease) Released = true;
        }

        internal void Notify(Action<AsyncOperationHandle<T>> callback)
        {
            try { callback(new AsyncOperationHandle<T>(this)); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>A copyable view of an operation; default and released handles are not valid.
    /// A coroutine may yield it to wait until it is done.</summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation<TObject> m_Op;

        internal AsyncOperationHandle(Operation<TObject> op) { m_Op = op; }

        public bool IsValid() => m_Op != null && !m_Op.Released;
        public bool IsDone => m_Op != null && m_Op.IsDone;
        public AsyncOperationStatus Status => m_Op?.Status ?? AsyncOperationStatus.None;
        public TObject Result => m_Op != null ? m_Op.Result : default;
        public Task<TObject> Task => m_Op?.Source.Task ?? System.Threading.Tasks.Task.FromResult(default(TObject));
        public DownloadStatus GetDownloadStatus() => new DownloadStatus();

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
                if (m_Op.IsDone) m_Op.Notify(value);
                else m_Op.Completed += value;
            }
            remove { if (m_Op != null) m_Op.Completed -= value; }
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => m_Op != null && !m_Op.IsDone && !m_Op.Released;
        void IEnumerator.Reset() { }
    }
}
