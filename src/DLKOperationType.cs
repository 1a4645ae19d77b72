/*
 * Labels the operations a progress tracker follows, as passed to IProgressTracker.Reset and to its
 * sub-operation methods.
 */
namespace DynamicLoadingKit
{
	public enum DLKOperationType
	{
		Adding_Cells_From_Active_Grids_To_Worlds,
		Aligning_Players_With_Terrain,
		Doing_Cool_Stuff,
		Initializing_Active_Grids,
		Initializing_Boundary_Monitoring,
		Initializing_Component_Manager_Gradually,
		Initializing_Components,
		Initializing_Worlds,
		Loading_World_Cells
	}
}
