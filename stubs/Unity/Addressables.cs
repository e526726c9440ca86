// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement):
// loads are served at once from a registry that the game stand-in fills with its named assets
// (stand-in only: Addressables.Register(key, asset)); an unknown key fails the way a real load does,
// with an InvalidKeyException from WaitForCompletion; not the engine.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<object, Object> registry = new Dictionary<object, Object>();

        public static void Register(object key, Object asset) => registry[key] = asset;

        // An AssetReference is loaded by its RuntimeKey.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (key is AssetReference reference) key = reference.RuntimeKey;
            return registry.TryGetValue(key, out Object asset) && asset is TObject found
                ? new AsyncOperationHandle<TObject>(found, null)
                : new AsyncOperationHandle<TObject>(default, new InvalidKeyException(key, typeof(TObject)));
        }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base("No Location found for Key=" + key + ", Type=" + type) { }
    }

    public class AssetReference
    {
        public string AssetGUID { get; set; }
        public virtual object RuntimeKey => AssetGUID;
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(AssetGUID);
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object { }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        readonly Exception failure;

        internal AsyncOperationHandle(TObject result, Exception failure)
        {
            Result = result;
            this.failure = failure;
        }

        public TObject Result { get; }

        public TObject WaitForCompletion() => failure == null ? Result : throw failure;
    }
}
