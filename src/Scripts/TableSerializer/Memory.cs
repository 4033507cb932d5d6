using System.IO;

namespace SaveIt.TableSerializer
{
	/// <summary>
	/// Table serializer saving and loading the serializable table to and from a memory stream.
	/// </summary>
	public class Memory : BinaryTableSerializer
	{
		public MemoryStream Stream = new MemoryStream();

		/// <summary>
		/// Creates an instance initializing <see cref="SaveIt.TableSerializer.Memory.Stream"/> 
		/// with a new memory stream.
		/// </summary>
		public Memory() { }

		/// <summary>
		/// Creates an instance initializing <see cref="SaveIt.TableSerializer.Memory.Stream"/> 
		/// with the given memory stream.
		/// </summary>
		/// <param name="stream">
		/// The stream to use for saving and loading the table.
		/// </param>
		public Memory(MemoryStream stream)
		{
			Stream = stream;
		}

		/// <summary>
		/// Serializes the table to <see cref="SaveIt.TableSerializer.Memory.Stream"/>.
		/// </summary>
		/// <param name="table">The table to save</param>
		public override void Serialize(SerializableTable table)
		{
			SerializeStream(table, Stream);
		}

		/// <summary>
		/// Deserializes the table from <see cref="SaveIt.TableSerializer.Memory.Stream"/>.
		/// </summary>
		/// <returns>The loaded table.</returns>
		public override SerializableTable Deserialize()
		{
			return DeserializeStream(Stream);
		}

		/// <summary>
		/// Gets a value indicating whether the table exists in <see cref="SaveIt.TableSerializer.Memory.Stream"/>.
		/// </summary>
		/// <value>
		/// <c>true</c> if it exists; otherwise, <c>false</c>.
		/// If <see cref="SaveIt.TableSerializer.Memory.Stream"/> is <c>null</c> this property returns <c>false</c>.
		/// If the length of <see cref="SaveIt.TableSerializer.Memory.Stream"/> is 0, this property returns <c>false</c>.
		/// </value>
		public override bool Exists 
		{
			get
			{
				return Stream != null && Stream.Length != 0;
			}
		}
	}
}
