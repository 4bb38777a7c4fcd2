/*
 * Plain event argument classes for BeltaLin. Each holds only the values set by its constructor or
 * properties, with no further logic. Some use constructor overloads to say whether an event covers
 * one item or all of them.
 */
using System;

namespace Janus.Crestron.BeltaLin
{
    public class UserAttributesEventArgs : EventArgs
    {
        public UserAttributesEventArgs()
            : base()
        {
        }
        //Public Properties
        public string attributeId { get; set; }
        /// <summary>
        /// Attribute value slots of different types; this class does not tie any of them to a
        /// particular attributeId.
        /// </summary>
        public string stringAttributeValue { get; set; }
        public bool boolAttributeValue { get; set; }
        public ushort intAttributeValue { get; set; }
    }

    public class XmlEvent : EventArgs
    {
        public string ExtentionId;
        public string Body;

        public XmlEvent(string extention, string body)
        {
            ExtentionId = extention;
            Body = body;
        }
    }

    public class ConnectionStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Connection states are plain ints, given to the constructor new state first, then old.
        /// </summary>
        public int NewState;
        public int OldState;

        public ConnectionStatusEventArgs(int newState, int oldState)
        {
            NewState = newState;
            OldState = oldState;
        }
    }

    public class ExtensionDeviceAvailableEventArgs : EventArgs
    {
        public string ExtensionId;
        public string ExtensionName;
        public int RoomId;

        public ExtensionDeviceAvailableEventArgs(string extensionId, string extensionName, int roomId)
        {
            ExtensionId = extensionId;
            ExtensionName = extensionName;
            RoomId = roomId;
        }
    }

    public class ExtensionDeviceUnavailableEventArgs : EventArgs
    {
        /// <summary>
        /// The parameterless constructor sets RemoveAll and leaves ExtensionId null, meaning every
        /// extension is gone. The string constructor names a single extension.
        /// </summary>
        public bool RemoveAll;
        public string ExtensionId;

        public ExtensionDeviceUnavailableEventArgs(string extensionId)
        {
            RemoveAll = false;
            ExtensionId = extensionId;
        }

        public ExtensionDeviceUnavailableEventArgs()
        {
            RemoveAll = true;
            ExtensionId = null;
        }
    }

    /// <summary>
    /// The bool constructor marks an update for all rooms and leaves RoomId at 0. The room
    /// constructor names one room and always sets Online to true.
    /// </summary>
    public class UpdateReceivedEventArgs : EventArgs
    {
        public bool Online;
        public bool UpdateAll;
        public int RoomId;

        public UpdateReceivedEventArgs(bool online)
        {
            Online = online;
            UpdateAll = true;
        }

        public UpdateReceivedEventArgs(int roomId)
        {
            Online = true;
            UpdateAll = false;
            RoomId = roomId;
        }
    }

    public class PropertiesChangedEventArgs : EventArgs
    {
        public string TemperatureScale;

        public PropertiesChangedEventArgs(string temperatureScale)
        {
            TemperatureScale = temperatureScale;
        }
    }
}
