using System.Diagnostics;
using UnityEngine;

namespace DynamicLoadingKit
{
	/// <summary>
	/// This execution controller for the DLK is rather simple. Every time ShouldStartExecuting is executed, a stop watch begins. When the ShouldContinueExecuting function is executed, it checks if the time since the stopwatch began exceeds the <field name="timeSlice"/> value. If so, it yields to preserve framerate, and will continue the load/unload from the exact place it left off once ShouldStartExecuting is evaluated again.
	/// </summary>
	[AddComponentMenu("Dynamic Loading Kit/Secondary Components/Execution Controllers/Time Sliced")]
	public sealed class TimeSlicedExecutionController : ExecutionController
	{
		#region Properties
		/// <summary>
		/// The time slice describes how long in seconds the DLK load / unloads are allowed to process before they check whether or not they should yield, in order to preserve the framerate minimum.
		/// </summary>
		/// <value>The time slice.</value>
		public double TimeSlice
		{
			get { return timeSlice; }
			set
			{
				// Zero or negative values would make ShouldContinueExecuting always false, so they
				// are replaced with the default.
				if(value <= 0)
				{
					UnityEngine.Debug.LogError("Time Slice must be greater than 0 seconds. Setting to .005 (default value).");
					timeSlice = 0.005;
				}
				else
					timeSlice = value;
			}
		}
		#endregion


		#region Fields
        /// <summary>
        /// The time slice describes how long in seconds the DLK load / unloads are allowed to process before they check whether or not they should yield, in order to preserve the framerate minimum.
        /// </summary>
        [SerializeField]
		private double timeSlice = 0.005;
		private Stopwatch watch;
		#endregion

		#region Implementation of MonoBehaviour
		private void Awake()
		{
			watch = new Stopwatch();
		}
		#endregion


		#region Implementation of ExecutionController
		/// <summary>
		/// Returns <c>true</c>. This method also resets and begins the stopwatch. This way, every frame, the DLK will have a new period of <field name="timeSlice"/> seconds to continue to process load and unload requests.
		/// </summary>
		public sealed override bool ShouldStartExecuting()
		{
			// Reset and then Start: Reset alone would stop the watch, and Start alone would add to
			// the previous frame's time.
			watch.Reset();
			watch.Start();
			return true;
		}

		/// <summary>
		/// Returns <c>false</c> if the time between the beginning of the current frame and now exceeds the <field name="timeSlice"/> value. This way, requests to load or unload will yield data until the minimum framerate is not preserved, and yielding will occur to ensure the framerate.
		/// </summary>
		public sealed override bool ShouldContinueExecuting()
		{
			// Converts ticks to seconds. For example, 50,000 ticks at a 10,000,000 Hz frequency is
			// 0.005 s, which meets the default slice and stops execution.
			double elapsedSeconds = watch.ElapsedTicks / (double)Stopwatch.Frequency;
			return (elapsedSeconds < timeSlice);
		}
		#endregion
	}
}
