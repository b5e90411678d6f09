using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ProtoBuf.Meta;
using ProtoBuf;
using Belsavel.Core.Protobuf.Meta;
using UnityEngine;

namespace Belsavel.Core.Protobuf {
    /// <summary>
    /// Extension method class to get the underlying MetaType for a class. 
    /// Why? All Protobuf implementing classes are serializable using the same Runtime model,
    /// however the underlying type for each class might be different, however, there is an issue when
    /// trying to get the MetaType for an implemented class.
    /// 
    /// We can't call Protobuf.ProtobufMessage.Model.GetMetaType(Type) 
    /// because this method determines if the calling model contains the specified Type.
    /// 
    /// An implementing class' MetaType information is added to the RuntimeTypeModel statically upon using an implementing class in code.
    /// </summary>
    public static class ExtensionMethods {
        /// <summary>
        /// Looks only in RuntimeTypeModel.Default, not in Model, so a model passed to
        /// SetRuntimeTypeModel is not consulted here. Returns null for types not yet added to the
        /// default model.
        /// </summary>
        public static MetaType GetMetaType(this Type myType) {
            RuntimeTypeModel model = RuntimeTypeModel.Default; //Type MUST be added to this model.
            if (!model.IsDefined( myType )) {
                return null;
            }
            return model[myType];
        }
    }

    /// <summary>
    /// Base class for all objects that should be serializable using Protobuf.net
    /// Base classes should call one of the AddToModel variants at startup to ensure Protobuf can serialize/deserialize.
    /// </summary>
    public abstract class ProtobufMessage : ISerializableByteArray {
        //Implementing classes share a RuntimeTypeModel instance that handles serialization/deserialization, which is set 
        private static TypeModel _model = RuntimeTypeModel.Default;
        ///When the type is accessed for the first time.

        public static TypeModel Model {
            get { return _model; }
        }

        /// <summary>
        /// The model is static, so this switches serialization for every subclass at once.
        /// </summary>
        public static void SetRuntimeTypeModel(TypeModel model) {
            _model = model;
        }

        private MetaType _metaType; ///Has to be retrieved from ProtobuMessage.Model. This is the meta-information Protobuf requires to serialize a class

        /// <summary>
        /// Get the MetaType associated with the class. This type stores meta information that is used to serialize.
        /// Protobuf can handle Properties without a backing variable.
        /// </summary>
        public MetaType MetaType { //This needs to be read-only.
            get {
                // Cached per instance after the first lookup. A null result is not cached, so the
                // lookup repeats until the type is added.
                if (_metaType == null) {
                    _metaType = GetType().GetMetaType();
                }
                return _metaType;
            }
        }

        /// <summary>
        /// Deserializes to Type T.
        /// 
        /// Example:
        /// 
        /// object objectOfTypeT = Deserialized&lt;T&gt;(yourMessage);
        /// 
        /// Do NOT use to do a Merge!!! See Merge.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="message"></param>
        /// <returns></returns>
        public static T Deserialize<T>( byte[] message ) {
            T obj;
            // A null instance makes protobuf-net build a fresh T. Use Merge to keep an existing
            // object's values.
            using (var stream = new MemoryStream( message )) { //Using statement closes the stream for us
                obj = (T)Model.Deserialize( stream, null, typeof(T) );
            }
            return obj;
        }

        public static T DeserializeFromFile<T>(string fileName) {
            // A missing file yields default(T), which is null for reference types, instead of
            // throwing.
            if (!File.Exists(fileName)) {
                return default(T);
            }

            T obj;
            using (FileStream stream = File.OpenRead(fileName)) {
                obj = (T)Model.Deserialize(stream, null, typeof(T));
            }
            return obj;
        }

        /// <summary>
        /// Merges an serialized message into an existing instance of an object deserialized from Protobuf
        /// 
        /// Example:
        /// 
        /// object objectOfTypeT = new object( );
        /// object mergedObject = Merge( yourMessage, objectOfTypeT );
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="message"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static T Merge<T>( byte[] message, T instance ) {

            T obj;
            using (var stream = new MemoryStream( message )) { //Using statement closes the stream for us
                // Fields absent from the message keep their current values in instance. Lists are
                // appended to unless OverwriteList is set on the member.
                obj = (T)Model.Deserialize( stream, instance, typeof(T) );
            }
            return obj;
        }

        public static string GetSchema<T>() {
            return Model.GetSchema(typeof(T));
        }

        /// <summary>
        /// Serializes this object to a byte array.
        /// </summary>
        /// <returns></returns>
        public virtual byte[] Serialize() {
            byte[] bytes;
            using (var stream = new MemoryStream()) { //Using statement closes the stream for us
                Model.Serialize( stream, this, null );
                bytes = stream.ToArray();
            }
            return bytes;
        }

        /// <summary>
        /// Deserializes a byte array into the current object instance.
        /// </summary>
        /// <param name="message"></param>
        public virtual void Deserialize( byte[] message ) {
            using (Stream stream = new MemoryStream( message )) {
                Model.Deserialize( stream, this, GetType() );
            }

        }

        public virtual void Deserialize( System.IO.MemoryStream stream) {
            // Rewinds first, so a stream that was just written or partly read is still read from
            // its start.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            Model.Deserialize(stream, this, GetType() );
        }

        /// <summary>
        /// Returns an identifier that is the serialization key for a class. This should be unique.
        /// </summary>
        /// <returns></returns>
        public string GetSerializationKey() {
            // Uses the full type name, so classes with the same short name in different namespaces
            // get different keys.
            return GetType().FullName;
        }

        public void TryPatch( ProtobufMessage patchMessage ) {
            if (patchMessage == null) {
                return;
            }

            // Requires an exact type match; a base-class or subclass instance is rejected with a
            // warning.
            if (patchMessage.GetType() != GetType()) {
                Debug.LogWarning( string.Format("Invalid Patch Type: {0}.", patchMessage.GetType().FullName) );
                return;
            }
            Patch( patchMessage );
        }

        /// <summary>
        /// A patch value that is null or equal to the member's declared default counts as "not set"
        /// and never overwrites local data. Example: a patch field holding 0 with default 0 leaves
        /// the local value unchanged.
        /// </summary>
        virtual protected void Patch( ProtobufMessage patchMessage ) {
            var metaFields = this.MetaType.GetFields();
            for (int i = 0; i < metaFields.Length; i++) {
                object localValue = this.GetValueForField( i );
                object patchValue = patchMessage.GetValueForField( i );
                if (patchValue == null || patchValue.Equals(metaFields[i].DefaultValue)) {
                    continue;
                }
                
                // A null local value takes the patch value whole, a nested message is patched
                // recursively, and anything else goes through GetPatchValueForField.
                if (localValue == null) {
                    this.SetValueForField(i, patchValue );
                } else if (patchValue.GetType().IsSubclassOf(typeof(ProtobufMessage))) { //trying to patch a sub class
                    (localValue as ProtobufMessage).Patch( (ProtobufMessage)patchValue );
                } else {
                    var mergedValue = GetPatchValueForField( localValue, patchValue, metaFields[i] );
                    this.SetValueForField( i, mergedValue );
                }
            }
        }

        protected object GetPatchValueForField( object localValue, object patchValue, ValueMember protoField ) {
            // Members that are not lists are replaced outright.
            if (!(typeof( IList ).IsAssignableFrom( protoField.MemberType ))) {
                return patchValue;
            }
            var patchList = (IList)patchValue;
            var localList = (IList)localValue;
            // Lists are patched element by element, so the lengths must match. Otherwise the local
            // list is returned unchanged.
            if (patchList.Count != localList.Count) {
                Debug.LogWarningFormat("Invalid patched collection for field {0}", protoField.Name);
                return localValue;
            }
            for (int i = 0; i < patchList.Count; ++i) {
                object patchedValue = patchList[i];
                // Null entries in the patch keep the local element. Example: local [a, b, c]
                // patched with [null, x, null] gives [a, x, c].
                if (patchedValue == null || patchedValue.Equals(null)) {
                    continue;
                }
                localList[i] = patchedValue;
            }
            return localList;
        }

        #region Reflection Stuff

        public int GetFieldCount() {
            return this.MetaType.GetFields().Length;
        }

        public MetaFieldInfo GetFieldInfo( int index ) {
            var metaFields = this.MetaType.GetFields();
            return new MetaFieldInfo( metaFields[index] );
        }

        /// <summary>
        /// Each call builds a new MetaFieldInfo and repeats the reflection lookup. The index
        /// follows the order of MetaType.GetFields().
        /// </summary>
        private object GetValueForField( int index ) {
            var metaFields = this.MetaType.GetFields();
            MetaFieldInfo fieldInfo = new MetaFieldInfo( metaFields[index] );
            return fieldInfo.GetValue( this );
        }

        private void SetValueForField( int index, object value ) {
            var metaFields = this.MetaType.GetFields();
            MetaFieldInfo fieldInfo = new MetaFieldInfo( metaFields[index] );
            fieldInfo.SetValue( this, value );
        }

        #endregion
    }
}
