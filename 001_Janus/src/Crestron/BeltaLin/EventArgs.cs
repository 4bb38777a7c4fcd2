using System;

namespace Janus.Crestron.BeltaLin
{
    /// <summary>
    /// Carries the handler's connect state values; Int16.MaxValue means connected.
    /// </summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        public int State { get; set; }
        public int Previous { get; set; }
        public ConnectionStatusEventArgs(int state, int previous)
        {
            State = state;
            Previous = previous;
        }
    }
    public class ExtensionDeviceAvailableEventArgs : EventArgs
    {
        public string Name { get; set; }
        public string DriverInstanceName { get; set; }
        public int RoomId { get; set; }

        public ExtensionDeviceAvailableEventArgs(string newName, string newDriverInstanceName, int newRoomId)
        {
            Name = newName;
            DriverInstanceName = newDriverInstanceName;
            RoomId = newRoomId;
        }
    }
    public class ExtensionDeviceUnavailableEventArgs : EventArgs
    {
        public ExtensionDeviceUnavailableEventArgs()
        {
        }
    }
    /// <summary>
    /// A RoomId of -1 means the update covers the whole home; the roomId constructor always reports
    /// Status true.
    /// </summary>
    public class UpdateReceivedEventArgs : EventArgs
    {
        public bool Status { get; set; }
        public int RoomId { get; set; }
        public UpdateReceivedEventArgs(bool status)
        {
            Status = status;
            RoomId = -1;
        }
        public UpdateReceivedEventArgs(int roomId)
        {
            Status = true;
            RoomId = roomId;
        }
    }
    public class PropertiesChangedEventArgs : EventArgs
    {
        public string TemperatureScale { get; set; }
        public PropertiesChangedEventArgs(string newTemperatureScale)
        {
            TemperatureScale = newTemperatureScale;
        }
    }
}
