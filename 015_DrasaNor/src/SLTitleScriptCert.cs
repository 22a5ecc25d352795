/*
 * Stores the descriptive fields of a title script certificate inside a "SLTitleScriptInfo" XML
 * element, either as nested XmlSerializer output or as encrypted text. For the encrypted text,
 * Serialize binary-serializes the whole object and passes it through Cryptography.EncryptBinary,
 * and Create decrypts it, deserializes it and keeps the ciphertext. The "encrypted" attribute
 * written by ToXml tells FromXml which of the two forms to read. An instance built from ciphertext
 * ignores writes to its contact properties.
 */
namespace DrasaNor
{
	using System;
    using System.ComponentModel;
    using System.IO;
	using System.Xml;
    using System.Xml.Serialization;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	/// <summary>
	/// Title Script Certificate.
	/// </summary>
	[Serializable]
    public class SLTitleScriptCert
	{
        #region const string

        /// <summary>
        /// ToXml writes this wrapper element around either form, and FromXml expects the reader to
        /// be positioned on it. A "true" value in the attribute named below means the element's
        /// text is ciphertext.
        /// </summary>
        public const string strXmlRootName      = "SLTitleScriptInfo";
        public const string strEncryptedAttr    = "encrypted";

        #endregion

        #region fields

        #region private fields

        /// <summary>
        /// Base64 text this instance was decrypted from, assigned by Create; while it is non-empty
        /// the contact setters discard new values.
        /// </summary>
        private string _cipherText;

		private string scriptName;
		private string developer;
		private string product;
		private string copyright;
		private string version;
		private string _webSite;
		private string _eMail;
		private string _phone;
		private string _imAddress;
		private string _comment;

        private static XmlSerializer serializer;

        #endregion

        #endregion

        protected SLTitleScriptCert()
		{
			Date = DateTime.Now;

            EngineVersion = "0.0.0.0";
		}

        public SLTitleScriptCert(string engineVersion)
        {
            Date = DateTime.Now;

            EngineVersion = engineVersion;
        }

		~SLTitleScriptCert()
		{
		}

        /// <summary>
        /// The setters of WebSite, EMail, Phone, ImAddress and Comment call this check and keep
        /// their old value when it returns true.
        /// </summary>
        public bool IsEncrypted()
        {
            return !String.IsNullOrEmpty(CipherText);
        }

		#region Class Methods

		public static SLTitleScriptCert Create(string cipherText, 
			RSAKey decryptKey)
		{
			SLTitleScriptCert cert = null;
			// If decryption fails, Cryptography.DecryptBinary throws a CryptographicException or a
			// DecryptionException before anything is deserialized.
			byte[] b = Cryptography.DecryptBinary(cipherText, decryptKey);
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Binder = new CertBinder();

			using (MemoryStream memStream = new MemoryStream(b))
			{
				cert = (SLTitleScriptCert) formatter.Deserialize(memStream);
                // Recording the ciphertext marks the result as encrypted, which locks the contact
                // properties and lets ToXml write this same text again when no key is given.
                cert.CipherText = cipherText;
				memStream.Close();
			}

			return cert;
		}

		/// <summary>
		/// Restricts deserialization to the certificate type only.
		/// </summary>
		private sealed class CertBinder : SerializationBinder
		{
			/// <summary>
			/// Only the full type name is compared and assemblyName is ignored; any other name
			/// throws SerializationException, which aborts Create.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(SLTitleScriptCert).FullName)
				{
					return typeof(SLTitleScriptCert);
				}

				throw new SerializationException("Unexpected type: " + typeName);
			}
		}

		#endregion

		/// <summary>
		/// Serilized and encrypted this object
		/// </summary>
		/// <returns>Encrypted with encryptKey</returns>
		public String Serialize(RSAKey encryptKey)
		{
			string cipherText = String.Empty;
			byte[] binData = null;

			// serialize this object
			using (MemoryStream memStream = new MemoryStream())
			{
                BinaryFormatter formatter = new BinaryFormatter();
				// BinaryFormatter writes every instance field, including _cipherText and the
				// backing fields of Date and EngineVersion.
				formatter.Serialize(memStream, this);
				memStream.Flush();
				memStream.Close();

				binData = memStream.ToArray();
			}

			// encrypt binary data
			if (binData != null && binData.Length > 0)
			{
				cipherText = Cryptography.EncryptBinary(binData, encryptKey);
			}

			return cipherText;
		}

        #region Properties

        [Browsable(false)]
        [XmlIgnore]
        public string CipherText
        {
            // Only Create assigns this property, and XmlIgnore keeps it out of the plain XML form.
            private set
            {
                _cipherText = value;
            }
            get
            {
                return _cipherText;
            }
        }

		/// <summary>
		/// Script Name.
		/// </summary>
		public string ScriptName
		{
			set { scriptName = value; }
			get { return scriptName; }
		}

		/// <summary>
		/// Developer
		/// </summary>
		public string Developer
		{
			set { developer = value; }
			get { return developer; }
		}

		/// <summary>
		/// Product
		/// </summary>
		public string Product
		{
			set { product = value; }
			get { return product; }
		}
		
		/// <summary>
		/// Date
		/// </summary>
		[ReadOnly(true)]
		public DateTime Date
		{
			get; set;
		}

        /// <summary>
        /// Copyright
        /// </summary>
        public string Copyright
		{
			set { copyright = value; }
			get { return copyright; }
		}

		/// <summary>
		/// Script Version
		/// </summary>
		public string Version
		{
			set { version = value; }
			get { return version; }
		}

		/// <summary>
		/// Web Site
		/// </summary>
		public string WebSite
		{
			set
			{
				if (!IsEncrypted())
				{
					_webSite = value;
				}
			}
			get
			{
				return _webSite;
			}
		}

		/// <summary>
		/// E-mail
		/// </summary>
		public string EMail
		{
			set
			{
				if (!IsEncrypted())
				{
					_eMail = value;
				}
			}
			get
			{
				return _eMail;
			}
		}

		/// <summary>
		/// Phone number
		/// </summary>
		public string Phone
		{
			set
			{
				if (!IsEncrypted())
				{
					_phone = value;
				}
			}
			get
			{
				return _phone;
			}
		}

		/// <summary>
		/// IM Address
		/// </summary>
		public string ImAddress
		{
			set
			{
				if (!IsEncrypted())
				{
					_imAddress = value;
				}
			}
			get
			{
				return _imAddress;
			}
		}

		/// <summary>
		/// Comment
		/// </summary>
		public string Comment
		{
			set
			{
				if (!IsEncrypted())
				{
					_comment = value;
				}
			}
			get
			{
				return _comment;
			}
		}

		/// <summary>
		/// Engine Version
		/// </summary>
		[ReadOnly(true)]
		public string EngineVersion
		{
			get; set;
        }

        #endregion

        #region XML methods

        private static XmlSerializer Serializer
        {
            get
            {
                // Built on first use and then reused for all reads and writes in plain form.
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(SLTitleScriptCert));                    
                }

                return serializer;
            }
        }

        /// <summary>
        /// Create an instance from an XML instance
        /// </summary>
        /// <param name="reader">An XML reader that expose a position to "SLTitleScriptInfo" element.</param>
        /// <param name="decryptKey">A RSA key for decrypting an encrypted data.</param>
        /// <returns>SLTitleScriptCert instance</returns>
        public static SLTitleScriptCert FromXml(XmlReader reader, RSAKey decryptKey)
        {
            bool isEncrypted = false;

            try
            {
                // If the attribute is missing or can't be parsed, the exception is swallowed and
                // isEncrypted stays false, so the element is read as plain XML.
                isEncrypted = XmlConvert.ToBoolean(reader[strEncryptedAttr]);
            }
            catch {}

            if (isEncrypted)
            {
                // The element's text is the Base64 ciphertext written by ToXml, trimmed of
                // surrounding whitespace before it is decrypted.
                return Create(reader.ReadString().Trim(), decryptKey);
            }
            else
            {
                // The inner XML is the element that XmlSerializer wrote inside the wrapper, and
                // CipherText stays empty on the result.
                using (StringReader sr = new StringReader(reader.ReadInnerXml()))
                {
                    return (SLTitleScriptCert)Serializer.Deserialize(sr);
                }
            }
        }

        /// <summary>
        /// Append an XML element that serlaized from this instance
        /// </summary>
        /// <param name="xmlWr">An XML instance to be appended</param>
        /// <param name="encryptKey">A RSA key for encrypting the XML element. If null is specified, does not encrypt it.</param>
        public void ToXml(XmlWriter xmlWr, RSAKey encryptKey)
        {
            xmlWr.WriteStartElement(strXmlRootName);

            try
            {
                // The attribute is true exactly when one of the first two branches below runs.
                xmlWr.WriteAttributeString(strEncryptedAttr,
                    XmlConvert.ToString((encryptKey != null) || !String.IsNullOrEmpty(CipherText)));

                if (encryptKey != null)
                {
                    xmlWr.WriteString(Serialize(encryptKey));
                }
                else if (!String.IsNullOrEmpty(CipherText))
                {
                    // With no key given, an instance read from ciphertext writes that stored text
                    // unchanged, so any changes made to it since Create are not saved.
                    xmlWr.WriteString(CipherText);
                }
                else
                {
                    Serializer.Serialize(xmlWr, this);
                }
            }
            finally
            {
                // The end element is written in finally so the wrapper is closed even if
                // serialization or encryption throws.
                xmlWr.WriteFullEndElement();
            }
        }

        #endregion

        public SLTitleScriptCert Copy(string engineVersion)
        {
            // The copy gets a fresh Date and the given engine version, and it has no CipherText.
            // Its guarded setters therefore accept the copied contact fields, and it is written in
            // plain form unless a key is given.
            SLTitleScriptCert newCert = new SLTitleScriptCert(engineVersion);

            newCert.ScriptName = ScriptName;
            newCert.Developer = Developer;
            newCert.Product = Product;
            newCert.Copyright = Copyright;
            newCert.Version = Version;
            newCert.WebSite = WebSite;
            newCert.EMail = EMail;
            newCert.Phone = Phone;
            newCert.ImAddress = ImAddress;
            newCert.Comment = Comment;

            return newCert;
        }
	}
}
