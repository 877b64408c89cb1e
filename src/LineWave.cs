using UnityEngine;

/// <summary>
/// A beam drawn as a line along local x whose points wave sideways in z; amp2 is the wave's size
/// (LineWaveRandomNumber drives it), fading to nothing at both ends.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LineWave : MonoBehaviour
{
	public int size = 50;
	public float lengh = 10f;
	public float freq = 2.5f;
	public float amp2 = 1f;
	public float speed = 1f;

	private LineRenderer line;
	private float phase;

	private void Awake()
	{
		line = GetComponent<LineRenderer>();
		line.useWorldSpace = false;
	}

	private void Update()
	{
		if (size < 2)
		{
			size = 2;
		}

		phase += Time.deltaTime * speed;
		line.SetVertexCount(size);
		for (int i = 0; i < size; i++)
		{
			// Envelope 0 at the ends and 1 in the middle.
			float t = 1f - Mathf.Pow((i - size * 0.5f) / (size * 0.5f), 2f);
			float z = Mathf.Sin(i * freq * 0.1f + phase) * amp2 * t;
			line.SetPosition(i, new Vector3((lengh / (size - 1)) * i, 0f, z));
		}
	}
}
