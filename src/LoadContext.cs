/*
 * Loads objects back from a table that the table serializer reads once, when the context is built.
 * Each object becomes a TableEntry with no instance yet, and the root entry, id 0, is pushed on
 * objectStack. Named loads look up a property of the entry on top of the stack. An inline value is
 * returned as it is, while a reference loads its entry only once and pushes that entry, so nested
 * loads made by its type serializer read that entry's own properties. The callback loads can wait
 * for a component of DeferredLoadingTypes until its entry has loaded, and LoadCompleted fires when
 * the outermost load returns.
 */
#region Namespaces

using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

#endregion

namespace SaveIt
{
	public class LoadContext : ContextBase
	{
		internal List<TableEntry> objectTable;

		/// <summary>
		/// Raised once, when the outermost load has finished, with the object it loaded.
		/// </summary>
		public event Action<object> LoadCompleted;

		public LoadContext (ITableSerializer tableSerializer) : this (tableSerializer, null)
		{
		}

		public LoadContext (ITableSerializer tableSerializer, ResourceEntry[] resourceEntries) : base (tableSerializer, resourceEntries)
		{
			objectTable = TableSerializer.Deserialize ().Objects.Select (obj => new TableEntry (null, obj)).ToList ();
			// First throws when the table has no object with id 0, so every table needs a root
			// entry.
			objectStack.Push (objectTable.First (entry => entry.SerializableObject.Id == 0));
		}

		/// <summary>
		/// The object being loaded.
		/// </summary>
		public object CurrentInstance
		{
			get {
				return objectStack.Peek ().Object;
			}
			set {
				objectStack.Peek ().Object = value;
			}
		}

		public bool Exists (string name)
		{
			return objectStack.Peek ().SerializableObject.Properties.Any (property => property.Name == name);
		}

		public T Load<T> (string name)
		{
			return (T)LoadProperty (FindProperty (name), null);
		}

		public T Load<T> ()
		{
			return Load<T> (GetAndRaiseCurrentSlotString ());
		}

		public object Load ()
		{
			return Load<object> ();
		}

		/// <summary>
		/// Loads a value and hands it on; a component (see DeferredLoadingTypes) not loaded yet is handed on once it is.
		/// </summary>
		public void Load (string name, Action<object> callback)
		{
			Property property = FindProperty (name);
			// A property without a reference is an inline value, so no entry is looked up for it.
			TableEntry entry = property.Reference == null ? null : objectTable.FirstOrDefault (e => e.SerializableObject.Id == property.Reference.Value);

			// Waiting happens only when the target entry exists, has no instance yet and its type
			// is assignable to a DeferredLoadingTypes entry; the callback then runs from that
			// entry's OnLoaded, and never runs if that entry is never loaded.
			if (entry != null && entry.Object == null && DeferredLoadingTypes.Any (type => type.IsAssignableFrom (CreateType (entry.SerializableObject.TypeName)))) {
				entry.OnLoaded += () => callback (entry.Object);
			} else {
				callback (LoadProperty (property, null));
			}
		}

		public void Load (Action<object> callback)
		{
			Load (GetAndRaiseCurrentSlotString (), callback);
		}

		public void Load<T> (Action<T> callback)
		{
			Load (obj => callback ((T)obj));
		}

		/// <summary>
		/// Loads the saved object into an existing instance.
		/// </summary>
		public void LoadToInstance<T> (string name, T instance)
		{
			LoadProperty (FindProperty (name), instance);
		}

		public bool MemberExists (string memberName)
		{
			return Exists ("member:" + memberName);
		}

		public void LoadMember (string memberName)
		{
			// The instance and type are taken now, because the callback may run later while
			// another entry is on top of the stack.
			object instance = CurrentInstance;
			Type type = instance.GetType ();

			Load ("member:" + memberName, value => {
				// A field, public or not, is tried first; otherwise a public property is used, and
				// when neither exists GetProperty gives null and the call throws.
				FieldInfo field = type.GetField (memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null) field.SetValue (instance, value);
				else type.GetProperty (memberName).SetValue (instance, value, null);
			});
		}

		public bool RunObjectLoadMethod ()
		{
			return RunObjectMethod ("Load", typeof(LoadContext));
		}

		private Property FindProperty (string name)
		{
			// lastElementName is set before the lookup, so it holds the name even when the lookup
			// throws.
			lastElementName = name;
			Property property = objectStack.Peek ().SerializableObject.Properties.FirstOrDefault (p => p.Name == name);
			if (property == null) throw new SaveItInvalidDataException ("No element '" + name + "' was saved.");

			return property;
		}

		private object LoadProperty (Property property, object instance)
		{
			// The instance is only used for references, and an inline value is returned unchanged.
			return property.Reference == null ? property.Value : Load (property.Reference.Value, instance);
		}

		/// <summary>
		/// Loads the entry with that id, once, into the instance if one is given.
		/// </summary>
		protected virtual object Load (int index, object instance)
		{
			TableEntry entry = objectTable.First (e => e.SerializableObject.Id == index);
			// An entry loads at most once, so every reference to the same id gets the same object,
			// and a later instance argument is ignored.
			if (entry.Object != null) return entry.Object;

			Type type = CreateType (entry.SerializableObject.TypeName);
			// The given instance is stored before deserializing, so the type serializer can fill
			// it through CurrentInstance instead of creating one.
			entry.Object = instance;
			// CurrentSlot starts again at 0 for each entry as it loads, and the unnamed Load
			// overloads take their names through GetAndRaiseCurrentSlotString.
			entry.CurrentSlot = 0;
			objectStack.Push (entry);
			contextDepth++;
			try {
				FindSerializer (type).Deserialize (type, this);
			} catch (Exception ex) {
				LogException (ex);
			} finally {
				objectStack.Pop ();
				contextDepth--;
			}

			// The handlers are cleared before they run, so each one runs once, even if loading
			// starts again from inside one of them.
			Action onLoaded = entry.OnLoaded;
			entry.OnLoaded = null;
			if (onLoaded != null) onLoaded ();

			Action<object> loadCompleted = LoadCompleted;
			// The event fires only when the depth is back to 0, and it is cleared first, so it
			// runs once per outermost load.
			if (contextDepth == 0 && loadCompleted != null) {
				LoadCompleted = null;
				loadCompleted (entry.Object);
			}

			return entry.Object;
		}
	}
}
