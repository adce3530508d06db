/*
 * Reads the serial number of the volume at a drive letter through the Win32 GetVolumeInformation
 * call and returns it as uppercase hex.
 */
using System.Management;
using System.Runtime.InteropServices;

namespace BrataBex
{
	public class VolumeInfo
	{
		[DllImport("kernel32.dll")]
		private static extern int GetVolumeInformation
			(
			string lpRootPathName,
			string lpVolumeNameBuffer,
			int nVolumeNameSize,
			ref int lpVolumeSerialNumber,
			int lpMaximumComponentLength,
			int lpFileSystemFlags,
			string lpFileSystemNameBuffer,
			int nFileSystemNameSize
			);

		public static string GetVolumeSerial(string driveletter)
		{
			int serial = 0;
			GetVolumeInformation(driveletter + @":\", null, 256, ref serial, 0, 0, null, 256);
			// Serial stays 0 unless the call sets it; negative values print as two's complement,
			// so -1 gives "FFFFFFFF".
			return serial.ToString(@"X");
		}
	}
}
