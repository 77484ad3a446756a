/*
 * Serialization facade over the AlphacomConfigurationDataObject singleton: both properties read
 * and write Instance directly. Deserializing into a new object therefore updates the shared
 * address and port, and the object itself stores nothing.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    public class AlphacomConfigurationMetadata
    {
        [JsonInclude("IpAddress")]
        public string IpAddress
        {
            get
            {
                return AlphacomConfigurationDataObject.Instance.IpAddress;
            }
            set
            {
                AlphacomConfigurationDataObject.Instance.IpAddress = value;
            }
        }

        [JsonInclude("PortNumber")]
        public int PortNumber
        {
            get
            {
                return AlphacomConfigurationDataObject.Instance.PortNumber;

            }
            set
            {
                AlphacomConfigurationDataObject.Instance.PortNumber = value;
            }
        }
    }
}
