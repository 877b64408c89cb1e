using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Marks an object inside a model that takes the model's layer when the model is placed.
	/// </summary>
	public sealed class AssignLayer : MonoBehaviour
	{
	}
}
