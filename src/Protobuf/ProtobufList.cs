using System;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Belsavel.Core.Protobuf {
    /// <summary>
    /// Use this base class to define serializable lists.
    /// *Important* Implementing classes should specify the type of list T in the class declaration:
    /// 
    /// Example
    /// public class IntProtobufList : ProtobufList<int>
    /// </summary>
    /// <typeparam name="T">Type of the list.</typeparam>
    public abstract class ProtobufList<T> : ProtobufMessage {
        public T[] values;

        /// <summary>
        /// Values are protobuf field 1. OverwriteList makes a merge replace the array instead of
        /// appending to the one already present.
        /// </summary>
        protected static void AddToModel( RuntimeTypeModel model, Type type, bool isDynamic ) {
            MetaType metaType = model.Add( type, true );
            ValueMember field = metaType.AddField( 1, "values", typeof(T[]), typeof(T[]) );
            field.OverwriteList = true;
            field.DynamicType = isDynamic;
        }
    }
}
