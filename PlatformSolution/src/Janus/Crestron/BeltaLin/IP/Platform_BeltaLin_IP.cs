/*
 * Supplies the BeltaLin IP gateway driver type, which adds nothing of its own and takes all of its
 * behavior from PlatformSolution.Platform.
 */
using Crestron.SimplSharp;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Janus.Crestron.BeltaLin;

namespace Janus.Crestron.BeltaLin.IP
{
    public class Platform_BeltaLin_IP : PlatformSolution.Platform
    {
        /// <summary>
        /// SimplSharp Driver Constructor
        /// </summary>
        public Platform_BeltaLin_IP()
        {
        }
    }
}
