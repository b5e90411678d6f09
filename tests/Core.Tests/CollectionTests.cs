/*
 * Checks the collection base classes through small subclasses that register themselves with the
 * default runtime model in static constructors. Both object-typed subclasses pass true as the last
 * AddToModel argument and are expected to read their values back as Item, while the others pass
 * false. Each test serializes, reads back through ProtobufMessage.Deserialize and checks the
 * values. The list and dictionary tests also check how a merge or a patch combines with data
 * already present.
 */
using System;
using Belsavel.Core.Protobuf;
using ProtoBuf;
using ProtoBuf.Meta;
using Xunit;

namespace Belsavel.Core.Tests {
    /// <summary>
    /// Item is a plain contract class, not a ProtobufMessage, and is used as the value inside the
    /// object-typed list and dictionary.
    /// </summary>
    [ProtoContract]
    public class Item {
        [ProtoMember(1)] public string name;
    }

    public class IntList : ProtobufList<int> {
        static IntList() {
            AddToModel( RuntimeTypeModel.Default, typeof(IntList), false );
        }
    }

    /// <summary>
    /// true is passed here and for Things, the two subclasses whose values are typed object, and
    /// their tests expect an Item to come back with its concrete type.
    /// </summary>
    public class ObjectList : ProtobufList<object> {
        static ObjectList() {
            AddToModel( RuntimeTypeModel.Default, typeof(ObjectList), true );
        }
    }

    public class Waypoint : ProtobufVertex<float> {
        static Waypoint() {
            AddToModel( RuntimeTypeModel.Default, typeof(Waypoint), false );
        }
    }

    public class Cell : ProtobufVertex<int> {
        static Cell() {
            AddToModel( RuntimeTypeModel.Default, typeof(Cell), false );
        }
    }

    public class Scores : ProtobufDictionary<string, int> {
        static Scores() {
            AddToModel( RuntimeTypeModel.Default, typeof(Scores), false );
        }
    }

    public class Things : ProtobufDictionary<int, object> {
        static Things() {
            AddToModel( RuntimeTypeModel.Default, typeof(Things), true );
        }
    }

    public class CollectionTests {
        [Fact]
        public void ListRoundTripsAndMergeReplaces() {
            byte[] bytes = new IntList { values = new[] { 1, 2, 3 } }.Serialize();
            Assert.Equal( new[] { 1, 2, 3 }, ProtobufMessage.Deserialize<IntList>( bytes ).values );

            // Merging the three-element bytes into a four-element list leaves exactly the three
            // read values, so a list merge replaces the array rather than appending to it.
            var local = new IntList { values = new[] { 9, 9, 9, 9 } };
            ProtobufMessage.Merge( bytes, local );
            Assert.Equal( new[] { 1, 2, 3 }, local.values );
        }

        [Fact]
        public void DynamicListRoundTrips() {
            byte[] bytes = new ObjectList { values = new object[] { new Item { name = "a" } } }.Serialize();
            var item = Assert.IsType<Item>( ProtobufMessage.Deserialize<ObjectList>( bytes ).values[0] );
            Assert.Equal( "a", item.name );
        }

        [Fact]
        public void VertexFields() {
            byte[] bytes = new Waypoint { x = 1, y = 2, z = 3 }.Serialize();
            // The expected string pins the exact bytes, so any change to the vertex's field
            // numbers or number encoding fails here.
            Assert.Equal( "0D-00-00-80-3F-15-00-00-00-40-1D-00-00-40-40", BitConverter.ToString( bytes ) );
            Waypoint read = ProtobufMessage.Deserialize<Waypoint>( bytes );
            Assert.Equal( new[] { 1f, 2f, 3f }, new[] { read.x, read.y, read.z } );

            // z is never set on the Cell, and it reads back as 0.
            Cell cell = ProtobufMessage.Deserialize<Cell>( new Cell { x = -4, y = 5 }.Serialize() );
            Assert.Equal( new[] { -4, 5, 0 }, new[] { cell.x, cell.y, cell.z } );
        }

        [Fact]
        public void DictionaryRoundTripsAndPatches() {
            var scores = new Scores();
            scores.data["a"] = 1;
            scores.data["b"] = 2;
            Scores read = ProtobufMessage.Deserialize<Scores>( scores.Serialize() );
            Assert.Equal( 2, read.data["b"] );

            // The patch overlaps on b and adds c. After TryPatch, a keeps 1, b takes 5 and c is
            // added, so a dictionary patch applies key by key instead of replacing the whole
            // dictionary.
            var patch = new Scores();
            patch.data["b"] = 5;
            patch.data["c"] = 6;
            read.TryPatch( patch );
            Assert.Equal( 1, read.data["a"] );
            Assert.Equal( 5, read.data["b"] );
            Assert.Equal( 6, read.data["c"] );
        }

        [Fact]
        public void DynamicDictionaryRoundTrips() {
            var things = new Things();
            things.data[1] = new Item { name = "a" };
            // The value under key 1 is stored as object, and the check requires it to come back as
            // an Item, not as some other object.
            Things read = ProtobufMessage.Deserialize<Things>( things.Serialize() );
            Assert.Equal( "a", Assert.IsType<Item>( read.data[1] ).name );
        }
    }
}
