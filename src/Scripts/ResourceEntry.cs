using System;
using UnityEngine;

namespace SaveIt
{
	/// <summary>
	/// A extra resource which doesn't have to be in a Resources folder.
	/// </summary>
	[Serializable]
	public class ResourceEntry
	{
		public string Name;
		public string TypeName;
		public UnityEngine.Object Resource;

	}
}
