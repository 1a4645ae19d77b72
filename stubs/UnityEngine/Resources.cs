// A plain stand-in for the Unity engine, not the engine: asset memory (nothing to free here).
namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Returns an operation that is already done.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
