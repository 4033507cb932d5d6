using System.Collections.Generic;

namespace SaveIt
{
    /// <summary>
    /// The object table. The object with id 0 holds the properties saved at the top.
    /// </summary>
    public class SerializableTable
    {
        public List< SerializableObject> Objects = new List< SerializableObject>( );
    }

    public class SerializableObject
    {
        public int Id;
        public string TypeName;
        public List< Property> Properties = new List< Property>( );

        public SerializableObject( int id, string typeName )
        {
            Id = id;
            TypeName = typeName;
        }
    }

    /// <summary>
    /// A named inline value, a reference to an object of the table, or null.
    /// </summary>
    public class Property
    {
        public string Name;
        public string TypeName;
        public object Value;
        public int? Reference;
    }
}
