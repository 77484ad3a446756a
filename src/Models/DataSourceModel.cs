/*
 * Wraps a DataSource; ToString yields its Name, or null when none is set.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models
{
    public class DataSourceModel
    {
        public VxSdkNet.DataSource DataSource { get; set; }
        
        public override string ToString()
        {
            return DataSource?.Name;
        }
    }
}
