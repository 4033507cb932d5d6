/*
 * Builds an in-memory object table and hands it to a table serializer. ContextBase holds what
 * saving and loading share: the serializer list, the stack of table entries being filled and the
 * type-name helpers. Save writes a named property into the entry on top of objectStack. Inline
 * values are stored directly. Any other value becomes a table entry with its own id, and the
 * serializer for its type fills that entry by calling Save again while the entry is on the stack.
 * Replacing a property removes table entries that nothing reaches any more, and Flush passes the
 * table to the ITableSerializer.
 */
#region Namespaces

using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

#endregion

namespace SaveIt
{
	public abstract class ContextBase
	{
		public static List<Type> DeferredLoadingTypes = new List<Type> {typeof(Component), typeof(AnimationState)};

		/// <summary>
		/// Order matters: each context reverses a copy of this list, so serializers listed later
		/// are tried first and ClassSerializer, which accepts every type, is the last resort. The
		/// copy is taken in the constructor, so changes to this list only reach contexts created
		/// afterwards.
		/// </summary>
		public static List<ITypeSerializer> TypeSerializers = new List<ITypeSerializer> {
			new TypeSerializer.ClassSerializer(),
			new TypeSerializer.MonoTypeSerializer(),
			new TypeSerializer.PrimitiveSerializer(),
			new TypeSerializer.EnumerableSerializer(),
			new TypeSerializer.ArraySerializer(),
			new TypeSerializer.KeyValuePairSerializer(),
			
			new TypeSerializer.Unity.UnityObject.UnityObjectSerializer(),
			new TypeSerializer.Unity.GameObjectSerializer(),
			new TypeSerializer.Unity.Component.ComponentSerializer(),
			new TypeSerializer.Unity.Component.TransformSerializer(),
			new TypeSerializer.Unity.UnityObject.MaterialSerializer(),
			new TypeSerializer.Unity.UnityObject.ShaderSerializer(),
			new TypeSerializer.Unity.Component.ParticleSystemSerializer(),
			new TypeSerializer.Unity.Component.AudioSourceSerializer(),
			new TypeSerializer.Unity.UnityObject.AnimationSerializer(),
			new TypeSerializer.Unity.Component.CameraSerializer(),
			new TypeSerializer.Unity.Component.SkinnedMeshRendererSerializer(),
			new TypeSerializer.Unity.UnityObject.MeshSerializer(),
			new TypeSerializer.Unity.UnityObject.Texture2DSerializer(),
			new TypeSerializer.Unity.Component.MeshFilterSerializer(),
		};
		protected List<ITypeSerializer> serializers;

		/// <summary>
		/// Name of the element most recently handled, used only to label LogException messages.
		/// </summary>
		protected string lastElementName;
		/// <summary>
		/// Nesting depth of Save calls; when the outermost call finishes it drops back to 0 and
		/// savedObjects is cleared.
		/// </summary>
		protected int contextDepth;

		protected internal ITableSerializer tableSerializer;
		public ITableSerializer TableSerializer
		{
			get {
				return tableSerializer;
			}
		}

		/// <summary>
		/// The top entry is the one Save writes properties into; in a SaveContext the bottom is
		/// always the root entry.
		/// </summary>
		internal Stack<TableEntry> objectStack = new Stack<TableEntry>();
		public ResourceEntry[] ResourceEntries = new ResourceEntry[0];

		public ContextBase (ITableSerializer tableSerializer, ResourceEntry[] resourceEntries)
		{
			// A null serializer is replaced by a Smart table serializer named "default".
			if (tableSerializer == null) {
				tableSerializer = new SaveIt.TableSerializer.Smart("default");
			}
			this.tableSerializer = tableSerializer;

			ResourceEntries = (resourceEntries ?? new ResourceEntry[0]);

			serializers = new List<ITypeSerializer>(TypeSerializers);
			serializers.Reverse ();

		}
		
		/// <summary>
		/// Reverses the registration order like the constructor does, then takes the first
		/// ClassSerializer or subclass whose IsUsable accepts the type; returns an empty array if
		/// none does.
		/// </summary>
		public static IEnumerable<string> FindSerializableMemberNames (Type type)
		{
			List<ITypeSerializer> serializers = new List<ITypeSerializer>(TypeSerializers);
			serializers.Reverse();
			
			var classSerializer = serializers.FirstOrDefault(serializer => serializer is TypeSerializer.ClassSerializer && serializer.IsUsable(type)) as TypeSerializer.ClassSerializer;
			
			if (classSerializer == null){
				return new string[0];
			} else {
				return classSerializer.FindSerializableMemberNames(type);
			}
		}

		/// <summary>
		/// Unnamed values get names from a per-entry counter, so the first two unnamed saves into
		/// an entry are called "[Slot.0]" and "[Slot.1]".
		/// </summary>
		protected string GetAndRaiseCurrentSlotString ()
		{
			TableEntry data = objectStack.Peek ();

			int currentSlot = data.CurrentSlot;
			data.CurrentSlot++;

			return string.Format ("[Slot.{0}]", currentSlot);
		}

		protected string CreateTypeName<T> (T what)
		{
			if (what != null) return CreateTypeName (what.GetType ());
			return null;
		}

		protected string CreateTypeName (Type what)
		{
			// "AssemblyQualifiedName" is null if the assembly is dynamic
			return what.AssemblyQualifiedName;
		}
		
		protected Type CreateType (string typeName)
		{
			return Type.GetType (typeName);
		}
		
		/// <summary>
		/// Traced cases: int[] and string give false, a top-level class gives true, a struct
		/// outside AllowedStructs falls through to true, and so does a nested enum, because nested
		/// types skip the inner check.
		/// </summary>
		protected bool NeedsObjectTableEntry (Type type)
		{
			// Arrays that are no multidimensional arrays
			if (type.IsArray && !type.GetElementType().IsArray) return false;
			
			if (SaveIt.TableSerializer.BinaryTableSerializerVersions.Helper.AllowedStructs.Contains(type)) return false;

			if (!type.IsValueType || type.IsEnum || type.IsPrimitive) {
				if (type.MemberType != MemberTypes.NestedType) {
					return type.IsClass && type != typeof(string);
				}
			}
			
			return true;
		}

		/// <summary>
		/// For example, int[] is inline, but an array of a top-level class is not, because its
		/// elements need entries.
		/// </summary>
		protected bool IsInlineValue (Type type)
		{
			// Arrays are inline only if their elements are
			return !NeedsObjectTableEntry (type) && !(type.IsArray && NeedsObjectTableEntry (type.GetElementType ()));
		}

		protected ITypeSerializer FindSerializer (Type type)
		{
			// Throws if nothing is usable; with the default list ClassSerializer accepts every
			// type.
			return serializers.First (serializer => serializer.IsUsable (type));
		}

		/// <summary>
		/// Calls the current object's own Save or Load (context, ref bool allowAutoSerialization) method.
		/// </summary>
		/// <returns><c>true</c> if the method turned auto-serialization off</returns>
		protected bool RunObjectMethod (string methodName, Type contextType)
		{
			object instance = objectStack.Peek ().Object;
			MethodInfo method = instance.GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new[] {contextType, typeof(bool).MakeByRefType ()}, null);
			if (method == null) return false;

			// The ref bool travels through the args array; a method that sets it to false makes
			// this return true.
			object[] args = {this, true};
			method.Invoke (instance, args);
			return !(bool)args[1];
		}

		internal void LogException (Exception ex)
		{
			// A Stack enumerates top first, so Reverse lists entries from the root outward, and
			// Skip(1) drops the root, whose object is null.
			string error = (
				"Error while handling element '" + lastElementName + "':\n" +
				string.Join("\n", objectStack.Reverse().Skip(1).Select(obj => string.Format("{0} ({1})", obj.Object, obj.Object == null ? string.Empty : obj.Object.GetType().FullName)).ToArray()) +
				"\n\n"
			);
			Debug.Log (error);
		}
	}

	public class SaveContext : ContextBase
	{
		/// <summary>
		/// Index 0 is the root entry; Flush writes entries in this list's order.
		/// </summary>
		internal List<TableEntry> objectTable = new List<TableEntry> ();
		/// <summary>
		/// Saves an object again when it is saved in a later Save call (instead of referring to its first save).
		/// </summary>
		protected bool allowReferenceOverwrite;

		/// <summary>
		/// Ids start at 1 because 0 belongs to the root.
		/// </summary>
		private int nextId = 1;
		/// <summary>
		/// Objects serialized during the current outermost Save, compared by reference; it stops an
		/// object from being written twice within one save and breaks reference cycles.
		/// </summary>
		private HashSet<object> savedObjects = new HashSet<object> (ReferenceEqualityComparer.Instance);

		public SaveContext (ITableSerializer tableSerializer) : this (tableSerializer, null)
		{
		}

		public SaveContext (ITableSerializer tableSerializer, ResourceEntry[] resourceEntries) : base (tableSerializer, resourceEntries)
		{
			// The root has no object, id 0 and an empty type name; saves made outside any
			// serializer land in it.
			TableEntry root = new TableEntry (null, new SerializableObject (0, string.Empty));
			objectTable.Add (root);
			objectStack.Push (root);
		}

		public virtual void Save<T> (T what, string name)
		{
			lastElementName = name;
			TableEntry entry = objectStack.Peek ();
			Property property = new Property {Name = name};

			contextDepth++;
			try {
				if (what != null) {
					// A Type instance's runtime type is an internal subclass of Type, so it is
					// mapped to typeof(Type) for naming and serializer lookup.
					Type type = what is Type ? typeof(Type) : what.GetType ();

					// Arrays with null elements go to the table, as inline values have no nulls
					if (IsInlineValue (type) && !(what is Array array && array.Cast<object> ().Contains (null))) {
						property.Value = what;
						property.TypeName = CreateTypeName (type);
					} else {
						// Non-inline values are stored only as an id into objectTable.
						property.Reference = SaveReferencableObject (what, name, entry);
					}
				}

				List<Property> properties = entry.SerializableObject.Properties;
				int index = properties.FindIndex (p => p.Name == name);
				// A property of the same name is replaced in place: the new one is inserted at its
				// index, pushing the old one to index + 1. The old one is removed only afterwards,
				// so entries that both reference stay reachable during the cleanup.
				properties.Insert (index < 0 ? properties.Count : index, property);
				if (index >= 0) RemoveProperty (entry, properties[index + 1]);

				OnUpdateOrCreateTableEntry (entry);
			} finally {
				// Runs even when saving throws, so the depth stays balanced.
				if (--contextDepth == 0) savedObjects.Clear ();
			}
		}

		public void Save<T> (T what)
		{
			// The counter advances even when nothing else changes, so unnamed saves must happen in
			// the same order on load.
			Save (what, GetAndRaiseCurrentSlotString ());
		}

		public void SaveMember (string memberName)
		{
			object instance = objectStack.Peek ().Object;
			Type type = instance.GetType ();
			FieldInfo field = type.GetField (memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			// Fields are looked up first, public or not; otherwise only a public property is
			// found, and a name matching neither throws a NullReferenceException. The "member:"
			// prefix matches ClassSerializer's keys.
			Save (field != null ? field.GetValue (instance) : type.GetProperty (memberName).GetValue (instance, null), "member:" + memberName);
		}

		public bool RunObjectSaveMethod ()
		{
			return RunObjectMethod ("Save", typeof(SaveContext));
		}

		/// <summary>
		/// Writes the table with the table serializer.
		/// </summary>
		public virtual void Flush ()
		{
			SerializableTable table = new SerializableTable ();
			// The root entry is included, as the first object.
			table.Objects.AddRange (objectTable.Select (entry => entry.SerializableObject));
			tableSerializer.Serialize (table);
		}

		/// <summary>
		/// Saves an object as an entry of the object table, once, and returns its id.
		/// </summary>
		internal virtual int SaveReferencableObject<T> (T what, string name, TableEntry tableEntry)
		{
			// Lookup is a linear search by reference identity, not Equals.
			TableEntry entry = objectTable.FirstOrDefault (e => ReferenceEquals (e.Object, what));
			// An existing entry is only serialized again when allowReferenceOverwrite is set and
			// the object has not yet been written during this outermost Save. This also returns
			// the id at once when a cycle leads back to an object that is still being serialized.
			if (entry != null && (!allowReferenceOverwrite || savedObjects.Contains (what))) return entry.SerializableObject.Id;

			Type type = what is Type ? typeof(Type) : what.GetType ();
			if (entry == null) {
				// The entry is added before its members are serialized, so references back to it
				// can find it.
				entry = new TableEntry (what, new SerializableObject (nextId++, CreateTypeName (type)));
				objectTable.Add (entry);
			}

			savedObjects.Add (what);
			// Resetting the slot counter makes a re-save produce the same slot names, so the new
			// properties replace the old ones.
			entry.CurrentSlot = 0;
			objectStack.Push (entry);
			try {
				FindSerializer (type).Serialize (what, this);
			} catch (Exception ex) {
				// Failures are logged and swallowed, and the id is still returned, so the entry
				// keeps whatever properties were written before the error.
				LogException (ex);
			} finally {
				objectStack.Pop ();
			}

			return entry.SerializableObject.Id;
		}

		internal virtual void OnUpdateOrCreateTableEntry (TableEntry tableEntry)
		{
		}

		internal virtual void OnDeleteTableEntry (TableEntry tableEntry)
		{
			objectTable.Remove (tableEntry);
		}

		/// <summary>
		/// Removes a property (an update of its entry) and the entries that nothing refers to any more.
		/// </summary>
		internal void RemoveProperty (TableEntry entry, Property property)
		{
			contextDepth++;
			entry.SerializableObject.Properties.Remove (property);
			OnUpdateOrCreateTableEntry (entry);
			contextDepth--;
			// A value property cannot have been the last reference to any entry, so no cleanup is
			// needed.
			if (property.Reference == null) return;

			Dictionary<int, TableEntry> entries = objectTable.ToDictionary (e => e.SerializableObject.Id);
			HashSet<TableEntry> reached = new HashSet<TableEntry> ();
			// Every entry on objectStack counts as a root, including entries still being
			// serialized, which may not yet be referenced by anything.
			Stack<TableEntry> pending = new Stack<TableEntry> (objectStack);

			while (pending.Count > 0) {
				TableEntry current = pending.Pop ();
				if (!reached.Add (current)) continue;

				foreach (Property p in current.SerializableObject.Properties) {
					// Assumes every referenced id is still in objectTable; a missing id throws
					// KeyNotFoundException.
					if (p.Reference != null) pending.Push (entries[p.Reference.Value]);
				}
			}

			// ToList takes a snapshot first, because OnDeleteTableEntry removes items from
			// objectTable.
			foreach (TableEntry unreached in objectTable.Where (e => !reached.Contains (e)).ToList ()) {
				OnDeleteTableEntry (unreached);
			}
		}
	}
}
