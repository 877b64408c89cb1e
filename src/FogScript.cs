/*
 * Before the attached camera renders, publishes its field of view and that value divided by 7500
 * as the global shader vector cameraParams. After rendering, it runs ShaderManager's post-render
 * pass when drawTrails is set.
 */
using UnityEngine;

public sealed class FogScript : MonoBehaviour 
{
	public bool drawTrails = true;
	 
	public Color 		color;
	public float 		density;
	public bool			enableZALVATIAOverrides;
	
	private Vector4 	ZALVATIA_cameraParams;

	void OnPreRender () 
	{
		Camera Cam = GetComponent<Camera>();
		ZALVATIA_cameraParams.x = Cam.fieldOfView;
		ZALVATIA_cameraParams.y = Cam.fieldOfView/7500.0f;
		Shader.SetGlobalVector("cameraParams", ZALVATIA_cameraParams);
	}
	
	void OnPostRender()
	{
		if (drawTrails)
			MonoSingletonAuto< ShaderManager>.Instance.OnPostRender();
	}	
}
