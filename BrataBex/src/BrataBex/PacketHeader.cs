using System;
using System.IO;

namespace BrataBex
{
    #region PacketHeader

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
		
        public static string FormatAddress(ulong rd)
        {
            byte left= (byte) rd;
            ulong old= rd;
            int remaining= 8;

            const string  format= "{0}.{1}.{2}.{3}";
            byte second= (byte)(old >> remaining);
            byte third= (byte)(rd >> 16);
            byte fourth= (byte)(rd >> 24);

            object[] obj= { left, second, third, fourth }; 

            return string.Format(format,obj);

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
            binWriter.Write((UInt32)this.SourceAddress);
            binWriter.Write((UInt32)this.DestinationAddress);
		}

        public void ReadFrom(BinaryReader binReader)
        {
            byte first = binReader.ReadByte();
            VersionLength = first;
            TypeOfService = binReader.ReadByte();
            short length = binReader.ReadInt16();
            TotalLength = length;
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
