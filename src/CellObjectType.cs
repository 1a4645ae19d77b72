namespace DynamicLoadingKit
{
	//Terrain is the most different from a game object in terms of how
	//the data defining a terrain object is stored, how it is represented
	//in memory, and the methods for working with it. Thus, a terrain 
	//cell is kept separate.
	public enum CellObjectType
	{
		/// <summary>
		/// None marks a cell with no object.
		/// </summary>
		Unity_Terrain, Non_Terrain_Game_Object, None
	}
}
