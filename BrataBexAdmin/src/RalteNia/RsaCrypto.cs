using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace RalteNia
{
	/// <summary>
	/// 加密解密
	/// </summary>
	public class RsaCrypto 
	{
        public RsaCrypto()
		{

		}
        /// <summary>
		/// 得到RSA密钥对
		/// </summary>
		/// <param name="privateKey">返回私钥</param>
		/// <param name="publicKey">返回公钥</param>
		public void GenerateKeyPair(out string privateKey, out string publicKey)
		{
			try
			{
				RSACryptoServiceProvider rsa=new RSACryptoServiceProvider();
				privateKey  =rsa.ToXmlString(true);
				publicKey =rsa.ToXmlString(false);
			}
			catch (Exception ex)
			{//生成公密钥错误
                throw ex;
			}
		}
		/// <summary>
		/// 用RSA公钥加密txt
		/// </summary>
		/// <param name="publicKey">公钥</param>
		/// <param name="plainTxt">要加密的明文</param>
		/// <returns></returns>
		public string Encrypt(string publicKey, string plainTxt)
		{
			try
			{
				RSACryptoServiceProvider rsa=new RSACryptoServiceProvider();
				rsa.FromXmlString(publicKey);
				byte[] plainTextData=new System.Text.UnicodeEncoding().GetBytes(plainTxt);
				byte[] enBytes=rsa.Encrypt(plainTextData,false);
				return Convert.ToBase64String(enBytes);
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 用RSA公钥加密byte流
		/// </summary>
		/// <param name="publicKey">公钥</param>
		/// <param name="plainTextData">要加密的明文</param>
		/// <returns></returns>
		public string Encrypt(string publicKey,byte[] plainTextData)
		{
			try
			{
				RSACryptoServiceProvider rsa=new RSACryptoServiceProvider();
				rsa.FromXmlString(publicKey);
				byte[] enBytes=rsa.Encrypt(plainTextData,false);
				return Convert.ToBase64String(enBytes);
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 用RSA私钥解密
		/// </summary>
		/// <param name="privateKey">私钥</param>
		/// <param name="enTxt">已加密过的密文</param>
		/// <returns></returns>
		public string Decrypt(string privateKey, string enTxt)
		{
			try
			{
				RSACryptoServiceProvider rsa=new RSACryptoServiceProvider();
				rsa.FromXmlString(privateKey);
				byte[] deBytes=System.Convert.FromBase64String(enTxt);
				byte[] plainTextData=rsa.Decrypt(deBytes,false);
				string plainTxt=new System.Text.UnicodeEncoding().GetString(plainTextData);
				return plainTxt;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 用RSA私钥解密
		/// </summary>
		/// <param name="privateKey">私钥</param>
		/// <param name="enTxt">已加密过的密文</param>
		/// <returns></returns>
		public string Decrypt(string privateKey, byte[] enTxt)
		{
			try
			{
				RSACryptoServiceProvider rsa=new RSACryptoServiceProvider();
				rsa.FromXmlString(privateKey);
				byte[] plainTextData=rsa.Decrypt(enTxt,false);
                string plainTxt = new System.Text.UnicodeEncoding().GetString(plainTextData);
                return plainTxt;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 对字符串进行哈希计算
		/// </summary>
		/// <param name="plainTxt">数据</param>
		/// <param name="enCData">值</param>
		/// <returns>返回是否计算成功</returns>
		public bool ComputeHash(string plainTxt, ref byte[] enCData)
		{
			try
			{
				HashAlgorithm ha=HashAlgorithm.Create("MD5");
				Encoding code=Encoding.GetEncoding("GB2312");
				byte[] Data=code.GetBytes(plainTxt);
				enCData=ha.ComputeHash(Data);

				return true;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 对字符串进行哈希计算
		/// </summary>
		/// <param name="plainTxt">数据</param>
		/// <param name="enCData">值</param>
		/// <returns>返回是否计算成功</returns>
		public bool ComputeHash(string plainTxt, ref string enCData)
		{
			try
			{
				HashAlgorithm ha=HashAlgorithm.Create("Sha1");
				Encoding code=Encoding.GetEncoding("GB2312");
				byte[] Data=code.GetBytes(plainTxt);
				byte[] hashData=ha.ComputeHash(Data);
				enCData=Convert.ToBase64String(hashData);

				return true;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 对文件进行哈希计算
		/// </summary>
		/// <param name="EnCData">返回值</param>
		/// <returns></returns>
		public bool ComputeHash(System.IO.FileStream fs,ref byte[] EnCData)
		{
			try
			{
				HashAlgorithm ha=HashAlgorithm.Create("MD5");
				EnCData =ha.ComputeHash(fs);
				fs.Close();
				return true;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 对文件进行哈希计算
		/// </summary>
		/// <param name="EnCData">返回值</param>
		/// <returns></returns>
		public bool ComputeHash(System.IO.FileStream fs,ref string EnCData)
		{
			try
			{
				HashAlgorithm ha=HashAlgorithm.Create("SHA1");
				byte[] hashData=ha.ComputeHash(fs);
                EnCData =Convert.ToBase64String(hashData);
				fs.Close();
				return true;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}

		/// <summary>
		/// 用私钥对信息摘要进行数字签名
		/// </summary>
		/// <param name="privateKey">私钥</param>
		/// <param name="HashbyteSignature">哈希签名</param>
		/// <param name="EncryptedSignatureData">返回签名</param>
		/// <returns></returns>
		public bool Sign(string privateKey, byte[] HashbyteSignature, ref byte[] EncryptedSignatureData)
		{
			try
			{
				RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
				RSA.FromXmlString(privateKey);

				RSAPKCS1SignatureFormatter RSAFormatter=new RSAPKCS1SignatureFormatter(RSA);
				RSAFormatter.SetHashAlgorithm("SHA1");
				//执行签名
				EncryptedSignatureData=RSAFormatter.CreateSignature(HashbyteSignature);

				return true;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 用私钥对信息摘要进行数字签名
		/// </summary>
		/// <param name="privateKey">私钥</param>
		/// <param name="HashbyteSignature">哈希签名</param>
		/// <param name="EncryptedSignatureData">返回签名</param>
		/// <returns></returns>
		public bool Sign(string privateKey, byte[] HashbyteSignature, ref string EncryptedSignatureData)
		{
			try
			{
				RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
				RSA.FromXmlString(privateKey);

				RSAPKCS1SignatureFormatter RSAFormatter=new RSAPKCS1SignatureFormatter(RSA);
				RSAFormatter.SetHashAlgorithm("SHA1");
				//执行签名
				byte[] SignData=RSAFormatter.CreateSignature(HashbyteSignature);
				EncryptedSignatureData=Convert.ToBase64String(SignData);

				return true;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 用私钥对信息摘要进行数字签名
		/// </summary>
		/// <param name="privateKey">私钥</param>
		/// <param name="strHashbyteSignature">哈希签名</param>
		/// <param name="EncryptedSignatureData">返回签名</param>
		/// <returns></returns>
		public bool Sign(string privateKey, string strHashbyteSignature, ref byte[] EncryptedSignatureData)
		{
			try
			{
				byte[] HashbyteSignature=Convert.FromBase64String(strHashbyteSignature);
				RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
				RSA.FromXmlString(privateKey);
				RSAPKCS1SignatureFormatter RSAFormatter=new RSAPKCS1SignatureFormatter(RSA);
				RSAFormatter.SetHashAlgorithm("MD5");
				//执行签名
				EncryptedSignatureData=RSAFormatter.CreateSignature(HashbyteSignature);
				return true;
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
        /// <summary>
        /// 用私钥对信息摘要进行数字签名
        /// </summary>
        /// <param name="privateKey">私钥</param>
        /// <param name="strHashbyteSignature">哈希签名</param>
        /// <param name="strEncryptedSignatureData">返回签名</param>
        /// <returns></returns>
        public bool Sign(string privateKey, string strHashbyteSignature, ref string strEncryptedSignatureData)
        {
            try
            {
                byte[] HashbyteSignature = Convert.FromBase64String(strHashbyteSignature);
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(privateKey);
                RSAPKCS1SignatureFormatter RSAFormatter = new RSAPKCS1SignatureFormatter(RSA);
                RSAFormatter.SetHashAlgorithm("SHA1");
                //执行签名
                byte[] SignData = RSAFormatter.CreateSignature(HashbyteSignature);
                strEncryptedSignatureData = Convert.ToBase64String(SignData);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
		/// <summary>
		/// 验证签名
		/// </summary>
		/// <param name="publicKey">公钥</param>
		/// <param name="HashbyteDeformatter">哈希验证</param>
		/// <param name="DeformatterData">摘要签名</param>
		/// <returns></returns>
		public bool VerifySignature5(string publicKey, byte[] HashbyteDeformatter, byte[] DeformatterData)
		{
			try
			{
				RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
				RSA.FromXmlString(publicKey);
				RSAPKCS1SignatureDeformatter RSADeformatter=new RSAPKCS1SignatureDeformatter(RSA);
				RSADeformatter.SetHashAlgorithm("SHA1");
				if(RSADeformatter.VerifySignature(HashbyteDeformatter,DeformatterData)==true)
				{
					return true;
				}
				else
				{
					return false;
				}                
			}
            catch (Exception ex)
            {
                throw ex;
            }
		}
		/// <summary>
		/// 验证签名
		/// </summary>
		/// <param name="publicKey">公钥</param>
		/// <param name="strHashbyteDeformatter">哈希验证</param>
		/// <param name="DeformatterData">摘要签名</param>
		/// <returns></returns>
		public bool VerifySignature3(string publicKey, string strHashbyteDeformatter, byte[] DeformatterData)
		{
			try
			{
				byte[] HashbyteDeformatter=Convert.FromBase64String(strHashbyteDeformatter);
				RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
				RSA.FromXmlString(publicKey);
				RSAPKCS1SignatureDeformatter RSADeformatter=new RSAPKCS1SignatureDeformatter(RSA);
				RSADeformatter.SetHashAlgorithm("MD5");
				if(RSADeformatter.VerifySignature(HashbyteDeformatter,DeformatterData)==true)
				{
					return true;
				}
				else
				{
					return false;
				}                
			}
            catch (Exception ex)
            {
                throw ex;
            }			
		}
		/// <summary>
		/// 验证签名
		/// </summary>
		/// <param name="publicKey">公钥</param>
		/// <param name="HashbyteDeformatter">哈希验证</param>
		/// <param name="strDeformatterData">摘要签名</param>
		/// <returns></returns>
		public bool VerifySignature4(string publicKey, byte[] HashbyteDeformatter, string strDeformatterData)
		{
			try
			{
				byte[] DeformatterData=Convert.FromBase64String(strDeformatterData);
				RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
				RSA.FromXmlString(publicKey);
				RSAPKCS1SignatureDeformatter RSADeformatter=new RSAPKCS1SignatureDeformatter(RSA);
				RSADeformatter.SetHashAlgorithm("SHA1");
				if(RSADeformatter.VerifySignature(HashbyteDeformatter,DeformatterData)==true)
					return true;
				return false;                                
			}
            catch (Exception ex)
            {
                throw ex;
            }			
		}
        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="publicKey">公钥</param>
        /// <param name="strHashbyteDeformatter">哈希验证</param>
        /// <param name="strDeformatterData">摘要签名</param>
        /// <returns></returns>
        public bool VerifySignature2(string publicKey, string strHashbyteDeformatter, string strDeformatterData)
        {
            try
            {
                byte[] HashbyteDeformatter = Convert.FromBase64String(strHashbyteDeformatter);
                byte[] DeformatterData = Convert.FromBase64String(strDeformatterData);
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(publicKey);
                RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(RSA);
                RSADeformatter.SetHashAlgorithm("SHA1");
                if (RSADeformatter.VerifySignature(HashbyteDeformatter, DeformatterData) == true)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
	}
}
