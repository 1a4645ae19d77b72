/*
 * Loads chunk objects onto cells through the loader and, when cells deactivate, removes those
 * objects, unloading unused assets at points set by the memory-freeing strategy. Both load paths
 * look up the registered user by the given ID and pass its LoaderID to the loader. Removal goes to
 * the destroyer when one is set; otherwise each chunk's object is detached and destroyed here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
  [AddComponentMenu("Dynamic Loading Kit/Sub Controllers/Non Pooling Primary Cell Object Sub Controller")]
  public sealed class NonPoolingPrimaryCellObjectSubController : PrimaryCellObjectSubController
  {
    public sealed override void AttachCellChunksToCellsInSingleFrame<T>(List<T> cells, int primaryCellObjectSubControllerID)
    {
      cellObjectLoader.AttachCellChunksToCellsInSingleFrame(cells, RegisteredUsers[primaryCellObjectSubControllerID].LoaderID);
    }

      public sealed override IEnumerator<YieldInstruction> AttachCellChunksToCells<T>(List<T> cells, int primaryCellObjectSubControllerID)
    {
      // Re-yields each instruction from the loader's coroutine so the caller's coroutine drives
      // loading one step at a time.
      IEnumerator<YieldInstruction> enumerator = cellObjectLoader.LoadAndAttachCellChunksToCells(cells, RegisteredUsers[primaryCellObjectSubControllerID].LoaderID);
      while (enumerator.MoveNext()) yield return enumerator.Current;
    }

    public sealed override IEnumerator<YieldInstruction> DetachAndProcessCellObjectsFromDeactivatedCells<T>(List<T> deactivatedCells, int primaryCellObjectSubControllerID)
    {
      if (cellObjectDestroyer != null)
      {
        IEnumerator<YieldInstruction> destroyEnumerator = cellObjectDestroyer.DestroyChunksOnCells(deactivatedCells, memoryFreeingStrategy);
        while (destroyEnumerator.MoveNext()) yield return destroyEnumerator.Current;
      }
      else
      {
        // Without a destroyer, every chunk of every deactivated cell is detached and destroyed in
        // this loop.
        foreach (T cell in deactivatedCells)
        {
          // Chunk indices are 1-based, so a cell with 3 chunks detaches chunks 1, 2 and 3.
          for (int chunkIndex = 1; chunkIndex <= cell.NumChunks; ++chunkIndex)
          {
            GameObject cellObject = cell.DetachCellObjectFromCell(chunkIndex);
            Object.Destroy(cellObject);
            // FreeAfterEachChunk unloads after every chunk; other strategies yield YieldOrContinue
            // instead.
            if (MemoryFreeingStrategy == MemoryFreeingStrategy.FreeAfterEachChunk)
              yield return Resources.UnloadUnusedAssets();
            else
              yield return YieldOrContinue;
          }
          if (MemoryFreeingStrategy == MemoryFreeingStrategy.FreeAfterEachCell)
            yield return Resources.UnloadUnusedAssets();
        }

        // FreeAfterAllCells unloads once, after every cell has been processed.
        if (MemoryFreeingStrategy == MemoryFreeingStrategy.FreeAfterAllCells)
          yield return Resources.UnloadUnusedAssets();
      }
    }
  }
}
