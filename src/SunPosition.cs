/*
 * Each frame publishes the sun's position, normalised as a 4-vector with w set to 1, together with
 * its colour to all shaders.
 */
using UnityEngine;

public class SunPosition : MonoBehaviour
{
	public Color	  sunColour = new Color(1.0f, 0.7f, 0.4f, 1f);
	
	void Update()
	{
		Shader.SetGlobalVector("sunPositionZALVATIA", Vector4.Normalize(new Vector4(transform.position.x, transform.position.y, transform.position.z, 1.0f)));
		Shader.SetGlobalColor("sunColourZALVATIA", sunColour);	
	}
}
