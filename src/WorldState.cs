/*
 * World lifecycle states, with Uninitialized first, so it is the default value.
 */
namespace DynamicLoadingKit
{
	public enum WorldState
	{
		Uninitialized,	
		Idle,
		WaitingForRequest,
		ProcessingRequest,
		UpdatingWorldWithoutReset,
		UpdatingWorldWithReset,
		UpdatingWorldWithExplicitOriginCellUpdate,
		CompletingWorldReset
	}
}
