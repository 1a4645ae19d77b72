/*
 * Internal loader whose members have no effect: the preload flag is always false, the object load
 * returns null, and the attachment and variant methods have empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    internal class AssetBundleLoader
    {
        #region Properties
        private bool IsSingleFrameAttachmentPreloadRequired
        {
            get
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// A coroutine that yields this null result resumes on the next frame.
        /// </summary>
        private YieldInstruction LoadCellObjectIntoLevel(string objectName)
        {
            return null;
        }

        private void AttachCellChunksToCellsInSingleFrame<T>(List<T> cells, int loaderID)
        {
        }

        #region SetVariant
        private void SetVariant(string variantName)
        {
        }
        private void SetVariant(int index)
        {
        }
        #endregion
    }
}
