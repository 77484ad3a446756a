using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using Stentofon.AlphaCom.AlphaNet.Client;
using Stentofon.AlphaCom.AlphaNet.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi
{
    /// <summary>
    /// Reads station state through an AlphaNetClient it does not create; the client must be
    /// connected before these lookups return data.
    /// </summary>
    public class AlphaComState
    {
        private AlphaNetClient _client;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlphaComState"/> class.
        /// </summary>
        /// <param name="client">The client.</param>
        public AlphaComState(AlphaNetClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Adds the call request.
        /// </summary>
        /// <param name="cr">The cr.</param>
        /// <returns><c>true</c> if [is call request added] [the specified cr]; otherwise, <c>false</c>.</returns>
        public Boolean AddCallRequest(CallRequest cr)
        {
            // Always returns true and stores nothing.
            return true;
        }

        /// <summary>
        /// Updates the state of the station.
        /// </summary>
        /// <param name="st">The st.</param>
        /// <returns>System.Int32.</returns>
        public int UpdateStation(StationState st)
        {
            // Always returns 1 whatever station is passed.
            return 1;
        }

        /// <summary>
        /// Removes the call request.
        /// </summary>
        /// <param name="cr">The cr.</param>
        /// <returns><c>true</c> if [is call request removed] [the specified cr]; otherwise, <c>false</c>.</returns>
        public Boolean RemoveCallRequest(CallRequest cr)
        {
            // Always returns true and removes nothing.
            return true;
        }

        /// <summary>
        /// Gets the station list matching dirn no.
        /// </summary>
        /// <param name="dirNo">The dir no.</param>
        /// <returns>List&lt;StationState&gt;.</returns>
        public List<StationState> GetStationListMatchingDirnNo(string dirNo)
        {
            // May return several stations, because more than one station can share a directory
            // number.
            return _client.Stations.GetStationListOnDirnNo(dirNo);
        }

        /// <summary>
        /// Gets the state of the station.
        /// </summary>
        /// <param name="stationRef">The station reference.</param>
        /// <returns>StationState.</returns>
        public StationState GetStationState(NetObjRef stationRef)
        {
            return _client.Stations.GetStationState(stationRef);
        }

        /// <summary>
        /// Gets the state of the station in syncronous mode.
        /// </summary>
        /// <param name="stationID">The station identifier.</param>
        /// <returns>StationState.</returns>
        public StationState GetStationState(int stationID)
        {
            // Scans the whole station list on each call; returns null when no station has this ID.
            return _client.Stations.GetFullStationList().FirstOrDefault(x => x.UniqueStationID == stationID);
        }
    }
}
