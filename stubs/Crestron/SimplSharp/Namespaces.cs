// Stand-in for Crestron namespaces that the project imports but takes nothing from: one empty type
// each, so that their using lines resolve.
namespace Crestron.SimplSharp.Reflection { internal class Placeholder { } }
namespace Crestron.SimplSharpPro.EthernetCommunication { internal class Placeholder { } }
