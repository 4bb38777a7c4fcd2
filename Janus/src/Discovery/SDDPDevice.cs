using System;
using System.Collections.Generic;

namespace Janus.Discovery
{
    /// <summary>
    /// A Crestron Device discovered via SDDP
    /// </summary>
    public class SDDPDevice
    {
        /// <summary>
        /// Valid IP Address
        /// </summary>
        public String Ip { get; set; }

        /// <summary>
        /// Non-null Hostname
        /// </summary>
        public String HostName { get; set; }

        /// <summary>
        /// Maximum time (in seconds) since last update
        /// </summary>
        public uint MaxAge { get; set; }

        /// <summary>
        /// Model names
        /// </summary>
        public String ProductType { get; set; }

        /// <summary>
        /// First (best) Proxy, use for C++ drivers
        /// </summary>
        public String PrimaryProxy { get; set; }

        /// <summary>
        /// List of proxy names
        /// </summary>
        public String Proxies { get; set; }

        /// <summary>
        /// Manufacturer found in INFO header
        /// </summary>
        public String Manufacturer { get; set; }

        /// <summary>
        /// Model found in INFO header
        /// </summary>
        public String Model { get; set; }

        /// <summary>
        /// Driver name in INFO header, null if not present
        /// </summary>
        public String Driver { get; set; }

        /// <summary>
        /// Configuration URL if not-standard
        /// </summary>
        public String ConfigURL { get; set; }

        public override String ToString()
        {
            // Null members show as empty text in the formatted string.
            return string.Format("{0}: {1} {2} {3} {4}", Ip, HostName, Manufacturer, Model, ProductType);
        }

        /// <summary>
        /// True only when Ip, HostName, ProductType and Driver are all set; Manufacturer and Model
        /// are not checked.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Check the contents of all the values being present denotes the full 'Valid' status of these object
                return (Ip != null && HostName != null && ProductType != null && Driver != null);
            }
        }
    }
}
