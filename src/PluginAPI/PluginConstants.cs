/*
 * Compile-time identity strings for the plug-in: ID, name, key, description and version. Being
 * const, their values are copied into any assembly that uses them.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.PluginAPI
{
    public class PluginConstants
    {
        public const string PluginID = "4A87A3D6-AA42-4E43-A3AC-EFD428933D2D";
        public const string PluginName = "Stentofon Manager";
        public const string PluginKey = "<PLUGIN_KEY>";
        public const string PluginDescription = "Plug-in works by linking cameras and intercom stations for a highly effective audio and video solution.";
        public const string PluginVersion = "3.10.1.0";
    }
}
