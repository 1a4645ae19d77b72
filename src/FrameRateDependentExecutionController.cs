using UnityEngine;
using System.Diagnostics;

namespace DynamicLoadingKit
{
	/// <summary>
	/// Performs the basic task of pausing action when a specified amount of time passes since the beginning of the frame. This script uses a Fixed Updated to determine the begenning of frame to avoid conflict with other scripts using Update. 
	/// </summary>
	[AddComponentMenu("Dynamic Loading Kit/Secondary Components/Execution Controllers/Frame Rate Dependent Execution Controller")]
	public sealed class FrameRateDependentExecutionController : ExecutionController
	{
		/// <summary>
		/// The maximum time, measured in seconds, before this controller instructs classes to stop executing to speed up the processing rate of the next frame.
		/// </summary>
		public double FrameTimeLimit
		{
			get
			{
				return frameTimeLimit;
			}
			set
			{
				// Negative limits are replaced by .014 s instead of being rejected. A value of 0
				// is kept, and then ShouldContinueExecuting always returns false, since elapsed
				// time is never below 0.
				if (value < 0) 
				{
					UnityEngine.Debug.LogError("Frame Time Limit cannot be less than 0. Setting to .014 (a little less than 60 FPS).");
					frameTimeLimit = .014d;
				}
				else
				{
					frameTimeLimit = value;
				}
			}
		}
		
		/// <summary>
		/// The maximum number of frames allowed to suspend execution before this controller instructs other classes to start executing.
		/// </summary>
		public int SuspensionFrameLimit
		{
			get
			{
				return suspensionFrameLimit;
			}
			set
			{
				// A value of 0 is kept and makes every ShouldStartExecuting call return true,
				// because the suspension count never drops below 0.
				if (value < 0) 
				{
					UnityEngine.Debug.LogError("Suspension Frame Limit cannot be less than or equal to 0. Setting to 1");
					suspensionFrameLimit = 1;	
				}
				else
				{
					suspensionFrameLimit = value;
				}	
			}
		}
		
		//Represents the maximum time, in seconds, that is allowed to be draw off before execution of game activites stop, e.g., loading terrain. 
		[SerializeField]private double frameTimeLimit = .014d;
		
		//The number of frames allowed to suspend execution before this controller starts to enable execution
		[SerializeField]private int suspensionFrameLimit = 10;
		
		//tracks the number of frames to suspend execution
		private int ticksOfSuspendedExecution = 0;
		
		//allows Stopwatch to start without conflicting with other scripts that use Update
		private bool startFrameStopWatch = true;
		
		//Allows this script to restart execution when the frame limit has been reached, increasing FPSs
		private Stopwatch frameStopWatch = new Stopwatch();
		
		//At the begining of the Fixed Update loop, Framestopwatch starts counting until the frame rendering occurs.
		private void FixedUpdate()
		{
			// FixedUpdate can run several times in one frame, so the flag lets only the first call
			// restart the stopwatch. On a frame with no FixedUpdate it runs on from the last
			// LateUpdate.
			if (startFrameStopWatch)
			{
				startFrameStopWatch = false;
				//Starts Frame from the begining of frame update loop, because the script will have accurrate timing 
				frameStopWatch.Restart();	
			}
		}
		
		//When the frame is finished rendering, restart Stopwatch
		private void LateUpdate()
		{
			//Allows Stopwatch to restart at the begining of the next frame
			startFrameStopWatch = true;
			// Restart zeroes the stopwatch and keeps it running; the next FixedUpdate restarts it,
			// so time between LateUpdate and that FixedUpdate is not counted toward the limit.
			frameStopWatch.Restart();
		}
		
		/// <summary>
		/// Determines whether this classes should execute.
		/// </summary>
		/// <returns><c>true</c>, if the frame time is still below the frame time limit or the suspension limit has been reached, <c>false</c> otherwise.</returns>
		public override bool ShouldStartExecuting()
		{
			//When there is frame time left or the suspension limit has been reached, indicate classes to start loading
			if( ticksOfSuspendedExecution >= suspensionFrameLimit || (double)frameStopWatch.ElapsedTicks/System.Diagnostics.Stopwatch.Frequency < frameTimeLimit) 
			{
				// Any granted start clears the count, whether spare time or the suspension limit
				// allowed it.
				ticksOfSuspendedExecution = 0;
				return true;
			}
			else
			{
				// This counts refused calls, not frames, so several calls in one frame each count.
				ticksOfSuspendedExecution++;
				return false;
			}	
		}
		
		/// <summary>
		/// Determines whether this instance should continue execution. 
		/// </summary>
		/// <returns><c>true</c>, unless the frame time limit has passed, <c>false</c> otherwise.</returns>
		public override bool ShouldContinueExecuting()
		{
			// Ticks divided by Stopwatch.Frequency gives seconds. For example, 140,000 ticks at
			// 10,000,000 Hz is .014 s, which already fails the default limit.
			double currentFrameTime = (double)frameStopWatch.ElapsedTicks/System.Diagnostics.Stopwatch.Frequency;
			return currentFrameTime < frameTimeLimit;
		}
	}
}
