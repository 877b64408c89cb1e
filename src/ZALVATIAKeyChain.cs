using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores strings in memory and writes them as one JSON document to the device keychain after each
/// change. Entries are loaded on first access.
/// </summary>
public static class ZALVATIAKeyChain{
	
	/// data entries
	static Dictionary < string , string > entries = new Dictionary < string , string > (32);

	/// dirty flag, set true when entries change, then if true will be synced to device and cleared
	private static bool dirty = false;
		
	/// <summary>
	/// Has the device data been loaded?
	/// </summary>
	private static bool loaded = false;

	/// <summary>
	/// The name of the game
	/// </summary>
	private static string gameName = "com.mgs.game1";
  
	/// <summary>
	/// Initialize the KeyChain system with the provided game name so it understands how to load from/save to device persistent data
	/// </summary>
	/// <param name="gameName">Game name.</param>
	/// <param name="defaultCapacity">Default capacity.</param>
	public static void Init ( string gameName , int defaultCapacity = 32) {
		
		// Resetting loaded makes the next access reload from the device. Unsaved in-memory entries
		// are dropped.
		ZALVATIAKeyChain.gameName = gameName;
		
		dirty = false;
		loaded = false;
		
		// Zero or negative capacity becomes 32, since a negative capacity would make the
		// Dictionary constructor throw.
		if ( defaultCapacity <= 0 )
			defaultCapacity = 32;
		
		entries = new Dictionary < string , string > (defaultCapacity);
	}
	
	/// <summary>
	/// Determine existance of a key
	/// </summary>
	/// <param name="key">Key.</param>
	public static bool ContainsKey( string key )
	{
		if ( !loaded ) LoadKeyChainData();

		return entries.ContainsKey ( key );
	}

	/// <summary>
	/// Write key chain data for key (int val)
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="val">Value.</param>
	public static void WriteInt ( string key , int val ) {
		
		// Loading first keeps the save below from overwriting stored entries with this one alone.
		if ( !loaded ) LoadKeyChainData();
		
		entries[key] = val.ToString();
		dirty = true;
		SaveKeyChainData();
	}
	
	/// <summary>
	/// Read key chain data for key (int val), returns fallback if not found
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="fallback">fallback value.</param>
	public static int ReadInt ( string key , int fallback ) {
		
		if ( !loaded ) LoadKeyChainData();
		
		string str;
		int ret;
		
		// A missing key and unparsable text both return fallback.
		if ( entries.TryGetValue(key , out str ) && int.TryParse(str,out ret) ) {
			return ret;
		}
		
		return fallback;
	}

	/// <summary>
	/// Write key chain data for key (bool val)
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="val">Value.</param>
	public static void WriteBool ( string key , bool val ) {
		
		if ( !loaded ) LoadKeyChainData();
		
		// bool.ToString gives "True" or "False", which bool.TryParse accepts.
		entries[key] = val.ToString();
		dirty = true;
		SaveKeyChainData();
	}
	
	/// <summary>
	/// Read key chain data for key (bool val), returns fallback if not found
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="fallback">fallback value.</param>
	public static bool ReadBool ( string key , bool fallback ) {
		
		if ( !loaded ) LoadKeyChainData();
		
		string str;
		bool ret;
		
		if ( entries.TryGetValue(key , out str ) && bool.TryParse(str,out ret) ) {
			return ret;
		}
		
		return fallback;
	}

	/// <summary>
	/// Write key chain data for key (string val)
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="val">Value.</param>
	public static void WriteString ( string key , string val ) {
		
		if ( !loaded ) LoadKeyChainData();
		
		// A null val is kept as an entry, so ReadString returns null rather than fallback.
		entries[key] = val;
		dirty = true;
		SaveKeyChainData();
	}
	

	/// <summary>
	/// Read key chain data for key (string val), returns fallback if not found
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="fallback">fallback value.</param>
	public static string ReadString ( string key , string fallback ) {
		
		if ( !loaded ) LoadKeyChainData();
		
		string str;
		
		if ( entries.TryGetValue(key, out str ) ) {
			return str;
		}
		
		return fallback;
	}



	/// <summary>
	/// Write key chain data for key (float val)
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="val">Value.</param>
	public static void WriteFloat ( string key , float val ) {
		
		if ( !loaded ) LoadKeyChainData();
		
		// ToString and TryParse follow the current culture. A value written under a comma-decimal
		// culture can parse differently or fall back under another culture.
		entries[key] = val.ToString();
		dirty = true;
		SaveKeyChainData();
	}
	
	/// <summary>
	/// Read key chain data for key (float val), returns fallback if not found
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="fallback">fallback value.</param>
	public static float ReadFloat ( string key , float fallback ) {
		
		if ( !loaded ) LoadKeyChainData();
		
		string str;
		float ret;
		
		if ( entries.TryGetValue(key , out str ) && float.TryParse(str,out ret) ) {
			return ret;
		}
		
		return fallback;
	}

	
	/// <summary>
	/// Delete a key entry
	/// </summary>
	/// <param name="key">Key.</param>
	public static void DeleteKey( string key) {
		
		if ( !loaded ) LoadKeyChainData();
		
		// Saves only when the key existed.
		if ( entries.Remove ( key ) ) {
			dirty = true;
			SaveKeyChainData();
		}
	}
	
	/// <summary>
	/// Reload the data from device persistent data
	/// </summary>
	public static void LoadKeyChainData()
	{
		
		// Clearing first means entries stay empty if the device store is missing, empty or
		// unreadable.
		entries.Clear();
		loaded = false;
		dirty = false;
		
		// Exceptions from the binding or the JSON parse are swallowed and leave loaded false.
		try
		{
			string secret;
			string data;
			KeyChainBinding.GetKeyChainData(out secret,out data);

			if ( !string.IsNullOrEmpty (secret) && !string.IsNullOrEmpty (data) )
			{

				Dictionary < string , string > loadedEntries = ZALVATIAJson.ToObject < Dictionary < string,string > > (data, ZALVATIAJson.JsonLib.FastJson);
				
				if ( loadedEntries != null )
				{
					foreach( KeyValuePair < string , string > kvp in loadedEntries )
					{
						entries[kvp.Key] = kvp.Value;
					}
					
					// loaded becomes true only when at least one entry was read, so an empty store
					// is re-read on every access. Entries survive this only because each write
					// saves at once.
					if ( entries.Count > 0 ) {
						loaded = true;
					}
				}
			}
		}
		catch
		{
			
		}
	}
	
	
	/// <summary>
	/// Save the data to device persistent data
	/// </summary>
	public static void SaveKeyChainData()
	{
		// The whole dictionary is serialized on every save, not just the change.
		if ( dirty )
		{
			try
			{
				string data = ZALVATIAJson.ToJson ( entries, ZALVATIAJson.JsonLib.FastJson );
				
				KeyChainBinding.SetKeyChainData( gameName , data );


				// dirty clears only after SetKeyChainData returns. On an exception it stays true
				// and the next save retries.
				dirty = false;
			}
			catch
			{
				
			}
		}
	}
	
	/// <summary>
	/// Delete any and all device persistent key chain data
	/// </summary>
	public static void DeleteAllKeyChainData()
	{
		entries.Clear();
		dirty = false;
		// loaded is false, so the next access reads the device store again.
		loaded = false;
		
		KeyChainBinding.DeleteKeyChainData ();
	}

}
