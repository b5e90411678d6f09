/*
 * Walks one Player through the protobuf helpers. It serializes the Player to bytes, reads those
 * bytes back from memory and from a temporary file, prints the schema, merges bytes into another
 * instance and patches the Player in place. Player and Team are ProtoContract messages. IntList,
 * Waypoint and Inventory subclass the list, vertex and dictionary bases and add themselves to the
 * default runtime model in their static constructors. Main then round-trips one of each and prints
 * the results.
 */
using System;
using System.IO;
using Belsavel.Core.Protobuf;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Belsavel.Core.Example {
    /// <summary>
    /// A caller's part: subclasses of each base class, registered as their comments say.
    /// </summary>
    [ProtoContract]
    public class Player : ProtobufMessage {
        /// <summary>
        /// The ProtoMember numbers, not the field names, identify each value in the bytes, so
        /// renumbering a member makes bytes written earlier read into the wrong field.
        /// </summary>
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public int level;
        [ProtoMember(3)] public int[] scores;
    }

    [ProtoContract]
    public class Team : ProtobufMessage {
        [ProtoMember(1)] public string name;
    }

    public class IntList : ProtobufList<int> {
        /// <summary>
        /// A static constructor runs before the first instance is created, so the registration is
        /// in place by the time Serialize is called on a new IntList.
        /// </summary>
        static IntList() {
            AddToModel( RuntimeTypeModel.Default, typeof(IntList), false );
        }
    }

    public class Waypoint : ProtobufVertex<float> {
        static Waypoint() {
            AddToModel( RuntimeTypeModel.Default, typeof(Waypoint), false );
        }
    }

    public class Inventory : ProtobufDictionary<string, int> {
        static Inventory() {
            AddToModel( RuntimeTypeModel.Default, typeof(Inventory), false );
        }
    }

    public static class Program {
        public static void Main() {
            var player = new Player { name = "Ada", level = 3, scores = new[] { 10, 20 } };
            byte[] bytes = player.Serialize();
            Console.WriteLine( "Player bytes: " + BitConverter.ToString( bytes ) );
            Print( "Read back", ProtobufMessage.Deserialize<Player>( bytes ) );

            // The file is deleted right after the read, so the temporary directory is left as it
            // was.
            string path = Path.Combine( Path.GetTempPath(), "player.bin" );
            File.WriteAllBytes( path, bytes );
            Print( "Read from file", ProtobufMessage.DeserializeFromFile<Player>( path ) );
            File.Delete( path );

            Console.WriteLine( "Schema:" );
            Console.WriteLine( ProtobufMessage.GetSchema<Player>() );

            // MergeKeepsAbsentFields expects fields missing from the bytes to keep their local
            // values. Here the bytes carry only level 4, so the printed result should be Bob at
            // level 4.
            var merged = ProtobufMessage.Merge( new Player { level = 4 }.Serialize(), new Player { name = "Bob", level = 1 } );
            Print( "Merged", merged );

            // The TryPatch test expects default-valued fields of the patch to be skipped and an
            // array of the same length to be patched element by element, so level becomes 5 and
            // scores become 15, 30.
            player.TryPatch( new Player { level = 5, scores = new[] { 15, 30 } } );
            Print( "Patched", player );
            // The TryPatch test expects a patch of another type to change nothing, so the next
            // print repeats the patched values.
            player.TryPatch( new Team { name = "Red" } );
            Print( "After a patch of another type", player );

            byte[] listBytes = new IntList { values = new[] { 1, 2, 3 } }.Serialize();
            Console.WriteLine( "List: " + string.Join( ", ", ProtobufMessage.Deserialize<IntList>( listBytes ).values ) );

            Waypoint waypoint = ProtobufMessage.Deserialize<Waypoint>( new Waypoint { x = 1, y = 2, z = 3 }.Serialize() );
            Console.WriteLine( "Vertex: ({0}, {1}, {2})", waypoint.x, waypoint.y, waypoint.z );

            var inventory = new Inventory();
            inventory.data["arrows"] = 12;
            inventory.data["potions"] = 2;
            Inventory readInventory = ProtobufMessage.Deserialize<Inventory>( inventory.Serialize() );
            foreach (var pair in readInventory.data) {
                Console.WriteLine( "Dictionary: {0} = {1}", pair.Key, pair.Value );
            }
        }

        private static void Print( string title, Player player ) {
            // scores is null for a Player built without it, so an empty array is joined instead
            // and the brackets print empty.
            Console.WriteLine( "{0}: {1}, level {2}, scores [{3}]", title, player.name, player.level, string.Join( ", ", player.scores ?? new int[0] ) );
        }
    }
}
