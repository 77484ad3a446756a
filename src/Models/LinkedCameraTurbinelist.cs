/*
 * String-only record linking a station, a camera and a PTZ preset.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    public class LinkedCameraTurbinelist
    {
        public string TurbineStation { get; set; }

        public string Camera { get; set; }

        public string PTZPreset { get; set; }
    }
}
