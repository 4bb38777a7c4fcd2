/*
 * Connects the gateway framework to a BeltaLin object obtained from BeltaLin.Get. The constructor
 * relays that object's connection changes and turns its extension announcements into paired
 * devices, which are registered with the gateway and recorded in _pairedExtensions by extension
 * id. That dictionary is also where XML and translation bodies for an extension are delivered. The
 * three SetUserAttribute overloads all funnel into the UserAttributeChanged event, which Platform
 * handles. Dispose disposes every recorded extension and then the BeltaLin object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.BasicDriver;
using RADCommon.Devices.Gateway.Interfaces;
using Crestron.RAD.DeviceTypes.Gateway;
using Janus.Crestron.BeltaLin;
using Janus.Debug;
using PDRIVER = Janus.Crestron.BeltaLin.Extension_BeltaLin_IP;

namespace PlatformSolution
{
    public class PlatformProtocol : AGatewayProtocol
    {
        public const int OPERATIONAL = Janus.MessageHandler.MessageHandlerBase.OPERATIONAL;

        /// <summary>
        /// The setter keeps a local copy and pushes the value into the BeltaLin object, so both
        /// agree.
        /// </summary>
        internal string Stage
        {
            get { return _stage; }
            set
            {
                _stage = value;
                _instance.Stage = value;
            }
        }

        public event EventHandler<UserAttributesEventArgs> UserAttributeChanged;
        public event EventHandler<ConnectionStatusEventArgs> ConnectionChangeEvent;

        private readonly Debug DBG = new Debug( typeof( PlatformProtocol ).FullName );
        /// <summary>
        /// Every protocol object shares the one instance returned by BeltaLin.Get.
        /// </summary>
        public BeltaLin _instance = BeltaLin.Get;
        /// <summary>
        /// Defaults to "prod"; the constructor pushes this value into the BeltaLin object.
        /// </summary>
        private string _stage = "prod";

        /// <summary>
        /// Holds only extensions whose registration completed in AddPairedExtensionDevice, keyed by
        /// extension id.
        /// </summary>
        private readonly Dictionary<string, PDRIVER> _pairedExtensions =
                                                         new Dictionary<string, PDRIVER>();

        public PlatformProtocol( ISerialTransport trans, byte id ) : base( trans, id )
        {
            DBG.d( "ExtensionProtocol" );

            // Re-raises the status with this protocol as sender, for Platform's handler to set
            // Connected.
            _instance.ConnectionStatusChanged += ( object sender, ConnectionStatusEventArgs args ) =>
            {
                if ( null != ConnectionChangeEvent ) ConnectionChangeEvent( this, args );
            };

            _instance.ExtensionDeviceAvailable += (object sender, ExtensionDeviceAvailableEventArgs args) =>
            {
                // Announcements lacking an id or a name are ignored; the room id is passed through
                // unchecked.
                if ( null != args.ExtensionId && null != args.ExtensionName ) _createExtensionDevice( args.ExtensionId, args.ExtensionName, args.RoomId ); 
            };

            _instance.ExtensionDeviceUnavailable += (object sender, ExtensionDeviceUnavailableEventArgs args) =>
            {
                // A remove-all request deregisters every paired device and forgets them, so a
                // later pick of the same home announces them again.
                if ( args.RemoveAll ) {
                    // Clear runs after the loop because removing entries while enumerating Values
                    // would throw.
                    foreach ( PDRIVER pd in _pairedExtensions.Values ) {
                        RemovePairedExtensionDevice( pd );
                    }
                    _pairedExtensions.Clear();
                } else {
                    if ( null != args.ExtensionId ) _removeExtensionDevice( args.ExtensionId ); 
                }
            };

            // Any new protocol object resets the BeltaLin object's stage to the default.
            _instance.Stage = _stage;
            // Reports the initial state as OPERATIONAL or 0, but only if a handler is already
            // attached during construction.
            if ( null != ConnectionChangeEvent )
                this.ConnectionChangeEvent( this, new ConnectionStatusEventArgs( _instance.Operational  ? OPERATIONAL : 0, 0) );
        }

        private void _createExtensionDevice( string extensionId, string extensionName, int dorsaraRoomId )
        {
            DBG.d( string.Format( "_createExtensionDevice for {0}, {1}", extensionName, extensionId ) );

            // The BeltaLin object and room are set before registration, so the device has them
            // from the moment the gateway lists it.
            PDRIVER pd = new PDRIVER( extensionId, extensionName );
            pd.SetInstance( this._instance );
            pd.SetRoomId( dorsaraRoomId );

            AddPairedExtensionDevice( pd );
        }
        /// <summary>
        /// Registers the device with the gateway unless another device with the same id is already
        /// listed, then records it locally in either case; a failed registration records nothing.
        /// </summary>
        private void AddPairedExtensionDevice( PDRIVER pairedDevice )
        {
            DBG.d( "AddPairedExtensionDevice " + pairedDevice.PairedDeviceInformation.Name );
            var information = pairedDevice.PairedDeviceInformation;
            // A repeated announcement for a recorded id does nothing.
            if ( !_pairedExtensions.ContainsKey( information.Id ) ) {
                bool found = false;
                // Linear scan of the gateway's current device list for a matching id.
                foreach ( IDeviceInformation dev in this.Devices ) {
                    if ( dev.Id == information.Id ) {
                        found = true;
                        break;
                    }
                }
                if ( found ) {
                    DBG.w( "Device " + information.Id + " already registered");
                } else {
                    try {
                        try {
                            // Clears any stale registration under this id first; a failure here is
                            // only logged at verbose level and registration still proceeds.
                            this.RemovePairedDevice( information.Id );
                        } catch ( Exception ex ) {
                            DBG.v( "Didn't like removing device " + information.Id + ": " + ex );
                        }
                        this.AddPairedDevice( information, pairedDevice );
                        // The device is marked connected only after the gateway accepted it.
                        pairedDevice.SetConnectionStatus( true );
                        DBG.w( "Paired device " + information.Id + " registered");
                            
                    } catch (Exception ex) {
                        DBG.e( "Paired device " + information.Id + " not registered: " + ex );
                        // Returning here skips the dictionary insert, so a later announcement of
                        // the same id tries registration again.
                        return;
                    }
                }
                _pairedExtensions.Add( information.Id, pairedDevice );
            }
        }
        
        /// <summary>
        /// The extension is forgotten, so a later announcement registers it again. For an unknown id
        /// a temporary extension is built with the id as its name, so the gateway registration is
        /// still removed.
        /// </summary>
        private void _removeExtensionDevice( string extensionId )
        {
            if ( _pairedExtensions.ContainsKey( extensionId ) ) {
                PDRIVER pd = _pairedExtensions[ extensionId ];

                DBG.d( string.Format( "_removeExtensionDevice for {0}, {1}", pd.PairedDeviceInformation.Id, pd.PairedDeviceInformation.Name ) );
                RemovePairedExtensionDevice( pd );
                // Removing the entry lets a later announcement of this id register it again.
                _pairedExtensions.Remove( extensionId );
            } else {
                DBG.d( string.Format( "_removeExtensionDevice for {0}", extensionId ) );
                PDRIVER pd = new Extension_BeltaLin_IP( extensionId, extensionId );
                RemovePairedExtensionDevice( pd );
            }
        }

        /// <summary>
        /// Removal errors are logged at verbose level and swallowed, so callers such as the
        /// remove-all loop go on with the next device.
        /// </summary>
        private void RemovePairedExtensionDevice( PDRIVER pairedDevice )
        {
            DBG.d( "RemovePairedExtensionDevice " + pairedDevice.PairedDeviceInformation.Name );
            var information = pairedDevice.PairedDeviceInformation;
            try {
                this.RemovePairedDevice( information.Id );
            } catch ( Exception ex ) {
                DBG.v( "Didn't like removing device " + information.Id + ": " + ex );
            }
        }
        /// <summary>
        /// Each overload fills only the value field matching its type and raises the same event;
        /// the other fields keep their defaults.
        /// </summary>
        public override void SetUserAttribute( string attributeId, string attributeValue )
        {
            DBG.d( "SetUserAttribute: " + attributeId + " = " + attributeValue );
            var args = new UserAttributesEventArgs();
            args.attributeId = attributeId;
            args.stringAttributeValue = attributeValue;
            // Platform subscribes in Initialize, so the attribute ends up in its
            // onUserAttributeChanged switch.
            this.UserAttributeChanged( this, args );
        }

        public override void SetUserAttribute( string attributeId, bool attributeValue )
        {
            DBG.d( "SetUserAttribute: " + attributeId + " = " + attributeValue );
            var args = new UserAttributesEventArgs();
            args.attributeId = attributeId;
            args.boolAttributeValue = attributeValue;
            this.UserAttributeChanged( this, args );
        }

        public override void SetUserAttribute( string attributeId, ushort attributeValue )
        {
            DBG.d( "SetUserAttribute: " + attributeId + " = " + attributeValue );
            var args = new UserAttributesEventArgs();
            args.attributeId = attributeId;
            args.intAttributeValue = attributeValue;
            this.UserAttributeChanged( this, args );
        }

        public void Disconnect()
        {
            // Only logs; it closes no connection.
            DBG.d( "Disconnect" );
        }

        /// <summary>
        /// Handles only the debug command; stage changes go through Platform.ConsoleCommand
        /// instead.
        /// </summary>
        public void ConsoleCommand( string cmd )
        {
            String[] words = cmd.Split( ' ' );
            if ( words[ 0 ].ToLower().Contains( "debug" ) ) {
                Debug.ConsoleCommand( words );
            }
        }

        // callback for XmlLoader reading
        public void UpdateExtensionXML( string extensionId, string body )
        {
            DBG.d( string.Format( "UpdateExtensionXML - id : {0}", extensionId ) );

            // A null or empty id is ignored, and an id not yet paired is only logged, so the body
            // is dropped.
            if ( !string.IsNullOrEmpty( extensionId ) ) {
                if ( _pairedExtensions.ContainsKey( extensionId ) ) {
                    // The body is handed to the extension's PublicLoadXml unchanged.
                    _pairedExtensions[ extensionId ].PublicLoadXml( body );
                } else {
                    DBG.d( string.Format( "UpdateExtensionXML - id : {0} Not present", extensionId ) );
                }
            }
        }

        // callback for translation reading
        public void UpdateExtensionTranslation( string extensionId, string body )
        {
            // An unknown or empty id drops the translation body without logging.
            if ( !string.IsNullOrEmpty( extensionId ) && _pairedExtensions.ContainsKey( extensionId ) ) {
                _pairedExtensions[ extensionId ].loadTranslation( body );
            }
        }

        public override void Dispose()
        {
            DBG.d( "GatewayProtocol Dispose" );

            // Extensions are disposed before the BeltaLin object they were given in
            // _createExtensionDevice.
            foreach ( PDRIVER pd in _pairedExtensions.Values ) {
                DBG.d( "Device Dispose" );
                pd.Dispose();
            }

            if (_instance != null) {
                // _instance was obtained from BeltaLin.Get, not created here, yet it is disposed
                // here.
                _instance.Dispose();
            }

            // The base protocol is disposed last.
            base.Dispose();
        }
    }
}
