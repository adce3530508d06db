using System;
using System.Text;

namespace BrataBex
{
    public class CryptoService
    {
        public CryptoService()
        {
        }

        public void GenerateKeys(out string privatekey, out string publickey)
        {
            try
            {
                var key = new System.Security.Cryptography.RSACryptoServiceProvider(2048);

                privatekey = key.ToXmlString(true);
                publickey = key.ToXmlString(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Encrypt a string using an RSA Public Key
        /// </summary>
        /// <param name="publickey">xml formatted string containing an RSA Public Key</param>
        /// <param name="thepassword">the string containing the password to encrypt</param>
        /// <returns>base64 string containing the encrypted password</returns>
        public string Encrypt(string publickey, string thepassword)
        {
            try
            {
                string Result;
                byte[] ByteDataToEncrypt;
                byte[] ByteCipheredData;
                var TM = new System.Security.Cryptography.RSACryptoServiceProvider();
                TM.FromXmlString(publickey);    // RSA Public Key

                ByteDataToEncrypt = new System.Text.UnicodeEncoding().GetBytes(thepassword);
                ByteCipheredData = TM.Encrypt(ByteDataToEncrypt, false); // Encrypt it with the Public Key
                Result = Convert.ToBase64String(ByteCipheredData);

                return Result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Encrypt a byte array using an RSA Public Key
        /// </summary>
        /// <param name="publickey">xml formatted string containing an RSA Public Key</param>
        /// <param name="plainText">binary array of bytes to encrypt</param>
        /// <returns>base64 string containing the encrypted data</returns>
        public string Encrypt(string publickey, byte[] plainText)
        {
            try
            {
                string Result;
                byte[] ByteCipheredData;
                var TM = new System.Security.Cryptography.RSACryptoServiceProvider();
                TM.FromXmlString(publickey);    // RSA Public Key

                ByteCipheredData = TM.Encrypt(plainText, false);
                Result = Convert.ToBase64String(ByteCipheredData);

                return Result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Decrypt a string password using an RSA Private Key
        /// </summary>
        /// <param name="privatekey">xml formatted string containing an RSA Private Key</param>
        /// <param name="B64CryptedPassword">base64 encrypted string</param>
        /// <returns>the password string</returns>
        public string Decrypt(string privatekey, string B64CryptedPassword)
        {
            try
            {
				System.Security.Cryptography.RSACryptoServiceProvider tm = new System.Security.Cryptography.RSACryptoServiceProvider();
                tm.FromXmlString(privatekey);

                byte[] bytedatatodecrypt = Convert.FromBase64String(B64CryptedPassword);
                byte[] bytecipheredata = tm.Decrypt(bytedatatodecrypt, false);

                string result = new System.Text.UnicodeEncoding().GetString(bytecipheredata);

                return (result);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Decrypt a byte array password using an RSA Private Key
        /// </summary>
        /// <param name="privatekey">xml formatted string containing an RSA Private Key</param>
        /// <param name="cryptedtext">encrypted bytes</param>
        /// <returns>the password string</returns>
        public string Decrypt(string privatekey, byte[] cryptedtext)
        {
            try
            {
                byte[] bytedatatodecrypt;
				System.Security.Cryptography.RSACryptoServiceProvider tm = new System.Security.Cryptography.RSACryptoServiceProvider();

                tm.FromXmlString(privatekey);

                bytedatatodecrypt = tm.Decrypt(cryptedtext, false);
                System.Text.UnicodeEncoding textencoding = new System.Text.UnicodeEncoding();
                string result = textencoding.GetString(bytedatatodecrypt);

                return (result);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //=================================================================================
        // Compute Hashes
        //=================================================================================

        /// <summary>
        /// Compute a cryptographic hash of a clear text variable into a byte array
        /// </summary>
        /// <param name="input">clear text</param>
        /// <param name="hashedbytes">hash bytes</param>
        /// <returns>true if OK</returns>
        public bool ComputeHash(string input, ref byte[] hashedbytes)
        {
            try
            {
                var Hasher = System.Security.Cryptography.HashAlgorithm.Create("SHA512");
                byte[] bytesfrominput = System.Text.Encoding.GetEncoding("utf-8").GetBytes(input);
                hashedbytes = Hasher.ComputeHash(bytesfrominput);

                return (true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Compute a cryptographic hash of a clear text variable into a string
        /// </summary>
        /// <param name="input">clear text</param>
        /// <param name="output">base64 hash</param>
        /// <returns>true if OK</returns>
        public bool ComputeHash(string input, ref string output)
        {
            try
            {
                var Hasher = System.Security.Cryptography.HashAlgorithm.Create("SHA512");
                byte[] bytesfrominput = System.Text.Encoding.GetEncoding("utf-8").GetBytes(input);
                byte[] hashedbytes = Hasher.ComputeHash(bytesfrominput);
                output = Convert.ToBase64String(hashedbytes);

                return (true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Compute the hash of a file from a stream
        /// </summary>
        /// <param name="stream">stream from opened file</param>
        /// <param name="output">hash bytes</param>
        /// <returns>true if OK</returns>
        public bool ComputeHash(System.IO.FileStream stream, ref byte[] output)
        {
            try
            {
                var Hasher = System.Security.Cryptography.HashAlgorithm.Create("SHA512");
                output = Hasher.ComputeHash(stream);
                stream.Close();

                return (true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Compute a cryptographic hash of a file and return into a string
        /// </summary>
        /// <param name="stream">file stream</param>
        /// <param name="output">base64 hash</param>
        /// <returns>true if OK</returns>
        public bool ComputeHash(System.IO.FileStream stream, ref string output)
        {
            try
            {
                byte[] hashedbytes;
                var Hasher = System.Security.Cryptography.HashAlgorithm.Create("SHA512");
                hashedbytes = Hasher.ComputeHash(stream);
                stream.Close();
                output = Convert.ToBase64String(hashedbytes);

                return (true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //=================================================================================
        // Compute Signatures
        //=================================================================================

        /// <summary>
        /// Compute a cryptographic signature of a binary array into a byte array
        /// </summary>
        /// <param name="privatekey">xml formatted rsa privatekey</param>
        /// <param name="input">binary array</param>
        /// <param name="output">byte array signature</param>
        /// <returns>true if OK</returns>
        public bool SignData(string privatekey, byte[] input, ref byte[] output)
        {
            try
            {
				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(privatekey);

                // Compute a signature. First the format and the algoritm
				var formatter = new System.Security.Cryptography.
					RSAPKCS1SignatureFormatter(key);
                formatter.SetHashAlgorithm("SHA512");

                // then create the signature
                output = formatter.CreateSignature(input);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Compute a cryptographic signature of a byte array into a string
        /// </summary>
        /// <param name="privatekey">xml formatted rsa privatekey</param>
        /// <param name="input">binary array</param>
        /// <param name="output">string signature</param>
        /// <returns>true if OK</returns>
        public bool SignData(string privatekey, byte[] input, ref string output)
        {
            try
            {
                byte[] OutputToByteBuffer;

				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(privatekey);

                // Compute a signature. First the format and the algoritm
				var formatter = new System.Security.Cryptography.
					RSAPKCS1SignatureFormatter(key);
                formatter.SetHashAlgorithm("SHA512");

                // then create the signature
                OutputToByteBuffer = formatter.CreateSignature(input);

                output = Convert.ToBase64String(OutputToByteBuffer);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Compute a cryptographic signature of a base64 string into a byte array
        /// </summary>
        /// <param name="privatekey">xml formatted rsa privatekey</param>
        /// <param name="input">a base64 string</param>
        /// <param name="output">byte array signature</param>
        /// <returns>true if OK</returns>
        public bool SignData(string privatekey, string input, ref byte[] output)
        {
            try
            {
				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                byte[] BytesToHash = Convert.FromBase64String(input);

                key.FromXmlString(privatekey);

                // Compute a signature. First the format and the algoritm
				var formatter = new System.Security.Cryptography.
					RSAPKCS1SignatureFormatter(key);
                formatter.SetHashAlgorithm("SHA512");

                // then create the signature
                output = formatter.CreateSignature(BytesToHash);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Compute a cryptographic signature of a base64 string into a string
        /// </summary>
        /// <param name="privatekey">xml formatted rsa privatekey</param>
        /// <param name="input">a base64 string</param>
        /// <param name="output">string signature</param>
        /// <returns>true if OK</returns>
        public bool SignData(string privatekey, string input, ref string output)
        {
            try
            {
                byte[] OutputToByteBuffer;
                byte[] BytesToHash = Convert.FromBase64String(input);

				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(privatekey);

                // Compute a signature. First the format and the algoritm
				var formatter = new System.Security.Cryptography.
					RSAPKCS1SignatureFormatter(key);
                formatter.SetHashAlgorithm("SHA512");

                OutputToByteBuffer = formatter.CreateSignature(BytesToHash);

                output = Convert.ToBase64String(OutputToByteBuffer);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //=================================================================================
        // Verify Signatures
        //=================================================================================

        /// <summary>
        /// verify a cryptographic signature with a publickey, input and a byte array signature
        /// </summary>
        /// <param name="publickey">xml formatted rsa publickey</param>
        /// <param name="input">byte array of input to verify the signature</param>
        /// <param name="signature">a byte array signature</param>
        /// <returns>true if the signature is valid</returns>
        public bool VerifyData(string publickey, byte[] input, byte[] signature)
        {
            try
            {
				// Verify a signature with the public key,
				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(publickey);
                
				// create a deformatter with the signature algoritm
				var deformatter = new System.Security.Cryptography.
					RSAPKCS1SignatureDeformatter(key);
                deformatter.SetHashAlgorithm("SHA512");			

                if (deformatter.VerifySignature(input, signature))
                    return (true);
                else
                    return (false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// verify a cryptographic signature with a publickey, a base64 string input and a byte array signature
        /// </summary>
        /// <param name="publickey">xml formatted rsa publickey</param>
        /// <param name="input">base64 string input to verify the signature</param>
        /// <param name="signature">a byte array signature</param>
        /// <returns>true if the signature is valid</returns>
        public bool VerifyData(string publickey, string input, byte[] signature)
        {
            try
            {
                byte[] BytesToHash = Convert.FromBase64String(input);

                // Verify a signature with the public key,
				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(publickey);
                
                // create a deformatter with the signature algoritm
				var deformatter = new System.Security.Cryptography.
					RSAPKCS1SignatureDeformatter(key);
                deformatter.SetHashAlgorithm("SHA512");

                if (deformatter.VerifySignature(BytesToHash, signature))
                    return (true);
                else
                    return (false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// verify a cryptographic signature with a publickey, input and a string signature
        /// </summary>
        /// <param name="publickey">xml formatted rsa publickey</param>
        /// <param name="input">byte array of input to verify the signature</param>
        /// <param name="signature">a base64 string signature</param>
        /// <returns>true if the signature is valid</returns>
        public bool VerifyData(string publickey, byte[] input, string signature)
        {
            try
            {
                byte[] bytesfromb64 = Convert.FromBase64String(signature);

                // Verify a signature with the public key,
				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(publickey);
                
                // create a deformatter with the signature algoritm
				var deformatter = new System.Security.Cryptography.
					RSAPKCS1SignatureDeformatter(key);
                deformatter.SetHashAlgorithm("SHA512");

                if (deformatter.VerifySignature(input, bytesfromb64))
                    return (true);
                else
                    return (false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// verify a cryptographic signature with a publickey, input and a string signature
        /// </summary>
        /// <param name="publickey">xml formatted rsa publickey</param>
        /// <param name="input">base64 string input to verify the signature</param>
        /// <param name="signature">a base64 string signature</param>
        /// <returns>true if the signature is valid</returns>
        public bool VerifyData(string publickey, string input, string signature)
        {
            try
            {
                byte[] BytesToHash = Convert.FromBase64String(input);
                byte[] bytesfromb64 = Convert.FromBase64String(signature);
                
                // Verify a signature with the public key,
				var key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(publickey);
                
                // create a deformatter with the signature algoritm
				var deformatter = new System.Security.Cryptography.
					RSAPKCS1SignatureDeformatter(key);
                deformatter.SetHashAlgorithm("SHA512");

                if (deformatter.VerifySignature(BytesToHash, bytesfromb64))
                    return (true);
                else
                    return (false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
