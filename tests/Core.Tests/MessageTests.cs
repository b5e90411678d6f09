/*
 * Checks ProtobufMessage on contract classes: byte round trips, reads into an instance from bytes
 * and from a stream, file reads, merging, schema text, patching, field access by index and
 * swapping the runtime type model. Sample covers a string, an int with a declared default, arrays,
 * a nested message and a property. Other is a second type for the cross-type patch. Solo has no
 * contract attributes and serializes only under a model that lists it. Parallel runs are off for
 * the assembly because SetRuntimeTypeModel is a static call that replaces the model other tests
 * serialize with.
 */
using System;
using System.ComponentModel;
using System.IO;
using Belsavel.Core.Protobuf;
using ProtoBuf;
using ProtoBuf.Meta;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belsavel.Core.Tests {
    [ProtoContract]
    public class Inner : ProtobufMessage {
        [ProtoMember(1)] public string label;
        [ProtoMember(2)] public int rank;
    }

    [ProtoContract]
    public class Sample : ProtobufMessage {
        [ProtoMember(1)] public string name;
        /// <summary>
        /// count starts at 7 and DefaultValue marks 7 as its default, so a count of 7 is left out
        /// when writing and is treated as absent by TryPatch.
        /// </summary>
        [ProtoMember(2), DefaultValue(7)] public int count = 7;
        [ProtoMember(3)] public int[] scores;
        [ProtoMember(4)] public Inner inner;
        [ProtoMember(5)] public string[] tags;
        /// <summary>
        /// Level is a property rather than a field, and FieldsByReflection expects it at index 5.
        /// </summary>
        [ProtoMember(6)] public int Level { get; set; }
    }

    [ProtoContract]
    public class Other : ProtobufMessage {
        [ProtoMember(1)] public string name;
    }

    /// <summary>
    /// Solo has no ProtoContract or ProtoMember attributes, so GetMetaType finds nothing for it in
    /// the default model, and SetRuntimeTypeModel adds it by hand.
    /// </summary>
    public class Solo : ProtobufMessage {
        public int value;
    }

    public class MessageTests {
        private static Sample NewSample() {
            return new Sample { name = "a", count = 3, scores = new[] { 1, 2 }, inner = new Inner { label = "in", rank = 4 } };
        }

        [Fact]
        public void RoundTrip() {
            byte[] bytes = NewSample().Serialize();

            Sample read = ProtobufMessage.Deserialize<Sample>( bytes );
            Assert.Equal( "a", read.name );
            Assert.Equal( 3, read.count );
            Assert.Equal( new[] { 1, 2 }, read.scores );
            Assert.Equal( "in", read.inner.label );

            var instance = new Sample();
            instance.Deserialize( bytes );
            Assert.Equal( 4, instance.inner.rank );

            // Write leaves the position at the end of the data, yet the test still expects the
            // scores back, so the stream overload has to read from the start rather than from the
            // current position.
            var stream = new MemoryStream();
            stream.Write( bytes, 0, bytes.Length );
            var fromStream = new Sample();
            fromStream.Deserialize( stream );
            Assert.Equal( new[] { 1, 2 }, fromStream.scores );

            // The serialization key is the type's full name, namespace included.
            Assert.Equal( "Belsavel.Core.Tests.Sample", read.GetSerializationKey() );
        }

        [Fact]
        public void DeserializeFromFile() {
            string path = Path.GetTempFileName();
            File.WriteAllBytes( path, NewSample().Serialize() );
            Assert.Equal( "in", ProtobufMessage.DeserializeFromFile<Sample>( path ).inner.label );
            File.Delete( path );
            // After deletion the file is missing, and the read returns null instead of throwing.
            Assert.Null( ProtobufMessage.DeserializeFromFile<Sample>( path ) );
        }

        [Fact]
        public void MergeKeepsAbsentFields() {
            byte[] bytes = new Sample { name = "b" }.Serialize();
            Sample local = NewSample();
            // Merge returns the instance it was given. Only name is in the bytes, because count 7
            // equals its DefaultValue and is not written, so the local count of 3 and inner
            // survive.
            Assert.Same( local, ProtobufMessage.Merge( bytes, local ) );
            Assert.Equal( "b", local.name );
            Assert.Equal( 3, local.count );
            Assert.Equal( "in", local.inner.label );
        }

        [Fact]
        public void Schema() {
            string schema = ProtobufMessage.GetSchema<Sample>();
            Assert.Contains( "message Sample", schema );
            Assert.Contains( "scores", schema );
            Assert.Contains( "message Inner", schema );
        }

        [Fact]
        public void TryPatch() {
            Sample local = NewSample();
            local.tags = new[] { "x", "y", "z" };
            // Each patch field tests one rule. A null name and count at its default of 7 are
            // skipped, and scores of a different length leave the local array alone. inner is
            // patched field by field, so rank 4 survives. In tags, null elements keep the local
            // values while q replaces y.
            var patch = new Sample { name = null, count = 7, scores = new[] { 5 }, inner = new Inner { label = "p" }, tags = new[] { null, "q", null } };
            local.TryPatch( patch );
            Assert.Equal( "a", local.name );
            Assert.Equal( 3, local.count );
            Assert.Equal( new[] { 1, 2 }, local.scores );
            Assert.Equal( "p", local.inner.label );
            Assert.Equal( 4, local.inner.rank );
            Assert.Equal( new[] { "x", "q", "z" }, local.tags );

            // A count other than the default does apply, so 3 becomes 9.
            local.TryPatch( new Sample { count = 9 } );
            Assert.Equal( 9, local.count );

            // A patch of another type and a null patch both leave local unchanged, as the name
            // check after them shows.
            local.TryPatch( new Other { name = "o" } );
            local.TryPatch( null );
            Assert.Equal( "a", local.name );
        }

        [Fact]
        public void FieldsByReflection() {
            Sample sample = NewSample();
            // The count is six: five fields and the Level property. Index 0 is name and index 5 is
            // Level, which matches both the declaration order and the tag order.
            Assert.Equal( 6, sample.GetFieldCount() );

            var field = sample.GetFieldInfo( 0 );
            Assert.Equal( "name", field.GetFieldName() );
            Assert.Equal( typeof(string), field.GetFieldType() );
            field.SetValue( sample, "c" );
            Assert.Equal( "c", field.GetValue( sample ) );

            var property = sample.GetFieldInfo( 5 );
            Assert.Equal( "Level", property.GetFieldName() );
            // Setting through the returned info goes through the property's setter, so
            // sample.Level reads back the new 8.
            property.SetValue( sample, 8 );
            Assert.Equal( 8, sample.Level );
            Assert.Equal( 8, property.GetValue( sample ) );

            Assert.Null( typeof(Solo).GetMetaType() );
        }

        [Fact]
        public void SetRuntimeTypeModel() {
            // A fresh model maps Solo's value field to tag 1. The finally block restores the
            // default model so that later tests, which run one at a time, see the usual types.
            RuntimeTypeModel model = TypeModel.Create();
            model.Add( typeof(Solo), false ).Add( 1, "value" );
            ProtobufMessage.SetRuntimeTypeModel( model );
            try {
                byte[] bytes = new Solo { value = 5 }.Serialize();
                Assert.Equal( 5, ProtobufMessage.Deserialize<Solo>( bytes ).value );
            } finally {
                ProtobufMessage.SetRuntimeTypeModel( RuntimeTypeModel.Default );
            }
        }
    }
}
