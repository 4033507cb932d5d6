/*
 * Saves a Unity Animation's states and clips under keys sharing one index, then the count, so
 * loading can re-pair them. Deserialize runs the base first and then reads CurrentInstance as the
 * Animation.
 */
using System;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity.UnityObject
{
	public class AnimationSerializer : UnityObjectSerializer
	{
		public override bool IsUsable (Type type)
		{
			return type == typeof(Animation);
		}
		
		public override void Serialize (object what, SaveContext context)
		{
			Animation ani = (Animation) what;
			
			int i = 0;
			foreach(AnimationState state in ani){
				context.Save(state, "[animationState." + i + "]");
				// The clip is saved alongside its state because loading must re-add the clip
				// before that state exists.
				context.Save(state.clip, "[animationClip." + i + "]");
				i++;
			}
			
			context.Save(i, "[animationClipCount]");
			
			base.Serialize (what, context);
		}
		
		public override void Deserialize (Type type, LoadContext context)
		{
			base.Deserialize (type, context);
			 
			Animation ani = (Animation) context.CurrentInstance;
			
			int clipCount = context.Load<int>("[animationClipCount]");
			for (int i = 0; i < clipCount; i++){
				AnimationClip clip = context.Load<AnimationClip>("[animationClip." + i + "]");
				// The clip's name is both the added key and the state lookup.
				ani.AddClip(clip, clip.name);
				
				AnimationState state = ani[clip.name];
				context.LoadToInstance("[animationState." + i + "]", state);
			}
		}
	}
}
