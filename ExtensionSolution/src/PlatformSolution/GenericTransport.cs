/*
 * This transport has no link: sends are discarded, and Start and Stop only report connected or
 * disconnected to any ConnectionChanged listener.
 */
using Crestron.RAD.Common.Transports;

namespace PlatformSolution
{
    public class GenericTransport : ATransportDriver
    {
        public override void SendMethod( string message, object[] paramaters )
        {
            // nothing to send
        }
        public override void Start()
        {
            if ( ConnectionChanged != null ) ConnectionChanged( true );
        }

        public override void Stop()
        {
            if ( ConnectionChanged != null ) ConnectionChanged( false );
        }
    }
}
