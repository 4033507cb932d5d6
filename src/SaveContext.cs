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
		};
		protected List<ITypeSerializer> serializers;

		protected string lastElementName;
		protected int contextDepth;

		protected internal ITableSerializer tableSerializer;
		public ITableSerializer TableSerializer
		{
			get {
				return tableSerializer;
			}
		}

		internal Stack<TableEntry> objectStack = new Stack<TableEntry>();
		public ResourceEntry[] ResourceEntries = new ResourceEntry[0];

		public ContextBase (ITableSerializer tableSerializer, ResourceEntry[] resourceEntries)
		{
			if (tableSerializer == null) {
				tableSerializer = new SaveIt.TableSerializer.Smart("default");
			}
			this.tableSerializer = tableSerializer;

			ResourceEntries = (resourceEntries ?? new ResourceEntry[0]);

			serializers = new List<ITypeSerializer>(TypeSerializers);
			serializers.Reverse ();

		}
		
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

		internal void LogException (Exception ex)
		{
			string error = (
				"Error while handling element '" + lastElementName + "':\n" +
				string.Join("\n", objectStack.Reverse().Skip(1).Select(obj => string.Format("{0} ({1})", obj.Object, obj.Object == null ? string.Empty : obj.Object.GetType().FullName)).ToArray()) +
				"\n\n"
			);
			Debug.Log (error);
		}
	}
}
