using System;
using System.Windows.Forms;
using System.Management;
using System.Runtime.InteropServices;

namespace RalteNia
{
	/// <summary>
	/// 获取硬盘序列号
	/// </summary>
	public class VolumeSerialReader
	{
        [DllImport("kernel32.dll")]
        private static extern  int GetVolumeInformation(
            string lpRootPathName,
            string lpVolumeNameBuffer,
            int nVolumeNameSize,
            ref int lpVolumeSerialNumber,
            int lpMaximumComponentLength,
            int lpFileSystemFlags,
            string lpFileSystemNameBuffer,
            int nFileSystemNameSize);

        /// <summary>
        /// 获取指定驱动器的序列号
        /// </summary>
        public static String GetVolumeSerial(String drive)
        {
            //drive指定的驱动器(如：C)
            int volumSerialNumber = 0;//用来接收序列号值的变量  
            int maximumComponentLength = 0; //用来接收文件名的最大长度的变量  
            int fileSystemFlags = 0;//用来接收文件系统标志的变量  

            GetVolumeInformation(drive + @":\", null, 256, ref volumSerialNumber, maximumComponentLength,
                fileSystemFlags, null, 256);

            return (volumSerialNumber.ToString("X"));//把序列号值的数值类型 以  十六进制的字符串输出
        }
	}
}
