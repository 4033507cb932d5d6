/*
 * Saves a SkinnedMeshRenderer's bones after the base members as a count followed by one Transform
 * reference each, and rebuilds the bone array on load.
 */
using System;

namespace SaveIt.TypeSerializer.Unity.Component
{
	public class SkinnedMeshRendererSerializer : ComponentSerializer
	{
		public SkinnedMeshRendererSerializer()
		{
			forbiddenAutoSerializeMemberNames.AddRange(new[] {"skinNormals", "bones"});
		}
		public override bool IsUsable(Type type)
		{
			return type == typeof(UnityEngine.SkinnedMeshRenderer);
		}

		public override void Serialize(object what, SaveContext context)
		{
			base.Serialize(what, context);
			var renderer = (UnityEngine.SkinnedMeshRenderer)what;

			context.Save(renderer.bones.Length, "[boneCount]");
			for(var i = 0; i < renderer.bones.Length; i ++)
			{
				context.Save(renderer.bones[i]);
			}
		}

		public override void Deserialize(Type type, LoadContext context)
		{
			base.Deserialize(type, context);
			var renderer = (UnityEngine.SkinnedMeshRenderer)context.CurrentInstance;

			var boneCount = context.Load<int>("[boneCount]");

			var loadedBones = 0;
			var bones = new UnityEngine.Transform[boneCount];
			for(var i = 0; i < boneCount; i ++)
			{
				var currentIndex = i;	// Store in temp variable for the lambda function.
				// Each Transform arrives through a callback, so bones are filled by index and
				// renderer.bones is set only when the last one arrives. With 3 bones, that is the
				// third callback in whatever order they run. With a count of 0, no callback runs
				// and the bones stay as they were.
				context.Load<UnityEngine.Transform>(transform => 
				{
					bones[currentIndex] = transform;
					loadedBones ++;

					if(loadedBones == boneCount)
					{
						renderer.bones = bones;
					}
				});
			}
		}
	}
}
