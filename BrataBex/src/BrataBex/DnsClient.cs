using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BrataBex
{
    public class DnsClient
    {
        #region Members

        private int identifier;
        private uint transactionID;
        private uint sequenceNumber;
        private DateTime txTimeStamp;
        private Socket icmpSocket = null;
        private  ManualResetEvent replyEvent = null;
        private bool received;
        #endregion

        #region Constructor
        public DnsClient()
        {
            sequenceNumber= 0;
            replyEvent = new ManualResetEvent( false );
            // Make a socket
            icmpSocket= new Socket(AddressFamily.InterNetwork,
                SocketType.Raw, ProtocolType.Icmp );
        }
        #endregion

        #region Send methods

        public bool Send( string ipAddress, int identifier, uint transactionID)
        {
            try
            {

                this.identifier= identifier;
                this.transactionID= transactionID;

                // Convert datagram to byte array
                byte [] bytes= this.Format();

                IPEndPoint iep =   new IPEndPoint(IPAddress.Parse(ipAddress), 0); 
				icmpSocket.SendTo(bytes, iep );

            }
            catch ( Exception ex)
            {
                return false;
            }
            return true;
        }

        byte[] Format()
        {
            sequenceNumber++;

            if (sequenceNumber > 1000) //just in case it wanders off
                sequenceNumber= 1;

            //write out 8 padding 'E' bytes
            Packet packet= new Packet(8, 'E');
            
			packet.body.MessageType = 8;
			packet.body.Code = 0;
            packet.body.Identifier =(ushort)identifier;
            packet.body.SequenceNumber = (ushort)sequenceNumber;
            packet.body.TransactionId = (int)transactionID;

            txTimeStamp= DateTime.Now;
            packet.body.TimeStamp = (ulong)DateTime.Now.Ticks;

            MemoryStream memStream= new MemoryStream();
            BinaryWriter bw= new BinaryWriter (memStream);
            packet.WriteTo (bw);
			byte[] bytes=memStream.ToArray();
			 memStream.Close();
			return bytes;
			
        }

        #endregion

        #region Receive Methods
       
        static uint GetAvailBytes(Socket socket)
        {
            const int FIONREAD= 1074030207;
            byte[] optval = BitConverter.GetBytes(0);
            byte[] optOutValue= BitConverter.GetBytes(0);
            int status= socket.IOControl(FIONREAD, optval, optOutValue);
            uint avail= BitConverter.ToUInt32(optOutValue,0);
            return avail;
        }

        public bool Receive()
        {
            // Check bytes
            uint nBytes = GetAvailBytes(icmpSocket);

            if ( nBytes <= 0 )
                return false;

            try
            {
                // Get data
                byte[] buffer= new Byte[ (int)nBytes ];  
                icmpSocket.Receive( buffer);

                return ( ParseResponse (buffer, (int)nBytes) );
            }

            catch ( Exception ex )
            {
                return false;
            }
        }

        public bool IsValidHeader(byte[] header, int n)
        {
            bool rc = false;

            if (n >= 36)
            {
                if (header[20] != 0)
                    return false;

                int replyIdentifier = header[24] + (header[25] << 8);
                if (replyIdentifier != identifier)
                    return false;

                int id = header[32] + (header[33] << 8) + (header[34] << 16) + (header[35] << 24);
                if (id != this.transactionID)
                    return false;

                rc = true;
            }
            return rc;
        }

        /// <summary>
        /// Parses a received reply and checks that it answers the last request.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public bool ParseResponse(byte[] header, int n)
        {
            if (n < 36) return false;

            MemoryStream memStream = new MemoryStream(header, 0, n, false);
            BinaryReader reader = new BinaryReader(memStream);
            ReceivedMessage message = new ReceivedMessage();
            message.ReadFrom(reader);
            memStream.Close();

            byte replyType = message.body.MessageType;
            int replyIdentifier = message.body.Identifier;
            uint id = (uint)message.body.TransactionId;

            if (replyType != 0 || replyIdentifier != identifier)
                return false;

            if (this.transactionID != id)
                return false;

            return true;
        }

        public bool BeginReceive()
        {
            try
            {
                replyEvent.Reset();
                received = false;

                // Construct the Buffer object
                ReceiveState state = new ReceiveState();
                state.socket = icmpSocket;

                EndPoint receiveFrom= new IPEndPoint(IPAddress.Any, 0);
                // Communicate with the socket
                icmpSocket.BeginReceiveFrom( state.buffer, 0, ReceiveState.BufferSize,
                    SocketFlags.None, ref receiveFrom,
                    new AsyncCallback(OnReceive), state );

                if (replyEvent.WaitOne(5000) == false)
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }

            return received;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        /// <param name="ar"></param>
        public void OnReceive(IAsyncResult ar)
        {
            try
            {
                // Retrieve cast the async state object
                ReceiveState state = (ReceiveState) ar.AsyncState;     
                Socket handler = state.socket;

                // Complete the BeginReceiveFrom() asynchronous operation
                EndPoint receiveFrom= new IPEndPoint(IPAddress.Any,0);
                int iRx = handler.EndReceiveFrom( ar, ref receiveFrom );

                if (ParseResponse (state.buffer, iRx) == true)
                {
                    received = true;
                    replyEvent.Set();
                    return; //success
                }
                // Start another receive operation
                handler.BeginReceiveFrom( state.buffer, 0, 
                    ReceiveState.BufferSize, SocketFlags.None, 
                    ref receiveFrom, 
                    new AsyncCallback(this.OnReceive),
                    state );
            }

            catch (Exception ex)
            {
                replyEvent.Set();
            }
        }
        #endregion

        #region Close Methods

        public void Close()
        {
            icmpSocket.Close();
        }
        #endregion
    }
}
