/*
 * Contract for sending and receiving byte arrays, each reporting success.
 */
namespace CalbeRel.LocatorCommunications
{
    public interface ICommsChannel
    {
        bool writeToChannel(byte[] data);

        bool readFromChannel(out byte[] data);
    }
}
