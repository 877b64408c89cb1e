/*
 * Holds weapon definitions loaded from a Weapons.JSON data file and answers lookups by string ID.
 * LoadData asks ServerDataManager for the file. In its callback it fills a static list of
 * WeaponDBItem records and a dictionary that maps each friendlyID to its list index. Every lookup
 * goes through that dictionary, so the callback must have run before any lookup. WeaponDBItem is
 * one record whose enum views are parsed lazily from its text fields, and CreateWeaponInstance
 * copies a record into a WeaponInstance so that changing the instance's fields leaves the shared
 * entry as it was.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class WeaponDatabase : MonoSingletonAuto<WeaponDatabase>
{
	//-------------------------------------------------------------------
	#region Weapon Enumerations
	//-------------------------------------------------------------------
	
	public enum WeaponType
	{
		  /// <summary>
		  /// Undefined is the last member (value 11) and also serves as the "not parsed yet" value
		  /// in WeaponDBItem.GetWeaponType.
		  /// </summary>
		  AssaultRifle = 0
		, Grenades
		, Pistol
		, Heavy
		, LMG
		, Rifle
		, Shotgun
		, SMG
		, Sniper
		, ThrownGrenade
		, Boost
		, Undefined
	};

	public enum WeaponID
	{
		None = 0
	};

	public enum AmmoType
	{
		/// <summary>
		/// Undefined is set to -1, so it sits outside the 0-based run of real ammo types.
		/// </summary>
		Normal = 0
		, Mine
		, Undefined = -1
	}	
	

	#endregion //-------------------------------------------------------------------


	//-----------------------------------------------------------------------
	#region Vars
	//-----------------------------------------------------------------------
	
	public static int INFINITE_AMMO_CLIP_SIZE = 9999;

	/// <summary>
	/// Both statics are null until LoadData's callback runs; weaponIDtoIndex maps a friendlyID to
	/// that item's position in weaponList, so the two must always be rebuilt together.
	/// </summary>
	static private List<WeaponDBItem> weaponList;
	static private Dictionary<string, int> weaponIDtoIndex;
	
	/// <summary>
	/// Hands out the live list, not a copy, so edits made through it change what every lookup
	/// returns.
	/// </summary>
	static public List<WeaponDBItem> WeaponList { get { return weaponList; } }
	
	#endregion
	
	//-----------------------------------------------------------------------
	#region Methods
	//-----------------------------------------------------------------------	
	
	public int EnumerateData()
	{
		return 1;
	}
	
	public void LoadData()
	{
		// The work happens in the callback, not when LoadData returns; calling it again replaces
		// both the list and the map.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("Weapons.JSON", (data) => {
			
			weaponList = data.ToObject<List<WeaponDBItem>, ListWeaponDBItem>(ZALVATIAJson.JsonLib.UnityJson);

			// Dictionary.Add throws on a repeated or null key, so every friendlyID in the file
			// must be present and unique.
			weaponIDtoIndex = new Dictionary<string, int> ();
			for(int i = 0; i < weaponList.Count; ++i)
			{
				WeaponDBItem weaponDBItem = weaponList[i];
				weaponIDtoIndex.Add(weaponDBItem.friendlyID, i);
			}
		} );
	}
	
	static public WeaponInstance CreateWeaponInstance(string id)
	{
		// If id is unknown, tempInstance stays this blank item, so the result is a WeaponInstance
		// with default field values rather than null.
		WeaponDBItem tempInstance = new WeaponDBItem();
		MonoSingletonAuto<WeaponDatabase>.Instance.GetWeaponByID(id, ref tempInstance);
		
		WeaponInstance newInstance = new WeaponInstance(tempInstance);	
		return newInstance;
	}

    /// <summary>
    /// On a miss w is left as passed in, so callers can preset a fallback; on a hit w becomes the
    /// shared database item itself.
    /// </summary>
    public bool GetWeaponByID(string id, ref WeaponDBItem w)
	{
		if (string.IsNullOrEmpty(id)) return false;

		int result;
		if (weaponIDtoIndex.TryGetValue(id, out result))
		{
			w = weaponList[result];
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the shared database entry, not a copy; a null, empty or unknown id gives null.
	/// </summary>
	static public WeaponDBItem GetWeaponByID(string id)
	{
		if (string.IsNullOrEmpty(id)) return null;
		
		int result;
		if (weaponIDtoIndex.TryGetValue(id, out result))
		{
			return weaponList[result];
		}
		return null;
	}

	/// <summary>
	/// Returns String.Empty when the id is unknown or its prefabPath is empty; for example, a
	/// prefabPath of "Weapons/AK" gives "Weapons/AK.prefab".
	/// </summary>
	static public string WeaponAssetPathFromID(string id)
	{
		int result;
		if (weaponIDtoIndex.TryGetValue(id, out result))
			if(weaponList[result].prefabPath != System.String.Empty)
				return WeaponAssetFullPath(weaponList[result].prefabPath);
		return System.String.Empty;
	}
	
	static public string WeaponAssetFullPath(string partialPath)
	{
		return partialPath + ".prefab";
	}	
	
	static public string WeaponAssetPrefabName(string partialPath)
	{
		// Keeps the text after the last slash, so "Weapons/Rifles/AK" gives "AK"; with no slash
		// LastIndexOf gives -1, the start becomes 0, and the whole string comes back.
		return partialPath.Substring(partialPath.LastIndexOf("/") + 1);
	}
	
	#endregion //-----------------------------------------------------------------------

	//-------------------------------------------------------------------------------------------------------------
	#region Local Classes
	//-------------------------------------------------------------------------------------------------------------
	
	[System.Serializable]
	public class WeaponDBItem : UnityEngine.ISerializationCallbackReceiver
	{
		//-------------------------------------------------------------------
		#region Serialize Vars
		//-------------------------------------------------------------------
		
		public string	friendlyID;
		public string	prefabPath;
		
		/// <summary>
		/// weaponType, fireMode and elementType are stored as text and become enums only through
		/// the Get methods below.
		/// </summary>
		public string	weaponType;
		public string[]	subWeapons;
		public string	fireMode;
		public string	elementType;

		public string	animType;
		
		public string	projectileID;
		public string	projectilePattern;
		
		public bool		projectileKillOffScreen = false;

		public float	warmupTime;
		public float	bulletsPerSecond;
		public float   	spread;
		public int	  	blastCount;
		public float   	bulletSpeed;
		public float	splashRadius;
		public float	splashLifetime;
		public float   	bulletLifetime;
		public int	  	clipCapacity;
		public float	reloadTimeMin;
		public float	reloadTimeMax;
		public float	reloadPlayerTimeMin;
		public float	reloadPlayerTimeMax;
		
		public string 	soundShot;
		public bool		soundShotLooping;
		public string 	soundShotReload;
		public string 	soundShotSquad;
		
		#endregion
		//-------------------------------------------------------------------
		
		//------------------------------------------------------------------
		#region De-Serialize Methods
		//------------------------------------------------------------------
		
		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// Unity calls this after its serializer fills the fields. Each string field is replaced by
		/// what GlobalStringCache.String returns for it, given this type and a field label.
		/// subWeapons goes to Strings, whose result isn't assigned, so any change there must happen
		/// inside the array itself.
		/// </summary>
		public void OnAfterDeserialize()
		{
			friendlyID = GlobalStringCache.String(friendlyID
												  , typeof(WeaponDatabase.WeaponDBItem)
												  , "friendlyID\t\t\t");
			
			prefabPath = GlobalStringCache.String(prefabPath
												  , typeof(WeaponDatabase.WeaponDBItem)
												  , "prefabPath\t\t\t");
			
			weaponType = GlobalStringCache.String(weaponType
												  , typeof(WeaponDatabase.WeaponDBItem)
												  , "weaponType\t\t\t");

			fireMode = GlobalStringCache.String(fireMode
											   	  , typeof(WeaponDatabase.WeaponDBItem)
											   	  , "fireMode\t\t\t");

			elementType = GlobalStringCache.String(elementType
												  , typeof(WeaponDatabase.WeaponDBItem)
												  , "elementType\t\t\t");

			animType = GlobalStringCache.String(animType
											 	  , typeof(WeaponDatabase.WeaponDBItem)
											  	  , "animType\t\t\t");

			projectileID = GlobalStringCache.String(projectileID
											  		 , typeof(WeaponDatabase.WeaponDBItem)
											         , "projectileID\t\t");

			projectilePattern = GlobalStringCache.String(projectilePattern
											  		 	 , typeof(WeaponDatabase.WeaponDBItem)
											         	 , "projectilePattern\t");

			soundShot = GlobalStringCache.String(soundShot
												  , typeof(WeaponDatabase.WeaponDBItem)
												  , "soundShot\t\t\t");

			soundShotReload = GlobalStringCache.String(soundShotReload
												  , typeof(WeaponDatabase.WeaponDBItem)
												  , "soundShotReload\t\t");

			soundShotSquad = GlobalStringCache.String(soundShotSquad
												  , typeof(WeaponDatabase.WeaponDBItem)
												  , "soundShotSquad\t\t");

			GlobalStringCache.Strings(subWeapons, typeof(WeaponDatabase.WeaponDBItem), "subWeapons");
		}
		
		/// <summary>
		/// subWeapons is copied into a new array, so a WeaponInstance keeps its sub weapons. The
		/// cached enum fields are not copied, and are
		/// parsed again on first use.
		/// </summary>
		public void Copy(WeaponDBItem src)
		{
			friendlyID = 			src.friendlyID;
			prefabPath = 			src.prefabPath;
			weaponType = 			src.weaponType;
			subWeapons =			src.subWeapons == null ? null : (string[])src.subWeapons.Clone();
			fireMode =				src.fireMode;
			elementType = 			src.elementType;
			animType = 				src.animType;
			projectileID = 			src.projectileID;
			projectilePattern =		src.projectilePattern;
			projectileKillOffScreen =src.projectileKillOffScreen;
			warmupTime = 			src.warmupTime;
			bulletsPerSecond =		src.bulletsPerSecond;
			spread = 				src.spread;
			blastCount =			src.blastCount;
			bulletSpeed =			src.bulletSpeed;
			splashRadius =			src.splashRadius;
			splashLifetime =		src.splashLifetime;
			bulletLifetime =		src.bulletLifetime;
			clipCapacity =			src.clipCapacity;
			reloadTimeMin =			src.reloadTimeMin;
			reloadTimeMax =			src.reloadTimeMax;
			reloadPlayerTimeMin =	src.reloadPlayerTimeMin;
			reloadPlayerTimeMax =	src.reloadPlayerTimeMax;
			soundShot =				src.soundShot;
			soundShotLooping =		src.soundShotLooping;
			soundShotReload =		src.soundShotReload;
			soundShotSquad =		src.soundShotSquad;
		}

		#endregion
		//------------------------------------------------------------------
		
		//------------------------------------------------------------------
		#region Enum De-Serialize (only in C#/Runtime code). Could move to extension class
		//------------------------------------------------------------------
		
		public WeaponDatabase.WeaponType GetWeaponType()
		{
			// Undefined means not yet parsed. A failed parse leaves it Undefined, so a bad string
			// is parsed again on every call and Undefined is returned each time.
			if (weaponTypeEnum == WeaponDatabase.WeaponType.Undefined)
			{
				try {
					// Enum.Parse here is case-sensitive and also accepts numeric text, so "2"
					// gives Pistol; a null weaponType throws and is swallowed like any other
					// failure.
					WeaponDatabase.WeaponType temp = 
							(WeaponDatabase.WeaponType)System.Enum.Parse(typeof(WeaponDatabase.WeaponType), weaponType);
					weaponTypeEnum = temp;
				}
				catch (System.Exception) {
				}
			}
			
			return weaponTypeEnum;
		}
		
		public WeaponProjectile.FireMode GetFireMode()
		{
			// Uses the same lazy scheme as GetWeaponType, with FireMode.Undefined as the unparsed
			// value and failures ignored silently.
			if (fireModeEnum == WeaponProjectile.FireMode.Undefined)
			{
				try {
					WeaponProjectile.FireMode temp = 
							(WeaponProjectile.FireMode)System.Enum.Parse(typeof(WeaponProjectile.FireMode), fireMode);
					fireModeEnum = temp;
				}
				catch (System.Exception) {
				}
			}
			
			return fireModeEnum;
		}
		
		public DamageHandlerBase.DamageElement GetDamageElement()
		{
			if (elementTypeEnum == DamageHandlerBase.DamageElement.Undefined)
			{
				try {
					DamageHandlerBase.DamageElement temp
						= (DamageHandlerBase.DamageElement)System.Enum.Parse(typeof(DamageHandlerBase.DamageElement), elementType);
					elementTypeEnum = temp;					
				}
				catch (System.Exception) {
					// Unlike the other two getters, this one reports a bad element string, and
					// because the cache stays Undefined the warning repeats on each call.
					Debug.LogWarning("Weapon " + friendlyID + " Has invalid element type " + elementType);
				}
			}
			
			return elementTypeEnum;
		}
		
		public float GetWeaponAnimIndex()
		{
			// Sorts animType into three buckets: null or empty gives 2, exactly "SH" gives 1, and
			// any other text gives 0.
			if (string.IsNullOrEmpty(animType)) return 2;
			if (animType == "SH") return 1;
			return 0; //Default to AR	
		}

		public List<string> AllWeapons() 
		{
			// Builds a new list on each call, with the item's own friendlyID first and then
			// subWeapons in array order, duplicates kept.
			List<string> tempWeapon = new List<string>();
			tempWeapon.Add(this.friendlyID);
			if (this.subWeapons != null) {
				tempWeapon.AddRange(subWeapons);
			}
			return tempWeapon;
		}

		/// <summary>
		/// These caches are private and not marked for serialization, so they start as Undefined on
		/// every deserialized or newly built item.
		/// </summary>
		private WeaponDatabase.WeaponType 	weaponTypeEnum = 	WeaponDatabase.WeaponType.Undefined;
		private WeaponProjectile.FireMode 	fireModeEnum = 		WeaponProjectile.FireMode.Undefined;
		private DamageHandlerBase.DamageElement elementTypeEnum = DamageHandlerBase.DamageElement.Undefined;

		#endregion
		//------------------------------------------------------------------	

	}
	
	/// <summary>
	/// Its data field holds the item list; LoadData names this type as the second type argument to
	/// ToObject.
	/// </summary>
	public class ListWeaponDBItem
	{
		public List<WeaponDBItem> data;
	}
	
	public sealed class WeaponInstance : WeaponDBItem
	{
		/// <summary>
		/// Copy gives the instance its own subWeapons array, strings are immutable and the other
		/// fields are value types, so changing the instance leaves the database entry unchanged.
		/// </summary>
		public WeaponInstance(WeaponDBItem src)
		{
			this.Copy(src);	
		}
	}
	
	#endregion //-------------------------------------------------------------------------------	
}
