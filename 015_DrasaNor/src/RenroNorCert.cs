/*
 * A developer certificate holds an owner name, a key, a version number and a root name, stored
 * either as an encrypted binary-serialized blob or as plain XML. Serialize and Create convert
 * between the object and a Base64 cipher text through BinaryFormatter and the Cryptography
 * helpers. Create limits which types it will deserialize and records the cipher text; after that,
 * Owner and PubKey ignore new values. FromXml chooses its path from the element's encrypted
 * attribute, and ToXml writes the element back only in the encrypted form.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.IO;
using System.ComponentModel;

namespace DrasaNor
{
	[Serializable]
	public class RenroNorCert
	{
		public RenroNorCert()
		{
			KeyVersion = 1;
			Root = "PrivaDor-VALDANIX";
		}

        private static XmlSerializer serializer;

		/// <summary>
		/// Limits BinaryFormatter in Create to the three listed types. A type is accepted only when
		/// its full name and simple assembly name match, so the assembly version in the stream is
		/// not compared; any other type throws SerializationException.
		/// </summary>
		private sealed class CertBinder : SerializationBinder
		{
			private static readonly Type[] knownTypes = { typeof(RenroNorCert), typeof(RSAKey), typeof(BigInteger) };

			public override Type BindToType(string assemblyName, string typeName)
			{
				string asmName = new AssemblyName(assemblyName).Name;
				foreach (Type t in knownTypes)
				{
					if (t.FullName == typeName && t.Assembly.GetName().Name == asmName)
					{
						return t;
					}
				}
				throw new SerializationException("Unexpected type in certificate data: " + typeName);
			}
		}
        
        public const string strXmlRootName  = "RenroNorDeveloperCert";
		public const string strEncryptedAttr = "encrypted";

		private RSAKey _key = new RSAKey();

        private string _owner;
       
		/// <summary>
		/// A certificate counts as encrypted once CipherText holds a non-empty string, which Create
		/// sets after deserializing.
		/// </summary>
		public bool IsEncrypted()
		{
			return !string.IsNullOrEmpty(CipherText);
		}

        public string Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                // Assignments are silently dropped once the certificate is encrypted, so an Owner
                // read from cipher text stays as read.
                if (!IsEncrypted())
                {
                    _owner = value;
                }
            }
        }
        
        [ReadOnlyAttribute(true)]
		public int KeyVersion
		{
			get;
			set;
		}

		[ReadOnlyAttribute(true)]
		public string Root
		{
			get;
			set;
		}

		[XmlIgnore]
		[Browsable(false)]
		public RSAKey PubKey 
		{
			get
			{
                    return _key;
			}
			set
			{
				// Same guard as Owner; KeyVersion and Root have none, so they can still be
				// assigned after Create.
				if (!IsEncrypted())
				{
					_key = value;
				}
			}
		}

		/// <summary>
		/// base 64 encoded string
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public string CipherText 
		{ 
			get; 
			set; 
		}

		public static RenroNorCert Create(string cipherText, RSAKey decryptKey)
		{
			RenroNorCert pubCert = null;
			// The decrypted bytes must hold a BinaryFormatter stream whose root object is a
			// RenroNorCert, or the cast below throws.
			byte[] temp = Cryptography.DecryptBinary(cipherText, decryptKey);
			BinaryFormatter bin = new BinaryFormatter();
			bin.Binder = new CertBinder();
			using (MemoryStream memStream = new MemoryStream(temp))
			{
				pubCert = (RenroNorCert)bin.Deserialize(memStream);
                // Storing the input text marks the result as encrypted, which freezes Owner and
                // PubKey and lets ToXml write the same cipher text back.
                pubCert.CipherText = cipherText;
				memStream.Close();
			}
			return pubCert;
		}

		public string Serialize(RSAKey encryptKey)
		{
			string result = string.Empty;
			byte[] temp = null;

			using (MemoryStream memStream = new MemoryStream())
			{
				BinaryFormatter bin = new BinaryFormatter();
				// Serializes this object's fields, including any existing CipherText; ToArray
				// still works after Close because MemoryStream keeps its buffer.
				bin.Serialize(memStream, this);
                memStream.Flush();
				memStream.Close();

				temp = memStream.ToArray();
			}

			// An empty serialization result returns string.Empty without calling EncryptBinary.
			if ((temp != null) && (temp.Length > 0))
			{
				result = Cryptography.EncryptBinary(temp, encryptKey);
			}
			return result;
		}

		/// <summary>
		/// Built on first use and reused afterwards, because constructing an XmlSerializer for a
		/// type is costly.
		/// </summary>
		private static XmlSerializer Serializer
		{
			get
			{
				if (serializer == null)
				{
					serializer = new XmlSerializer(typeof(RenroNorCert));
				}
				return serializer;
			}
		}

        public static RenroNorCert FromXml(XmlReader reader, RSAKey decryptKey)
        {
            bool encrypted = false;
            try
            {
                // A missing attribute, or one XmlConvert cannot parse, lands in the empty catch
                // and leaves encrypted false.
                encrypted = XmlConvert.ToBoolean(reader[strEncryptedAttr]);
            }
            catch { }

            if (encrypted)
            {
                return Create(reader.ReadString().Trim(), decryptKey);
            }
            else
            {
                // The plain path rebuilds the object with XmlSerializer from the element's inner
                // XML. PubKey and CipherText carry XmlIgnore, so they come back as a new RSAKey
                // and null.
                using (StringReader tReader = new StringReader(reader.ReadInnerXml()))
                {
                    return (RenroNorCert)Serializer.Deserialize(tReader);
                }
            }
        }
        
        public void ToXml(XmlWriter xmlWr)
		{
            // Only an encrypted certificate is written; otherwise the writer receives nothing.
            if (IsEncrypted())
            {
                xmlWr.WriteStartElement(strXmlRootName);
                try
                {
                    xmlWr.WriteAttributeString(strEncryptedAttr, XmlConvert.ToString(IsEncrypted()));
                    xmlWr.WriteString(CipherText);

                }
                finally
                {
                    // The finally block closes the element even if writing the attribute or the
                    // text throws, so start and end tags stay paired.
                    xmlWr.WriteFullEndElement();
                }
            }
		}

        /// <summary>
        /// Copies only Owner. The copy gets the constructor defaults for KeyVersion and Root, a new
        /// RSAKey and no CipherText, so it is not encrypted.
        /// </summary>
        public RenroNorCert Copy()
        {
            RenroNorCert cert = new RenroNorCert();
            cert.Owner = this.Owner;
            return cert;
        }
    }
}
