using System;

namespace SaveIt.TypeSerializer.Unity.Component
{
	/// <summary>
	/// Keeps a transform's local position, rotation, scale and its parent.
	/// </summary>
	public class TransformSerializer : ComponentSerializer
	{
		public TransformSerializer()
		{
			forbiddenAutoSerializeMemberNames.AddRange(new[] { "position", "rotation", "eulerAngles", "localEulerAngles", "right", "up", "forward" });
		}

		public override bool IsUsable(Type type)
		{
			return type == typeof(UnityEngine.Transform);
		}
	}
}
