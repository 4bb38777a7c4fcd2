/*
 * Internal callback signatures: one taking a SimplSharpString, the other a plain string.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

namespace Janus.Comms
{
	internal delegate void StringParamDelegate(SimplSharpString str);
	internal delegate void PrintDebug(string str);
}
