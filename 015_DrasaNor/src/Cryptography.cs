namespace DrasaNor
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;
	/// <summary>
	/// The Cryptography class contains methods for 
	/// encrypting and decrypting data.
	/// </summary>
	public class  Cryptography
	{
		/// <summary>
		/// Private constructor. 
		/// This class doesn't need to be instantiated because its
		/// methods are all static.
		/// </summary>
		private Cryptography() {}

		/// <summary>
		/// Encrypts a plain text using Rijndael encryption algorithm 
		/// with the specified RSA public key.
		/// </summary>
		/// <param name="plainText">Plain text.</param>
		/// <param name="rsaKey">RSA Key</param>
		/// <returns>Encrypted string.</returns> 
		public static string EncryptString(string plainText,
			RSAKey rsaKey)
		{
			// get byte array from plain text string
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

			return EncryptBinary(plainTextBytes, rsaKey);
		}

		public static string EncryptBinary(byte [] plainTextBytes, 
			RSAKey rsaKey)
		{
			try
			{
				// create Rijndael object. we don't have to worry about
				// any exception because we know all parameters passed
				// to constructor are valid
				RijndaelManaged rijndael = new RijndaelManaged();
				rijndael.KeySize = 256;
				rijndael.BlockSize = 256;
				rijndael.Mode = CipherMode.CBC;

				// get an ICryptoTransform object that can be used
				// to encrypt the data
				ICryptoTransform encryptor = rijndael.CreateEncryptor();

				// encrypt Rijndael's key using RSA public key.
				// rijndaelKey becames a 32-byte array
				byte[] cipherKeyBytes = RSA.Encrypt(rijndael.Key,
					rsaKey);
				byte[] cipherKeyLenBytes = new byte[4];
				byte[] ivLenBytes = new byte[4];

				// Get the byte array size and IV size information 
				int cipherKeyLen = cipherKeyBytes.Length;
				cipherKeyLenBytes = BitConverter.GetBytes(cipherKeyLen);

				int ivLen = rijndael.IV.Length;
				ivLenBytes = BitConverter.GetBytes(ivLen);
				
				// prepare memory stream for cipher text
				MemoryStream memStream = new MemoryStream();
				
				// Constract the cipher text of 
				// rijndael key and IV size header(8 bytes),
				// encrypted rijndael key, IV and cipher text.
				// [rijndael key and IV size header] + 
				// [encrypted rijndael key] +
				// [IV] +
				// [cipher text].
				// When decrypt first 4 bytes(32 bit int)
				// are rijndael key size and second 4 byes are IV size.
				memStream.Write(cipherKeyLenBytes, 0, 4);
				memStream.Write(ivLenBytes, 0, 4);
				memStream.Write(cipherKeyBytes, 0, cipherKeyLen);
				memStream.Write(rijndael.IV, 0, ivLen);

				// write cipher as crypto stream
				CryptoStream cryptoStream = new CryptoStream(memStream,
					encryptor, CryptoStreamMode.Write);
				cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
				cryptoStream.FlushFinalBlock();
				cryptoStream.Close();

				// convert into Base64 so that we can easily save to file 
				byte[] cipherTextBytes = memStream.ToArray();
				memStream.Close();
				string cipherText = Convert.ToBase64String(cipherTextBytes); 
				return cipherText;
			}
			catch(CryptographicException)
			{
				// throw again to let client catch
				throw;
			}
			catch(Exception ex)
			{
				throw new EncryptionException("Encryption error", ex);
			}
		}

		/// <summary>
		/// Decrypts a chiper text using Rijndael encryption algorithm 
		/// with the specified RSA private key.
		/// </summary>
		public static byte[] DecryptBinary(string cipherText, RSAKey rsaKey)
		{
			try
			{
				// convert from Base64 to binary
				byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

				// create Rijndael object. we don't have to worry about
				// any exception because we know all parameters passed
				// to constructor are valid
				RijndaelManaged rijndael = new RijndaelManaged();
				rijndael.KeySize = 256;
				rijndael.BlockSize = 256;
				rijndael.Mode = CipherMode.CBC;

				// Read the Rijndael key and IV from the cipher text
				// Rijndael key and IV size header is 8 byte integer.
				byte[] cipherKeyLenBytes = new byte[4];
				byte[] ivLenBytes = new byte[4];

				MemoryStream memStream = new MemoryStream(cipherTextBytes, false);

				memStream.Seek(0, SeekOrigin.Begin);

				// read 4 bytes (Rijndael key size)
				memStream.Seek(0, SeekOrigin.Begin);
				memStream.Read(cipherKeyLenBytes, 0, cipherKeyLenBytes.Length - 1);

				// read next 4 bytes (IV size)
				memStream.Seek(4, SeekOrigin.Begin);
				memStream.Read(ivLenBytes, 0, ivLenBytes.Length - 1);

				// convert to integer
				int cipherKeyLen = BitConverter.ToInt32(cipherKeyLenBytes, 0); 
				int ivLen = BitConverter.ToInt32(ivLenBytes, 0); 

				// calculate the position of cipher text 
				int cipherTextPos = cipherKeyLen + ivLen + 8;

				byte [] cipherKeyBytes = new Byte[cipherKeyLen];
				byte[] ivBytes = new Byte[ivLen];

				// read cipher key
				memStream.Seek(8, SeekOrigin.Begin);
				memStream.Read(cipherKeyBytes, 0, cipherKeyLen);

				// read IV
				memStream.Seek(8 + cipherKeyLen, SeekOrigin.Begin);
				memStream.Read(ivBytes, 0, ivLen);

				// decrypt the cipher key using private key
				byte[] rijndaelKey = RSA.Decrypt(cipherKeyBytes, rsaKey);
				// RSA drops the key's leading zero bytes: left-pad it to the key's length
				byte[] fullKey = new byte[rijndael.KeySize / 8];
				rijndaelKey.CopyTo(fullKey, fullKey.Length - rijndaelKey.Length);
				ICryptoTransform decryptor;
				
				MemoryStream decryptedMemStream = new MemoryStream();
				int bytesRead = 0;
				int totalBytesRead = 0;
				int nBlockSize = rijndael.BlockSize / 8;
				byte[] buff = new byte[nBlockSize];

				// seek to cipher text
				memStream.Seek(cipherTextPos, SeekOrigin.Begin);
				decryptor = rijndael.CreateDecryptor(fullKey, ivBytes);
				CryptoStream cryptoStreamDecr = new CryptoStream(decryptedMemStream,
																	decryptor,
																	CryptoStreamMode.Write);
				do
				{
					bytesRead = memStream.Read(buff, 0, nBlockSize);
					totalBytesRead += bytesRead;
					cryptoStreamDecr.Write(buff, 0, bytesRead);
				} while (bytesRead > 0);
				cryptoStreamDecr.FlushFinalBlock();
                cryptoStreamDecr.Close();
				
				decryptedMemStream.Close();
				memStream.Close();

				return decryptedMemStream.ToArray();
			}
			catch(CryptographicException)
			{
				// throw again to let client catch
				throw;				
			}
			catch(Exception ex)
			{
				throw new DecryptionException("Decryption error", ex);
			}
		}

		public static string DecryptString(string cipherText, 
			RSAKey rsaKey)
		{
			byte[] plainTextBytes = DecryptBinary(cipherText, rsaKey);
			// convert binary data into unicode string
			string plainText = Encoding.UTF8.GetString(plainTextBytes, 
				0, plainTextBytes.Length);

			return plainText;		
		}
	}
}
