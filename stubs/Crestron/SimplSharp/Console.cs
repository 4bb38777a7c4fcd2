// Stand-in for Crestron's SIMPL# CrestronConsole: prints to stdout; the IPCONFIG console command shows the
// processor's adapter (its address setting and MAC).
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string format, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        public static bool SendControlSystemCommand(string command, ref string response)
        {
            if (!command.Equals("IPCONFIG", StringComparison.OrdinalIgnoreCase))
                return false;
            response = string.Format("Ethernet Adapter [LAN]:\r\n   IP Address . . . . . . . . : {0}\r\n   MAC Address  . . . . . . . : {1}\r\n",
                CrestronEthernetHelper.Address, CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0));
            return true;
        }
    }
}
