/*
 * Runs VxSdkCommunicator against a data-object folder under the temp path. It checks login, the
 * camera list, bookmarks, and the save, reload and delete of the AlphaCom credentials and the
 * camera-station links. Each test instance points VxSystem.DataObjectFolder at a new folder before
 * logging in, so saved objects from one test are not seen by another, and Dispose removes that
 * folder. Data objects are stored as JavaScriptSerializer text of the two singleton Instance
 * objects.
 */
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using VxSdkNet;
using Xunit;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Tests
{
    /// <summary>
    /// Login, cameras and the data objects that keep the AlphaCom credentials and the
    /// camera-station links, written and read back the way LinkViewModel and PluginState do.
    /// </summary>
    public class VxSdkCommunicatorTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance; the "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public VxSdkCommunicatorTests()
        {
            // The folder is set before InitializeVxSDK, which logs in with a token and an empty
            // user name and password.
            VxSystem.DataObjectFolder = _folder;
            VxSdkCommunicator.VxInstance.InitializeVxSDK("127.0.0.1", 443, "token", string.Empty, string.Empty).Wait();
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void InitializeListsTheSystemsCamerasAndFailsWithoutCredentials()
        {
            Assert.Contains(VxSdkCommunicator.CurrentSystem.DataSources, x => x.Id == "cam-1" && x.IsPTZ && x.Type == DataSource.Types.Video);

            // A second login with no token and a user name but an empty password is expected to
            // fail. This clears CurrentSystem and leaves no credentials object readable, which
            // GetDataObjects reports as an empty string.
            VxSdkCommunicator.VxInstance.InitializeVxSDK("127.0.0.1", 443, string.Empty, "admin", string.Empty).Wait();

            Assert.Null(VxSdkCommunicator.CurrentSystem);
            Assert.Equal(string.Empty, VxSdkCommunicator.VxInstance.GetDataObjects("StentofonAlphacomCredentials"));
        }

        [Fact]
        public void BookmarkIsTakenForACameraOfTheSystemOnly()
        {
            Assert.True(VxSdkCommunicator.VxInstance.AddBookmark(new NewBookmark { DataSourceId = "cam-2", Time = DateTime.UtcNow, Description = "Stentofon-Outgoing call" }));
            // cam-9 is not among the system's data sources, so AddBookmark returns false for it.
            Assert.False(VxSdkCommunicator.VxInstance.AddBookmark(new NewBookmark { DataSourceId = "cam-9", Time = DateTime.UtcNow, Description = "Stentofon-Outgoing call" }));
        }

        [Fact]
        public void CredentialsAndLinksSurviveARestartAndDeleteEmptiesThem()
        {
            AlphacomConfigurationDataObject.Instance.IpAddress = "127.0.0.1";
            AlphacomConfigurationDataObject.Instance.PortNumber = 61113;
            LinkedCameraTurbineDataObject.Instance.CameraTurbinelist = new List<LinkedCameraTurbinelist> { new LinkedCameraTurbinelist { TurbineStation = "201", Camera = "cam-1", PTZPreset = "PRESET2" } };
            var js = new JavaScriptSerializer();
            Assert.True(VxSdkCommunicator.VxInstance.AddDataObject("StentofonAlphacomCredentials", false, js.Serialize(AlphacomConfigurationDataObject.Instance)));
            Assert.True(VxSdkCommunicator.VxInstance.AddDataObject("StentofonCameraTurbineList", false, js.Serialize(LinkedCameraTurbineDataObject.Instance)));
            // The singletons are cleared after saving, so the values checked below can only come
            // from the reload.
            AlphacomConfigurationDataObject.Instance.IpAddress = null;
            AlphacomConfigurationDataObject.Instance.PortNumber = 0;
            LinkedCameraTurbineDataObject.Instance.CameraTurbinelist = new List<LinkedCameraTurbinelist>();

            // Logging in again and reading the objects back mirrors a restart. The Deserialize
            // results are discarded because the test expects deserialization to refill the
            // singleton Instance values, which the assertions then read.
            VxSdkCommunicator.VxInstance.InitializeVxSDK("127.0.0.1", 443, "token", string.Empty, string.Empty).Wait();
            js.Deserialize<AlphacomConfigurationMetadata>(VxSdkCommunicator.VxInstance.GetDataObjects("StentofonAlphacomCredentials"));
            js.Deserialize<LinkedCameraTurbineMetadata>(VxSdkCommunicator.VxInstance.GetDataObjects("StentofonCameraTurbineList"));

            Assert.Equal("127.0.0.1", AlphacomConfigurationDataObject.Instance.IpAddress);
            Assert.Equal(61113, AlphacomConfigurationDataObject.Instance.PortNumber);
            var link = LinkedCameraTurbineDataObject.Instance.CameraTurbinelist.Single();
            Assert.Equal(new[] { "201", "cam-1", "PRESET2" }, new[] { link.TurbineStation, link.Camera, link.PTZPreset });

            // After the delete, reading the same object gives an empty string.
            VxSdkCommunicator.VxInstance.DeleteDataObject("StentofonCameraTurbineList");
            Assert.Equal(string.Empty, VxSdkCommunicator.VxInstance.GetDataObjects("StentofonCameraTurbineList"));
        }
    }
}
