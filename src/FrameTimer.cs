using UnityEngine;
using System.Diagnostics;

namespace DynamicLoadingKit
{
	/// <summary>
	/// Tracks the amount of time that passed during a frame rendering cycle.
	/// </summary>
	public class FrameTimer : MonoBehaviour 
	{
		private Stopwatch stopWatch;
		/// <summary>
		/// The stopwatch only exists after Awake, so FrameTimeInMilliseconds must not be read
		/// before this component has awoken.
		/// </summary>
		private void Awake()
		{
			stopWatch = new Stopwatch();	
		}
		
		/// <summary>
		/// Gets the amount of time, in milliseconds, passed since the last frame cycle.
		/// </summary>
		/// <value>The frame time in milliseconds.</value>
		public long FrameTimeInMilliseconds
		{
			get
			{
				return stopWatch.ElapsedMilliseconds;		
			}
		}
		
		// Update is called at the beginning of frame update loop
		private void Update()
		{
			// Restarting each Update makes the value the time since this component's Update ran in
			// the current frame.
			stopWatch.Reset();	
			stopWatch.Start();
		}	
	}
}
