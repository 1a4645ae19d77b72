using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// The base class for persistent data controllers: components that save, read and delete
    /// strings by key, in storage that outlives the running game.
    /// </summary>
    public abstract class PersistentDataController : MonoBehaviour
    {
        #region Persistent Data
        /// <summary>
        /// Stores <paramref name="data"/> under <paramref name="key"/>, replacing any data already
        /// stored under it.
        /// </summary>
        public abstract void SaveData(string key, string data);

        /// <summary>
        /// Reads the data stored under <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The key the data was saved under.</param>
        /// <param name="data">The stored data, or null when nothing is stored under the key.</param>
        /// <returns>True when data was stored under the key.</returns>
        public abstract bool TryGetData(string key, out string data);

        /// <summary>
        /// Deletes the data stored under <paramref name="key"/>.
        /// </summary>
        /// <returns>True when data was stored under the key and has been deleted.</returns>
        public abstract bool TryDeleteData(string key);
        #endregion
    }
}
