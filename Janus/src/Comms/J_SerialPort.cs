using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using System;
using Janus.Utils;
using System.Text;
using System.Runtime.CompilerServices;
using Janus.Debug;

namespace Janus.Comms
{


    /// <summary>
    /// Crestron System Independent Class encapsulating communication driver for Serial
    /// Works in all Crestron systems as SIMPL+ or SIMPL# libray
    /// </summary>
    class J_SerialPort : CommsInterface, IDisposable
    {

        /// <summary>
        /// Serial transport whose bytes pass through SIMPL+; the port itself has no connection
        /// state.
        /// </summary>
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(J_SerialPort).FullName);

        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;




        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

        public delegate void J_SerialPortRXEventHandler(J_SerialPort j_Socket, Byte[] theData);

        /// <summary>
        /// Routes received data events.
        /// </summary>
        private event J_SerialPortRXEventHandler _DataRX;


        /// <summary>
        /// Propogates received serial data to
        /// subscribed mechanisms.
        /// </summary>
        public event J_SerialPortRXEventHandler DataRX
        {
            add
            {
                // The Sync lock guards add and remove, but raising _DataRX does not take it.
                J_SerialPortRXEventHandler_Lock.Lock();

                try
                {
                    _DataRX += value;
                }
                finally
                {
                    J_SerialPortRXEventHandler_Lock.Unlock();
                }
            }
            remove
            {
                J_SerialPortRXEventHandler_Lock.Lock();

                try
                {
                    _DataRX -= value;
                }
                finally
                {
                    J_SerialPortRXEventHandler_Lock.Unlock();
                }
            }
        }


        /// <summary>
        /// Serail Tx delegate might for example hook to the SIMPL+ serial out.
        /// </summary>
        public StringParamDelegate SerialTxDelegate { get; set; }


        /// <summary>
        /// Locks the event raise functions to the lastest consumers
        /// </summary>
        private Sync J_SerialPortRXEventHandler_Lock = new Sync();



        //Constructor
        //Value by default
        public J_SerialPort()
        {





        }


        public void Dispose()
        {


        }


        /// <summary>
        /// Called by SIMPL+ when serial data is received.
        /// </summary>
        /// <param name="msg"></param>
        public void SimplRxSerialMessage(SimplSharpString msg)
        {
            this.dataReceived(msg.ToString());

        }

        /// <summary>
        /// Called by native TX + Session Simpl Port receive
        /// </summary>
        /// <param name="rx"></param>
        private void dataReceived(string rx)
        {
            if (_DataRX != null)
            {
                // Each subscriber set gets its own fresh byte array, so one cannot change
                // another's data.
                var data = Comms.BYTE_ENCODING.GetBytes(rx);
                _DataRX(this, data );
            }
            if(onReceivedFromNetwork != null)
            {
                var data = Comms.BYTE_ENCODING.GetBytes(rx);
                onReceivedFromNetwork(data);
            }
        }

        /// <summary>
        /// Send data.
        /// </summary>
        /// <param name="msg"></param>
        public void SendData(Byte[] msg)
        {

            DBG.d("Serial send: " + msg.Length );

            if (SerialTxDelegate != null)
            {
                // Bytes are turned back into a string with the same Comms.BYTE_ENCODING used on
                // receive, so the bytes survive the round trip only if that encoding maps them
                // one-to-one.
                SerialTxDelegate(Comms.BYTE_ENCODING.GetString(msg, 0, msg.Length));
            }
            else
            {
                DBG.e("Please call SetSerialTxDelegate before sending serial message");
            }
        }

        #region NetworkDriverInterface Members

        /// <summary>
        /// INetworkDriverInterface Method
        /// </summary>
        public bool IsConnected { get { return true;  } }

        /// <summary>
        /// Signal the port as connected.
        /// </summary>
        public void Connect()
        {
            if (onConnectionStatusChanged != null)
            {
                onConnectionStatusChanged(true);
            }
        }

        /// <summary>
        /// Signal the port as disconnected.
        /// </summary>
        public void Disconnect()
        {
            if (onConnectionStatusChanged != null)
            {
                onConnectionStatusChanged(false);
            }
        }

       

        #endregion

    }

}
