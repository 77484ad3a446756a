/*
 * Serialization facade for the saved camera-to-station links. The list property reads and writes
 * LinkedCameraTurbineDataObject.Instance, so deserializing into it replaces the shared list.
 */
using System.Collections.Generic;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    public class LinkedCameraTurbineMetadata
    {
        [JsonInclude("CameraTurbinelist")]
        public List<LinkedCameraTurbinelist> CameraTurbinelist
        {
            get
            {
                return LinkedCameraTurbineDataObject.Instance.CameraTurbinelist;
            }
            set
            {
                LinkedCameraTurbineDataObject.Instance.CameraTurbinelist = value;
            }
        }
    }
}
