namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Messages
{
    /// <summary>
    /// Sent by AlphaComModel.Close once the AlphaCom client is torn down; the plug-in shuts down
    /// when it receives it.
    /// </summary>
    public class ExitPluginMessage
    {
    }
}
