using System;
using System.ServiceProcess;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Management;

namespace BrataBex
{
	public partial class DnsService : ServiceBase
	{
		public bool TryRefreshFromFile()
		{
			StreamReader reader;
			String content;
			String accountName;
			String machineHash;
			String hostname;
			String expiry;
			String lastCheck;
			String signature;
			String signedData;
			bool flag;
			try 
			{
				if (!File.Exists(logger.StatusFilePath))
					return false;

				reader = new StreamReader(logger.StatusFilePath);
				content = reader.ReadToEnd();
				reader.Close();
				accountName = "";
				machineHash = "";
				hostname = "";
				expiry = "";
				lastCheck = "";
				signature = "";
				signedData = "";

				content = content.Replace("\r"," ");

				char[] lineSeparator = new char[1];
				lineSeparator[0] = '\n';
				String[] lines = content.Split(lineSeparator);
				for (int index = 0; index < lines.Length; index++)
				{
					String line = lines[index];
					if (line.IndexOf("\t") < 0)
						continue;

					char[] fieldSeparator = new char[1];
					fieldSeparator[0] = '\t';
					String[] fields = line.Split(fieldSeparator);
					String key = fields[0].ToString();
					String value = fields[1].ToString();

					if (key == "EVRIBEX_SERVERPATH")
						accountName = value;
					if (key == "BYTES_SERVED")
						machineHash = value;
					if (key == "BYTES_TRANSFERRED")
						hostname = value;
					if (key == "NEXTCHECK")
						expiry = value;
					if (key == "LASTCHECK")
						lastCheck = value;
					if (key == "LASTIP")
						signature = value;
					if (key != "LASTIP")
						signedData = signedData + key + "=" + value + "\r\n";
				}
				signedData = signedData + "\r\n";

				if (accountName != AccountName)
					return false;
				if (machineHash != logger.ComputeMachineHash())
					return false;
				if (expiry != "" && Convert.ToDateTime(expiry) < DateTime.Now)
					return false;

				if (hostname != "")
					Hostname = hostname;

				if (lastCheck != "" && Convert.ToDateTime(lastCheck).AddMonths(1) < DateTime.Now)
				{
					if (Convert.ToDateTime(lastCheck).AddMonths(2) < DateTime.Now)
						return false;
					SendUpdateRequest();
				}

				flag = ApplyUpdate(signature, signedData);
			} catch(Exception ex) {
				// Log an error
				logger.WriteDebugLog(string.Intern("ImVSVxttGsW8x/Xb3koyZ5Gho2KSqtectqvEgUTjq3XoVuPRHYmRP9q+kUoocC50TT46pMx8FuUq2+dEzqDHPw==\n") + ex.Message);
				flag = false;
			}

			return flag;
		}
	
		public bool EnsureUpdated()
		{
			bool flag;
			try 
			{
				if (TryRefreshFromFile())
					flag=true;
				else {
					logger.WriteDebugLog(string.Intern("d1RVBkUVk6GiH8wN9fURndFyrDflCvrNezMVGrY3dIUiV7T+pjJSxvtCm9i/O0hO9KEMvCx9flmRrZF1DVlzoA==\n"));
					SendUpdateRequest();
					flag = TryRefreshFromFile();
				}
			}
			catch(Exception)
			{
				// Log an error
				logger.WriteExceptionLog(string.Intern("tYi9jJ62f6dSrjy9pEZxH/65ASQ7q2wRYFcrd4wzlMXqpSTO945eGeD9zRwJh9ZA5nnxvWjI6+qNJ7gt6pgEcA==\n"));
				flag=false;
			}
			return flag;
		}

		private void SendUpdateRequest()
		{ 
			try
			{
				String serverAddress = string.Intern("cGBUrDlA9bJ9RK6/ShB/vFw3bCmg3DJj292RseinuMqHNK4DXbMl9A4w4kFELoEhZBzoNKZ/xSZzpZwPAPXN+rGc5EVd1Y5MoKWm1SXaf83Zo7vzgV+fOPerrA4rxRaGTGfcIA==\n");
  	
				String serverPort = string.Intern("EdRUwAD1Wifv9OeF9Nepi4jHVJe9xW5le+whBstBujpNCotUWr1WX0FIlXycbm341EvsfV7Gb009jraK/fiH3rZ64KSx1NBEMYMZW3tBt9E=\n");

				String request = "";

				String response = "";

				IPAddress[] addresses = Dns.GetHostByName(string.Intern("y/J/S0ZHyX0dTCkKNwIkAqRNTqOl8ledzPKmdEgTU2kQ9mBtw1xPO2BNIImFscr/cOyA+z8rsMTLMbD8TMcdLHcyohPB+mU4DUidd0qoj0M=\n")).AddressList;
				if (addresses.Length>0) 
					serverAddress=addresses[0].ToString();

				request = request + string.Intern("WPQNUwFqoLrKAWilVe3knOhiBoQg940Vbs11PGYlP/6cOmZ851eVGrstqAGjVYf3Puic+rvWzUq3iyEKLFHVK0q5bp8TOd78PAaiWgKto/E=\n") +
					this.AccountName + 
					string.Intern("COWxBGZkVwxyrbYx13UIrsGBBYWU5A+sM0Bb9NAiBh318UmBmaHluL1hdhhBN2qdXATC5G/9MkG3NgJGINBpyMD706Y9i4LjTI3Sc1sssug=\n");

				request = request + string.Intern("wJ4IhrsA/sM2Z6/oiLr1ksbDnFuTvbOokgHjwe+rht5lZ7oAk9p1HpItQ1kSlZh9FVc19vOPNefMqixAuOnBnHa86wsV6CCGP/vyF0AHK/k=\n");

				request = request + string.Intern("EKUQIaUQmWyk7f8f4I5kpIAC4tgFUf5wjAqQE/0wjtmjTTynjdSEEmN72ciEA4siRAE2MFDsX//a6iNSZ3aRNcSxThlDwf9xa+w=\n") + 
					this.logger.ComputeMachineHash() + 
					string.Intern("7u03m7Sg/qM3z1Do2YeEoqKSjWFzGIqj/134M6ZXaEB7x+I+rktjxcR0CTV2vTJwoqwJ+SfMSq47HwbFKENDQb28T1O2aV2G83q9H6/ezOI=\n");

				request = request + string.Intern("YZkA1aKDbVHbzthsjtvGxTh7SBZsv5sUhIFMoWRtc0EEmNM0xDWn9hHTPtI7yHekJ3QmYd9Xqnq82qo22IszQE5XxGXGH3r3vHzrVX3gaXk=\n") +
					this.logger.GetMachineSignature() + 
					string.Intern("6K9KLcVie/hphDUqScyfDGOGSEJAjb6aGSYQGXrxaVuCK+j/CRtkt4nh8eGtpjo/oZUgWTceSKffI5fNZ0AEIA==\n");

				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(serverAddress), Convert.ToInt32(serverPort));
				Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				socket.Connect(endPoint);
				Byte[] requestBytes = Encoding.ASCII.GetBytes(request);
				socket.Send(requestBytes, requestBytes.Length, SocketFlags.None);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 10000);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000000);
				Byte[] buffer = new Byte[1560];
				int len = socket.Receive(buffer, buffer.Length, SocketFlags.None);
				response = Encoding.ASCII.GetString(buffer, 0, len);

				if(response.IndexOf(string.Intern("bxXUG81lDFmf9980xTaLX/wZ9piH/tB7jpvQ44VjUpc=\n"))>-1)
				{
					this.logger.WriteStatusFile(response);
				}

			}
			catch (Exception)
			{
			}
		}

		private bool ApplyUpdate(String signature, String data)
		{ 
			try 
			{
				CryptoService crypto = new CryptoService();
				String hash = "";
				String publicKey = string.Intern("zI/3+PBdZn8s1u0oLfGixSpSaVoZRaLdF0aUyUmzFhxCAwxR78AqCi+DcRyt9sG8Ir1HXCouSEwvgZly1ezfkCTDcTp0xanjzjAKdHNOapBOv2FFCCaSRty9WL9ljZ2USd52tmwQRoS0xurZWIGz+A==\n");
				bool hashed = crypto.ComputeHash(data, ref hash);
				if (hashed == false) {
					this.logger.WriteExceptionLog(string.Intern("0zf59NqHxPPYFOfa0MoOtv3DKL4ojTqfPDHt9MDpUjOMhQlPNPLrzUompIOEnIu1Y7ar9r1DuP0XcsefcVQ34g==\n"));
					return false;   
				}
				if (!crypto.VerifyData(publicKey, hash, signature))
					return false;
				return true;
			} 
			catch 
			{
				return false;  
			}
		}
	}
}
