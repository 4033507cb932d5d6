using System;
using System.Linq;

namespace SaveIt.SingleFileVFS
{
    /// <summary>
    /// Due to all data being mashed into one large file the normal save context will cause performance to degrade
    /// with the number of times you call Save, as the entire file needs to be rebuilt with every 
    /// Save call. This SaveContext saves directly to the VFS where a slight overhead compared to direct saving is preserved.
    /// </summary>
    public class VFSSaveContext : SaveContext
    {
        VFSTableSerializer vfsTableSerializer;

        /// <summary>
        /// The VFS will deflate/inflate objects that are this large in bytes. Default is 4 KB.
        /// </summary>
        public uint MinByteCompressDataThreshold = 4 << 10;

        /// <summary>
        /// Creates a save context from a fileName and resource entries
        /// </summary>
        public VFSSaveContext(string fileName, ResourceEntry[] resourceEntries)
            : base(new VFSTableSerializer(fileName), resourceEntries)
        {
            vfsTableSerializer = (VFSTableSerializer)TableSerializer;
            allowReferenceOverwrite = true;
        }

        /// <summary>
        /// Saves an object into the save context.
        /// </summary>
        /// <param name="what">The instance of the object to save.</param>
        /// <param name="name">The name of the object if it is in a property table.</param>
        public override void Save<T>(T what, string name)
        {
            if (contextDepth == 0)
            {
                //Wrapper references are root referenced so they will not get deleted and a save context with VFSSaveContext can 
                //be reused multiply times if needed.
                base.Save(new ReferenceMaker(what), name);
            }
            else
            {
                base.Save<T>(what, name);
            }
        }

        internal override int SaveReferencableObject<T>(T what, string name, TableEntry tableEntry)
        {
            int id = base.SaveReferencableObject(what, name, tableEntry);

            vfsTableSerializer.SaveToVFS(objectTable.First(entry => entry.SerializableObject.Id == id), MinByteCompressDataThreshold);

            //NOTE: Children will be saved in end of this function during the base construct so VFS will automatically serialize any children without
            //additional code.

            return id;
        }

        internal override void OnUpdateOrCreateTableEntry(TableEntry tableEntry)
        {
            if (contextDepth == 1)
            {
                vfsTableSerializer.SaveToVFS(tableEntry, MinByteCompressDataThreshold);
            }

            base.OnUpdateOrCreateTableEntry(tableEntry);
        }

        internal override void OnDeleteTableEntry(TableEntry tableEntry)
        {
            vfsTableSerializer.RemoveFromVFS(tableEntry);
            
            base.OnDeleteTableEntry(tableEntry);
        }

        /// <summary>
        /// Flush triggers a defragmentation of the vfs. You need to call this when you are done saving
        /// all objects you need. This will also finalize the save and make it readable again.
        /// </summary>
        public override void Flush()
        {
            vfsTableSerializer.SingleFileVFS.Defrag(UInt64.MaxValue);
        }

        /// <summary>
        /// Deletes an entry in the table and vfs as well as any children this entry had.
        /// </summary>
        /// <param name="name">Name of the property containing the object.</param>
        public void Delete(string name)
        {
            TableEntry entry = objectStack.Count == 0 ? null : objectStack.Peek();
            Property prop = entry.SerializableObject.Properties.FirstOrDefault( (p) => p.Name == name );
            if (prop != null)
            {
                RemoveProperty(entry, prop);
                OnUpdateOrCreateTableEntry(entry);
            }
            
        }
    }
}
