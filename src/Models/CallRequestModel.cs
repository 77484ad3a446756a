/*
 * Record of one call request: an integer id and the two stations' identifiers as text.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    public class CallRequestModel
    {
        public int UniqueCallRequestId { get; set; }

        public string SendingStation { get; set; }

        public string ReceivingStation { get; set; }
    }
}
