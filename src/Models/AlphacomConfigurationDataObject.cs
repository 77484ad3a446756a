/*
 * Holds an IP address and port number in one shared object, reached through Instance, which
 * creates it on the first read and returns that same object afterward.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
   public class AlphacomConfigurationDataObject
    {
        private static AlphacomConfigurationDataObject instance;
        public static AlphacomConfigurationDataObject Instance { get
            {
                if (instance == null)
                {
                    instance = new AlphacomConfigurationDataObject();
                }
                return instance;
            }
        }
        public string IpAddress { get; set; }
        /// <summary>
        /// Stays zero until a caller sets it.
        /// </summary>
        public int PortNumber { get; set; }
    }
}
