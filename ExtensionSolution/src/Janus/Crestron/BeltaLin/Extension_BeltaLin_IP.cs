/*
 * Exposes up to four sub-devices, numbered 1 to 4, as one gateway extension to Crestron
 * programming. Each device gets twelve colour-level sensor events, four operations and five bool
 * queries. Every operation and query forwards its fixed device number to a shared per-number
 * method on the base Extension, so per-device behaviour lives in one place and these members
 * differ only by that number. Events are raised by string name through the Events map that
 * SetRoomId builds. A host therefore constructs the object, calls SetInstance and SetRoomId, and
 * only then raises events by name.
 */
using System;
using System.Collections.Generic;

using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.DeviceTypes.Gateway;
using ExtensionSolution;

namespace Janus.Crestron.BeltaLin
{
    /// <summary>
    /// Adds no state of its own beyond what it passes to the base class: the fields it writes
    /// (instance, roomId, Events) and the per-number helpers it calls all come from
    /// ExtensionSolution.Extension.
    /// </summary>
    public class Extension_BeltaLin_IP : ExtensionSolution.Extension
    {
        /// <summary>
        /// The id and name vary per instance. The other five arguments are fixed text, so every
        /// extension of this type reports the same descriptive fields and differs only by id and
        /// name.
        /// </summary>
        public Extension_BeltaLin_IP(string id, string name)
        {
            // Assigns through base so that the read-only PairedDeviceInformation property declared
            // below returns this same object.
            base.PairedDeviceInformation = new GatewayPairedDeviceInformation(id, name, "BeltaLin Extension", "Brarodex", "Extension", "Extension", "Extension");
        }

        // Public Functions
        public void PublicLoadXml(string xml) { loadXml(xml); }
        /// <summary>
        /// Publicly re-exposes the base SetConnectionStatus under the same name. The flag is passed
        /// through unchanged, so true and false mean whatever the base method makes of them.
        /// </summary>
        public void SetConnectionStatus(bool status) { base.SetConnectionStatus(status); }
        /// <summary>
        /// Same-named public pass-through of the base loadTranslation. The xml string reaches the
        /// base unchanged, with no checks here.
        /// </summary>
        public void loadTranslation(string xml) { base.loadTranslation(xml); }
        /// <summary>
        /// Stores the BeltaLin reference. Any later call that goes through it depends on
        /// this having been set first.
        /// </summary>
        public void SetInstance(BeltaLin instance) { this.instance = instance; }
        /// <summary>
        /// Get-only from this type, with no setter, so outside code can read the paired-device
        /// information set in the constructor but cannot replace it through this class.
        /// </summary>
        public GatewayPairedDeviceInformation PairedDeviceInformation
        {
            get
            {
                // Reads the base value instead of keeping a copy, so any later base-side
                // assignment is what callers see.
                return base.PairedDeviceInformation;
            }
        }

        /// <summary>
        /// Besides storing the room id, this rebuilds the Events map. Each call creates a fresh
        /// dictionary and replaces the previous one, so repeated calls are harmless but drop any
        /// entries added to the old map.
        /// </summary>
        public void SetRoomId(int roomId)
        {
            this.roomId = roomId;

            // Keys are the exact event names. Each lambda reads the event field when it runs, not
            // when the map is built. A handler subscribed after SetRoomId is therefore still
            // reached. An event with no subscribers makes its entry a no-op, thanks to the null
            // check. Example: invoking Events["Device2CO2Red"] raises Device2CO2Red with this
            // object as sender and empty EventArgs. An unknown key fails at lookup, not here.
            Events = new Dictionary<string, Action>
            {
                {"Device1HumidityGreen", () => { if(Device1HumidityGreen != null) Device1HumidityGreen(this, new EventArgs()); }},
                {"Device1HumidityYellow", () => { if(Device1HumidityYellow != null) Device1HumidityYellow(this, new EventArgs()); }},
                {"Device1HumidityRed", () => { if(Device1HumidityRed != null) Device1HumidityRed(this, new EventArgs()); }},
                {"Device1TVOCGreen", () => { if(Device1TVOCGreen != null) Device1TVOCGreen(this, new EventArgs()); }},
                {"Device1TVOCYellow", () => { if(Device1TVOCYellow != null) Device1TVOCYellow(this, new EventArgs()); }},
                {"Device1TVOCRed", () => { if(Device1TVOCRed != null) Device1TVOCRed(this, new EventArgs()); }},
                {"Device1CO2Green", () => { if(Device1CO2Green != null) Device1CO2Green(this, new EventArgs()); }},
                {"Device1CO2Yellow", () => { if(Device1CO2Yellow != null) Device1CO2Yellow(this, new EventArgs()); }},
                {"Device1CO2Red", () => { if(Device1CO2Red != null) Device1CO2Red(this, new EventArgs()); }},
                {"Device1PM25Green", () => { if(Device1PM25Green != null) Device1PM25Green(this, new EventArgs()); }},
                {"Device1PM25Yellow", () => { if(Device1PM25Yellow != null) Device1PM25Yellow(this, new EventArgs()); }},
                {"Device1PM25Red", () => { if(Device1PM25Red != null) Device1PM25Red(this, new EventArgs()); }},
                {"Device2HumidityGreen", () => { if(Device2HumidityGreen != null) Device2HumidityGreen(this, new EventArgs()); }},
                {"Device2HumidityYellow", () => { if(Device2HumidityYellow != null) Device2HumidityYellow(this, new EventArgs()); }},
                {"Device2HumidityRed", () => { if(Device2HumidityRed != null) Device2HumidityRed(this, new EventArgs()); }},
                {"Device2TVOCGreen", () => { if(Device2TVOCGreen != null) Device2TVOCGreen(this, new EventArgs()); }},
                {"Device2TVOCYellow", () => { if(Device2TVOCYellow != null) Device2TVOCYellow(this, new EventArgs()); }},
                {"Device2TVOCRed", () => { if(Device2TVOCRed != null) Device2TVOCRed(this, new EventArgs()); }},
                {"Device2CO2Green", () => { if(Device2CO2Green != null) Device2CO2Green(this, new EventArgs()); }},
                {"Device2CO2Yellow", () => { if(Device2CO2Yellow != null) Device2CO2Yellow(this, new EventArgs()); }},
                {"Device2CO2Red", () => { if(Device2CO2Red != null) Device2CO2Red(this, new EventArgs()); }},
                {"Device2PM25Green", () => { if(Device2PM25Green != null) Device2PM25Green(this, new EventArgs()); }},
                {"Device2PM25Yellow", () => { if(Device2PM25Yellow != null) Device2PM25Yellow(this, new EventArgs()); }},
                {"Device2PM25Red", () => { if(Device2PM25Red != null) Device2PM25Red(this, new EventArgs()); }},
                {"Device3HumidityGreen", () => { if(Device3HumidityGreen != null) Device3HumidityGreen(this, new EventArgs()); }},
                {"Device3HumidityYellow", () => { if(Device3HumidityYellow != null) Device3HumidityYellow(this, new EventArgs()); }},
                {"Device3HumidityRed", () => { if(Device3HumidityRed != null) Device3HumidityRed(this, new EventArgs()); }},
                {"Device3TVOCGreen", () => { if(Device3TVOCGreen != null) Device3TVOCGreen(this, new EventArgs()); }},
                {"Device3TVOCYellow", () => { if(Device3TVOCYellow != null) Device3TVOCYellow(this, new EventArgs()); }},
                {"Device3TVOCRed", () => { if(Device3TVOCRed != null) Device3TVOCRed(this, new EventArgs()); }},
                {"Device3CO2Green", () => { if(Device3CO2Green != null) Device3CO2Green(this, new EventArgs()); }},
                {"Device3CO2Yellow", () => { if(Device3CO2Yellow != null) Device3CO2Yellow(this, new EventArgs()); }},
                {"Device3CO2Red", () => { if(Device3CO2Red != null) Device3CO2Red(this, new EventArgs()); }},
                {"Device3PM25Green", () => { if(Device3PM25Green != null) Device3PM25Green(this, new EventArgs()); }},
                {"Device3PM25Yellow", () => { if(Device3PM25Yellow != null) Device3PM25Yellow(this, new EventArgs()); }},
                {"Device3PM25Red", () => { if(Device3PM25Red != null) Device3PM25Red(this, new EventArgs()); }},
                {"Device4HumidityGreen", () => { if(Device4HumidityGreen != null) Device4HumidityGreen(this, new EventArgs()); }},
                {"Device4HumidityYellow", () => { if(Device4HumidityYellow != null) Device4HumidityYellow(this, new EventArgs()); }},
                {"Device4HumidityRed", () => { if(Device4HumidityRed != null) Device4HumidityRed(this, new EventArgs()); }},
                {"Device4TVOCGreen", () => { if(Device4TVOCGreen != null) Device4TVOCGreen(this, new EventArgs()); }},
                {"Device4TVOCYellow", () => { if(Device4TVOCYellow != null) Device4TVOCYellow(this, new EventArgs()); }},
                {"Device4TVOCRed", () => { if(Device4TVOCRed != null) Device4TVOCRed(this, new EventArgs()); }},
                {"Device4CO2Green", () => { if(Device4CO2Green != null) Device4CO2Green(this, new EventArgs()); }},
                {"Device4CO2Yellow", () => { if(Device4CO2Yellow != null) Device4CO2Yellow(this, new EventArgs()); }},
                {"Device4CO2Red", () => { if(Device4CO2Red != null) Device4CO2Red(this, new EventArgs()); }},
                {"Device4PM25Green", () => { if(Device4PM25Green != null) Device4PM25Green(this, new EventArgs()); }},
                {"Device4PM25Yellow", () => { if(Device4PM25Yellow != null) Device4PM25Yellow(this, new EventArgs()); }},
                {"Device4PM25Red", () => { if(Device4PM25Red != null) Device4PM25Red(this, new EventArgs()); }},
            };
        }

        // Extension Events
        #region EventHandlers

        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1HumidityGreen")]
        public event EventHandler Device1HumidityGreen;


        /// <summary>
        /// The 48 events come in groups of twelve per device, in a fixed order: Humidity, TVOC, CO2
        /// and PM25, each at Green, Yellow and Red. The second IsSupported argument is the name of
        /// a bool method further down this class. For Humidity, TVOC and CO2 that is
        /// DeviceNHasSensors; for PM25 it is DeviceNHasSensorsPM25.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1HumidityYellow")]
        public event EventHandler Device1HumidityYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1HumidityRed")]
        public event EventHandler Device1HumidityRed;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1TVOCGreen")]
        public event EventHandler Device1TVOCGreen;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1TVOCYellow")]
        public event EventHandler Device1TVOCYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1TVOCRed")]
        public event EventHandler Device1TVOCRed;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1CO2Green")]
        public event EventHandler Device1CO2Green;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1CO2Yellow")]
        public event EventHandler Device1CO2Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device1CO2Red")]
        public event EventHandler Device1CO2Red;


        /// <summary>
        /// From here the Device1 PM25 events name Device1HasSensorsPM25 instead of
        /// Device1HasSensors. This lets a device report PM2.5 separately from its other three
        /// measurements.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device1PM25Green")]
        public event EventHandler Device1PM25Green;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device1PM25Yellow")]
        public event EventHandler Device1PM25Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device1HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device1PM25Red")]
        public event EventHandler Device1PM25Red;


        /// <summary>
        /// The Device2 block repeats the Device1 layout exactly. Only the digit in the event name
        /// and in the IsSupported method name changes. A new measurement or colour needs matching
        /// edits in all four blocks and in the SetRoomId map.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2HumidityGreen")]
        public event EventHandler Device2HumidityGreen;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2HumidityYellow")]
        public event EventHandler Device2HumidityYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2HumidityRed")]
        public event EventHandler Device2HumidityRed;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2TVOCGreen")]
        public event EventHandler Device2TVOCGreen;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2TVOCYellow")]
        public event EventHandler Device2TVOCYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2TVOCRed")]
        public event EventHandler Device2TVOCRed;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2CO2Green")]
        public event EventHandler Device2CO2Green;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2CO2Yellow")]
        public event EventHandler Device2CO2Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device2CO2Red")]
        public event EventHandler Device2CO2Red;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device2PM25Green")]
        public event EventHandler Device2PM25Green;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device2PM25Yellow")]
        public event EventHandler Device2PM25Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device2PM25Red")]
        public event EventHandler Device2PM25Red;


        /// <summary>
        /// Device3 block, same twelve-event layout. Its IsSupported strings must name
        /// Device3HasSensors and Device3HasSensorsPM25 exactly, or the reference points at a method
        /// that does not exist.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3HumidityGreen")]
        public event EventHandler Device3HumidityGreen;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3HumidityYellow")]
        public event EventHandler Device3HumidityYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3HumidityRed")]
        public event EventHandler Device3HumidityRed;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3TVOCGreen")]
        public event EventHandler Device3TVOCGreen;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3TVOCYellow")]
        public event EventHandler Device3TVOCYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3TVOCRed")]
        public event EventHandler Device3TVOCRed;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3CO2Green")]
        public event EventHandler Device3CO2Green;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3CO2Yellow")]
        public event EventHandler Device3CO2Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device3CO2Red")]
        public event EventHandler Device3CO2Red;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device3PM25Green")]
        public event EventHandler Device3PM25Green;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device3PM25Yellow")]
        public event EventHandler Device3PM25Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device3PM25Red")]
        public event EventHandler Device3PM25Red;


        /// <summary>
        /// Device4 is the last block; no device beyond 4 has events, operations or queries in this
        /// class.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4HumidityGreen")]
        public event EventHandler Device4HumidityGreen;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4HumidityYellow")]
        public event EventHandler Device4HumidityYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4HumidityRed")]
        public event EventHandler Device4HumidityRed;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4TVOCGreen")]
        public event EventHandler Device4TVOCGreen;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4TVOCYellow")]
        public event EventHandler Device4TVOCYellow;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4TVOCRed")]
        public event EventHandler Device4TVOCRed;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4CO2Green")]
        public event EventHandler Device4CO2Green;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4CO2Yellow")]
        public event EventHandler Device4CO2Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensors", OperationType.Get)]
        [ProgrammableEvent("^Device4CO2Red")]
        public event EventHandler Device4CO2Red;


        /// <summary>
        /// Device4 PM25 events depend on Device4HasSensorsPM25, matching the split used for devices
        /// 1 to 3.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device4PM25Green")]
        public event EventHandler Device4PM25Green;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device4PM25Yellow")]
        public event EventHandler Device4PM25Yellow;


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSensorsPM25", OperationType.Get)]
        [ProgrammableEvent("^Device4PM25Red")]
        public event EventHandler Device4PM25Red;


        #endregion

        // Device states & Operation
        #region logic
        [IsSupported("Extension_BeltaLin_IP", "Device1HasPrimaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device1PrimaryFunction")]
        public void Device1PrimaryFunction([AvailableValues("On", "Off")] string value)
        {
            // The On/Off string is passed unchanged to the shared helper along with device number
            // 1. Any parsing of "On" or "Off" happens there, not here.
            SetDevicePrimaryFunction(1, value);
        }


        /// <summary>
        /// Named by the Device1HasSecondaryFunction query, which is separate from the
        /// primary-function query. One device can therefore offer either function, both or neither.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device1HasSecondaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device1SecondaryFunction")]
        public void Device1SecondaryFunction([AvailableValues("On", "Off")] string value)
        {
            SetDeviceSecondaryFunction(1, value);
        }


        /// <summary>
        /// LED intensity and Do Not Disturb are gated by DeviceNAvailable, not by the function or
        /// sensor queries. Any present device offers them.
        /// </summary>
        [IsSupported("Extension_BeltaLin_IP", "Device1Available", OperationType.Get)]
        [ProgrammableOperation("^Device1LEDIntensity")]
        public void Device1LEDIntensity([Max(10), Min(0), Display("Intensity"), Default(5)] int intensity)
        {
            // The 0 to 10 range and the default of 5 exist only as parameter attributes. This
            // method passes the integer through without checking it. For example, a direct call
            // with 12 reaches SetDeviceLEDIntensity(1, 12) as is.
            SetDeviceLEDIntensity(1, intensity);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device1Available", OperationType.Get)]
        [ProgrammableOperation("^Device1DnD")]
        public void Device1DnD([AvailableValues("Off", "1 Hour", "5 Hours", "12 Hours", "1 Day", "3 Days", "5 Days", "Permanent")] string value)
        {
            // The chosen text, such as "5 Hours" or "Permanent", is forwarded verbatim. The helper
            // receives the display strings, not a number of hours.
            SetDeviceDnD(1, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device2HasPrimaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device2PrimaryFunction")]
        public void Device2PrimaryFunction([AvailableValues("On", "Off")] string value)
        {
            // Same forwarding as Device1PrimaryFunction with the number 2. A copy-paste slip in
            // this constant would send the command to the wrong device without any error.
            SetDevicePrimaryFunction(2, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device2HasSecondaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device2SecondaryFunction")]
        public void Device2SecondaryFunction([AvailableValues("On", "Off")] string value)
        {
            // Forwards with device number 2; gated by Device2HasSecondaryFunction.
            SetDeviceSecondaryFunction(2, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device2Available", OperationType.Get)]
        [ProgrammableOperation("^Device2LEDIntensity")]
        public void Device2LEDIntensity([Max(10), Min(0), Display("Intensity"), Default(5)] int intensity)
        {
            // No range check here either; the 0 to 10 bounds are attribute metadata only.
            SetDeviceLEDIntensity(2, intensity);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device2Available", OperationType.Get)]
        [ProgrammableOperation("^Device2DnD")]
        public void Device2DnD([AvailableValues("Off", "1 Hour", "5 Hours", "12 Hours", "1 Day", "3 Days", "5 Days", "Permanent")] string value)
        {
            // Passes the DnD string unchanged for device 2.
            SetDeviceDnD(2, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device3HasPrimaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device3PrimaryFunction")]
        public void Device3PrimaryFunction([AvailableValues("On", "Off")] string value)
        {
            // Device 3 primary function, forwarded with the constant 3.
            SetDevicePrimaryFunction(3, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device3HasSecondaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device3SecondaryFunction")]
        public void Device3SecondaryFunction([AvailableValues("On", "Off")] string value)
        {
            // Device 3 secondary function, forwarded with the constant 3.
            SetDeviceSecondaryFunction(3, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device3Available", OperationType.Get)]
        [ProgrammableOperation("^Device3LEDIntensity")]
        public void Device3LEDIntensity([Max(10), Min(0), Display("Intensity"), Default(5)] int intensity)
        {
            // Device 3 LED intensity; the integer is forwarded unchecked.
            SetDeviceLEDIntensity(3, intensity);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device3Available", OperationType.Get)]
        [ProgrammableOperation("^Device3DnD")]
        public void Device3DnD([AvailableValues("Off", "1 Hour", "5 Hours", "12 Hours", "1 Day", "3 Days", "5 Days", "Permanent")] string value)
        {
            // Device 3 DnD; the display string is forwarded as chosen.
            SetDeviceDnD(3, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device4HasPrimaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device4PrimaryFunction")]
        public void Device4PrimaryFunction([AvailableValues("On", "Off")] string value)
        {
            // Device 4 primary function, forwarded with the constant 4.
            SetDevicePrimaryFunction(4, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device4HasSecondaryFunction", OperationType.Get)]
        [ProgrammableOperation("^Device4SecondaryFunction")]
        public void Device4SecondaryFunction([AvailableValues("On", "Off")] string value)
        {
            // Device 4 secondary function, forwarded with the constant 4.
            SetDeviceSecondaryFunction(4, value);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device4Available", OperationType.Get)]
        [ProgrammableOperation("^Device4LEDIntensity")]
        public void Device4LEDIntensity([Max(10), Min(0), Display("Intensity"), Default(5)] int intensity)
        {
            // Device 4 LED intensity; same unchecked pass-through as the other three devices.
            SetDeviceLEDIntensity(4, intensity);
        }


        [IsSupported("Extension_BeltaLin_IP", "Device4Available", OperationType.Get)]
        [ProgrammableOperation("^Device4DnD")]
        public void Device4DnD([AvailableValues("Off", "1 Hour", "5 Hours", "12 Hours", "1 Day", "3 Days", "5 Days", "Permanent")] string value)
        {
            // Device 4 DnD, the last of the sixteen operations.
            SetDeviceDnD(4, value);
        }

        /// <summary>
        /// These public bool methods are the targets named by string in the IsSupported attributes
        /// above. Renaming one without updating those strings breaks the link between the attribute
        /// and its method.
        /// </summary>
        public bool Device1Available()
        {
            // The answer comes entirely from the base DeviceAvailable for number 1; nothing is
            // cached here, so each call asks again.
            return DeviceAvailable(1);
        }

        /// <summary>
        /// Gates the nine Device1 Humidity, TVOC and CO2 events.
        /// </summary>
        public bool Device1HasSensors()
        {
            return DeviceHasSensors(1);
        }

        /// <summary>
        /// Gates only the three Device1 PM25 events.
        /// </summary>
        public bool Device1HasSensorsPM25()
        {
            return DeviceHasSensorsPM25(1);
        }

        /// <summary>
        /// Gates the Device1PrimaryFunction operation.
        /// </summary>
        public bool Device1HasPrimaryFunction()
        {
            return DeviceHasPrimaryFunction(1);
        }

        /// <summary>
        /// Gates the Device1SecondaryFunction operation.
        /// </summary>
        public bool Device1HasSecondaryFunction()
        {
            return DeviceHasSecondaryFunction(1);
        }

        /// <summary>
        /// Gates Device2LEDIntensity and Device2DnD.
        /// </summary>
        public bool Device2Available()
        {
            return DeviceAvailable(2);
        }

        /// <summary>
        /// Gates the Device2 Humidity, TVOC and CO2 events.
        /// </summary>
        public bool Device2HasSensors()
        {
            return DeviceHasSensors(2);
        }

        /// <summary>
        /// Gates the Device2 PM25 events.
        /// </summary>
        public bool Device2HasSensorsPM25()
        {
            return DeviceHasSensorsPM25(2);
        }

        /// <summary>
        /// Gates Device2PrimaryFunction.
        /// </summary>
        public bool Device2HasPrimaryFunction()
        {
            return DeviceHasPrimaryFunction(2);
        }

        /// <summary>
        /// Gates Device2SecondaryFunction.
        /// </summary>
        public bool Device2HasSecondaryFunction()
        {
            return DeviceHasSecondaryFunction(2);
        }

        /// <summary>
        /// Gates Device3LEDIntensity and Device3DnD.
        /// </summary>
        public bool Device3Available()
        {
            return DeviceAvailable(3);
        }

        /// <summary>
        /// Gates the Device3 Humidity, TVOC and CO2 events.
        /// </summary>
        public bool Device3HasSensors()
        {
            return DeviceHasSensors(3);
        }

        /// <summary>
        /// Gates the Device3 PM25 events.
        /// </summary>
        public bool Device3HasSensorsPM25()
        {
            return DeviceHasSensorsPM25(3);
        }

        /// <summary>
        /// Gates Device3PrimaryFunction.
        /// </summary>
        public bool Device3HasPrimaryFunction()
        {
            return DeviceHasPrimaryFunction(3);
        }

        /// <summary>
        /// Gates Device3SecondaryFunction.
        /// </summary>
        public bool Device3HasSecondaryFunction()
        {
            return DeviceHasSecondaryFunction(3);
        }

        /// <summary>
        /// Gates Device4LEDIntensity and Device4DnD.
        /// </summary>
        public bool Device4Available()
        {
            return DeviceAvailable(4);
        }

        /// <summary>
        /// Gates the Device4 Humidity, TVOC and CO2 events.
        /// </summary>
        public bool Device4HasSensors()
        {
            return DeviceHasSensors(4);
        }

        /// <summary>
        /// Gates the Device4 PM25 events.
        /// </summary>
        public bool Device4HasSensorsPM25()
        {
            return DeviceHasSensorsPM25(4);
        }

        /// <summary>
        /// Gates Device4PrimaryFunction.
        /// </summary>
        public bool Device4HasPrimaryFunction()
        {
            return DeviceHasPrimaryFunction(4);
        }

        /// <summary>
        /// Gates Device4SecondaryFunction.
        /// </summary>
        public bool Device4HasSecondaryFunction()
        {
            return DeviceHasSecondaryFunction(4);
        }

        #endregion

        /// <summary>
        /// This differs from the lambdas in SetRoomId. The delegate is captured as passed, and
        /// delegates are immutable, so the returned action always raises exactly the handlers
        /// attached at the moment this was called. If the event had no subscribers then, the
        /// argument is null and the action does nothing, even if handlers subscribe later.
        /// </summary>
        private Action checkExtensionEvent(EventHandler myEvent)
        {

            // Raises with this object as sender and a new empty EventArgs, the same shape the
            // SetRoomId map uses.
            return () => { if (myEvent != null) myEvent(this, new EventArgs()); };
        }
    }
}
