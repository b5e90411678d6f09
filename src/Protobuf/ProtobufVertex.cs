using System;
using ProtoBuf.Meta;

namespace Belsavel.Core.Protobuf {

    /// <summary>
    /// Support for Unity values is temporarily deprecated.
    /// Use this class as a substitute for float3 and int3 to serialize a vertex.
    /// </summary>
    /// <typeparam name="T">Vector component type</typeparam>
    public abstract class ProtobufVertex<T> : ProtobufMessage {
        public T x;
        public T y;
        public T z;

        /// <summary>
        /// The components are protobuf fields 1, 2 and 3 in x, y, z order. Renumbering them changes
        /// the wire format.
        /// </summary>
        protected static void AddToModel( RuntimeTypeModel model, Type type, bool isDynamic ) {
            MetaType metaType = model.Add( type, true );
            metaType.AddField( 1, "x" );
            metaType.AddField( 2, "y" );
            metaType.AddField( 3, "z" );
        }
    }
}
