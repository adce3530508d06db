using System.Net.Sockets;

namespace BrataBex
{
    #region ReceiveState

    /// <summary>
    /// Provides buffer for asynchronous socket operations.
    /// </summary>
    public class ReceiveState
    {
        public const int BufferSize= 256;
        /// <summary>
        /// Client  socket.
        /// </summary>
        public Socket socket = null;
        /// <summary>
        /// Receive  buffer.
        /// </summary>
        public byte[] buffer= new byte[BufferSize];
    }
    #endregion
}
