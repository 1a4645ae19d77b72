/*
 * Kinds of world action that run over several frames, from origin cell changes to syncing with a
 * new world.
 */
namespace DynamicLoadingKit
{
	internal enum MultiFrameActionType
	{
		OriginCellChange,
		WorldReset,
		Desync,
		MoveToLocation,
		SyncToNewWorld,
		SyncToNewWorldAroundPlayer,
		MoveToLocationAndSyncToNewWorld
	}
}
