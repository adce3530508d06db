using System.IO;

namespace BrataBex
{
    public class  ReceivedMessage
    {
        #region Fields

        public PacketHeader header = null;
        public PacketBody body = null;
        public char[] payload;

        #endregion

        #region IO Members

        public void ReadFrom(BinaryReader binReader)
        {
            // load the header first
            this.header = new PacketHeader();
            this.header.ReadFrom(binReader);

            this.body = new PacketBody();
            this.body.ReadFrom(binReader);

            int remaining =(int) binReader.BaseStream.Length - 36;
            payload = binReader.ReadChars(remaining);
        }
        #endregion
    }
}
