using UnityEngine;

/// <summary>
/// Base of the player squad's actions: finds the member's squad slot (its spawner's reservation id
/// less one, as SquadController counts them), answers whether it is the active or a living member,
/// stops its weapons and strafe animation, and keeps the squad's shared player position and cover
/// building up to date.
/// </summary>
public class AIAction_SquadMember : AIAction
{
	protected static int animVAR_DirLR = Animator.StringToHash("DirLR");
	protected static int animVAR_DirFB = Animator.StringToHash("DirFB");
	protected static int animVAR_StrafeDir = Animator.StringToHash("StrafeDir");

	/// <summary>
	/// Slot of this member in SquadController, -1 until it is known.
	/// </summary>
	protected int squadIndex = -1;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		UpdateSquadIndex();
	}

	/// <summary>
	/// Squad members are targets for the defenders: turrets aim at Squad markers and troops at the
	/// SquadLeader.
	/// </summary>
	public override void LateInit()
	{
		base.LateInit();
		ownerBrain.AddTargetMarker(TargetMarker.TargetType.Squad | TargetMarker.TargetType.SquadLeader);
	}

	public override void PostWeaponAdd()
	{
		base.PostWeaponAdd();
		UpdateSquadIndex();
	}

	/// <summary>
	/// The squad stands at this building's squad positioner while attacking it.
	/// </summary>
	public override void OnNewCoverPoint(BuildingController buildingController)
	{
		base.OnNewCoverPoint(buildingController);
		if (buildingController != null)
		{
			ownerBrain.ownerBuilding = buildingController;
		}
	}

	/// <summary>
	/// The active member publishes where the player stands and aims from, for the enemies.
	/// </summary>
	public override void UpdateFromBrain()
	{
		if (IsActiveSquadMember() && ownerBrain.iAmActive && ownerBrain.ownerChar != null)
		{
			AIBrainManager.vPlayerPos_Base = ownerBrain.transform.position;
			AIBrainManager.vPlayerPos_Target = (ownerBrain.ownerChar.GetHead() != null) ? ownerBrain.ownerChar.GetHeadPos() : ownerBrain.transform.position + Vector3.up;
		}
		base.UpdateFromBrain();
	}

	private void UpdateSquadIndex()
	{
		if (ownerBrain == null)
		{
			return;
		}

		PlayerBaseSpawn spawn = null;
		if (ownerBrain.ownerChar != null)
		{
			spawn = ownerBrain.ownerChar.spawnNode as PlayerBaseSpawn;
		}
		if (spawn == null)
		{
			spawn = ownerBrain.spawnNode as PlayerBaseSpawn;
		}

		if (spawn != null && spawn.initialReservationId != RouteHandler.ReservationId.None)
		{
			squadIndex = (int)spawn.initialReservationId - 1;
			return;
		}

		// Without a reserved spawner, the position in the squad list is the slot.
		if (MonoSingletonAuto<SquadController>.ValidInstance())
		{
			int index = MonoSingletonAuto<SquadController>.Instance.GetSquad().FindIndex(x => x != null && x.aiBrain == ownerBrain);
			if (index >= 0)
			{
				squadIndex = index;
			}
		}
	}

	/// <summary>
	/// True for the member the player controls; false outside a raid, where no squad is created.
	/// </summary>
	public bool IsActiveSquadMember()
	{
		if (!MonoSingletonAuto<SquadController>.ValidInstance() || !MonoSingletonAuto<SquadController>.Instance.IsSquadCreated())
		{
			return false;
		}

		UpdateSquadIndex();
		return squadIndex >= 0 && MonoSingletonAuto<SquadController>.Instance.IsSquadIndexActive(squadIndex);
	}

	public bool IsAliveSquadMember()
	{
		if (!MonoSingletonAuto<SquadController>.ValidInstance())
		{
			return false;
		}

		UpdateSquadIndex();
		return squadIndex >= 0 && MonoSingletonAuto<SquadController>.Instance.isSquadIndexAlive(squadIndex);
	}

	/// <summary>
	/// Ends every weapon's fire, bullet patterns included, and lowers the fire animation.
	/// </summary>
	public void StopFiringWeapons()
	{
		if (ownerBrain == null || ownerBrain.ownerChar == null)
		{
			return;
		}

		ownerBrain.squadFiring.StopWeapons(ownerBrain.ownerChar.weaponProjectileList);

		if (ownerBrain.ownerAnim != null)
		{
			ownerBrain.ownerAnim.SetBool(AIAction_SquadFire.animVAR_Fire, false);
		}
	}

	public void StopStrafeAnimations()
	{
		if (ownerBrain == null || ownerBrain.ownerAnim == null)
		{
			return;
		}

		ownerBrain.ownerAnim.SetFloat(animVAR_DirLR, 0f);
		ownerBrain.ownerAnim.SetFloat(animVAR_DirFB, 0f);
		ownerBrain.ownerAnim.SetFloat(animVAR_StrafeDir, 0f);
	}

	/// <summary>
	/// Puts the screen height and depth of the cover building's squad positioner into screenPos,
	/// keeping its x. False when there is no building, positioner or camera.
	/// </summary>
	protected bool GetSquadPositionerScreenPos(ref Vector3 screenPos)
	{
		BuildingController building = ownerBrain.ownerBuilding;
		if (building == null)
		{
			building = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(false);
		}
		if (building == null || building.squadPositioner == null)
		{
			return false;
		}

		Camera mainCamera = CameraManager.GetMainCamera();
		if (mainCamera == null)
		{
			return false;
		}

		Vector3 positionerScreenPos = mainCamera.WorldToScreenPoint(building.squadPositioner.transform.position);
		screenPos.y = positionerScreenPos.y;
		screenPos.z = positionerScreenPos.z;
		return true;
	}
}
