/*
 * Saves and restores an AudioSource's playing state alongside the members the base component pass
 * handles. Saving writes the state before the base members. Loading reads it after them and
 * restarts playback through the load context's completion event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SaveIt.TypeSerializer.Unity.Component
{
	public class AudioSourceSerializer : ComponentSerializer
	{
		public AudioSourceSerializer()
		{
			// Kept out of the automatic member pass because this class writes and reads it itself
			// under the "[isPlaying]" key.
			forbiddenAutoSerializeMemberNames.AddRange(new[] { "isPlaying" });
		}

		public override bool IsUsable(Type type)
		{
			return type == typeof(UnityEngine.AudioSource);
		}

		public override List<string> FindSerializableMemberNames(Type type)
		{
			return new string[] { "isPlaying" }.Union(base.FindSerializableMemberNames(type)).ToList();
		}

		public override void Serialize(object what, SaveContext context)
		{
			var audioSource = (UnityEngine.AudioSource)what;

			var forbiddenMembers = FindForbiddenMembers(audioSource);
			if(CanSerializeMember("isPlaying", forbiddenMembers))
			{
				context.Save(audioSource.isPlaying, "[isPlaying]");
			}

			base.Serialize(what, context);
		}

		public override void Deserialize(Type type, LoadContext context)
		{
			base.Deserialize(type, context);
			var audioSource = (UnityEngine.AudioSource)context.CurrentInstance;

			var forbiddenMembers = FindForbiddenMembers(audioSource);
			if(CanSerializeMember("isPlaying", forbiddenMembers))
			{
				if(context.Load<bool>("[isPlaying]"))
				{
					// Play is not called here but deferred until the load context reports the
					// whole load as completed.
					context.LoadCompleted += (obj) =>
					{ 
						audioSource.Play();
					};
				}
			}
		}
	}
}
