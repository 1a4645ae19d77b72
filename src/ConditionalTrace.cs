/*
 * Records nested timing samples and logs an indented report through Unity's Debug.Log when the
 * outermost sample ends. Both entry points carry Conditional("TRACE"), so their call sites compile
 * away unless the TRACE symbol is defined. All state is static and shared, and each EndSample must
 * match an earlier BeginSample because it pops the stacks that BeginSample pushed.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;

namespace DynamicLoadingKit {
	internal static class ConditionalTrace {

		private static Stopwatch profileTimer;
		private static Stack<string> samples;
		private static Stack<long> sampleStarts;
		private static List<string> profileText;
		private static int tabs = 0;

		[Conditional("TRACE")]
		internal static void BeginSample(string sampleName) {
			if (profileTimer == null) {
				profileTimer = new Stopwatch();
				samples = new Stack<string>();
				sampleStarts = new Stack<long>();
				profileText = new List<string>();
			}

			long timerTimeNow = profileTimer.ElapsedMilliseconds;
			double timerTimeNowSeconds = timerTimeNow / 1000d;

			samples.Push(sampleName);
			sampleStarts.Push(timerTimeNow);
			profileText.Add(GetTabbedString() + timerTimeNowSeconds.ToString() + ": " + sampleName);

			tabs++;

			// The timer starts only for the outermost sample, after its start time is read, so
			// that sample is recorded at 0; EndSample's Reset zeroes the timer again for the next
			// report.
			if (samples.Count == 1)
				profileTimer.Start();
		}

		[Conditional("TRACE")]
		internal static void EndSample() {
			tabs--;

			long timerTimeNow = profileTimer.ElapsedMilliseconds;
			string sampleEnded = samples.Pop();
			long sampleStart = sampleStarts.Pop();
			double timerTimeNowSeconds = timerTimeNow / 1000d;
			// Times are kept in milliseconds and shown in seconds: a sample that starts at 1200
			// and ends at 1750 logs Completed in: 0.55.
			profileText.Add(GetTabbedString() + timerTimeNowSeconds.ToString() + ": " + sampleEnded + " Completed in: " + ((timerTimeNow - sampleStart) / 1000d).ToString());

			if (samples.Count == 0) {
				profileTimer.Reset();
				UnityEngine.Debug.Log(string.Join("\n", profileText.ToArray()));
				profileText.Clear();
			}
		}

		private static string GetTabbedString() {
			string outcome = "";
			for (int i = 0; i < tabs; i++)
				outcome += "\t";

			return outcome;
		}
	}
}
