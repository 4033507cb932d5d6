/*
 * Tests a single-file virtual file system that stores each saved object as its own record. The
 * test saves two Item graphs through one VFSSaveContext, checks that loading one root reads only
 * the records it needs, then replaces one root, deletes the other and checks the results after
 * reloading.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SaveIt.SingleFileVFS;
using Xunit;

namespace SaveIt.Tests
{
    public class Item
    {
        public string Name;
        public Item Next;
        public int[ ] Data;
    }

    public class VFSTests
    {
        private class CountingLoadContext : VFSLoadContext
        {
            public HashSet< int> Loaded = new HashSet< int>( );

            public CountingLoadContext( string fileName ) : base( fileName, null ) { }

            /// <summary>
            /// Records each requested record index before delegating, so the test can count how
            /// many records a load touched.
            /// </summary>
            protected override object Load( int index, object instance )
            {
                Loaded.Add( index );
                return base.Load( index, instance );
            }
        }

        [Fact]
        public void SavesReplacesAndDeletesObjectsRecordByRecord( )
        {
            string file = Path.Combine( Path.GetTempPath( ), Path.GetRandomFileName( ) );
            Item a = new Item { Name = "a", Next = new Item { Name = "a2" } };
            Item b = new Item { Name = "b", Next = new Item { Data = Enumerable.Range( 0, 5000 ).ToArray( ) } };

            VFSSaveContext save = new VFSSaveContext( file, null );
            save.Save( a, "a" );
            save.Save( b, "b" );
            save.Flush( );

            // Only the wrapper, a and a.Next are read; b's big record is stored compressed.
            CountingLoadContext load = new CountingLoadContext( file );
            Assert.Equal( "a2", load.Load< Item>( "a" ).Next.Name );
            Assert.Equal( 3, load.Loaded.Count );
            // 5000 ints take 20000 raw bytes, so a shorter file means the array was not stored
            // raw.
            Assert.True( new FileInfo( file ).Length < 5000 * 4 );
            Assert.Equal( b.Next.Data, new VFSLoadContext( file, null ).Load< Item>( "b" ).Next.Data );

            a.Next.Name = "changed";
            save.Save( a, "a" );
            save.Delete( "b" );
            // The length is read before Flush, so the final assertion shows that flushing the
            // replacement and the deletion shrank the file.
            long before = new FileInfo( file ).Length;
            save.Flush( );

            // A new load context reads the flushed file rather than state kept by the earlier
            // contexts.
            VFSLoadContext reloaded = new VFSLoadContext( file, null );
            Assert.Equal( "changed", reloaded.Load< Item>( "a" ).Next.Name );
            Assert.False( reloaded.Exists( "b" ) );
            Assert.True( new FileInfo( file ).Length < before );
        }
    }
}
