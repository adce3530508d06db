using System.IO;

namespace BrataBex
{
    #region Packet

    public class Packet
    {
        #region Fields

        private char[] padding;
        public PacketBody body = new PacketBody();

        #endregion

        #region Constructor
        public Packet(int size, char nChar)
        {
            padding = new char[size];
            for (int i = 0; i < size; i++)
                padding[i] = nChar;
        }
        #endregion

        #region IO members

        public void WriteTo(BinaryWriter binWriter)
        {
            UpdateChecksum();
            body.WriteTo(binWriter);
            binWriter.Write(padding);
        }

        private void UpdateChecksum()
        {
            uint sum = body.ComputeChecksum();

            for (int i = 0; i < padding.Length; i += 2)
                sum += (ushort)(padding[i] + (padding[i + 1] << 8));

            sum = (sum >> 16) + (sum & 0xFFFF);
            sum += (sum >> 16);

            body.Checksum = (ushort)~sum;
        }
        #endregion
    }
    #endregion
}
