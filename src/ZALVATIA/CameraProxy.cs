using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// A stand-in camera placed in a scene (a cutscene's camera); while one is active the game camera
	/// takes its position, rotation and field of view.
	/// </summary>
	public sealed class CameraProxy : MonoBehaviour
	{
		private static readonly List<CameraProxy> globalActiveList = new List<CameraProxy>();

		public float fieldOfView = 60f;

		/// <summary>
		/// Active proxies, first enabled first.
		/// </summary>
		public static List<CameraProxy> GlobalActiveList
		{
			get { return globalActiveList; }
		}

		public float FieldOfView
		{
			get { return fieldOfView; }
		}

		void OnEnable()
		{
			if (!globalActiveList.Contains(this))
			{
				globalActiveList.Add(this);
			}
		}

		void OnDisable()
		{
			globalActiveList.Remove(this);
		}
	}
}
