// Stand-in for Crestron Home, the host: loads the platform driver, initializes the paired devices it adds
// and drops removed ones, and does what the host does as commands typed one per line ("help" lists them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using ExtensionSolution;
using Janus.Crestron.BeltaLin.IP;
using PlatformSolution;

static class Program
{
    const string Help = @"commands:
  attr [NAME [VALUE]]        list the user attributes the driver set, or set one (VALUE may be empty)
  console TEXT               console text for the driver, e.g. 'debug d', 'stage qa'
  devices                    the paired devices
  show ID                    an extension's tile and page, e.g. show DorsaraExtension_4129
  press ID CONTROL [PARAMS]  a page action, e.g. press ID DeviceSelectButton DEVICEID
  prop ID KEY VALUE          a driver property, e.g. prop ID PrimaryFunctionValue true
  ops ID                     the extension's programmable operations and their parameters
  run ID OPERATION [ARGS]    run an operation (when offered); its last parameter takes the rest of the line
  xml ID FILE                hand a UI definition file to the platform for the extension
  translation ID FILE        hand a translation (JSON) file to the platform for the extension
  quit                       dispose the driver and stop";

    static readonly Dictionary<string, AExtensionDevice> Devices = new Dictionary<string, AExtensionDevice>();
    static Platform_BeltaLin_IP Platform;

    static void Main(string[] args)
    {
        Platform = new Platform_BeltaLin_IP();
        Platform.Id = 1;
        // The driver's folder, which holds the setup page's webview/.
        Platform.DriverPath = Path.GetDirectoryName(typeof(Platform_BeltaLin_IP).Assembly.Location);
        Platform.Initialize();
        Platform.Protocol.PairedDeviceAdded += Added;
        Platform.Protocol.PairedDeviceRemoved += id => { lock (Devices) Devices.Remove(id); Console.WriteLine("removed " + id); };
        Console.WriteLine("Crestron Home stand-in: platform driver initialized (help lists the commands)");
        Run("attr");
        string line;
        while ((line = Console.ReadLine()) != null && Run(line)) { }
        if (line == null) Run("quit");
    }

    static void Added(GatewayPairedDeviceInformation info, AExtensionDevice device)
    {
        lock (Devices) Devices[info.Id] = device;
        foreach (EventInfo e in device.GetType().GetEvents().Where(e => e.IsDefined(typeof(ProgrammableEventAttribute))))
            e.AddEventHandler(device, new EventHandler((sender, args) => Console.WriteLine("event {0} {1}", info.Id, e.Name)));
        ((Extension)device).Initialize();
        Console.WriteLine("added {0} ({1})", info.Id, info.Name);
    }

    static bool Run(string line)
    {
        string[] w = Split(line, 2);
        string rest = w.Length > 1 ? w[1] : "";
        try
        {
            switch (w.FirstOrDefault())
            {
                case null: break;
                case "attr":
                    string[] a = Split(rest, 2);
                    if (a.Length == 0)
                        foreach (var attr in Platform.UserAttributes) Console.WriteLine("{0}: {1} {2}", attr.Key, attr.Value.Label, attr.Value.Value);
                    else
                        Platform.Protocol.SetUserAttribute(a[0], a.Length > 1 ? a[1] : "");
                    break;
                case "console": Platform.ConsoleCommand(rest); break;
                case "devices":
                    Console.WriteLine("platform connected={0}", Platform.Connected);
                    foreach (var info in Platform.Protocol.Devices) Console.WriteLine("{0} ({1}) connected={2}", info.Id, info.Name, Device(info.Id).Connected);
                    break;
                case "show": Show(Device(rest)); break;
                case "press":
                    a = Split(rest, 3);
                    Console.WriteLine(Device(a[0]).DoCommand(a[1], a.Length > 2 ? Split(a[2], 0) : new string[0]).Code);
                    break;
                case "prop":
                    a = Split(rest, 3);
                    Console.WriteLine(Device(a[0]).SetPropertyValue(a[1], a[2]).Code);
                    break;
                case "ops":
                    AExtensionDevice d = Device(rest);
                    foreach (MethodInfo m in Operations(d))
                        Console.WriteLine("{0} \"{1}\" ({2}){3}", m.Name, Label(d, m.Name), string.Join(", ", m.GetParameters().Select(Parameter)), Offered(d, m) ? "" : " not offered");
                    break;
                case "run": RunOperation(Split(rest, 3)); break;
                case "xml":
                    a = Split(rest, 2);
                    ((PlatformProtocol)Platform.Protocol).UpdateExtensionXML(a[0], File.ReadAllText(a[1]));
                    break;
                case "translation":
                    a = Split(rest, 2);
                    ((PlatformProtocol)Platform.Protocol).UpdateExtensionTranslation(a[0], File.ReadAllText(a[1]));
                    break;
                case "quit": Platform.Dispose(); return false;
                default: Console.WriteLine(Help); break;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("error: " + (ex is TargetInvocationException ? ex.InnerException : ex).Message);
        }
        return true;
    }

    static string[] Split(string text, int count)
    {
        return text.Trim().Split(' ', count > 0 ? count : int.MaxValue, StringSplitOptions.RemoveEmptyEntries);
    }

    static AExtensionDevice Device(string id)
    {
        lock (Devices)
            if (Devices.TryGetValue(id.Trim(), out AExtensionDevice device)) return device;
        throw new ArgumentException("no paired device " + id);
    }

    /// <summary>
    /// Each control of the UI definition, in its order, with the values committed under its id.
    /// </summary>
    static void Show(AExtensionDevice device)
    {
        Dictionary<string, object> values = device.CommittedValues;
        List<XElement> controls = XDocument.Parse(device.UiDefinition).Descendants().Where(x => x.Attribute("id") != null).ToList();
        List<string> ids = controls.Select(c => (string)c.Attribute("id")).ToList();
        // A key belongs to the longest id it starts with that a property name (capital letter) follows.
        Func<string, string> owner = key => ids.Where(id => key.Length > id.Length && key.StartsWith(id) && char.IsUpper(key[id.Length])).OrderBy(id => -id.Length).FirstOrDefault();
        Console.WriteLine("connected={0}", device.Connected);
        foreach (XElement control in controls)
        {
            string id = (string)control.Attribute("id");
            string label = (string)control.Attribute("label") ?? (string)control.Attribute("subtitle");
            Console.WriteLine("{0} {1}{2}: {3}", control.Name.LocalName, id, label == null ? "" : " \"" + Label(device, label) + "\"",
                string.Join(" ", values.Where(v => owner(v.Key) == id).Select(v => v.Key.Substring(id.Length) + "=" + Text(v.Value))));
        }
        foreach (var v in values.Where(v => owner(v.Key) == null)) Console.WriteLine("{0}={1}", v.Key, Text(v.Value));
    }

    static string Text(object value)
    {
        if (value is string) return "\"" + value + "\"";
        if (value is Type) return ((Type)value).Name;
        if (value is Array) return "[" + string.Join(", ", ((Array)value).Cast<object>().Select(Text)) + "]";
        FieldInfo[] fields = value == null ? new FieldInfo[0] : value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        return fields.Length == 0 ? Convert.ToString(value) : "{" + string.Join(" ", fields.Select(f => f.Name + "=" + Text(f.GetValue(value)))) + "}";
    }

    static string Label(AExtensionDevice device, string key)
    {
        string text;
        return device.LanguageTranslations.TryGetValue(key, out text) ? text : key;
    }

    static IEnumerable<MethodInfo> Operations(AExtensionDevice device)
    {
        return device.GetType().GetMethods().Where(m => m.IsDefined(typeof(ProgrammableOperationAttribute)));
    }

    static bool Offered(AExtensionDevice device, MethodInfo operation)
    {
        IsSupportedAttribute supported = operation.GetCustomAttribute<IsSupportedAttribute>();
        return supported == null || (bool)device.GetType().GetMethod(supported.MethodName).Invoke(device, null);
    }

    static string Parameter(ParameterInfo p)
    {
        return p.ParameterType.Name + " " + p.Name + string.Concat(p.GetCustomAttributes().Select(a => a switch
        {
            AvailableValuesAttribute v => ": " + string.Join(" | ", v.Values),
            MinAttribute v => " min " + v.Value,
            MaxAttribute v => " max " + v.Value,
            DefaultAttribute v => " default " + v.Value,
            DisplayAttribute v => " \"" + v.Name + "\"",
            _ => ""
        }));
    }

    static void RunOperation(string[] a)
    {
        AExtensionDevice device = Device(a[0]);
        MethodInfo operation = Operations(device).FirstOrDefault(m => m.Name == a[1]);
        if (operation == null || !Offered(device, operation))
        {
            Console.WriteLine("{0} is not offered", a[1]);
            return;
        }
        ParameterInfo[] ps = operation.GetParameters();
        string[] args = a.Length > 2 ? Split(a[2], ps.Length) : new string[0];
        operation.Invoke(device, ps.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray());
        Console.WriteLine("ran {0}", a[1]);
    }
}
