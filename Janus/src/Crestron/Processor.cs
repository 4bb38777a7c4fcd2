using System;
using System.Net;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes

namespace Janus.Crestron
{
    /// <summary>
    /// Provides access to general processor information.
    /// </summary>
    public static class Processor
    {
        /// <summary>
        /// Gets the MAC address as a string.
        /// </summary>
        public static string MacAddress
        {
            get
            {
                
                return CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0);
            }
        }

        /// <summary>
        /// Returns the broadcast address.
        /// </summary>
        public static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            // Both addresses must be the same family; an IPv4 address with an IPv6 mask throws.
            byte[] ipAddressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAddressBytes.Length != subnetMaskBytes.Length)
                throw new System.ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAddressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAddressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Returns Subnetmask as a string.
        /// </summary>
        public static string ReturnSubnetmask(string ipaddress)
        {

            uint firstOctet = ReturnFirstOctet(ipaddress);
            // This is the classful default mask: class A is 0-127, B is 128-191 and C is 192-223.
            // Anything from 224 up returns 0.0.0.0. A uint is never negative, so the ">= 0" test
            // always holds.
            if (firstOctet >= 0 && firstOctet <= 127)
            {
                return "255.0.0.0";
            }
            else if (firstOctet >= 128 && firstOctet <= 191)
            {
                return "255.255.0.0";
            }
            else if (firstOctet >= 192 && firstOctet <= 223)
            {
                return "255.255.255.0";
            }
            else
            {
                return "0.0.0.0";
            }


        }

        /// <summary>
        /// Returns First Ocetet as UInt32.
        /// </summary>
        public static uint ReturnFirstOctet(string ipAddress)
        {
            //Parse the Ip address
            IPAddress address = IPAddress.Parse(ipAddress);

            //Convert the 1st octet using the GetAddressBytes function
            byte[] addressBytes = address.GetAddressBytes();
            return addressBytes[0];
        }

        /// <summary>
        /// Returns Ip Address as a string.
        /// </summary>
        public static string IpAddress
        {
            get
            {
                string resp = "";
                string ipAddressValue = "";

                // The address is scraped from the console IPCONFIG output, and only the first "IP
                // Address" match is used. With no match, an empty string is returned.
                CrestronConsole.SendControlSystemCommand("IPCONFIG", ref resp);
                MatchCollection matches = Regex.Matches(resp, @"IP Address.+? : (.+)");

                foreach (Match match in matches)
                {
                    GroupCollection groups = match.Groups;
                    ipAddressValue = groups[1].ToString().Trim();
                    break;
                }

                return ipAddressValue;
            }
        }

        /// <summary>
        /// Gets the MAC address as a raw string, excluding the colons.
        /// </summary>
        public static string MacAddressRaw
        {
            get
            {
                return MacAddress.Replace(":", "");
            }
        }


        public static short ProgramRuningSlot
        {
            get
            {
                // On the simulator there is no program slot, so slot 1 is assumed.
                if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Appliance)
                {
                    return (short)InitialParametersClass.ApplicationNumber;
                }
                else
                {//Simulator
                    return 1;
                }
            }

        }




    }
}
