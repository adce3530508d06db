using System;
using System.IO;

namespace BrataBex
{
    #region PacketBody

    /// <summary>
    /// Fixed 16-byte layout: type, code, checksum, identifier, sequence, 32-bit timestamp,
    /// transaction id. BinaryWriter writes multibyte fields little-endian.
    /// </summary>
    public class PacketBody
    {
        #region Fields

        byte messageType;
        private byte code = 0;
        private ushort checksum = 0;

        ushort identifier, sequenceNumber;
        ulong  timeStamp;
        int transactionId;

        #endregion

        #region Members

        public byte MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        public byte Code
        {
            get { return code; }
            set { code = value; }
        }

        public ushort Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        public ushort Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        public ushort SequenceNumber
        {
            get { return sequenceNumber; }
            set { sequenceNumber = value; }
        }

        public ulong TimeStamp
        {
            get { return this.timeStamp; }
            set { timeStamp = value; }
        }

        public int TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }
		#endregion

        #region IO Members

        public void WriteTo(BinaryWriter binWriter)
        {
            binWriter.Write(MessageType);
            binWriter.Write(Code);
            binWriter.Write(Checksum);
            binWriter.Write(Identifier);
            binWriter.Write(SequenceNumber);
            // Only the low 32 bits of TimeStamp are written, and ReadFrom reads back 32 bits, so
            // higher bits are lost on a round trip.
            binWriter.Write((UInt32)TimeStamp);
            binWriter.Write(TransactionId);
        }
       
		public void ReadFrom(BinaryReader binReader)
        {
            MessageType = binReader.ReadByte();
            Code = binReader.ReadByte();
            Checksum = binReader.ReadUInt16();
            Identifier = binReader.ReadUInt16();
            SequenceNumber = binReader.ReadUInt16();
            TimeStamp = binReader.ReadUInt32();
            TransactionId = binReader.ReadInt32();
        }

        /// <summary>
        /// Adds the 16-bit words of every field except Checksum. The sum is returned unfolded, so
        /// it can exceed 0xFFFF. Example: MessageType 8 and Code 1 give 8 + (1 &lt;&lt; 8) = 264 as
        /// the first word.
        /// </summary>
        public uint ComputeChecksum()
        {
            uint sum = 0;
            sum += (ushort)(MessageType + (Code << 8));
            sum += Identifier;
            sum += SequenceNumber;
            sum += (ushort)TimeStamp;
            sum += (ushort)(TimeStamp >> 16);
            sum += (ushort)TransactionId;
            sum += (ushort)(TransactionId >> 16);
            return sum;
        }
        #endregion
    }
    #endregion
}
