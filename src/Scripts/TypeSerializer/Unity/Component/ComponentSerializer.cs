/*
 * Base serializer for Unity components: it writes and reads a component's members automatically.
 * It skips names on a fixed list, plus any names that a Saveable component on the same GameObject
 * lists for this exact component type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SaveIt.TypeSerializer.Unity.Component
{
	public class ComponentSerializer : ClassSerializer
	{
		public ComponentSerializer()
		{
			forbiddenAutoSerializeMemberNames.AddRange(new[]{"active", "tag", "name", "hideFlags"});
		}

		public override bool IsUsable(Type type)
		{
			return type == typeof(UnityEngine.Component) || type.IsSubclassOf(typeof(UnityEngine.Component));
		}

		public override void Serialize(object what, SaveContext context)
		{
			var component = (UnityEngine.Component)what;
			SerializeMembers(component, context);
		}

		public override void Deserialize(Type type, LoadContext context)
		{
			var component = context.CurrentInstance as UnityEngine.Component;
			DeserializeMembers(component, context);
		}

		public bool CanSerializeMember(string memberName, IEnumerable<string> forbiddenMembers)
		{
			// When there is no Saveable, the list is null and every member may be written.
			if(forbiddenMembers == null)
				return true;

			return !forbiddenMembers.Contains(memberName);
		}
		
		protected IEnumerable<string> FindForbiddenMembers(UnityEngine.Component instance)
		{
			var saveable = instance.GetComponent<Saveable>();
			if(saveable == null)
				return null;
			// The key is compared to the runtime type by equality, so an entry keyed on Renderer
			// does not apply to a SkinnedMeshRenderer instance.
			var membersToIgnore = saveable.MembersToIgnore.FirstOrDefault(pair => pair.Key == instance.GetType());

			return membersToIgnore.Value;
		}

		protected void SerializeMembers(UnityEngine.Component instance, SaveContext context)
		{
			SerializeMembers(instance, context, FindForbiddenMembers(instance));
		}

		protected void DeserializeMembers(UnityEngine.Component instance, LoadContext context)
		{	
			DeserializeMembers(instance, context, FindForbiddenMembers(instance));
		}
	}
}
