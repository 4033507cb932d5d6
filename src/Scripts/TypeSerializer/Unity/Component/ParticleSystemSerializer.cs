/*
 * Stores a ParticleSystem's live particles as one array next to its ordinary members, unless the
 * Saveable lists "particles" as ignored. Saving writes the array before the base members. Loading
 * restores the base members first and then replaces the live particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SaveIt.TypeSerializer.Unity.Component
{
	public class ParticleSystemSerializer : ComponentSerializer
	{
		public ParticleSystemSerializer()
		{
			forbiddenAutoSerializeMemberNames.AddRange(new[] { "particles" });
		}

		public override List<string> FindSerializableMemberNames(Type type)
		{
			return new string[] { "particles" }.Union(base.FindSerializableMemberNames(type)).ToList();
		}

		public override bool IsUsable(Type type)
		{
			return type == typeof(UnityEngine.ParticleSystem);
		}
		
		public override void Serialize(object what, SaveContext context)
		{
			var particleSystem = (UnityEngine.ParticleSystem)what;

			var forbiddenMembers = FindForbiddenMembers(particleSystem);
			if(CanSerializeMember("particles", forbiddenMembers))
			{
				// Sized to the current particle count so GetParticles copies exactly the live
				// ones; with 30 particles, 30 entries are saved.
				var particles = new UnityEngine.ParticleSystem.Particle[particleSystem.particleCount];
				particleSystem.GetParticles(particles);
				context.Save(particles, "[particles]");
			}

			base.Serialize(what, context);
		}

		public override void Deserialize(Type type, LoadContext context)
		{
			base.Deserialize(type, context);
			var particleSystem = (UnityEngine.ParticleSystem)context.CurrentInstance;
			
			var forbiddenMembers = FindForbiddenMembers(particleSystem);
			if(CanSerializeMember("particles", forbiddenMembers))
			{
				var particles = context.Load<UnityEngine.ParticleSystem.Particle[]>("[particles]");
				// Passing the loaded array's length replaces the system's particles with exactly
				// the saved set.
				particleSystem.SetParticles(particles, particles.Length);
			}
		}
	}
}
