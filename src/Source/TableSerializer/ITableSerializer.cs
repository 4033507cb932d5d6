namespace SaveIt
{
    /// <summary>
    /// Stores and reads the serializable table.
    /// </summary>
    public interface ITableSerializer
    {
        string Password { get; set; }

        bool UseCompression { get; set; }

        void Serialize( SerializableTable table );

        SerializableTable Deserialize( );

        bool Exists { get; }
    }
}
