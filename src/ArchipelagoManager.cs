/*
 * Loads hex-grid layout tables and a plot type list from two server JSON files, turns each flat
 * layout array into a 2D grid, and drives an ArchGrid from these grids. CreateGrid needs the rows,
 * columns and grids that the LoadData callbacks fill. LoadPlotPrefabs needs plotPrefabStrings from
 * the second file. Uncover and sell requests run as coroutines: each marks a cell in one of the
 * grid's buffers, waits for the server callback, then clears the buffer and refreshes the grid.
 * The class also tracks visible and cycling missions and the stages missions were at before.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class ArchipelagoManager : MonoSingletonAuto<ArchipelagoManager>
{
	// DATA

	public int rows;
	public int columns;
	public List<GridDef> gridDefs = new List<GridDef>();

	[Serializable]
	public sealed class GridDef
	{
		public string friendlyID = string.Empty;
		public int[] hexGridSize;
		public int[] hexGridDef;

		/// <summary>
		/// Replaces gridRef with a new array and fills it row by row from the flat list. For
		/// example, with hexGridSize {2,3}, gridRef[1,0] gets hexGridDef[3]. hexGridDef must hold
		/// at least rows times columns values, or the copy throws.
		/// </summary>
		public void CacheData(ref int[,] gridRef)
		{
			int rw = hexGridSize[0];
			int cl = hexGridSize[1];
			
			gridRef = new int[rw,cl];
			
			int cacheIndex = 0;
			for(int ri = 0; ri < rw; ri++)
			{
				for(int ci = 0; ci < cl; ci++)
				{
					gridRef[ri,ci] = hexGridDef[cacheIndex++];
				}
			}
		}
	}

	public class ListGridDef
	{
		public List<GridDef> data;
	}

	//--------------------------------------------------

	public List<PlotPrefab> plotPrefabStrings = new List<PlotPrefab>();

	[Serializable]
	public sealed class PlotPrefab
	{
		public string themeID;
		public string friendlyID = string.Empty;
		public string prefabPath = string.Empty;
	}

	public class ListPlotPrefab
	{
		public List<PlotPrefab> data;
	}

	//--------------------------------------------------
	
	private ArchGrid grid;
	/// <summary>
	/// These grids are indexed [row, column] and are set only by the LoadData callback, one grid
	/// for each known friendlyID.
	/// </summary>
	public int[,] gridPlotIndices;
	public int[,] gridPlotTypes;
	public int[,] gridRadarLevels;
	public int[,] gridRevealCosts;
	/// <summary>
	/// Indexed by plot index; each entry holds that plot's type, or 9999 when no cell uses the
	/// index.
	/// </summary>
	public int[] plotToTypeMap;
	public GameObject[] plotPrefabs;

	public string focusOnMissionUID = string.Empty;
	public string focusOnMissionUIDAtBegin = string.Empty;
	public string focusOnMissionBestResource = string.Empty;
	
	public List<MetaMissionData> currentVisibleMissions = new List<MetaMissionData>();
	public List<MetaMissionData> currentCyclingMissions = new List<MetaMissionData>();
	public bool currentCycleIsVisible;
	/// <summary>
	/// Keyed by mission hash; holds the stage each visible mission was at when
	/// BuildPreviousMissionStages last ran.
	/// </summary>
	public Dictionary<string,int> previousMissionStages = new Dictionary<string, int>();

	//--------------------------------------------------

	public int EnumerateData()
	{
		int totalData = 0;
		totalData++;
		totalData++;
		return totalData;
	}

	public void LoadData()
	{
		//mapping file
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("ArchipelagoMaps.JSON",delegate(string data)
		{
			var gdata = ZALVATIAJson.ToObject<List<GridDef>, ListGridDef>(data,  ZALVATIAJson.JsonLib.UnityJson);
			// The size comes from the first definition only, and the loops below read every grid
			// with these bounds, so all grids in the file must share this size.
			rows = gdata[0].hexGridSize[0];
			columns = gdata[0].hexGridSize[1];
			foreach (var g in gdata)
			{
				// Definitions with other IDs are ignored; an ID absent from the file leaves its
				// grid unset.
				switch (g.friendlyID)
				{
					case "archipelago_plot_indices":
						g.CacheData(ref gridPlotIndices);
						break;
					case "archipelago_plot_types":
						g.CacheData(ref gridPlotTypes);
						break;
					case "archipelago_radar":
						g.CacheData(ref gridRadarLevels);
						break;
					case "archipelago_cost":
						g.CacheData(ref gridRevealCosts);
						break;
				}
			}
			// The largest plot index sets the map length. For example, indices 0 to 5 give a map
			// of 6 entries.
			int maxPlotsIndex = 0;
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					int plotIndex = gridPlotIndices[r,c];
					
					if (plotIndex > maxPlotsIndex)
					{
						maxPlotsIndex = plotIndex;
					}
				}
			}
			
			plotToTypeMap = new int[maxPlotsIndex + 1];
			for (int i = 0; i < plotToTypeMap.Length; i++)
			{
				plotToTypeMap[i] = 9999;
			}
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					int wegid = gridPlotIndices[r,c];
					int wtypes = gridPlotTypes[r,c];
					
					// If the same plot index appears in several cells, the last cell in row-major
					// order sets its type.
					plotToTypeMap[wegid] = wtypes; // map which Plot Type that plot index uses
				}
			}
		} );
		
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("ArchipelagoTypes.JSON",delegate(string data)
		{
			plotPrefabStrings  = ZALVATIAJson.ToObject<List<PlotPrefab>, ListPlotPrefab>(data, ZALVATIAJson.JsonLib.UnityJson);
		});
	}

	public void CreateGrid(ArchGrid gridRoot)
	{
		grid = gridRoot;
		// Places the grid root at a fixed world position before the cells are built.
		grid.transform.position = new Vector3(31.84f, 0.01f, -21.325f);
		grid.Create(rows,columns);
		grid.AttachPlots(ref gridPlotTypes, ref gridPlotIndices);
	}

	public void UpdateGrid()
	{
		// Reapplies radar levels and reveal costs; the request coroutines call this each time they
		// change a buffer.
		grid.SetCellAvailability(ref gridRadarLevels, ref gridRevealCosts);
	}
	
	public void AttachChests()
	{
		grid.AttachChests();
	}
	
	public void DestroyGrid()
	{
		// The grid field keeps its reference after Destroy, so a later call repeats the release on
		// the same object.
		if (grid != null)
		{
			grid.ReleasePlots();
			grid.Destroy();
		}
	}

	public void RequestUncoverArch(int x, int y)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(RequestUncoverArch_Async(x, y));
	}

    /// <summary>
    /// First the gold cost is confirmed, either with a dialog or with a direct validity check. Then
    /// the cell is marked as uncovering and the server request is sent. After the callback, the
    /// mark is removed and the plots and chests are refreshed.
    /// </summary>
    private IEnumerator RequestUncoverArch_Async(int x, int y)
	{
		// Costs are read [y, x], so y is the row and x is the column.
		int revealCost = gridRevealCosts[y, x];
		// Buffs adjust the cost and the result is floored. For example, a modified cost of 12.7
		// becomes 12.
		revealCost = Mathf.FloorToInt(MonoSingletonAuto<BuffManager>.Instance.ModifyStat(revealCost, "ScoutCost", true, null, null, false, null, EquippedBuff.SourceType.all));
		string commodityCost = "commodityGold:" + revealCost.ToString();
		bool promptForConfirmation = true;
		MetaCard unlockSkiptCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscArchUncover");
		// The prompt is skipped once the card's X array holds at least the configured threshold of
		// entries.
		if (unlockSkiptCard != null && unlockSkiptCard.X != null && unlockSkiptCard.X.Length >= MetaConstsManager.metaConsts.confirmationArchUnlockHexPrompt)
		{
			promptForConfirmation = false;
		}
		bool responseComplete = false;
		bool responseError = false;
		if (promptForConfirmation)
		{
			responseComplete = false;
			responseError = false;
			ModalPurchasePromptDialog modalDialog = ModalPurchasePromptDialog.FetchDialog();
			// If no dialog is fetched, there is no wait, responseError stays false, and the
			// uncover goes ahead.
			if (modalDialog != null)
			{
				modalDialog.SetActionHandler(delegate(UIControl button)
				{
					responseComplete = true;
					responseError = false;
				}, true);
				modalDialog.SetCloseHandler(delegate(UIControl button)
				{
					responseComplete = true;
					responseError = true;
				}, true);
				modalDialog.InvokeDialogForCommodity(TextManager.Msg("ARCH_UnlockHex_ConfirmTitle"), TextManager.Msg("ARCH_UnlockHex_ConfirmDesc"), commodityCost, TextManager.Msg("ARCH_UnlockHex_ConfirmButton"));
				while (!responseComplete)
				{
					yield return null;
				}
			}
		}
		else
		{
			responseComplete = false;
			responseError = false;
			// Without a prompt, the purchase is checked directly; the last callback counts as a
			// failure and stops the uncover.
			XUIPurchaseButton.CheckPurchaseIsValid(commodityCost, null, delegate(UIControl UIControl)
			{
				responseComplete = true;
				responseError = false;
			}, null, delegate(UIControl UIControl)
			{
				responseComplete = true;
				responseError = true;
			});
			while (!responseComplete)
			{
				yield return null;
			}
		}
		if (!responseError)
		{
			responseComplete = false;
			// The cell is shown as uncovering and the plots are re-enumerated before the server
			// answers; the same steps run again after the reply to undo the mark.
			grid.AddToUncoverBuffer(y, x);
			UpdateGrid();
			MenuMode_Archipelago menuMode = (MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.archipelago) as MenuMode_Archipelago);
			menuMode.enumeratePlots();
			int[] gridXYs = new int[2] { x, y };
			MonoSingletonAuto<ProfileManager>.Instance.RequestUncoverArch(gridXYs, delegate(bool error)
			{
				responseComplete = true;
				responseError = error;
			});
			while (!responseComplete)
			{
				yield return null;
			}
			grid.RemoveFromUncoverBuffer(y, x);
			UpdateGrid();
			AttachChests();
			menuMode.enumeratePlots();
			if (responseError)
			{
				// Server errors are processed only after the buffer is cleared and the view is
				// refreshed.
				ServerErrorHandler.ProcessServerError();
			}
		}
	}

	public void RequestSellChest(MetaCard chestCard, ArchGridCell cell, UIPlotChest uiChest)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(RequestSellChest_Async(chestCard, cell, uiChest));
	}

	/// <summary>
	/// Plays a collect effect for each reward, then releases the chest from its cell and marks the
	/// cell as sold. After the server callback, it clears the mark and reattaches chests.
	/// </summary>
	private IEnumerator RequestSellChest_Async(MetaCard chestCard, ArchGridCell cell,  UIPlotChest uiChest)
	{
		bool responseComplete = false;
		bool responseError = false;
		MetaID[] ids = new MetaID[] { chestCard.IID };
		Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_OpenChest");
		 string[] Rewards = chestCard.Rewards;
		foreach (string reward in Rewards)
		{
			// Rewards are "name:amount" strings; entries without exactly one colon are skipped,
			// and int.Parse throws if the amount is not an integer.
			string[] split = reward.Split(':');
			if (split.Length == 2)
			{
				int value = int.Parse(split[1]);
				uiChest.PlayEffectCollect(value, split[0]);
			}
		}

		cell.ReleaseChest();
		// The sold buffers take the column first and the row second.
		grid.AddToChestSoldBuffer(cell.Column, cell.Row);
		MonoSingletonAuto<ProfileManager>.Instance.RequestSellCards(ids, delegate(bool error)
		{
			responseComplete = true;
			responseError = error;
		});
		while (!responseComplete)
		{
			yield return null;
		}
		grid.RemoveFromChestSoldBuffer(cell.Column, cell.Row);
		AttachChests();
		if (responseError)
		{
			ServerErrorHandler.ProcessServerError();
		}
	}

	public void RequestSellArchDrop(MetaCard chestCard, ArchGridCell cell,  UIPlotArchDrop uiArchDrop)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(RequestSellDropSpawn_Async(chestCard, cell, uiArchDrop));
	}

	private IEnumerator RequestSellDropSpawn_Async(MetaCard dropSpawnCard, ArchGridCell cell,  UIPlotArchDrop uiArchDrop)
	{
		bool responseComplete = false;
		bool responseError = false;
		MetaID[] ids = new MetaID[] { dropSpawnCard.IID };
		Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_OpenChest");
		
		 string[] Rewards = dropSpawnCard.Rewards;
		// Unlike the chest path, this one skips a null reward list and amounts that do not parse.
		if (Rewards != null)
		{
			foreach (string reward in Rewards)
			{
				string[] split = reward.Split(':');
				int value;
				if (split.Length == 2 && int.TryParse(split[1], out value))
				{
					uiArchDrop.PlayEffectCollect(value, split[0]);
				}
			}	
		}
		cell.ReleaseArchDrop();
		grid.AddToArchDropSoldBuffer(cell.Column, cell.Row);
		MonoSingletonAuto<ProfileManager>.Instance.RequestSellCards(ids, delegate(bool error)
		{
			responseComplete = true;
			responseError = error;
		});
		while (!responseComplete)
		{
			yield return null;
		}
		grid.RemoveFromArchDropSoldBuffer(cell.Column, cell.Row);
		AttachChests();
		if (responseError)
		{
			ServerErrorHandler.ProcessServerError();
		}
	}

	public void LoadPlotPrefabs()
	{
		// The array is sized to match plotPrefabStrings so that slot i holds the prefab for entry
		// i.
		plotPrefabs = new GameObject[plotPrefabStrings.Count];
		StartCoroutine(LoadPlotPrefabs_Async());
	}
	
	private IEnumerator LoadPlotPrefabs_Async()
	{
		int i = 0;
		foreach (var prefString in plotPrefabStrings)
		{
			// An empty path leaves its slot null, but i still advances so that slots stay aligned
			// with entries.
			if (prefString.prefabPath != string.Empty)
			{
				AssetRef assetRef = AssetManager.LoadAsset(prefString.prefabPath, true);
				if (assetRef != null)
				{
					// Assets load one after another; each waits until the previous one is loaded.
					while (!assetRef.Loaded)
					{
						yield return null;
					}

					plotPrefabs[i] = (assetRef.Asset as GameObject);
				}
			}
			i++;
		}
	}

	public void UnloadPlotPrefabs()
	{
		int i = 0;
		foreach (var prefString in plotPrefabStrings)
		{
			// Only slots that received a prefab are cleared and unloaded.
			if (plotPrefabs[i] != null)
			{
				plotPrefabs[i] = null;
				AssetManager.UnloadAsset(prefString.prefabPath);
			}
			i++;
		}
	}

	public string PlotTheme(int plotIndex)
	{
		// plotIndex is a position in plotPrefabStrings; an index outside the list throws.
		return plotPrefabStrings[plotIndex].themeID;
	}

	public void CollectPVEMissions()
	{
		// Missions with a reset period go only to the cycling list. Other missions go to the
		// visible list when they are visible and their current stage is on an island other than 0.
		currentVisibleMissions.Clear();
		currentCyclingMissions.Clear();
		List<MetaMissionData> missions = MetaMissionsGlobalManager.missions;
		foreach (var metaMissionData in missions)
		{
			// ARCHIPELAGO: collect missions because they are time-sensitive
			if (metaMissionData.HasResetPeriod())
			{
				currentCyclingMissions.Add(metaMissionData);
			}

			if (MonoSingletonAuto<MissionManager>.Instance.IsMissionVisible(metaMissionData.hash))
			{
				MetaMissionStat missionStat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(metaMissionData.hash);
				// The mission's current stage index selects the stage whose island is checked.
				int islandIndex = metaMissionData.stages[missionStat.Stage].islandIndex;
				if (islandIndex != 0 && !metaMissionData.HasResetPeriod())
				{
					currentVisibleMissions.Add(metaMissionData);
				}
			}
		}
		//for Cycling Days missions; this ensures we always have the first mission in the list
		//that will next become visible; however,
		//e.g. if a mission is visible for 20 hrs, and then hidden for 4 hrs; and another mission becomes visible in 5 hrs;
		//then when timer is at 20 hrs, it will become hidden so no tile; but in 5 hrs, it will be updated and
		// a missions tile appears.
		currentCyclingMissions.Sort( (x, y) => { return x.GetVisPeriodLeft().CompareTo(y.GetVisPeriodLeft()); } );
		// Stores the visibility of the mission with the least period left; missionsNeedUpdate
		// compares against this value.
		currentCycleIsVisible = currentCyclingMissions.Count > 0 && currentCyclingMissions[0].IsVisible();
	}

	public void BuildPreviousMissionStages()
	{
		previousMissionStages.Clear();
		foreach (var mission in currentVisibleMissions)
		{
			MetaMissionStat misStat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(mission.hash);
			// Dictionary.Add throws if two visible missions share a hash.
			previousMissionStages.Add(mission.hash, misStat.Stage);
		}
	}

	public int PreviousMissionStage(MetaMissionData mission)
	{
		MetaMissionStat missionStat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(mission.hash);
		// The stored stage is returned only when it differs from the current one; otherwise the
		// current stage is returned. For example, stored 2 and current 3 returns 2.
		if (previousMissionStages.Count > 0 
		    && previousMissionStages.ContainsKey(mission.hash)
		    && missionStat.Stage != previousMissionStages[mission.hash]
		    )
		{
			return previousMissionStages[mission.hash];
		}
		return missionStat.Stage;
	}
	
	public bool missionsNeedUpdate()
	{
		// Reports true once the first cycling mission's visibility has changed since
		// CollectPVEMissions last ran.
		if (currentCyclingMissions != null && currentCyclingMissions.Count > 0 && currentCyclingMissions[0].IsVisible() != currentCycleIsVisible)
		{
			return true;
		}
		return false;
	}
}
