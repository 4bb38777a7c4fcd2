// Stand-in for Crestron's certified-driver framework (gateway drivers): the gateway driver and its
// protocol, which registers paired devices. It keeps what the host shows: the user attributes the
// driver sets and the paired devices, whose adding and removing it announces to the host.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using RADCommon.Devices.Gateway.Interfaces;

namespace RADCommon.Devices.Gateway.Interfaces
{
    public interface IDeviceInformation
    {
        string Id { get; }
        string Name { get; }
    }
}

namespace Crestron.RAD.DeviceTypes.Gateway
{
    public class GatewayPairedDeviceInformation : IDeviceInformation
    {
        public GatewayPairedDeviceInformation(string id, string name, string description, string manufacturer, string model, string deviceType, string deviceSubType)
        {
            Id = id;
            Name = name;
        }
        public string Id { get; private set; }
        public string Name { get; private set; }
    }

    public abstract class AGateway
    {
        public byte Id { get; set; }
        public string DriverPath { get; set; }
        public ISerialTransport ConnectionTransport { get; set; }
        public AGatewayProtocol Protocol { get; set; }
        public bool Connected { get; protected set; }
        /// <summary>
        /// The user attributes the driver set, by id: label and value.
        /// </summary>
        public readonly Dictionary<string, (string Label, string Value)> UserAttributes = new Dictionary<string, (string Label, string Value)>();

        public void ModifyUserAttribute(string attributeId, string label, string value)
        {
            UserAttributes[attributeId] = (label, value);
        }

        public virtual void Dispose() { }
    }

    public abstract class AGatewayProtocol : ABaseDriverProtocol
    {
        public readonly List<IDeviceInformation> Devices = new List<IDeviceInformation>();
        public event Action<GatewayPairedDeviceInformation, AExtensionDevice> PairedDeviceAdded;
        public event Action<string> PairedDeviceRemoved;

        protected AGatewayProtocol(ISerialTransport transport, byte id) : base(transport, id) { }

        protected void AddPairedDevice(GatewayPairedDeviceInformation information, AExtensionDevice device)
        {
            Devices.Add(information);
            if (PairedDeviceAdded != null) PairedDeviceAdded(information, device);
        }

        protected void RemovePairedDevice(string id)
        {
            if (Devices.RemoveAll(d => d.Id == id) > 0 && PairedDeviceRemoved != null) PairedDeviceRemoved(id);
        }
    }
}
