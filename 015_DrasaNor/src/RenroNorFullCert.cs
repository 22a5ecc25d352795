/*
 * Bundles a developer certificate with the full key pair it was issued for and a root name, and
 * saves or loads all three as one XML element. The default constructor generates a key and seeds
 * the certificate from it. ToXmlString encrypts each part with one RSAKey, and the string
 * constructor reads them back with a decrypt key, rebuilding the certificate through
 * RenroNorCert.Create.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.ComponentModel;

namespace DrasaNor
{
    public class RenroNorFullCert
    {
        public const string RenroNorFullCertStr = "RenroNorFullCert";
        public const string RenroNorFullCertPubStr = "Pub";
        public const string RenroNorFullCertFullKeyStr = "FullKey";
        public const string RenroNorFullCertRootNameStr = "RootName";

        /// <summary>
        /// create default
        /// </summary>
        public RenroNorFullCert()
        {
            Cert = new RenroNorCert();
            FullKey = RSAKey.CreateKey();
            RootName = "PrivaDor-VALDANIX";

            Cert.KeyVersion = 1;
            // Round-trips through the decrypt-form XML, so the certificate's key receives N and D
            // from FullKey, while its E keeps the value FromXml resets it to.
            Cert.PubKey.FromXmlString(FullKey.ToXmlString(RSAKey.WhatKeySave.decrypt));
            Cert.Root = RootName;
        }

        /// <summary>
        /// load from string
        /// </summary>
        public RenroNorFullCert(string xmlStr, RSAKey decriptKey)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xmlStr));
            // If the string has no RenroNorFullCert element, Cert, FullKey and RootName all stay
            // null.
            if (reader.ReadToFollowing(RenroNorFullCertStr))
            {
                FromXml(reader, decriptKey);
            }
        }

        #region load-save
        private void FromXml(XmlReader reader, RSAKey decryptKey)
        {
            int depth = reader.Depth;
            while (reader.Read() && (reader.Depth != depth))
            {
                switch (reader.Name)
                {
                    case RenroNorFullCertPubStr:
                        // Create decrypts and deserializes the Pub text and leaves Cert marked as
                        // encrypted.
                        Cert = RenroNorCert.Create(reader.ReadString().Trim(), decryptKey);
                        break;
                    case RenroNorFullCertFullKeyStr:
                        FullKey = new RSAKey();
                        // The FullKey text decrypts to an RSAKeyValue string, which is parsed into
                        // a new key.
                        FullKey.FromXmlString(Cryptography.DecryptString(reader.ReadString().Trim(), decryptKey));
                        break;
                    case RenroNorFullCertRootNameStr:
                        RootName = Cryptography.DecryptString(reader.ReadString().Trim(), decryptKey);
                        // Writes into Cert, so the Pub element must come before RootName, as
                        // ToXmlString orders them. Root has no encryption guard, so the assignment
                        // takes effect.
                        Cert.Root = RootName;
                        break;
                }
            }
        }
        #endregion

        #region xml save/export
        public string ToXmlString(RSAKey encryptKey)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<{0}>\r\n", RenroNorFullCertStr);
            // Pub holds the binary-serialized certificate encrypted with encryptKey, and FullKey
            // carries E, N and D encrypted as one string. All three children use the same key,
            // matching the single decryptKey that FromXml reads them with.
            sb.AppendFormat("<{0}>{1}</{0}>\r\n", RenroNorFullCertPubStr, Cert.Serialize(encryptKey));
            sb.AppendFormat("<{0}>{1}</{0}>\r\n", RenroNorFullCertFullKeyStr, Cryptography.EncryptString(FullKey.ToXmlString(RSAKey.WhatKeySave.full), encryptKey));
            sb.AppendFormat("<{0}>{1}</{0}>\r\n", RenroNorFullCertRootNameStr, Cryptography.EncryptString(RootName, encryptKey));
            sb.AppendFormat("</{0}>\r\n", RenroNorFullCertStr);
            return sb.ToString();
        }
        #endregion

        public RenroNorCert Cert
        {
            get;
            private set;
        }

        [Browsable(false)]
        public RSAKey FullKey
        {
            get;
            private set;
        }

        public string RootName
        {
            get;
            private set;
        }

    }
}
