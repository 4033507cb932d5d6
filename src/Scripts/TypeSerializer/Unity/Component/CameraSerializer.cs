/*
 * Handles exactly UnityEngine.Camera, not its subclasses, and keeps ComponentSerializer's behavior
 * as it is.
 */
using System;

namespace SaveIt.TypeSerializer.Unity.Component
{
	public class CameraSerializer : ComponentSerializer
	{
		public override bool IsUsable(Type type)
		{
			return type == typeof(UnityEngine.Camera);
		}
	}
}
