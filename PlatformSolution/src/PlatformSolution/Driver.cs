/*
 * Implements the gateway driver. Initialize builds a GenericTransport and a PlatformProtocol over
 * it, subscribes to the protocol's user-attribute and connection events, and publishes a link to
 * the protocol's web view as the Authorization attribute. Attribute changes come back through
 * onUserAttributeChanged, which sets the temperature scale on the protocol's BeltaLin instance or
 * runs a Support value as a console command. Connection events set Connected only for the
 * operational state. The stage console command needs the Protocol set by Initialize, and Dispose
 * detaches from the protocol before disposing it.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.WebScripting;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.BasicDriver;
using RADCommon.Devices.Gateway.Interfaces;
using Crestron.RAD.DeviceTypes.Gateway;
using Janus.Debug;
using Janus.Crestron.BeltaLin;

namespace PlatformSolution
{
    public class Platform : AGateway, ICloudConnected, ISerial
    {
        public const int OPERATIONAL = Janus.MessageHandler.MessageHandlerBase.OPERATIONAL;
        protected static readonly Debug DBG = new Debug( typeof( PlatformSolution.Platform ).FullName );
        public void ConsoleCommand( string cmd )
        {
            // The first word selects the command: "debug" goes to the debug console, "stage" sets
            // the stage from the second word (without one, nothing changes).
            String[] words = cmd.Split( ' ' );
            // Split always returns at least one element, so words[0] exists. The match is a
            // substring test, so any first word containing "debug" or "stage" is accepted.
            var first = words[ 0 ].ToLower();
            if ( first.Contains( "debug" ) ) {
                Debug.ConsoleCommand( words );
            } else if ( first.Contains( "stage" ) && words.Length > 1 ) {
                // Protocol is set to a PlatformProtocol in Initialize; this branch relies on that.
                PlatformProtocol plat = (PlatformProtocol) Protocol;
                // Only "qa" in any case selects qa; "stage QA" gives "qa", while "stage test"
                // gives "prod".
                plat.Stage = ( (words[ 1 ].ToLower() == "qa" ) ? "qa" : "prod");
            }
        }

        /// <summary>
        /// Static, so it is shared by every Platform; the Dispose of any instance that finds it set
        /// unregisters and disposes it.
        /// </summary>
        public static HttpCwsServer _server = null;

        public void Initialize()
        {
            try {
                DBG.d( "Initialise platform driver" );
                DBG.d( "Initialise Core Driver" );

                // The transport is created first because the protocol constructor takes it.
                ConnectionTransport = new GenericTransport();
                var prot = new PlatformProtocol( ConnectionTransport, Id );
                Protocol = prot;
                prot.UserAttributeChanged += onUserAttributeChanged;
                prot.ConnectionChangeEvent += onConnectionChangeEvent;

                prot._instance.DriverPath = DriverPath;

                // Reads the current IP address of Ethernet adapter 0 to build a link reachable
                // from the network.
                string addr = CrestronEthernetHelper.GetEthernetParameter( CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0 );
                string host = string.Format("http://{0}/cws/{1}/webview", addr, prot._instance.CwsPath.Trim('/'));
                this.ModifyUserAttribute( "Authorization", "Click here to authorize your Overture integration.", host );
            } catch ( Exception ex ) {
                // Failures are logged and not rethrown, so the steps after the failing one are
                // skipped silently.
                DBG.e("exception: " + ex);
            }
        }

        private void onUserAttributeChanged( object sender, UserAttributesEventArgs e )
        {
            switch(e.attributeId) {
                case "TemperatureScale" :
                    if ( Protocol != null ) {
                        var prot = ( (PlatformProtocol) Protocol );
                        string val = e.stringAttributeValue;
                        if ( string.IsNullOrEmpty( val ) ) {
                            DBG.d( "onUserAttributeChanged - TemperatureScale: F (from null)" );
                            prot._instance.TemperatureScale = "F";
                        } else if ( 'C' == val.ToUpper()[ 0 ] ) {
                            DBG.d( string.Format( "onUserAttributeChanged - TemperatureScale: C (from '{0}')", val ) );
                            prot._instance.TemperatureScale = "C"; 
                        } else {
                            DBG.d( string.Format( "onUserAttributeChanged - TemperatureScale: F (from '{0}')", val ) );
                            prot._instance.TemperatureScale = "F"; 
                        }
                    } else {
                        DBG.d( "onUserAttributeChanged - TemperatureScale not handled, protocol missing");
                    }
                    break;
                case "Support":
                    DBG.d( string.Format( "onUserAttributeChanged - Support : {0}", e.stringAttributeValue ) );
                    // The attribute value is treated as a full console command line, such as
                    // "debug ..." or "stage qa".
                    ConsoleCommand(e.stringAttributeValue);
                    break;
                default:
                    DBG.w( string.Format( "onUserAttributeChanged - attributeId : {0}, Not handled", e.attributeId ) );
                    break;
            }
        }

        private void onConnectionChangeEvent( object sender, ConnectionStatusEventArgs args )
        {
            // Any state other than OPERATIONAL, including intermediate ones, marks the driver
            // disconnected.
            Connected = ( OPERATIONAL == args.NewState );
        }

        public override void Dispose()
        {
            if ( null != Protocol ) {
                PlatformProtocol prot = ( (PlatformProtocol) Protocol );
                // Handlers are detached before the protocol is disposed, so events raised during
                // its shutdown no longer reach this driver.
                prot.UserAttributeChanged -= onUserAttributeChanged;
                prot.ConnectionChangeEvent -= onConnectionChangeEvent;
                prot.Dispose();
            }

            if ( null != _server ) {
                _server.Unregister();
                _server.Dispose();
            }

            // The base class is disposed last, after the protocol and server it may still
            // reference.
            base.Dispose();
        }
    }
}
