using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;
using System.Collections;

namespace Belsavel.Core.Protobuf {
    internal static class S8DictionaryExtensions {
        public static void Add<K, V>(this IDictionary<K, V> dictionary, KeyValuePair<K, V> keyValuePair) {
            dictionary.Add(keyValuePair.Key, keyValuePair.Value);
        }

        public static void Update<K, V>(this IDictionary<K, V> dictionary, K key, V value) {
            if (dictionary.ContainsKey(key)) {
                dictionary.Remove(key);
            }
            dictionary.Add(key, value);
        }

        public static void Update<K, V>(this IDictionary<K, V> dictionary, KeyValuePair<K, V> keyValuePair) {
            dictionary.Update(keyValuePair.Key, keyValuePair.Value);
        }

        public static void CopyTo<K, V>(this IDictionary<K, V> dictionary, out K[] keys, out V[] values) {
            keys = new K[dictionary.Count];
            values = new V[dictionary.Count];
            dictionary.Keys.CopyTo(keys, 0);
            dictionary.Values.CopyTo(values, 0);
        }

        public static void CopyFrom<K, V>(this IDictionary<K, V> dictionary, K[] keys, V[] values) {
            if (keys == null || values == null) {
                return;
            }

            var len = Math.Min(keys.Length, values.Length);
            for (int i = 0; i < len; i++) {
                dictionary.Update(keys[i], values[i]);
            }
        }

        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dict, K key) {
            V value;
            dict.TryGetValue(key, out value);
            return value;
        }

        public static bool IsEmpty<K, V>(this IDictionary<K, V> dict) {
            return dict.Count == 0;
        }
    }

    /// <summary>
    /// Use this class to serialize objects with the a Dictionary member in it
    /// </summary>
    /// <typeparam name="K">Dictionary key type</typeparam>
    /// <typeparam name="V">Dictionary value type</typeparam>
    public abstract class ProtobufDictionary<K, V> : ProtobufMessage, ISerializationCallbackReceiver {
        [UnityEngine.SerializeField] public K[] keys;
        [UnityEngine.SerializeField] public V[] values;

        /// <summary>
        /// A dictionary of this class type to serialize.
        /// </summary>
        /// <remarks>
        /// Unity does not have support serializing Generic Dictionaries.
        /// </remarks>
        [SerializeField]
        public Dictionary<K, V> data = new Dictionary<K, V>();

        /// <summary>
        /// Helper function to add the this dictionary class to a type model
        /// </summary>
        /// <param name="model">A TypeModel for a Protbuf serializer.</param>
        /// <param name="isDynamic">If true, the definition of this class is hydrated from the objects being serialized in the dictionary.</param>
        protected static void AddToModel( RuntimeTypeModel model, Type type, bool isDynamic ) {
            MetaType dictionaryMetaType = model.Add( type, true );
            dictionaryMetaType.SetCallbacks( "BeforeProtbufSerialize", string.Empty, string.Empty, "AfterProtobufDeserialize" );
            ValueMember keysMember = dictionaryMetaType.AddField( 1, "keys", typeof(K[]), typeof(K[]) );
            ValueMember valuesMember = dictionaryMetaType.AddField( 2, "values", typeof(V[]), typeof(V[]) );
            keysMember.OverwriteList = true;
            valuesMember.OverwriteList = true;

            valuesMember.DynamicType = isDynamic;
        }

        public void OnBeforeSerialize() {
#if UNITY_EDITOR
            ///This serializes the dictionary in the Unity Editor.
            data.CopyTo( out keys, out values );
#endif //UNITY_EDITOR
        }

        public void OnAfterDeserialize() {
#if UNITY_EDITOR
            ///This deserializes the Unity Editor's serialized dictionary.
            data.Clear();
            data.CopyFrom( keys, values );
#endif
        }

        public void AfterProtobufDeserialize() {
            ///This deserializes the Protobuf serialized class.
            data.Clear();
            data.CopyFrom( keys, values );
        }

        public void BeforeProtbufSerialize() {
            ///This serializes the dictionary for use in Protobuf serialization
            data.CopyTo( out keys, out values );
        }

        /// <summary>
        /// Do not use this function unless you know what you're doing.
        /// This function is used to overwrite default values
        /// </summary>
        /// <param name="patchMessage"></param>
        override protected void Patch( ProtobufMessage patchMessage ) {
            var other = patchMessage as ProtobufDictionary<K, V>;
			foreach (var pair in other.data) {
				data.Update(pair);
			}
        }

    }

}
