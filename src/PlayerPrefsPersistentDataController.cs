/*
 * Stores string data under keys in Unity PlayerPrefs and writes PlayerPrefs to disk right after
 * every save and every successful delete, so a change persists without another call to
 * PlayerPrefs.Save.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	[AddComponentMenu("Dynamic Loading Kit/Secondary Components/Player Prefs Persistent Data Controller")]
	public sealed class PlayerPrefsPersistentDataController : PersistentDataController
	{
		bool DoesDataExist (string key)
		{
			return PlayerPrefs.HasKey(key);
		}
		
		public sealed override void SaveData (string key, string data)
		{
			PlayerPrefs.SetString(key, data);
			PlayerPrefs.Save();
		}
		
		public sealed override bool TryGetData (string key, out string data)
		{
			if(DoesDataExist(key))
			{
				data = PlayerPrefs.GetString(key);
				return true;
			}
			
			// A missing key gives null data and false, so callers can tell it apart from a stored
			// empty string.
			data = null;
			return false;
		}

		public sealed override bool TryDeleteData (string key)
		{
			if(DoesDataExist(key))
			{
				PlayerPrefs.DeleteKey(key);
				PlayerPrefs.Save();
				return true;
			}
			return false;
		}
	}
}
