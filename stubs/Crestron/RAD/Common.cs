// Stand-in for Crestron's certified-driver framework (common part): the driver interfaces, the driver
// protocol base, operation results and the transport base, as this project's drivers call them.
namespace Crestron.RAD.Common.Interfaces
{
    public interface ICloudConnected { }

    public interface ISerial { }

    public interface ISerialTransport { }

    public interface IOperationResult
    {
        Crestron.RAD.Common.BasicDriver.OperationResultCode Code { get; }
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    using Crestron.RAD.Common.Interfaces;

    public enum OperationResultCode { Success, Error }

    public class OperationResult : IOperationResult
    {
        public OperationResult(OperationResultCode code) { Code = code; }
        public OperationResultCode Code { get; private set; }
    }

    /// <summary>
    /// Base of a driver's protocol; the host hands user attributes to it.
    /// </summary>
    public abstract class ABaseDriverProtocol
    {
        protected ABaseDriverProtocol(ISerialTransport transport, byte id) { }
        public virtual void Initialize(object driverData) { }
        public abstract void SetUserAttribute(string attributeId, string attributeValue);
        public abstract void SetUserAttribute(string attributeId, bool attributeValue);
        public abstract void SetUserAttribute(string attributeId, ushort attributeValue);
        public virtual void Dispose() { }
    }
}

namespace Crestron.RAD.Common.Transports
{
    using System;
    using Crestron.RAD.Common.Interfaces;

    public abstract class ATransportDriver : ISerialTransport
    {
        public Action<bool> ConnectionChanged;
        public abstract void SendMethod(string message, object[] paramaters);
        public abstract void Start();
        public abstract void Stop();
    }
}
