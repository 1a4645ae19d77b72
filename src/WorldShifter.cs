using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
	/// <summary>
	/// Extend the World Shifter class to implement custom behavior for when a shift to the origin occurs.
	/// </summary>
	public abstract class WorldShifter : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// If set to <c>true</c>, a world shift to the origin is applied to all cell objects. If set to <c>false</c>, the shift will be split across every frame to minimize performance impact of generating a massive amount of garbage in a single frame.
        /// </summary>
        [SerializeField]
        internal bool performShiftInSingleFrame = false;
        #endregion

        #region Methods to Override
        /// <summary>
        /// Implement this method to change the behavior for when the World needs to be shifted to the origin. DLK provides a coroutine-based implementation (see DLKDefaultWorldShifter), but you can implement your own or use the single-frame behavior as needed. DLK implements a custom instruction YieldOrContinue, that has the same behavior as WaitForEndOfFrame.
        /// </summary>
        /// <param name="world">The World that must be shifted to the origin</param>
        /// <param name="shiftAmount">The amount to shift, which is also negation of the World's origin in its current state.</param>
        /// <returns></returns>
        public abstract IEnumerator<YieldInstruction> ShiftWorld(World world, Vector3 shiftAmount);
		#endregion
	}
}
