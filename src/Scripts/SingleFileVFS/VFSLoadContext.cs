using System.Linq;

namespace SaveIt.SingleFileVFS
{
	public class VFSLoadContext : LoadContext
	{
		private VFSTableSerializer vfsTableSerializer;
		
		public VFSLoadContext(string fileName, ResourceEntry[] resourceEntries) 
			: base(new VFSTableSerializer(fileName), resourceEntries)
		{
			vfsTableSerializer = (VFSTableSerializer)TableSerializer;
		}

		protected override object Load(int index, object instance)
		{
			// If the object is not in the table yet, load it.
			if(!objectTable.Any(entry => entry.SerializableObject.Id == index))
			{
				SerializableObject obj = vfsTableSerializer.LoadFromVFS(index);
				objectTable.Add(new TableEntry(null, obj));
			}

			// Load the other objects. This might depend on the fact that the current object is already loaded.
			var loadedObject = base.Load(index, instance);
			if(loadedObject is ReferenceMaker)
			{
				// Refer to the corresponding reference object. This might also depend on the fact that the current object is loaded, but it will
				// be called only if the object is an instance of ReferenceMaker.
				return ((ReferenceMaker)loadedObject).Data;
			}
			else
			{
				return loadedObject;
			}
		}
	}
}
