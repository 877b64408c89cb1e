/*
 * At Start, sets queue on the renderer's shared material, then copies queues by index onto the
 * shared materials, up to the shorter of the two arrays. A null queues array skips both steps.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer)), AddComponentMenu("Effects/SetRenderQueue")]
public sealed class SetRenderQueue : MonoBehaviour
{
	public int[] queues;
	public int queue = 1;
	private void Start()
	{
		Renderer renderer = base.GetComponent<Renderer>();
		if (!renderer || !renderer.sharedMaterial || this.queues == null)
		{
			return;
		}
		renderer.sharedMaterial.renderQueue = this.queue;
		// The first shared material is the one set above, so queues[0] overrides queue.
		for (int i = 0; i < this.queues.Length && i < renderer.sharedMaterials.Length; i++)
		{
			renderer.sharedMaterials[i].renderQueue = this.queues[i];
		}
	}
}
