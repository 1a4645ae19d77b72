using System;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// One value per grid axis, for example whether each axis is endless. Serialized by Unity
    /// with whatever object holds it; two-dimensional grids ignore layerValue.
    /// </summary>
    [Serializable]
    internal class GridValues<T>
    {
        [SerializeField]
        internal T rowValue;

        [SerializeField]
        internal T columnValue;

        [SerializeField]
        internal T layerValue;
    }
}
