/*
 * Saves and loads an object member by member through reflection. Each chosen field, then each
 * chosen property, is written or read under the key "member:" plus its name. A Save or Load method
 * on the object itself runs first and can turn this member walk off.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Reflection;

#endregion

namespace SaveIt.TypeSerializer
{
	/// <summary>
	/// Serializer for (almost) general classes
	/// </summary>
	public class ClassSerializer : ITypeSerializer
	{
		/// <summary>
		/// Members that are named as such won't be serialized
		/// </summary>
		protected List<string> forbiddenAutoSerializeMemberNames = new List<string>();
		
		public virtual bool IsUsable (Type type)
		{
			return true;
		}
		
		public virtual void Serialize (object what, SaveContext context)
		{
			// An object Save method that clears its allowAutoSerialization flag takes over
			// entirely, and no members are written.
			if (context.RunObjectSaveMethod()) return;
			
			SerializeMembers (what, context, null);
		}
		
		protected void SerializeMembers (object what, SaveContext context, IEnumerable<string> forbiddenMemberNames = null)
		{
			// Fields
			foreach (FieldInfo field in GetFields(what.GetType())) {
				if (forbiddenMemberNames != null && forbiddenMemberNames.Contains (field.Name)) continue;
				
				// The same key format is used by DeserializeMembers and by SaveContext.SaveMember.
				string key = "member:" + field.Name;
				object value = field.GetValue (what);
				
				context.Save (value, key);
			}
			
			// Properties
			foreach (PropertyInfo property in GetProperties(what.GetType())) {
				if (forbiddenMemberNames != null && forbiddenMemberNames.Contains (property.Name)) continue;
				
				string key = "member:" + property.Name;
				object value = property.GetValue (what, null);
				
				context.Save (value, key);
			}
		}
		
		public virtual void Deserialize (Type type, LoadContext context)
		{
			// Recreate
			object instance = context.CurrentInstance;
			// An instance already provided by the context is filled in place; otherwise the type
			// needs a public parameterless constructor.
			if (context.CurrentInstance == null) {
				instance = Activator.CreateInstance (type);
				context.CurrentInstance = instance;
			}
			
			// Object lifecycle - done
			if (context.RunObjectLoadMethod()) return;
			
			// Restore data
			DeserializeMembers (instance, context, null);
		}
		
		protected void DeserializeMembers (object instance, LoadContext context, IEnumerable<string> forbiddenMemberNames = null)
		{
			// Fields
			foreach (FieldInfo field in GetFields(instance.GetType())) {
				if (forbiddenMemberNames != null && forbiddenMemberNames.Contains (field.Name)) continue;
				
				string key = "member:" + field.Name;
				
				// Members with no saved key keep their current value, so older save data loads
				// into newer types.
				if (context.Exists(key)) {
					context.Load(key, delegate(object value) {
						// The value arrives through a callback; a failed assignment is logged and
						// the remaining members still load.
						try{ field.SetValue (instance, value); }
						catch{ Debug.LogError (instance.GetType().Name + ": " + key + " : " + instance); }
					});
				}
			}
			
			// Properties
			foreach (PropertyInfo property in GetProperties(instance.GetType())) {
				if (forbiddenMemberNames != null && forbiddenMemberNames.Contains (property.Name)) continue;
				
				string key = "member:" + property.Name;
				
				if (context.Exists(key)) {
					context.Load(key, delegate(object value) {
						try{ property.SetValue (instance, value, null); }
						catch{ Debug.LogError (instance.GetType().Name + ": " + key + " : " + instance); }
					});
				}
			}
		}
		
		public virtual List<string> FindSerializableMemberNames (Type type)
		{
			IEnumerable<PropertyInfo> properties = GetProperties(type);
			IEnumerable<FieldInfo> fields = GetFields(type);
			
			// Union drops a name that is both a property and a field, so each name appears once.
			var members = properties.Select(prop => prop.Name).Union(fields.Select(field => field.Name)).ToList();
			
			return members;
		}
		
		public IEnumerable<PropertyInfo> GetProperties (Type type)
		{
			// Only public instance properties with both a getter and a setter and no index
			// parameters are chosen.
			IEnumerable<PropertyInfo> properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty).Where (
				property =>
				property.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length == 0 &&
				property.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0 &&
				!forbiddenAutoSerializeMemberNames.Contains(property.Name) &&
				property.CanRead && property.CanWrite &&
				property.GetIndexParameters().Length == 0
			);
			
			return properties;
		}
		
		public IEnumerable<FieldInfo> GetFields (Type type)
		{
			// Public fields qualify, and non-public ones only with SerializeField. Reflection on
			// the runtime type does not return private fields declared in base classes, so those
			// are skipped.
			IEnumerable<FieldInfo> fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where (
				field =>
				!field.IsNotSerialized &&
				field.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0 &&
				(
					field.IsPublic ||
					field.GetCustomAttributes(typeof(SerializeField), true).Length > 0 
				) &&
				!forbiddenAutoSerializeMemberNames.Contains(field.Name)
			);
			
			return fields;
		}
	}
}
