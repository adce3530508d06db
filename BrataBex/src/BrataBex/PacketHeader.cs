using System;
using System.IO;

namespace BrataBex
{
    #region PacketHeader

    /// <summary>
    /// Fixed 20-byte layout, read and written in the same field order. Each address takes 4 bytes,
    /// little-endian as BinaryWriter writes it.
    /// </summary>
    public class   PacketHeader
    {
        #region Fields

        byte versionLength;
        byte typeOfService;
        short totalLength;
        short identification;
        short fragmentOffset;
        byte timeToLive;
        byte protocol;
        ushort checksum;
        ulong sourceAddress;
        ulong destinationAddress;

        #endregion

        #region Properties
        public byte VersionLength
        {
            get{return versionLength;}
            set{versionLength= value;}
        }

        public byte TypeOfService 
        {
            get{return typeOfService;}
            set{typeOfService= value;}
        }

        public short TotalLength 
        {
            get{return totalLength;}
            set{totalLength= value;}
        }

        public short Identification 
        {
            get{return identification;}
            set{identification= value;}
        }

        public short FragmentOffset 
        {
            get{return fragmentOffset;}
            set{fragmentOffset= value;}
        }

        public byte TimeToLive 
        {
            get{return timeToLive;}
            set{timeToLive= value;}
        }

        public byte Protocol 
        {
            get{return protocol;}
            set{protocol= value;}
        }

        public ushort Checksum
        {
            get{return checksum;}
            set{checksum= value;}
        }

        public ulong SourceAddress
        {
            get{return this.sourceAddress;}
            set{sourceAddress= value;}
        }

        public ulong DestinationAddress
        {
            get{return destinationAddress;}
            set{destinationAddress= value;}
        }
		
        /// <summary>
        /// The low byte becomes the first octet, so 0x0100007F formats as 127.0.0.1. Bits above 32
        /// are ignored.
        /// </summary>
        public static string FormatAddress(ulong address)
        {
            byte first= (byte) address;

            const string  format= "{0}.{1}.{2}.{3}";
            byte second= (byte)(address >> 8);
            byte third= (byte)(address >> 16);
            byte fourth= (byte)(address >> 24);

            return string.Format(format, first, second, third, fourth);

        }
		#endregion

        #region IO members
		
		/// <summary>
		/// Write out the fundamental properties.
		/// </summary>
		/// <param name="binWriter"></param>
        public void WriteTo(BinaryWriter  binWriter)
        {
            binWriter.Write(VersionLength);
            binWriter.Write(TypeOfService);
            binWriter.Write(TotalLength);
            binWriter.Write(Identification);
            binWriter.Write(FragmentOffset);
            binWriter.Write(TimeToLive);
            binWriter.Write(Protocol);
            binWriter.Write(Checksum);
            // Only the low 32 bits of each address are written; ReadFrom restores them
            // zero-extended.
            binWriter.Write((UInt32)this.SourceAddress);
            binWriter.Write((UInt32)this.DestinationAddress);
		}

        /// <summary>
        /// Must mirror WriteTo field for field; any mismatch shifts every later field.
        /// </summary>
        public void ReadFrom(BinaryReader binReader)
        {
            VersionLength = binReader.ReadByte();
            TypeOfService = binReader.ReadByte();
            TotalLength = binReader.ReadInt16();
            Identification = binReader.ReadInt16();
            FragmentOffset = binReader.ReadInt16();
            TimeToLive = binReader.ReadByte();
            Protocol = binReader.ReadByte();
            Checksum = binReader.ReadUInt16();
            SourceAddress = binReader.ReadUInt32();
            DestinationAddress = binReader.ReadUInt32();
        }
        #endregion
    }
    #endregion
}
