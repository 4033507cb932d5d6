/*
 * Keeps byte records, one per id, in a single file and changes them in place. The file is scanned
 * once, when first needed, into index, which holds live records by id, and holes, which holds
 * freed records by offset. Write turns the old record into a hole and then reuses a hole of
 * exactly the right size or appends. Remove only rewrites a header, so the file shrinks only in
 * Defrag, which moves records down and closes the file. The write stream opens on the first change
 * and stays open until Defrag, and Read uses it while it is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SaveIt.SingleFileVFS
{
    /// <summary>
    /// One file holding one record per object id. A record is a header (int id, bool compressed, int length)
    /// followed by length bytes; a hole is a record whose id is -1.
    /// </summary>
    public class VirtualFileSystem
    {
        /// <summary>
        /// A header takes 4 bytes for the int id, 1 byte for the bool and 4 bytes for the int
        /// length, as BinaryWriter writes them.
        /// </summary>
        const int HeaderSize = 9;
        const int HoleId = -1;

        class Record { public long Offset; public int Length; public bool Compressed; }

        readonly string fileName;
        Dictionary< int, Record> index;
        /// <summary>
        /// Maps a hole's offset to its data length, not counting its header.
        /// </summary>
        Dictionary< long, int> holes;
        FileStream stream;
        BinaryWriter writer;

        public VirtualFileSystem( string fileName )
        {
            this.fileName = fileName;
        }

        /// <summary>Stores the record of an id, replacing an older one. A compressed record is stored deflated.</summary>
        public void Write( int id, byte[ ] data, bool compress )
        {
            if ( compress )
                data = Deflate( data );

            // Removing first makes the old record a hole, so a new record of the same length can
            // take its own old place.
            Remove( id );
            OpenForWriting( );

            // Reuse a hole that fits exactly, else append.
            long offset = stream.Length;
            // Only an exact fit is taken, so a hole never needs splitting; with holes {100: 20,
            // 300: 50} and 50 bytes of data, offset is 300, and with 30 bytes the record is
            // appended.
            foreach ( KeyValuePair< long, int> hole in holes )
                if ( hole.Value == data.Length )
                    offset = hole.Key;
            // When the record is appended, offset is not a hole key, so this does nothing.
            holes.Remove( offset );

            WriteHeader( offset, id, compress, data.Length );
            writer.Write( data );
            index[ id ] = new Record { Offset = offset, Length = data.Length, Compressed = compress };
        }

        /// <summary>The data of a record, inflated if needed, or null when there is no such record.</summary>
        public byte[ ] Read( int id )
        {
            LoadIndex( );
            Record record;
            if ( !index.TryGetValue( id, out record ) )
                return null;

            byte[ ] data;
            // Without an open write stream, a read-only stream is opened and disposed here; using
            // accepts the null it gets otherwise.
            using ( FileStream reader = stream == null ? OpenForReading( ) : null )
                data = ReadAt( stream ?? reader, record.Offset + HeaderSize, record.Length );
            return record.Compressed ? Inflate( data ) : data;
        }

        /// <summary>Turns the record of an id into a hole.</summary>
        public void Remove( int id )
        {
            LoadIndex( );
            Record record;
            if ( !index.TryGetValue( id, out record ) )
                return;

            OpenForWriting( );
            // The header stays in place with id -1 and the old length, so the scan in LoadIndex
            // can still step over the freed bytes.
            WriteHeader( record.Offset, HoleId, false, record.Length );
            index.Remove( id );
            holes[ record.Offset ] = record.Length;
        }

        /// <summary>
        /// Moves records down over holes, at most maxBytes of them; UInt64.MaxValue compacts the whole file.
        /// Then flushes and closes the file so that it is complete and readable.
        /// </summary>
        public void Defrag( UInt64 maxBytes )
        {
            LoadIndex( );
            if ( stream == null && !File.Exists( fileName ) )
                return;

            OpenForWriting( );
            // position is where the next live record belongs once every hole before it is squeezed
            // out.
            long position = 0;
            Record stop = null;
            foreach ( Record record in index.Values.OrderBy( r => r.Offset ).ToList( ) )
            {
                int size = HeaderSize + record.Length;
                // A record already at position is left alone and uses none of the maxBytes budget.
                if ( record.Offset != position )
                {
                    // With maxBytes 100 and two records of size 60 and 50 to move, the first
                    // moves, leaving 40, and the second stops the pass.
                    if ( ( UInt64 )size > maxBytes )
                    {
                        stop = record;
                        break;
                    }
                    maxBytes -= ( UInt64 )size;
                    // Header and data are read in full before writing, so an overlap between the
                    // old and new ranges cannot corrupt them.
                    byte[ ] bytes = ReadAt( stream, record.Offset, size );
                    stream.Position = position;
                    writer.Write( bytes );
                    record.Offset = position;
                }
                position += size;
            }

            if ( stop == null )
            {
                // After a full pass, everything past the last record is unused and every hole has
                // been overwritten.
                stream.SetLength( position );
                holes.Clear( );
            }
            else
            {
                // The space freed before the first unmoved record becomes one hole.
                int length = ( int )( stop.Offset - position - HeaderSize );
                // Holes before the stop record lie inside the freed gap, so only those after it
                // are kept.
                holes = holes.Where( h => h.Key > stop.Offset ).ToDictionary( h => h.Key, h => h.Value );
                // The gap holds at least one old hole with its header, so it is at least 9 bytes
                // and length is never negative.
                WriteHeader( position, HoleId, false, length );
                holes[ position ] = length;
            }

            writer.Flush( );
            // The stream is closed and cleared, so the next change opens it again, while index and
            // holes stay in memory.
            stream.Dispose( );
            stream = null;
            writer = null;
        }

        void LoadIndex( )
        {
            if ( index != null )
                return;

            index = new Dictionary< int, Record>( );
            holes = new Dictionary< long, int>( );
            if ( !File.Exists( fileName ) )
                return;

            using ( FileStream file = OpenForReading( ) )
            {
                var reader = new BinaryReader( file );
                // Records are read header by header; a later record with the same id replaces the
                // earlier one in index.
                for ( long offset = 0; offset < file.Length; offset = file.Position )
                {
                    int id = reader.ReadInt32( );
                    bool compressed = reader.ReadBoolean( );
                    int length = reader.ReadInt32( );
                    // A negative length or a record running past the end means the file cannot be
                    // parsed further.
                    if ( length < 0 || offset + HeaderSize + length > file.Length )
                        throw new SaveItInvalidDataException( "Invalid record in the VFS file." );

                    if ( id == HoleId )
                        holes[ offset ] = length;
                    else
                        index[ id ] = new Record { Offset = offset, Length = length, Compressed = compressed };
                    file.Position = offset + HeaderSize + length;
                }
            }
        }

        void OpenForWriting( )
        {
            LoadIndex( );
            if ( stream != null )
                return;

            // Other readers may open the file while this stream is open, because FileShare.Read
            // allows it.
            stream = new FileStream( fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read );
            writer = new BinaryWriter( stream );
        }

        FileStream OpenForReading( )
        {
            return new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
        }

        void WriteHeader( long offset, int id, bool compressed, int length )
        {
            stream.Position = offset;
            writer.Write( id );
            writer.Write( compressed );
            writer.Write( length );
        }

        static byte[ ] ReadAt( FileStream file, long offset, int count )
        {
            file.Position = offset;
            // The BinaryReader is not disposed, because disposing it would close the shared file
            // stream.
            byte[ ] data = new BinaryReader( file ).ReadBytes( count );
            if ( data.Length != count )
                throw new SaveItInvalidDataException( "Unexpected end of the VFS file." );
            return data;
        }

        static byte[ ] Deflate( byte[ ] data )
        {
            var output = new MemoryStream( );
            // The DeflateStream is disposed before ToArray so its final block is written, and a
            // closed MemoryStream still returns its bytes.
            using ( var deflate = new DeflateStream( output, CompressionMode.Compress ) )
                deflate.Write( data, 0, data.Length );
            return output.ToArray( );
        }

        static byte[ ] Inflate( byte[ ] data )
        {
            var output = new MemoryStream( );
            using ( var inflate = new DeflateStream( new MemoryStream( data ), CompressionMode.Decompress ) )
                inflate.CopyTo( output );
            return output.ToArray( );
        }
    }
}
