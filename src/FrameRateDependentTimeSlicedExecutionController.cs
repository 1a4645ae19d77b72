using System.Diagnostics;
using UnityEngine;

namespace DynamicLoadingKit
{
	/// <summary>
	/// Performs the frame time-slicing task. Execution starts when the frame time is below <see cref="ExecutionStartFrameTimeLimit"/> or the suspension limit has been reached, and continues until the <see cref="TimeSlice"/> has passed. This script uses a Fixed Updated to determine the begenning of frame to avoid conflict with other scripts using Update. 
	/// </summary>
	[AddComponentMenu("Dynamic Loading Kit/Secondary Components/Execution Controllers/Frame Rate Dependent Time Sliced Execution Controller")]
	public class FrameRateDependentTimeSlicedExecutionController : ExecutionController
	{
		/// <summary>
		/// The frame time, measured in seconds, below which this controller allows classes to start executing.
		/// </summary>
		public double ExecutionStartFrameTimeLimit
		{
			get
			{
				return executionStartFrameTimeLimit;
			}
			set
			{
				// Negative limits are replaced by .014 s. Zero is kept and leaves only the
				// suspension limit able to grant a start.
				if (value < 0) 
				{
					UnityEngine.Debug.LogError("Execution Start Frame Time Limit cannot be less than 0. Setting to .014 (a little less than 60 FPS).");
					executionStartFrameTimeLimit = .014d;
				}
				else
				{
					executionStartFrameTimeLimit = value;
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
		
		/// <summary>
		/// Represents the amount of time in seconds allotted for the execution on a scene. Setting the slice to 0 or less will produce an error and reset it to default (.005). Setting this value lower will make loading smoother, but it will take an overall longer time to do a scene
		/// </summary>
		public double TimeSlice
		{
			get{return timeSlice;}
			set
			{
				// Zero is rejected too, since a zero slice would make ShouldContinueExecuting
				// false straight after any start.
				if(value <= 0) 
				{
					UnityEngine.Debug.LogError("Time Slice must be greater than 0 seconds. Setting to .005 (default value).");
					timeSlice = .005d;	
				}
				else
				{
					timeSlice = value;
				}
			}
		}
		
		//Represents the maximum time, in seconds, that is allowed to be draw off before execution of game activites starts, e.g., loading terrain. 
		[SerializeField]private double executionStartFrameTimeLimit = .014d;
		
		//The number of frames allowed to suspend execution before this controller starts to enable execution
		[SerializeField]private int suspensionFrameLimit = 10;
		
		//Represents the maximum time, in seconds, to allow things in the game to execute
		[SerializeField]private double timeSlice = .005d;
		
		//tracks the number of frames to suspend execution
		private int ticksOfSuspendedExecution = 0;
		
		//Time when execution of game activities begin
		private long executionTickStart;
		
		//allows Stopwatch to start without conflicting with other scripts that use Update
		private bool startFrameStopWatch = true;
		
		//Allows this script to restart execution when the frame limit has been reached, increasing FPSs
		private Stopwatch frameStopWatch = new Stopwatch();
		
		//At the begining of the Fixed Update loop, Framestopwatch starts counting until the frame rendering occurs.
		private void FixedUpdate()
		{
			// FixedUpdate can run several times in one frame, so only the first call restarts the
			// stopwatch. On a frame with no FixedUpdate it runs on from the last LateUpdate.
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
			// Zeroes the stopwatch and keeps it running, so each frame's timing and slice are
			// measured from that frame's first FixedUpdate, or from here when it has none.
			frameStopWatch.Restart();
		}
		
		/// <summary>
		/// Determines whether this classes should execute.
		/// </summary>
		/// <returns><c>true</c>, if the frame time is still below the execution start limit or the suspension limit has been reached, <c>false</c> otherwise.</returns>
		public override bool ShouldStartExecuting()
		{
			// This reading is only for the start decision. The slice start is read again below, so
			// it counts from the moment execution is granted.
			var elapsedTicks = frameStopWatch.ElapsedTicks;
			
			//When there is frame time left or the suspension limit has been reached, indicate classes to start loading
			if( ticksOfSuspendedExecution >= suspensionFrameLimit || (double)elapsedTicks/System.Diagnostics.Stopwatch.Frequency < executionStartFrameTimeLimit ) 
			{
				// Any granted start clears the count, whether spare time or the suspension limit
				// allowed it.
				ticksOfSuspendedExecution = 0;
				//Get current time on stop watch when we start executing
				executionTickStart = frameStopWatch.ElapsedTicks;
				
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
		/// <returns><c>true</c>, unless the time slice has passed, <c>false</c> otherwise.</returns>
		public override bool ShouldContinueExecuting()
		{
			//Converting it back to seconds, Seconds = elapsedTicks/Stopwatch.Frequency
			double currentExecutionTime = (double)(frameStopWatch.ElapsedTicks - executionTickStart)/System.Diagnostics.Stopwatch.Frequency;
				
			// The slice is measured from the granted start, not from the frame start. For example,
			// a start at 100,000 ticks at 10,000,000 Hz with the .005 s default ends at 150,000
			// ticks, however late in the frame it began.
			return  currentExecutionTime < timeSlice;
		}
		
	}
}
