/*
 * Implements the progress tracker interface as a no-op: every call returns without changing state,
 * so callers can drive progress tracking when none is wanted.
 */
using System;

namespace DynamicLoadingKit
{
	class DoNothingProgressTracker
		: IProgressTracker
	{
		public float Progress
		{
			get
			{
				// Stays 0 even after Iterate, since nothing stores progress.
				return 0;
			}
		}

		public void Reset(DLKOperationType rootOperationType)
		{
		}
		
		public void CreateSubOperationBySplittingCurrentOperation(int iterationsInNewSubOperation, DLKOperationType subOperationType)
		{
		}

		public void Iterate()
		{
		}

		

		#region IProgressTracker implementation

		public void CreateSubOperationBySlicingCurrentOperation (int iterationsInNewSubOperation, float portionToSlice, DLKOperationType subOperationType)
		{
			return;
		}

		#endregion


		
	}
}
