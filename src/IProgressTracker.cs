/*
 * Tracks float progress through a root operation, which Reset starts. The operation can be split
 * or sliced into sub-operations with set iteration counts, and Iterate moves it forward.
 */
namespace DynamicLoadingKit
{
	internal interface IProgressTracker
	{
		float Progress{get;}
		
		void Reset(DLKOperationType rootOperationType);
		
		void CreateSubOperationBySplittingCurrentOperation(int iterationsInNewSubOperation, DLKOperationType subOperationType);
		
		void CreateSubOperationBySlicingCurrentOperation(int iterationsInNewSubOperation, float portionToSlice, DLKOperationType subOperationType);
		
		void Iterate();
	}
}
