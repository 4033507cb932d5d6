using System;
using UnityEngine;

namespace SaveIt
{
	/// <summary>
	/// The component of the "[SaveIt]" game object: the resource entries of the scene, and the signal that a loaded level is ready.
	/// </summary>
	[AddComponentMenu ("SaveIt/SaveIt")]
	public class SaveItComponent : MonoBehaviour
	{
		public ResourceEntry[] ResourceEntries = new ResourceEntry[0];

		/// <summary>
		/// Raised in the first Update after a level was loaded.
		/// </summary>
		public event Action UpdateCompletedLevelLoaded;

		private bool levelLoaded;

		private void OnLevelWasLoaded (int level)
		{
			levelLoaded = true;
		}

		private void Update ()
		{
			if (!levelLoaded) return;

			levelLoaded = false;
			if (UpdateCompletedLevelLoaded != null) UpdateCompletedLevelLoaded ();
		}
	}
}
