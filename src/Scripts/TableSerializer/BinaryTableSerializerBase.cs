using System.IO;

namespace SaveIt.TableSerializer
{
	/// <summary>
	/// Serializers saving the serializable table in a binary format.
	/// </summary>
	public abstract class BinaryTableSerializer : ITableSerializer
	{
		/// <summary>
		/// The FOURCC field identifying data as SaveIt file format.
		/// </summary>
		public const string FOURCC = "SVIT";

		/// <summary>
		/// The format version.
		/// </summary>
		public const int VERSION = 2;

		private int version = VERSION;

		private string password;
		private bool useCompression;

		/// <summary>
		/// Defines the password used for encryption. If the password is empty, the data is not encrypted.
		/// Note that the password is not saved in the file so you need to specify it for loading again.
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SaveIt.TableSerializer.BinaryTableSerializer"/> uses compression.
		/// </summary>
		/// <value><c>true</c> if use compression; otherwise, <c>false</c>.</value>
		public bool UseCompression
		{
			get { return useCompression; }
			set { useCompression = value; }
		}

		public abstract void Serialize(SerializableTable table);

		public abstract SerializableTable Deserialize();

		public abstract bool Exists { get; }

		protected void SerializeStream(SerializableTable table, Stream stream)
		{
			var writer = new BinaryWriter(stream);
			WriteHeader(writer);

			// Encryption is done by the zip entry, so a password forces the zip path even when
			// compression is off.
			if(useCompression || !string.IsNullOrEmpty(password))
			{
				var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(stream);
				if(!string.IsNullOrEmpty(password))
				{
					zipStream.Password = password;
				}

				zipStream.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("main"));
				SerializeToStream(zipStream, table);

				// Finish writes the zip trailer but leaves the underlying stream open.
				zipStream.Finish();
			}
			else
			{
				SerializeToStream(stream, table);
			}
		}

		protected SerializableTable DeserializeStream(Stream stream)
		{
			var reader = new BinaryReader(stream);
			ReadHeader(reader);

			// ReadHeader has already replaced useCompression with the file's flag, so the header
			// must be read before this branch. A supplied password also selects the zip path.
			if(useCompression || !string.IsNullOrEmpty(password))
			{
				var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(stream);
				if(!string.IsNullOrEmpty(password))
				{
					zipStream.Password = password;
				}

				// Positions the stream at the single "main" entry before its data is read.
				zipStream.GetNextEntry();
				return DeserializeFromStream(zipStream);
			}
			else
			{
				return DeserializeFromStream(stream);
			}
		}

		private void SerializeToStream(Stream stream, SerializableTable table)
		{
			var writer = new BinaryWriter(stream);
			// Every version up to VERSION uses the V1Dot0 layout.
			if(version <= BinaryTableSerializer.VERSION)
			{
				BinaryTableSerializerVersions.V1Dot0.Serialize(writer, table);
			}
			else
			{
				throw new SaveItInvalidDataException("Unsupported file version: " + 
					version);
			}
		}

		private SerializableTable DeserializeFromStream(Stream stream)
		{
			var reader = new BinaryReader(stream);
			if(version <= BinaryTableSerializer.VERSION)
			{
				return BinaryTableSerializerVersions.V1Dot0.Deserialize(reader);
			}
			else
			{
				throw new SaveItInvalidDataException("Unsupported file version: " +
					version);
			}
		}

		private void ReadHeader(BinaryReader reader)
		{
			var actualFOURCC = reader.ReadChars(4);
			if(new string(actualFOURCC) != FOURCC)
				throw new SaveItInvalidDataException("Data is no valid SaveIt format. Wrong FOURCC.");

			// Kept in the field, so a later Serialize on this instance writes this version, not
			// VERSION.
			version = reader.ReadInt32();
			// Overwrites any UseCompression value set before loading, so afterwards the property
			// reflects the loaded file.
			useCompression = reader.ReadBoolean();

			var encrypted = reader.ReadBoolean();
			if(encrypted && string.IsNullOrEmpty(password))
			{
				throw new SaveItInvalidDataException("Data is encrypted but no password was provided.");
			}
		}

		private void WriteHeader(BinaryWriter writer)
		{
			writer.Write(FOURCC.ToCharArray());
			writer.Write(version);
			writer.Write(useCompression);
			writer.Write(!string.IsNullOrEmpty(password));
		}
	}
}
