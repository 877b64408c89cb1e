using System.Collections.Generic;

/// <summary>
/// A grid cell that stands between the camera and the attacked building or the route: it is
/// lowered from originalHeight towards newHeight and its materials faded out while active.
/// blockingTypes holds one bit per BlockingType.
/// </summary>
public class BlockingCell
{
	public enum BlockingType
	{
		OnAttack,
		OnRoute
	}

	public GridCell cell;
	public GridCell baseCell;
	public float originalHeight;
	public float newHeight;
	public List<BlockingCellShaderSwitch> shaderSwitch;
	public int blockingTypes;
	public bool active;
	public float blend;
	public float lastAttackBlend;
	public bool destHeightBlend;
	public float destHeightBlendSrc;
	public float destHeightBlendDst;

	public BlockingCell(GridCell cell, GridCell baseCell, float originalHeight, float newHeight, List<BlockingCellShaderSwitch> shaderSwitch, int blockingTypes)
	{
		this.cell = cell;
		this.baseCell = baseCell;
		this.originalHeight = originalHeight;
		this.newHeight = newHeight;
		this.shaderSwitch = shaderSwitch;
		this.blockingTypes = blockingTypes;
		active = true;
		blend = 0.0f;
		lastAttackBlend = 0.0f;
		destHeightBlend = false;
	}
}
