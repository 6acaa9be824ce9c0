/*
 * Tracks whether the machine is online and whether a remote connection is up, and raises
 * NetworkChanged with both after every OS network event. LocalState follows the OS events and
 * wininet. RemoteState is only forced to NoConnect when the network goes away; setting it back is
 * left to whoever writes the public property.
 */
using System;
using System.Net.NetworkInformation;
using Evlabex.Logs;

namespace Evlabex.Network
{
    public class NetworkManager
    {
        private static NetworkManager _instance;
        public static NetworkManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NetworkManager();
                }
                return NetworkManager._instance;
            }
        }

        public delegate void NetworkChangeDelegate(NetworkStates networkState, ConnectStates remoteState);
        public event NetworkChangeDelegate NetworkChanged;

        /// <summary>
        /// 本地网络状态
        /// </summary>
        public NetworkStates LocalState { get; set; }
        /// <summary>
        /// 远端网络状态
        /// </summary>
        public ConnectStates RemoteState { get; set; }

        /// <summary>
        /// The starting LocalState comes from wininet; RemoteState starts at the enum's zero value.
        /// </summary>
        public NetworkManager()
        {
            if (Internet.IsConnectInternet())
            {
                LocalState = NetworkStates.Nomarl;
            }
            else
            {
                LocalState = NetworkStates.NoNetwork;
            }
            NetworkChange.NetworkAvailabilityChanged += NetworkChangeNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += NetworkChangeNetworkAddressChanged;


        }

        /// <summary>
        /// 网络变化地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChangeNetworkAddressChanged(object sender, EventArgs e)
        {
            // An address change is checked against wininet. Going offline also forces RemoteState
            // to NoConnect; going online leaves RemoteState unchanged.
            bool isValid = Internet.IsConnectInternet();
            if (!isValid)
            {
                LocalState = NetworkStates.NoNetwork;
                RemoteState = ConnectStates.NoConnect;
            }
            else
            {
                LocalState = NetworkStates.Nomarl;
            }
            if(NetworkChanged!=null)
            {
                NetworkChanged(LocalState, RemoteState);
            }
        }

        /// <summary>
        /// 网络状态变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChangeNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Unlike the address handler, this trusts the event's IsAvailable without asking
            // wininet. NetworkChanged subscribers are called on whichever thread the OS event
            // arrives on.
            if (e.IsAvailable)
            {
                LocalState = NetworkStates.Nomarl;
            }
            else
            {
                LocalState = NetworkStates.NoNetwork;
                RemoteState = ConnectStates.NoConnect;
            }
            if (NetworkChanged != null)
            {
                NetworkChanged(LocalState, RemoteState);
            }
        }
    }
}
