// Stand-in for Crestron's SIMPL# CrestronConsole: prints to stdout; the IPCONFIG console command is
// answered from this machine's interfaces (System.Net.NetworkInformation).
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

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
            var text = new StringBuilder();
            var nics = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
            foreach (var nic in nics)
                foreach (var ip in nic.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    text.AppendLine(string.Format("Ethernet Adapter [{0}]:", nic.Name));
                    text.AppendLine("   IP Address . . . . . . . . : " + ip.Address);
                    text.AppendLine("   Subnet Mask  . . . . . . . : " + ip.IPv4Mask);
                    text.AppendLine("   MAC Address  . . . . . . . : " + CrestronEthernetHelper.MacOf(nic));
                }
            response = text.ToString();
            return true;
        }
    }
}
