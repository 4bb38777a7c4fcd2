// Stand-in for Crestron's SIMPL# processor facts (InitialParametersClass, CrestronEnvironment) and
// SimplSharpString: plain values and a string holder.
namespace Crestron.SimplSharp
{
    public static class InitialParametersClass
    {
        /// <summary>
        /// These are fixed values in this stub, while a processor reports its own firmware,
        /// application number and platform.
        /// </summary>
        public static string FirmwareVersion { get { return "1.0.0"; } }

        public static uint ApplicationNumber { get { return 1; } }
    }

    public enum eDevicePlatform { Appliance, Server }

    public static class CrestronEnvironment
    {
        public static eDevicePlatform DevicePlatform { get { return eDevicePlatform.Appliance; } }
    }

    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value) { _value = value; }

        public static implicit operator SimplSharpString(string value) { return new SimplSharpString(value); }

        public override string ToString() { return _value; }
    }
}
