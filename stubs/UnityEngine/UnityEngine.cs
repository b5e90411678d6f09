// Stand-in for the Unity engine, which is not rebuilt here. It holds only the members that the
// library calls, so the library builds and runs outside Unity.
using System;

namespace UnityEngine {
    /// <summary>
    /// Writes each warning as one line to standard error.
    /// </summary>
    public static class Debug {
        public static void LogWarning( object message ) {
            Console.Error.WriteLine( message );
        }

        public static void LogWarningFormat( string format, params object[] args ) {
            Console.Error.WriteLine( string.Format( format, args ) );
        }
    }

    /// <summary>
    /// Called by the engine around its own serialization of an object.
    /// </summary>
    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    /// <summary>
    /// Marks a field for the engine's serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute {
    }
}
