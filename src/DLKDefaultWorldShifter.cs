using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
    /// <summary>
    /// The World Shifter a World uses when none is assigned: it moves the objects of every cell
    /// the World has loaded by the shift amount, a few cells each time the World's execution
    /// controller is asked, or all of them at once when performShiftInSingleFrame is set.
    /// </summary>
    [AddComponentMenu("Dynamic Loading Kit/Secondary Components/Default World Shifter")]
    public sealed class DLKDefaultWorldShifter : WorldShifter
    {
        private readonly YieldInstruction yieldOrContinue = new YieldOrContinue();

        public sealed override IEnumerator<YieldInstruction> ShiftWorld(World world, Vector3 shiftAmount)
        {
            for (int layer = 0; layer < world.GridLayers; layer++)
            {
                foreach (WorldCell cell in world[layer].WorldCells)
                {
                    for (int chunkIndex = 0; chunkIndex < cell.NumChunks; chunkIndex++)
                        cell.chunks[chunkIndex].transform.position += shiftAmount;

                    if (!performShiftInSingleFrame)
                        yield return yieldOrContinue;
                }
            }
        }
    }
}
