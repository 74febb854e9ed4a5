/*
 * Lets a type write itself to and read itself from serialization streams.
 */
namespace fenvivik_common.Helpers
{
    public interface bSerializable
    {
        void ReadFromStream(SerializationReader sr);
        void WriteToStream(SerializationWriter sw);
    }
}
