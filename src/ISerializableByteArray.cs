namespace Belsavel.Core {
    /*!
	 *  @interface ISerializableByteArray
	 *  @discussion This interface is used for all classes that define network messages.
	 *  @brief This interface provides serialization and deserialization capabilities to classes.
	 */
    public interface ISerializableByteArray {
        /// <summary>
        /// GetSerializationKey identifies which message type the bytes belong to.
        /// </summary>
        byte[] Serialize();

        void Deserialize( byte[] message );

        string GetSerializationKey();
    }
}
