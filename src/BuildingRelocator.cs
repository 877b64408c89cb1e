/*
 * Lets the player drag a placed building across a hex grid and drop it, using a mode controller
 * (Inactive, Move, Release) that Update ticks every frame. The caller sets the home cell,
 * selection offset, building offset and touch position, then switches to Move. Move raycasts the
 * touch onto grid cells each frame, eases the building under the finger and redraws layout markers
 * when the target cell changes. Release checks the layout, moves the building locally while a
 * server move runs in callbacks, and tweens it down. It turns Inactive once both the tween and the
 * server work are done, and the component then destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingRelocator : MonoBehaviour
{
	public enum Mode
	{
		Inactive,
		Move,
		Release,
	}

	/// <summary>
	/// Runs the begin, update and end callbacks of the current mode; SetMode and GetMode map the
	/// enum onto its integer modes.
	/// </summary>
	LogicControllerBase		logicController = new LogicControllerBase();

	/// <summary>
	/// Cell that held the building when dragging began; layout validity and building range are
	/// always judged against it.
	/// </summary>
	GridCell				homeGridCell;
	/// <summary>
	/// Candidate landing cell, kept so that layout markers are redrawn only when it changes.
	/// </summary>
	GridCell				currentCell;

	/// <summary>
	/// Hex offset from the building's anchor cell to the grabbed cell; subtracting it from the
	/// touched hex gives the anchor under the finger.
	/// </summary>
	Hex						selectionOffset = new Hex();
	Vector3					buildingOffset = Vector3.zero;
	Vector2					touchPosition = Vector2.zero;
	/// <summary>
	/// Lift height animated by the Move tween and added to the dragged position every frame.
	/// </summary>
	float					heightOffset;

	LTDescr					tweenDescr;
	/// <summary>
	/// Release finishes only when releaseEnd (server work) and landed (drop tween) are both true,
	/// and these can complete in either order.
	/// </summary>
	bool					releaseEnd;
	bool					landed;

	public void SetMode(Mode mode)
	{
		logicController.SetLogicMode((int)mode);
	}

	public Mode GetMode()
	{
		return (Mode)logicController.GetLogicMode();
	}

	public void SetHomeGridCell(GridCell gridCell)
	{
		homeGridCell = gridCell;
	}

	public void SetSelectionOffset(Hex offset)
	{
		selectionOffset = offset;
	}

	public void SetBuildingOffset(Vector3 offset)
	{
		buildingOffset = offset;
		// Height is dropped so the offset only shifts the building horizontally.
		buildingOffset.y = 0;
	}

	public void SetTouchPosition(Vector2 pos)
	{
		touchPosition = pos;
	}

	void	Awake()
	{
		// Inactive has no callbacks, so the component idles until a mode is set.
		logicController.RegisterLogicMode((int)Mode.Inactive, null, null, null, null);
		logicController.RegisterLogicMode((int)Mode.Move, Move_Begin, Move_Update, Move_End, null);
		logicController.RegisterLogicMode((int)Mode.Release, Release_Begin, Release_Update, Release_End, null);

		SetBuildingOffset(Vector3.zero);
	}

	void	OnDestroy()
	{
		// If the component is destroyed mid-drag away from home, the markers at the target are
		// cleared and the home layout is redrawn.
		if (logicController.GetLogicMode() != (int)Mode.Inactive &&
		    currentCell != null && homeGridCell != null &&
		    currentCell.Location != homeGridCell.Location)
		{
			ShowLayout(currentCell, false);
			ShowLayout(homeGridCell, true);
		}
	}
	
	void	Update()
	{
		logicController.UpdateController();
	}

	void	Move_Begin(int prevMode)
	{
		// Dragging always starts from the home cell.
		currentCell = homeGridCell;

		if (tweenDescr != null)
			tweenDescr.cancel();
		Fabric.EventManager.Instance.PostEvent("Hud/Structure/Lift", this.gameObject);
		// Cancels any earlier tween so only one writes to the building, then raises the lift
		// height from the building's local height to 5 over a third of a second.
		tweenDescr = LeanTween.value(gameObject, x => heightOffset = x, gameObject.transform.localPosition.y, 5.0f, 0.33f)
			.setEase(LeanTweenType.easeOutCubic);

		ShowLayout(homeGridCell, true);
		UpdateBuildConfirmationStatus();
	}

	void	Move_Update()
	{
		Ray ray = MonoSingleton<UIGame>.Instance.Camera3D.ScreenPointToRay(touchPosition);
		// The ray hits only colliders on the GridCell layer.
		int gridCellLayerMask = 1 << LayerMask.NameToLayer("GridCell");
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo, 1000.0f, gridCellLayerMask) && hitInfo.collider)
		{
			GridCell	hitGridCell = hitInfo.collider.GetComponent<GridCell>();

			if (hitGridCell != null)
			{
				Hex		selectionHex = new Hex(hitGridCell.Location);
				
				// The anchor is the touched hex minus the grab offset, so the grabbed part of the
				// building stays under the finger.
				Hex		gridHex = selectionHex - selectionOffset;
				GridLocation	gridLoc = gridHex.ToGridLocation();

				// Null when the anchor falls outside the grid; the rest of the update is then
				// skipped and the building stays put.
				GridCell	newCell = hitGridCell.Parent.Cell(gridLoc);
				if (newCell != null)
				{
					Vector3 locA = (hitGridCell.GroundObj) ? hitGridCell.GroundObj.transform.localPosition : hitGridCell.transform.localPosition;
					Vector3 locB = (newCell.GroundObj) ? newCell.GroundObj.transform.localPosition : newCell.transform.localPosition;

					float gridHeight = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid().transform.position.y;
					// The drag plane is never below grid height, and is raised to the hit point
					// plus the target cell's ground height.
					float planeHeight = Mathf.Max(gridHeight, hitInfo.point.y + locB.y);

					Plane p = new Plane(Vector3.up, Vector3.up * planeHeight);
					Ray touchRay = MonoSingleton<UIGame>.Instance.Camera3D.ScreenPointToRay(new Vector3(touchPosition.x, touchPosition.y, 0));
					float dist = 0f;

					Vector3 buildingPos = Vector3.zero;
					if (p.Raycast(touchRay, out dist))
					{
						locA = hitGridCell.transform.position;	locA.y = 0;
						locB = newCell.transform.position;		locB.y = 0;

						// The plane hit is shifted by the vector from the touched cell to the
						// anchor cell, so the anchor follows the finger; then the horizontal
						// offset and lift are added.
						buildingPos = ray.GetPoint(dist) - (hitGridCell.transform.position - newCell.transform.position);
						buildingPos += buildingOffset;
						buildingPos.y += heightOffset;
						// Easing at 10 times deltaTime closes part of the gap each frame; at 60
						// fps that is about a sixth.
						gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, buildingPos, 10.0f * Time.deltaTime);
					}

					// On a cell change the old layout is hidden before the new one is shown.
					if (newCell != currentCell)
					{
						Fabric.EventManager.Instance.PostEvent("Hud/Structure/Move", this.gameObject);

						ShowLayout(currentCell, false);
						ShowLayout(newCell, true);
						currentCell = newCell;
					}

					// The OK button is refreshed every frame the anchor lies on the grid.
					UpdateBuildConfirmationStatus();
				}
			}
		}
	}

	void	Move_End(int nextMode)
	{
	}

	/// <summary>
	/// Starts the drop. releaseEnd is cleared only when a server move must run, and the callbacks
	/// of that move set it again.
	/// </summary>
	void	Release_Begin(int prevMode)
	{
		releaseEnd = true;
		landed = false;

		// An invalid layout snaps back: markers return home and currentCell is reset, so the tween
		// below lands the building at home.
		if (currentCell.IsLayoutValid(homeGridCell, null))
		{
			// No request is sent when the building is dropped on its own cell or home holds no
			// building object.
			if (currentCell != homeGridCell && homeGridCell.BuildingObj != null)
			{
				MetaCard	homeGridCard = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(homeGridCell.Location);
				if (homeGridCard != null)
				{
					releaseEnd = false;

					// Pending landscaping requests are flushed first; the move runs only if that
					// flush reports no error.
					MonoSingletonAuto<LandscapingManager>.Instance.FlushRequests((bool errorFlush) =>
					{
						if (!errorFlush)
						{
							// For the shared fakeCard the new column and row are written into the
							// card and no request is sent.
							if (homeGridCard == CardDefinitionManager.fakeCard)
							{
								homeGridCard.X[0] = currentCell.Location.column;
								homeGridCard.Y[0] = currentCell.Location.row;
								releaseEnd = true;
							}
							else
							{
								MetaMultiMove[] moveInfo = { new MetaMultiMove() };
								moveInfo[0].internalID = homeGridCard.IID;
								// The move carries the new column and row plus the card's existing
								// GridA.
								moveInfo[0].XYAs = new int[]{ currentCell.Location.column, currentCell.Location.row, homeGridCard.GridA};
								MonoSingletonAuto<ProfileManager>.Instance.RequestMoveItems(moveInfo, (bool errorMove) =>
								{
									// Restore original location, it will be moved on the layout path
									currentCell.ClearOverrideCellLocation();
						
									if (errorMove)
									{
										// Restore to home position
										currentCell.MoveBuilding(homeGridCell, MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards());
										MonoSingleton<UIGame>.Instance.UpdateSelectedGridCell(homeGridCell);
										
										ServerErrorHandler.ProcessServerError();
									}
									else
									{
										// No need to move if it's a fake card, we will just reload
										if (homeGridCard != CardDefinitionManager.fakeCard)
										{
											// The target's ground offset is subtracted from the
											// building if it has landed, or from both tween
											// endpoints if it is still falling, before the cell's
											// ground height is baked.
											Vector3 hitloc = (currentCell.GroundObj) ? currentCell.GroundObj.transform.localPosition : Vector3.zero;
											if (landed)
											{
												if (currentCell.BuildingObj != null)
													currentCell.BuildingObj.transform.localPosition -= hitloc;
											}
											else
											{
												if (tweenDescr != null)
												{
													tweenDescr.from -= hitloc;
													tweenDescr.to -= hitloc;
												}
											}

											currentCell.BakeGroundHeight();

											MonoSingletonAuto<LandscapingManager>.Instance.FlushRequests((bool errorLandscapeFlush) =>
											{
											});
										}

										releaseEnd = true;
									}
								});
							}
						}
						else
							releaseEnd = true;
					});

					// The local move below happens when the flush is requested, not inside its
					// callback; the home cell gets an override pointing at the new location.
					homeGridCell.SetOverrideCellLocation(currentCell.Location);

					MonoSingletonAuto<ProfileManager>.Instance.CardsDirty = true;
					// Moves the building object into the target cell, and the UI selection follows
					// it.
					homeGridCell.MoveBuilding(currentCell, MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards());

					// Restore UI to new building
					MonoSingleton<UIGame>.Instance.UpdateSelectedGridCell(currentCell);
				}
			}
		}
		else
		{
			// Clear layout
			ShowLayout(currentCell, false);
			ShowLayout(homeGridCell, true);
			
			currentCell = homeGridCell;
		}

		// Runs on every path, including the snap-back, so the OK button matches the final cell.
		UpdateBuildConfirmationStatus();

		if (tweenDescr != null)
			tweenDescr.cancel();
		Fabric.EventManager.Instance.PostEvent("Hud/Structure/Place", this.gameObject);
		Vector3 hitoffset = (currentCell.GroundObj) ? currentCell.GroundObj.transform.localPosition : Vector3.zero;
		// Tweens the building onto the target cell's ground plus the horizontal offset in a third
		// of a second, dropping the lift; completion calls Release_BuildingLanded.
		tweenDescr = LeanTween.moveLocal(gameObject, buildingOffset + hitoffset, 0.33f)
			.setEase(LeanTweenType.easeInOutCubic)
			.setOnComplete(() => Release_BuildingLanded());
	}

	void	Release_Update()
	{
		// Whichever of the two finishes last, the mode ends on the first frame both flags are set.
		if (releaseEnd && landed)
			logicController.SetLogicMode((int)Mode.Inactive);
	}

	void	Release_End(int nextMode)
	{
		// Leaving Release removes only this component, not the building object.
		Destroy(this);
	}

	/// <summary>
	/// Marks the drop done, spawns a placement effect under each cell the card covers at
	/// currentCell (pooled when the prefab has a PoolObject), then plays the hit-ground effect on
	/// the building.
	/// </summary>
	public void	Release_BuildingLanded()
	{
		landed = true; // Indicate if we are not landed yet, but server already returned

		GameObject	prefabBuildingPlacement = MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab("GEN_BuildingPlacement");
		if (prefabBuildingPlacement)
		{
			List<GridCell>	gridCells = GetGridCellsForCard();
			for (int i = 0; i < gridCells.Count; ++i)
			{
				GameObject	spawn = null;
				if (prefabBuildingPlacement.GetComponent<PoolObject>())
					spawn = ZALVATIA.SceneManager.ObjectPools.Instantiate(prefabBuildingPlacement);
				else
					spawn = Object.Instantiate(prefabBuildingPlacement);

				if (spawn)
				{
					spawn.transform.parent = gridCells[i].transform;
					spawn.transform.localPosition = Vector3.zero;
					spawn.transform.localRotation = Quaternion.identity;
				}
			}
		}

		MonoSingleton<UIGame>.Instance.PlayBuildingEffect(currentCell.BuildingObj, "HitGround");
	}

	/// <summary>
	/// IsLayoutValid both judges the layout anchored at gridCell and fills the covered cells, and
	/// BuildingRange gives the ring radii whose neighbours are tinted orange while a valid layout
	/// is shown.
	/// </summary>
	public void ShowLayout(GridCell gridCell, bool show)
	{
		List<GridCell>	gridCells = new List<GridCell>();
		bool			layoutIsValid = gridCell.IsLayoutValid(homeGridCell, gridCells);
		Color			validColor = layoutIsValid ? new Color(1, 1, 1, 1) : new Color(1, 0, 0, 1);

		int				innerRadius = 0;
        int				outerRadius = 0;

        gridCell.BuildingRange(homeGridCell, ref innerRadius, ref outerRadius);

		int				groundHeightAvg = 0;
		for (int i = 0; i < gridCells.Count; ++i)
		{
			groundHeightAvg += gridCells[i].GetGroundHeight(false);
		}
		// A valid layout levels the covered cells to the rounded mean ground height, e.g. heights
		// 2, 3, 3 give 8/3 ≈ 2.67, which rounds to 3; hiding restores each cell's own height.
		groundHeightAvg = Mathf.RoundToInt(groundHeightAvg / (float)gridCells.Count);

		for (int i = 0; i < gridCells.Count; ++i)
		{	
			// Ring of hexes between the inner and outer radius around each covered cell.
			List<Hex> neighbors = Hex.InnerOuterRing(gridCells[i].Location.ToHex(), innerRadius, outerRadius);
			
			if (show)
			{
				if (layoutIsValid && outerRadius > 0)
				{
					foreach (Hex hex in neighbors)
					{
						GridCell	neighborCell = gridCell.Parent.Cell(hex.ToGridLocation());
						if (neighborCell != null)
						{
							if (neighborCell.GroundObj != null)
								neighborCell.EnableMarker(new Color(1.0f, 0.5f, 0.0f, 1), false);
						}
					}
				}

				gridCells[i].EnableMarker(validColor, false);

				if (layoutIsValid)
					gridCells[i].SetGroundHeightTemporary(groundHeightAvg);
				else
					gridCells[i].SetGroundHeightTemporary(gridCells[i].GetGroundHeight(false));
			}
			else
			{
				gridCells[i].DisableMarker(false);

				if (outerRadius > 0)
				{
					foreach (Hex hex in neighbors)
					{
						GridCell	neighborCell = gridCell.Parent.Cell(hex.ToGridLocation());
						if (neighborCell != null)
						{
							neighborCell.DisableMarker(false);
						}
					}
				}

				gridCells[i].SetGroundHeightTemporary(gridCells[i].GetGroundHeight(false));
			}
		}

		// Show movement arrows
		if (MonoSingleton<UIGame>.Instance.prefabMovementArrows != null)
		{
			MetaCard homeBuildingCard = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(homeGridCell.Location);
			GameObject buildingGO = homeGridCell.BuildingObj;
			if (buildingGO != null && homeBuildingCard != null)
			{
				BuildingCardDefinition cardDef = BuildingCardDefinition.Definition(homeBuildingCard);
				if (show && cardDef != null)
				{
					// A new arrow set is built only when the first covered cell has no child named
					// Arrows.
					Transform arrowObject = gridCells[0].transform.FindChild("Arrows");
					if (arrowObject == null)
					{
						GameObject go = Object.Instantiate(MonoSingleton<UIGame>.Instance.prefabMovementArrows);
						if (go != null)
						{
							go.name = "Arrows";
							go.transform.parent = gridCell.transform;
							go.transform.localPosition = buildingOffset + Vector3.up * 0.05f;

							// Using height to prob if cell it hald/full block, could use groundobj by probing it's y position instead
							if (gridCell.MarkerObj)
								go.transform.localPosition += gridCell.MarkerObj.transform.localPosition;

							float gridRadius = gridCell.Parent.info.radius;
							int numArrows = go.transform.childCount;
							float maxRange = 0;

							for (int i = 0; i < gridCells.Count; ++i)
							{
								// maxRange ends as the farthest horizontal distance from the
								// anchor plus offset, then plus the cell radius and one; e.g. a
								// distance of 4 with radius 2 gives 7.
								float distSq = ZALVATIA.Math.magnitudeXZ(gridCells[i].transform.position - (gridCells[0].transform.position + buildingOffset));
								if (distSq > maxRange)
									maxRange = distSq;
							}

							maxRange += gridRadius + 1;

							for (int i = 0; i < numArrows; ++i)
							{
								Transform arrowTransform = go.transform.GetChild(i);
								if (arrowTransform != null)
								{
									arrowTransform.localScale = Vector3.one * 2;
									// Each arrow is doubled in size and pushed out along its own
									// up axis by maxRange, so the arrows ring the whole footprint.
									arrowTransform.localPosition = arrowTransform.up * maxRange;
								}
							}							
						}
					}
				}
				else
				{
					// Hiding removes the arrows under gridCell.
					Transform arrowObject = gridCell.transform.FindChild("Arrows");
					if (arrowObject != null)
						Destroy(arrowObject.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Walks the card's layout from currentCell. An entry other than -1 steps to the neighbour in
	/// that direction rotated by GridA, while -1 stays put, and each step's cell is added if it
	/// exists. E.g. layout {-1, 0} with GridA 2 adds currentCell, then its neighbour 2. The card is
	/// looked up at currentCell first, then at home.
	/// </summary>
	List<GridCell> GetGridCellsForCard()
	{
		List<GridCell>	cells = new List<GridCell>();
		MetaCard		homeBuildingCard = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(currentCell.Location);

		if (homeBuildingCard == null)
			homeBuildingCard = MonoSingletonAuto<ProfileManager>.Instance.GetBuildingCardAtLocation(homeGridCell.Location);

		if (homeBuildingCard != null)
		{
			BuildingCardDefinition	cardDef = BuildingCardDefinition.Definition(homeBuildingCard);
			if (cardDef != null && cardDef.layout != null)
			{
				GridLocation	nextLoc = currentCell.Location;
				int				rotationIndex = homeBuildingCard.GridA;
				GridCell		nextCell = null;
				for (int i = 0; i < cardDef.layout.Length; ++i)
				{
					int	layoutIndex = cardDef.layout[i];
					if (layoutIndex != -1)
						nextLoc = nextLoc.GetNeighbour(layoutIndex + rotationIndex);

					nextCell = currentCell.Parent.Cell(nextLoc);
					if (nextCell != null)
						cells.Add(nextCell);
				}
			}
		}

		return cells;
	}

	/// <summary>
	/// Enables or disables the building's OK button and swaps its image between green and grey by
	/// whether the layout at currentCell is valid against home; a missing link anywhere in the
	/// chain skips the update.
	/// </summary>
	void UpdateBuildConfirmationStatus()
	{
		if (homeGridCell != null)
		{
			GameObject buildingGO = homeGridCell.BuildingObj;
			if (buildingGO != null)
			{
				UICanvasDrawer drawer = buildingGO.GetComponent<UICanvasDrawer>();
				if (drawer != null)
				{
					UIElement element = drawer.DrawableElement;
					if (element != null)
					{
						UIButton buttonOK = Helper.FindInChildren<UIButton>(element, "Button:OK");
						if (buttonOK != null)
						{
							bool isValid = currentCell.IsLayoutValid(homeGridCell, null);
							UIImage image = Helper.FindInChildren<UIImage>(buttonOK, "Image");

							buttonOK.Disabled = !isValid;
							if (image != null)
								image.AtlasSprite = isValid ? "Hex_ButtonGreen" : "Hex_ButtonGrey";
						}
					}
				}
			}
		}
	}
}
