using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity.UnityObject
{
	public class UnityObjectSerializer : ClassSerializer
	{
		/// <summary>
		/// Covers every UnityEngine.Object. Serializers registered after it take precedence for
		/// their own types.
		/// </summary>
		public override bool IsUsable (Type type)
		{
			return type == typeof(UnityEngine.Object) || type.IsSubclassOf(typeof(UnityEngine.Object));
		}
		
		public override void Serialize (object what, SaveContext context)
		{
			// An object known as a resource is saved only by its "[SaveItName]", and its members
			// are not written.
			if (TrySaveIdentifierFromSaveItComponent(what, context))
				return;
			
			// Object lifecycle
			if (context.RunObjectSaveMethod()) return;
			
			// Save data (members)
			SerializeMembers (what, context, null);
		}
		
		public override void Deserialize (Type type, LoadContext context)
		{
			object instance = context.CurrentInstance;
			
			if (context.CurrentInstance == null) {
				if (TryLoadInstanceFromSaveItComponent(context, type))
					return;
				
				instance = CreateInstance (context, type);
				
				context.CurrentInstance = instance;
			}
			
			// Object lifecycle
			if (context.RunObjectLoadMethod()) return;
			
			// Restore data
			DeserializeMembers (instance, context, null);
		}
		
		protected virtual object CreateInstance (LoadContext context, Type type)
		{
			// ScriptableObjects must come from ScriptableObject.CreateInstance, while other types
			// go through Activator.
			if (type.IsSubclassOf(typeof(ScriptableObject))) {
				return ScriptableObject.CreateInstance (type);
			}
			
			return Activator.CreateInstance (type);
		}
		
		/// <summary>
		/// Clears the name from Unity braces (i.e. (Instance))
		/// </summary>
		protected string GetResourceName (UnityEngine.Object what)
		{
			// For example, "Cube (Instance)" and "Cube Instance" both give "Cube".
			return what.name.Replace(" (Instance)", string.Empty).Replace(" Instance", string.Empty);
		}
		
		/// <summary>
		/// Serializes the object that is wrapped in a SaveIt component
		///  If there is none (= the object isn't network.instantiated)
		///  the object gets searched in Unity's own resources.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the object was found in any SaveIt wrapper
		///  or is located in Unity's internal resources,
		/// <c>false</c> otherwise
		/// </returns>
		public virtual bool TrySaveIdentifierFromSaveItComponent (object what, SaveContext context)
		{
			string resourceName = GetResourceName ((UnityEngine.Object) what);
			
			// Try to find SaveIt wrapper
			ResourceEntry entry = context.ResourceEntries.FirstOrDefault(
				delegate(ResourceEntry entry2){ return entry2.Resource == what || ( resourceName == entry2.Name && what.GetType().FullName == entry2.TypeName); }
			);
			
			// No SaveIt wrapper -> Unity resource?
			if (entry == null) {
				string name;
				
				// No Unity resource, too?
				if (!SearchUnityInternalName(context, (UnityEngine.Object) what, out name)) {
					if(what is Mesh) Debug.LogError(what + " has nothing found.");
					return false;
				}
				
				// Loading looks this name up again in ResourceEntries together with the type's
				// full name, as in TryLoadInstanceFromSaveItComponent.
				context.Save(name, "[SaveItName]");
			}
			
			// Is SaveIt resource!
			else {
				context.Save(resourceName, "[SaveItName]");
			}
			
			return true;
		}
		
		#region Object search code
		
		
		/// <summary>
		/// Holds the shared meshes of the built-in primitives. It is cached in a static field and
		/// built only once, and the temporary GameObjects are destroyed right away.
		/// </summary>
		static UnityEngine.Object[] primitives;
		
		
		private bool SearchUnityInternalName (ContextBase context, UnityEngine.Object what, out string name)
		{
			string whatName = GetResourceName (what);
			
			name = null;

			// Collect Unity internal resources
			if (primitives == null){
				GameObject[] primitiveObjects = {
					GameObject.CreatePrimitive (PrimitiveType.Capsule),
					GameObject.CreatePrimitive (PrimitiveType.Cube),
					GameObject.CreatePrimitive (PrimitiveType.Cylinder),
					GameObject.CreatePrimitive (PrimitiveType.Plane),
					GameObject.CreatePrimitive (PrimitiveType.Sphere)
				};
				
				List<UnityEngine.Object> primitivesList = new List<UnityEngine.Object>();
				foreach (GameObject go in primitiveObjects) {
					primitivesList.Add (go.GetComponent<MeshFilter> ().sharedMesh);
					UnityEngine.Object.DestroyImmediate (go);
				}
				
				foreach(UnityEngine.Object o in primitivesList)
					name = GetResourceName(o);

				primitives = primitivesList.ToArray();
			}
			
			// Compared by cleaned name only, so any mesh named like a primitive matches.
			UnityEngine.Object primitive = primitives.FirstOrDefault (
				delegate(UnityEngine.Object primitive2){ return GetResourceName(primitive2) == GetResourceName(what); }
			);
			
			// Can't save instance! Neither from this game nor from Unity
			if (primitive == null) return false;
				
			// Instance found!
			name = "$" + GetResourceName (primitive);
			
			// CAN be in this game world, too, and possibly has its own savestats!
			// The chances are not high, though.
			if (!CanGetInstanceFromSaveItComponent(context, what.GetType(), name)) {
				Debug.Log(name + ": " + what.GetType().FullName);
				return false;	
			}
			
			return true;
		}
		
		public bool CanGetInstanceFromSaveItComponent (ContextBase context, Type type, string name)
		{
			ResourceEntry entry = context.ResourceEntries.FirstOrDefault(
				delegate(ResourceEntry entry2){ return entry2.Name == name && entry2.TypeName == type.FullName; }
			);
			
			return entry != null;
		}

		public bool TryLoadInstanceFromSaveItComponent (LoadContext context, Type type)
		{
			// Returning false lets the caller create a fresh instance. This also happens, after
			// the error is logged, when the name has no matching entry.
			if (!context.Exists ("[SaveItName]")) return false;
			
			string name = context.Load<string>("[SaveItName]");
			
			ResourceEntry entry = context.ResourceEntries.FirstOrDefault(
				delegate(ResourceEntry entry2){ return entry2.Name == name && entry2.TypeName == type.FullName; }
			);
			if (entry != null){
				context.CurrentInstance = entry.Resource;
				return true;
			}
			else {
				Debug.LogError("Unable to find ObjectEntry with Name: " + name + " (" + type + ")");
				return false;
			}
		}
		#endregion
	}
}
