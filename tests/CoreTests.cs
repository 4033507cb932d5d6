/*
 * Round-trips object graphs through SaveContext and LoadContext over a Memory serializer on a
 * memory stream, then checks what comes back. RoundTrip saves the graph under the name "graph",
 * flushes, rewinds and loads that name again, and every test but the last goes through it. The
 * cases are shared instances and cycles, arrays of several shapes, engine value types, enums and
 * Type values, classes with their own Save and Load methods, exceptions from those methods, and
 * data that must be refused. Parallel test runs are off for the assembly because the scene tests
 * work on static engine state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SaveIt.TableSerializer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace SaveIt.Tests
{
    public class Node
    {
        public string Name;
        public int[ ] Values;
        public string[ ] Tags;
        public float[ , ] Grid;
        public int[ ][ ] Jagged;
        public Vector3 Position;
        public Color32 Tint;
        public DayOfWeek Day;
        public Type Kind;
        public Node Next;
        public List< Node> Children = new List< Node>( );
        public Dictionary< string, int> Scores = new Dictionary< string, int>( );
    }

    public class Custom
    {
        public int A;

        private void Save( SaveContext context, ref bool allowAutoSerialization )
        {
            context.Save( A + 1 );
            allowAutoSerialization = false;
        }

        private void Load( LoadContext context, ref bool allowAutoSerialization )
        {
            A = context.Load< int>( );
            allowAutoSerialization = false;
        }
    }

    public class Faulty
    {
        public Boom B = new Boom( );
        public int C = 3;
    }

    public class Boom
    {
        private void Save( SaveContext context, ref bool allowAutoSerialization ) { throw new Exception( "save" ); }

        private void Load( LoadContext context, ref bool allowAutoSerialization ) { throw new Exception( "load" ); }
    }

    public class CoreTests
    {
        public static T RoundTrip< T>( T graph )
        {
            MemoryStream stream = new MemoryStream( );
            SaveContext save = new SaveContext( new Memory( stream ) );
            save.Save( graph, "graph" );
            // The stream is rewound after Flush so that LoadContext reads from the start of what
            // was written.
            save.Flush( );

            stream.Position = 0;
            return new LoadContext( new Memory( stream ) ).Load< T>( "graph" );
        }

        [Fact]
        public void GraphWithSharedInstancesAndCyclesRoundTrips( )
        {
            // Tags holds a null, Grid is a 2 by 3 rectangular array and Jagged is an array of
            // arrays, so null elements and each array shape are covered.
            Node a = new Node { Name = "a", Values = new[ ] { 1, 2 }, Tags = new[ ] { "x", null }, Grid = new float[ , ] { { 1, 2, 3 }, { 4, 5, 6 } },
                Jagged = new[ ] { new[ ] { 7 }, new[ ] { 8, 9 } }, Position = new Vector3( 1, 2, 3 ), Tint = new Color32( 1, 2, 3, 4 ),
                Day = DayOfWeek.Friday, Kind = typeof( Node ) };
            Node b = new Node { Name = "b", Next = a };
            // a and b point at each other, and b is also a's child, so the load has to keep one
            // instance per node rather than make copies.
            a.Next = b;
            a.Children.Add( b );
            a.Scores[ "x" ] = 5;

            Node loaded = RoundTrip( a );

            Assert.Equal( "a", loaded.Name );
            Assert.Equal( new[ ] { 1, 2 }, loaded.Values );
            Assert.Equal( new[ ] { "x", null }, loaded.Tags );
            Assert.Equal( a.Grid, loaded.Grid );
            Assert.Equal( new[ ] { 8, 9 }, loaded.Jagged[ 1 ] );
            Assert.Equal( a.Position, loaded.Position );
            Assert.Equal( a.Tint, loaded.Tint );
            Assert.Equal( DayOfWeek.Friday, loaded.Day );
            Assert.Equal( typeof( Node ), loaded.Kind );
            Assert.Equal( "b", loaded.Next.Name );
            // Same, not Equal: the cycle must lead back to the very instance that was loaded.
            Assert.Same( loaded, loaded.Next.Next );
            Assert.Same( loaded.Next, Assert.Single( loaded.Children ) );
            Assert.Equal( 5, loaded.Scores[ "x" ] );
        }

        [Fact]
        public void ObjectsOwnSaveAndLoadMethodsReplaceAutoSerialization( )
        {
            // Custom saves A + 1 and turns auto serialization off both ways, so 1 comes back as 2
            // only if its own methods ran instead of field copying.
            Assert.Equal( 2, RoundTrip( new Custom { A = 1 } ).A );
        }

        [Fact]
        public void ExceptionInSaveOrLoadIsLoggedAndTheRestGoesOn( )
        {
            // Boom throws from both Save and Load, yet B must still exist and C must be 4, not its
            // initializer's 3, so the failure stays inside B.
            Faulty loaded = RoundTrip( new Faulty { C = 4 } );

            Assert.NotNull( loaded.B );
            Assert.Equal( 4, loaded.C );
        }

        [Fact]
        public void BinaryFormatRejectsForeignOrLockedData( )
        {
            MemoryStream stream = new MemoryStream( );
            SaveContext save = new SaveContext( new Memory( stream ) { Password = "secret" } );
            save.Save( 1, "one" );
            save.Flush( );

            stream.Position = 0;
            // Loading without the password must fail in the LoadContext constructor, and so must
            // sixteen bytes that no save produced.
            Assert.Throws< SaveItInvalidDataException>( ( ) => new LoadContext( new Memory( stream ) ) );
            Assert.Throws< SaveItInvalidDataException>( ( ) => new LoadContext( new Memory( new MemoryStream( new byte[ 16 ] ) ) ) );
        }
    }
}
