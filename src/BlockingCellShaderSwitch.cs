using UnityEngine;

/// <summary>
/// One material of a renderer on a cell that blocks the camera's view: the shader it is switched
/// to while faded, the shader and tint to put back, and the renderer's enabled state before the
/// fade.
/// </summary>
public class BlockingCellShaderSwitch
{
	public Renderer renderer;
	public int materialIndex;
	public Shader newShader;
	public Shader oldShader;
	public bool validShader;
	public Color oldColour;
	public bool shaderSwitched;
	public bool rendererActive;

	public BlockingCellShaderSwitch(Renderer renderer, int materialIndex, Shader newShader, bool validShader, Color oldColour)
	{
		this.renderer = renderer;
		this.materialIndex = materialIndex;
		this.newShader = newShader;
		this.validShader = validShader;
		this.oldColour = oldColour;
		oldShader = null;
		shaderSwitched = false;
		rendererActive = true;
	}
}
