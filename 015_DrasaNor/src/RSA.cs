/*
 * Implements RSA over decimal-digit blocks: the byte Encrypt turns the input into one big integer,
 * cuts its decimal form into blocks one digit shorter than the modulus N, raises each block to E
 * mod N and joins the results at a fixed width, and the byte Decrypt reverses this with D. The
 * string overloads wrap the byte ones with Encoding.Default and Base64, and Cryptography calls the
 * byte overloads to wrap its Rijndael key.
 */
namespace DrasaNor
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	public class RSA
	{
		/// <summary>
		/// Both lists are shared by every call: each byte overload clears them first and leaves
		/// them holding its own blocks when it returns.
		/// </summary>
		static List<BigInteger> plainBigIntList = new List<BigInteger>();
		static List<BigInteger> cipherBigIntList = new List<BigInteger>();

		private RSAKey	m_Key;
		private string	m_PlainText;
		private string	m_CipherText;

		public RSAKey Key
		{
			set { m_Key = value; }
			get { return m_Key; }
		}

		public string CipherText
		{
			set { m_CipherText = value; }
			get { return m_CipherText; }
		}

		public string PlainText
		{
			set { m_PlainText = value; }
			get { return m_PlainText; }
		}

		// Constructor
		public RSA()
		{
		}


		// Constructor
		// Set initial value
		public RSA(string plainText, RSAKey key)
		{
			m_Key = key;
			m_PlainText = plainText;
		}


		//Encrypt (plain text, Public key)
		public static string  Encrypt(string plainText, RSAKey key)
		{
			//Encoding plain textstring to byte
			byte[]plainByte = System.Text.Encoding.Default.GetBytes(plainText);

			byte[] cipherBytes = Encrypt(plainByte, key);

			string cipherText = Convert.ToBase64String(cipherBytes);
			return cipherText;
		}
		public static byte[] Encrypt(byte[] plainByte, RSAKey key)
		{
			//convert plain text byte arry to BigInteger
			BigInteger plainBigInt = new BigInteger(plainByte);


            int digitCount = key.KeyN.ToString().Length;

			string plainString = plainBigInt.ToString();
			string plainString2;

            // Plain blocks have one digit fewer than N, so every block value is below N: N = 3233
            // gives digitCount 4 and blocks of at most 3 digits, no more than 999.
            int n = digitCount - 1;

			string cipherStr2 = String.Empty;

            plainBigIntList.Clear();
            cipherBigIntList.Clear();
            // With n = 3 and plainString "1234567", j runs 0..2 and yields "123", "456" and "7";
            // when the length is an exact multiple of n, the last pass yields an empty string,
            // which the check below skips.
            for (int j = 0; j <= plainString.Length / n; j++)
			{
				//slice and dicing the plain text numbers...
				if (plainString.Substring(j * n).Length < n)
				{
					plainString2 = plainString.Substring(j * n);
				}
				else
				{
					plainString2 = plainString.Substring(j * n, n);
				}

				if (!String.IsNullOrEmpty(plainString2))
					plainBigIntList.Add(new BigInteger(plainString2, 10));
			}

			for (int i = 0; i < plainBigIntList.Count; i++)
			{
				//Encrypt plain text using public key(modPow, )
				BigInteger cipherBigInt = plainBigIntList[i].modPow(key.KeyE, key.KeyN);
				cipherBigIntList.Add(cipherBigInt);
				// Every cipher block is below N, so left-padding to digitCount digits gives all
				// blocks the same width and lets Decrypt cut them apart again: 855 with digitCount
				// 4 becomes "0855".
				cipherStr2 += cipherBigInt.ToString().PadLeft(digitCount, '0');
			}

			BigInteger cipherMergeBigInt = new BigInteger(cipherStr2,10);

			//Convert an encryption result BigInteger to byte array
			byte[] cipherBytes = cipherMergeBigInt.getBytes();
			
			return cipherBytes;
		}

		//Decrypt (cipher text, Private key)
		public static string  Decrypt(string cipherText, RSAKey key)
		{
			byte[] cipherByte = Convert.FromBase64String(cipherText);
			byte[] plainBytes = Decrypt(cipherByte, key);
			string plainText = System.Text.Encoding.Default.GetString(plainBytes);
			return plainText;
		}
		public static byte[] Decrypt(byte[] cipherByte, RSAKey key)
		{
			//convert cipher text byte arry to BigInteger
			BigInteger cipherBigInt = new BigInteger(cipherByte);

            int digitCount = key.KeyN.ToString().Length;

			string cipherString = cipherBigInt.ToString();
			// Parsing the joined digits dropped any leading zeros of the first cipher block;
			// rounding the length up to a multiple of digitCount puts them back, so "8551234" with
			// digitCount 4 becomes "08551234".
			cipherString = cipherString.PadLeft((cipherString.Length + digitCount - 1) / digitCount * digitCount, '0');
			string cipherString2;

			int n = digitCount;

			string plainStr2 = String.Empty;

			cipherBigIntList.Clear();
			plainBigIntList.Clear();

			for (int j = 0; j <= cipherString.Length / n; j++)
			{
				//slice and dicing the cipher text numbers...
				if (cipherString.Substring(j * n).Length < n)
				{
					cipherString2 = cipherString.Substring(j * n);
				}
				else
				{
					cipherString2 = cipherString.Substring(j * n, n);
				}
				if (!String.IsNullOrEmpty(cipherString2))
					cipherBigIntList.Add(new BigInteger(cipherString2,10));
			}

			for (int i = 0; i < cipherBigIntList.Count; i++)
			{
				//Decrypt cipher text using private key(modPow, )
				BigInteger plainBigInt = cipherBigIntList[i].modPow(key.KeyD, key.KeyN);
				plainBigIntList.Add(plainBigInt);
				// Every block except the last was a full (digitCount - 1)-digit slice in Encrypt,
				// so it is padded back to that width (45 becomes "045" when digitCount is 4). The
				// last block was the unpadded remainder and keeps its own length.
				plainStr2 += (i < cipherBigIntList.Count - 1) ? plainBigInt.ToString().PadLeft(digitCount - 1, '0') : plainBigInt.ToString();
			}

			BigInteger plainMergeBigInt = new BigInteger(plainStr2,10);

			//Convert a decryption result BigInteger to byte array
			byte[] plainBytes = plainMergeBigInt.getBytes();
			
			return plainBytes;
		}
	}
}
