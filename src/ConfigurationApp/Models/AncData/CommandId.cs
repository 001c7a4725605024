/*
 * Byte-sized command identifiers; each Command subclass returns one of these from its Id property.
 */
namespace ConfigurationApp.Models.AncData
{
    public enum CommandId : byte
    {
        MagicWord = 0x01,
        Version = 0x02,
        ProductName = 0x03,
        SerialNumber = 0x04,
        DeviceId = 0x10,
        DeviceName = 0x11,
    }
}
