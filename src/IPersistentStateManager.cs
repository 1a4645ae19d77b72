namespace DynamicLoadingKit
{
	//A Persistent State Manager can be implemented by the user to work with any
	//existing persistent data saving/loading system
	public interface IPersistentStateManager
	{
		/// <summary>
		/// Called once before a run of Save calls, then OnAfterDataSaved follows.
		/// </summary>
		void OnBeforeDataSaved();
		
		void SaveInt(int value);
		
		void SaveBool(bool value);
		
		void SaveFloat(float value);
		
		void SaveString(string value);
		
		void OnAfterDataSaved();
		
		/// <summary>
		/// Load calls sit between OnBeforeDataLoaded and OnAfterDataLoaded.
		/// </summary>
		void OnBeforeDataLoaded();
		
		int LoadInt();
		
		bool LoadBool();
		
		float LoadFloat();
		
		string LoadString();
		
		void OnAfterDataLoaded();
	}
}
