/*
 * Starts an Exchange loaded from TestData/stations.txt and connects an AlphaNetClient to it over
 * loopback. It then builds AlphaComState on that client and checks station lookups by directory
 * number and by ID. Each test gets its own exchange and client, and Dispose closes both. A second
 * test checks that AlphaComModel.Connect returns false on a port where nothing listens.
 */
using AlphaComExchange;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel;
using Stentofon.AlphaCom.AlphaNet.Client;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Tests
{
    /// <summary>
    /// Station lookups over a client connected to the exchange stand-in, and the connect error path.
    /// </summary>
    public class AlphaComTests : IDisposable
    {
        private readonly Exchange _exchange = new Exchange(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "stations.txt"));
        private readonly AlphaNetClient _client;
        private readonly AlphaComState _state;

        public AlphaComTests()
        {
            // Start is given 0, and the port it returns is the one the client dials.
            int port = _exchange.Start(0);
            _client = new AlphaNetClient("127.0.0.1", port, AlphaComConnctionType.Normal) { DoSynchronizeStates = true };
            var nodeUp = new ManualResetEventSlim();
            _client.OnNodeConnectionUp += node => nodeUp.Set();
            _client.Connect();
            // The constructor fails if the node does not come up within 10 seconds, so
            // AlphaComState is only built over a connected client.
            Assert.True(nodeUp.Wait(TimeSpan.FromSeconds(10)));
            _state = new AlphaComState(_client);
        }

        public void Dispose()
        {
            _client.Dispose();
            _exchange.Stop();
        }

        [Fact]
        public void StationLookupsFindSyncedStations()
        {
            // The IDs are sorted before comparing, so the order in which the lookup returns
            // stations does not matter.
            Assert.Equal(new[] { 12, 13 }, _state.GetStationListMatchingDirnNo("302").Select(x => x.UniqueStationID).OrderBy(x => x));
            Assert.Equal("Desk A", _state.GetStationState(_state.GetStationListMatchingDirnNo("301").First().DirectoryNumber).DisplayText);
            Assert.Equal("302", _state.GetStationState(13).DirectoryNumber.GetDirNo());
            // ID 99 is expected to have no station, and the lookup gives null for it.
            Assert.Null(_state.GetStationState(99));
        }

        [Fact]
        public void ConnectReportsFalseWhenNothingListens()
        {
            // Binding to port 0 lets the OS choose a free port, and stopping the listener right
            // away leaves nothing listening on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(new AlphaComModel().Connect("127.0.0.1", freePort));
        }
    }
}
