// Stand-in for Crestron's SIMPL# CrestronEthernetHelper: the address is the processor's address setting
// (env CRESTRON_ADDRESS, default 127.0.0.1); the MAC is read from this machine through
// System.Net.NetworkInformation.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Crestron.SimplSharp
{
    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET { GET_CURRENT_IP_ADDRESS, GET_MAC_ADDRESS }

        internal static string Address { get { return Environment.GetEnvironmentVariable("CRESTRON_ADDRESS") ?? "127.0.0.1"; } }

        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
        {
            if (parameter == ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS)
                return Address;
            var nic = NetworkInterface.GetAllNetworkInterfaces().OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .ThenBy(n => n.OperationalStatus != OperationalStatus.Up).FirstOrDefault();
            return nic == null ? "" : MacOf(nic);
        }

        internal static string MacOf(NetworkInterface nic)
        {
            return string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
        }
    }
}
