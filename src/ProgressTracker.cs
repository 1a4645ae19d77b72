using UnityEngine;

namespace DynamicLoadingKit
{
	/// <summary>
	/// Tracks the progress of an operation in terms of iterations. 
	/// </summary>
	public class ProgressTracker : IProgressTracker
	{
		/// <summary>
		/// Represents a part of a larger, more time consuming operation.
		/// </summary>
		private class ProgressOperation
		{	
			/// <summary>
			/// Links each sub-operation to the one it was carved from. The root's parent is null,
			/// and the tracker holds only the innermost operation.
			/// </summary>
			internal ProgressOperation parentOperation;
			
			internal float progressPerIteration;
			
			/// <summary>
			/// Progress the next Iterate on this operation will add. Sub-operations take their
			/// share out of this value.
			/// </summary>
			internal float progressLeftOncurrentOperationIteration;
			
			internal int totalIterations;
			
			internal int iteration = 0;
			
			internal DLKOperationType operationType;
		}
		
		private SelfCreatingPool<ProgressOperation> operationPool;
		
		private ProgressOperation currentOperation;
		
		/// <summary>
		/// The overall progress of the some operation.
		/// </summary>
		/// <value>A value between 0 and 1. 1 representing 100% progress.</value>
		public float Progress
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets a value indicating whether the operation is complete.
		/// </summary>
		/// <value>
		/// <c>true</c> if operation is complete; otherwise, <c>false</c>.
		/// </value>
		public bool IsComplete
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Stores the operation chain, for the entire current operation of progress tracking.
		/// </summary>
		/// <value>
		/// A chain of <see cref="DLKOperationType"/>. The 0th element is the root operation, and the elements after are subsequent suboperations. The order is assending (0 -> N-1) and subsequent.
		/// </value>
		public ReadOnlyList<DLKOperationType> OperationChain
		{
			get;
			private set;
		}
		
		public ProgressTracker(DLKOperationType rootOperationType)
		{
			// Operation objects are pooled so Reset and repeated sub-operations reuse them.
			operationPool = new SelfCreatingPool<ProgressOperation>(() => new ProgressOperation());
			Reset(rootOperationType);
		}

		/// <summary>
		/// Resets this instance so that it can begin a new progress tracking cycle. 
		/// </summary>
		/// <param name='rootOperationType'>
		/// The type of operation that will represent overal progress.
		/// </param>
		public void Reset(DLKOperationType rootOperationType)
		{
			// After a finished run currentOperation is null, so a new root comes from the pool.
			// Otherwise every child up to the root is returned to the pool and the root object is
			// reused.
			if(currentOperation == null) currentOperation = operationPool.GetObject();
			else
			{
				while(currentOperation.parentOperation != null)
				{
					ProgressOperation retObj = currentOperation;
					currentOperation = currentOperation.parentOperation;
					
					retObj.iteration = 0;
					retObj.parentOperation = null;
					
					operationPool.AddObject(retObj);
				}
			}
			// The root has one iteration worth all progress, so completion comes only when the
			// whole tree finishes.
			currentOperation.progressPerIteration = 1;
			currentOperation.progressLeftOncurrentOperationIteration = 1;
			currentOperation.totalIterations = 1;
			currentOperation.operationType = rootOperationType;
			currentOperation.iteration = 0;
			
			if(OperationChain == null) OperationChain = new ReadOnlyList<DLKOperationType>(10);
			else OperationChain.Clear();
			OperationChain.Add(rootOperationType);
			
			IsComplete = false ;
			Progress = 0;
		}

		/// <summary>
		/// Creates a sub operation by splitting the current operation. This function changes the current operation.
		/// </summary>
		/// <param name='iterationsInNewSubOperation'>
		/// Number of iterations the sub operation will take to reach 100% progress.
		/// </param>
		/// <param name='subOperationType'>
		/// The type of operation that the created sub operation represents.
		/// </param>
		public void CreateSubOperationBySplittingCurrentOperation
		(
			int iterationsInNewSubOperation, 
			DLKOperationType subOperationType
		)
		{
			ProgressOperation subOperation = operationPool.GetObject();
			subOperation.totalIterations = iterationsInNewSubOperation;
			// Expects at least one iteration. Splitting hands the parent's entire remaining share
			// to the child. For example, .25 left over 5 iterations gives .05 per iteration.
			subOperation.progressPerIteration = currentOperation.progressLeftOncurrentOperationIteration/iterationsInNewSubOperation;
			subOperation.progressLeftOncurrentOperationIteration = subOperation.progressPerIteration;
			subOperation.parentOperation = currentOperation;
			subOperation.iteration = 0;
			
			// The parent keeps nothing, so its own later Iterate adds 0 for this iteration.
			currentOperation.progressLeftOncurrentOperationIteration = 0;
			
			OperationChain.Add(subOperationType);
			
			currentOperation = subOperation;
		}
		
		/// <summary>
		/// Creates a suboperation by using a portion of the progress left in the current operation to complete the next iteration.
		/// </summary>
		/// <param name='iterationsInNewSubOperation'>
		/// Number of iterations the sub operation will take to reach 100% progress.
		/// </param>
		/// <param name='portionToSlice'>
		/// A value between 0 and 1. Determines how much progress of the current operation should be used to complete the next iteration of the sub operation.
		/// </param>
		/// <param name='subOperationType'>
		/// The type of operation that the created sub operation represents.
		/// </param>
		public void CreateSubOperationBySlicingCurrentOperation
		(
			int iterationsInNewSubOperation, 
			float portionToSlice, 
			DLKOperationType subOperationType
		)
		{
			portionToSlice = Mathf.Clamp(portionToSlice, 0, 1);
			// Slicing keeps the rest for the parent. For example, .4 of .5 left gives .2 to the
			// child (.05 per iteration over 4), and the parent keeps .3.
			float progressPerIteration = portionToSlice * currentOperation.progressLeftOncurrentOperationIteration;
			
			currentOperation.progressLeftOncurrentOperationIteration -= progressPerIteration;
			
			ProgressOperation subOperation = operationPool.GetObject();
			subOperation.totalIterations = iterationsInNewSubOperation;
			subOperation.progressPerIteration = progressPerIteration/iterationsInNewSubOperation;
			subOperation.progressLeftOncurrentOperationIteration = subOperation.progressPerIteration;
			subOperation.parentOperation = currentOperation;
			subOperation.iteration = 0;
			
			OperationChain.Add(subOperationType);
			
			currentOperation = subOperation;	
		}
		
		/// <summary>
		/// Increments the progress the current operation, and passes on the progress to parent operations if current operation is complete.
		/// </summary>
		public void Iterate()
		{
			// When a parent iterates after a child finished, this adds only what the parent kept,
			// which is 0 after a split.
			Progress += currentOperation.progressLeftOncurrentOperationIteration;
			// The last iteration pops this operation from the chain and pools it. The parent's
			// iteration is not advanced here, so the caller must still Iterate the parent.
			if(++currentOperation.iteration == currentOperation.totalIterations)
			{
				OperationChain.list.RemoveAt(OperationChain.Count - 1);
				ProgressOperation retObj = currentOperation;
				currentOperation = retObj.parentOperation;
				
				// Pooled objects drop their parent link so they hold no part of the old chain.
				retObj.parentOperation = null;
				operationPool.AddObject(retObj);
				
				if(currentOperation == null)
				{	
					// Set to exactly 1, so rounding in the summed float shares cannot leave it
					// just below.
					Progress = 1;
					IsComplete = true;
				}
			}
			else
			{
				// Refills the share for the next iteration, since this one's share was just added.
				currentOperation.progressLeftOncurrentOperationIteration = currentOperation.progressPerIteration;
			}
		}
	}
}
