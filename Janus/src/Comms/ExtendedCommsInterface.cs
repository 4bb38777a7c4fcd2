/*
 * Extends the network-link contract with a send overload that accepts any object instead of raw
 * bytes.
 */
using System;

namespace Janus.Comms
{
	internal interface ExtendedCommsInterface : CommsInterface, IDisposable
	{		
		void SendData(object msg);		
	}
}
