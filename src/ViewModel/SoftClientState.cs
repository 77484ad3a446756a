/*
 * Three connection states a soft client can report: online, offline and connecting.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel
{
    public enum SoftClientState
    {
        Online,
        Offline,
        Connecting
    };
}
