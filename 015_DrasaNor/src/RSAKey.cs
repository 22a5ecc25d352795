/*
 * Holds an RSA key as three big integers: the modulus N, the exponent E and its inverse D. It
 * moves the key to and from a small XML element. CreateKey builds a fresh pair from two
 * pseudoprimes drawn through a Random subclass backed by the system cryptographic generator, and
 * CreateSLRootKey loads a key from an embedded resource. ToXmlString writes one of three subsets
 * of the parts as Base64 elements, and FromXmlString reads them back.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace DrasaNor
{
    [Serializable]
    public class RSAKey
    {
        /// <summary>
        /// Element names shared by ToXmlString and FromXml; changing one makes key strings written
        /// with the old name unreadable.
        /// </summary>
        public const string xmlRSAKeyValueStr = "RSAKeyValue";
        public const string xmlEStr = "E";
        public const string xmlNtStr = "N";
        public const string xmlDStr = "D";

        /// <summary>
        /// Chooses which parts ToXmlString writes: encript writes E and N, full writes E, N and D,
        /// and decrypt writes N and D.
        /// </summary>
        public enum WhatKeySave
        {
            encript,
            full,
            decrypt
        }

        /// <summary>
        /// Random subclass that feeds BigInteger.genPseudoPrime from RNGCryptoServiceProvider
        /// instead of a seeded generator; each overridden member draws fresh bytes from the
        /// provider.
        /// </summary>
        private sealed class CryptoRandom : Random
        {
            private readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

            protected override double Sample()
            {
                byte[] buf = new byte[8];
                rng.GetBytes(buf);
                // Keeps the top 53 bits of a random 64-bit value, the precision of a double, and
                // divides by 2^53, giving a value in [0, 1); all-ones bytes give (2^53 - 1) /
                // 2^53, just below 1.
                return (BitConverter.ToUInt64(buf, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next()
            {
                // Scales the [0, 1) sample to [0, int.MaxValue), so int.MaxValue itself is never
                // returned.
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                // The difference is taken in long, so maxValue - minValue is not computed in int;
                // for Next(10, 20) a sample of 0.55 gives 10 + 5 = 15.
                return minValue + (int)((maxValue - (long)minValue) * Sample());
            }

            public override void NextBytes(byte[] buffer)
            {
                rng.GetBytes(buffer);
            }
        }

        #region Constructor
        public RSAKey() { }
        public RSAKey(RSAKey from)
        {
            KeyN = from.KeyN;
            KeyE = from.KeyE;
            KeyD = from.KeyD;
        }

        public RSAKey(BigInteger n, BigInteger e, BigInteger d)
        {
            this.m_KeyE = e;
            this.m_KeyD = d;
            this.m_KeyN = n;
        }

        /// <summary>
        /// Builds a key pair in which N = p * q and D is the inverse of E modulo PHI = (p - 1)(q -
        /// 1), so E * D ≡ 1 mod PHI. With toy values p = 5 and q = 11, N = 55 and PHI = 40, and E =
        /// 3 gives D = 27 because 81 = 2 * 40 + 1.
        /// </summary>
        public static RSAKey CreateKey()
        {
            BigInteger tE  = new BigInteger();
            Random rnd = new CryptoRandom();

            BigInteger p = BigInteger.genPseudoPrime(512, 30, rnd);
            BigInteger q = BigInteger.genPseudoPrime(512, 30, rnd);

            BigInteger tN = p * q;

            BigInteger PHI = (p - 1) * (q - 1);
            // Loops until E is neither 0 nor 1 and bitCount reports more than 256; each retry
            // calls genPseudoPrime with the same arguments used for p and q.
            while ((tE.ToString() == "0") || (tE.ToString() == "1") || (tE.bitCount() <= 256))
            {
                tE = BigInteger.genPseudoPrime(512, 30, rnd);
            }


            // An inverse modulo PHI exists only when E shares no factor with PHI.
            BigInteger tD = tE.modInverse(PHI);

            return new RSAKey(tN, tE, tD);
            
        }

        /// <summary>
        /// The public key of the root certificate (resource PrivaDorRootPubKey), which opens the developers' certificates.
        /// </summary>
        public static RSAKey CreateSLRootKey()
        {
            // An empty or missing resource is rejected with a CryptographicException before
            // anything reaches the XML reader.
            if (string.IsNullOrEmpty(Properties.Resources.PrivaDorRootPubKey))
                throw new CryptographicException("The root key that opens developer certificates is not in this build.");
            RSAKey key = new RSAKey();
            key.FromXmlString(Properties.Resources.PrivaDorRootPubKey);
            return key;
        }
        #endregion
        #region load/save
        #region XmlSave
        /// <summary>
        /// Writes an RSAKeyValue element with one child per chosen part, each holding the Base64 of
        /// BigInteger.getBytes, with lines ending in CRLF. An enum value outside the three cases
        /// yields only the empty wrapper element.
        /// </summary>
        public string ToXmlString(WhatKeySave what)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<" + xmlRSAKeyValueStr + ">\r\n");
            switch (what)
            {
                case WhatKeySave.encript:
                    sb.AppendFormat("<{0}>{1}</{0}>\r\n", xmlEStr, Convert.ToBase64String(KeyE.getBytes()));
                    sb.AppendFormat("<{0}>{1}</{0}>\r\n", xmlNtStr, Convert.ToBase64String(KeyN.getBytes()));
                    break;
                case WhatKeySave.full:
                    sb.AppendFormat("<{0}>{1}</{0}>\r\n", xmlEStr, Convert.ToBase64String(KeyE.getBytes()));
                    sb.AppendFormat("<{0}>{1}</{0}>\r\n", xmlNtStr, Convert.ToBase64String(KeyN.getBytes()));
                    sb.AppendFormat("<{0}>{1}</{0}>\r\n", xmlDStr, Convert.ToBase64String(KeyD.getBytes()));

                    break;
                case WhatKeySave.decrypt:
                    sb.AppendFormat("<{0}>{1}</{0}>\r\n", xmlNtStr, Convert.ToBase64String(KeyN.getBytes()));
                    sb.AppendFormat("<{0}>{1}</{0}>\r\n", xmlDStr, Convert.ToBase64String(KeyD.getBytes()));
                    break;
            }
            sb.Append("</" + xmlRSAKeyValueStr + ">\r\n");
            return sb.ToString();
        }
        #endregion
        #region XmlLoad
        /// <summary>
        /// Reads the first RSAKeyValue element found in the string; if there is none, the key keeps
        /// its current parts.
        /// </summary>
        public void FromXmlString(string xmlString)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xmlString));
            if (reader.ReadToFollowing(xmlRSAKeyValueStr))
            {                
                 FromXml(reader);
            }
        }


        private void FromXml(XmlReader reader)
        {
            // All three parts are reset first, so any part whose element is missing from the input
            // ends up as a fresh BigInteger rather than keeping its earlier value. A key loaded
            // from the encript form therefore gets no D from the input.
            KeyN = new BigInteger();
            KeyE = new BigInteger();
            KeyD = new BigInteger();

            int depth = reader.Depth;
            // Stops when the reader returns to the depth of the RSAKeyValue start tag, that is at
            // its end tag. Unknown child names are skipped, and a repeated name overwrites the
            // earlier value.
            while (reader.Read() && (reader.Depth != depth))
            {
                switch (reader.Name)
                {
                    case xmlEStr:
                        m_KeyE = new BigInteger(Convert.FromBase64String(reader.ReadString().Trim()));
                        break;
                    case xmlNtStr:
                        m_KeyN = new BigInteger(Convert.FromBase64String(reader.ReadString().Trim()));
                        break;
                    case xmlDStr:
                        m_KeyD = new BigInteger(Convert.FromBase64String(reader.ReadString().Trim()));
                        break;
                }
            }
        }
        #endregion
        #endregion

        public bool PublicOnly
        {
            get
            {
                // The cast to object makes the null test a reference comparison, so it does not go
                // through any == operator BigInteger may define.
                return ((object)KeyD == null) || (KeyD == 0);
            }
        }
        
        public string KeyName
        {
            get { return m_KeyName; }
            set { m_KeyName = value; }
        }
        public BigInteger KeyE
        {
            get { return m_KeyE; }
            set { m_KeyE = value; }
        }
        public BigInteger KeyD
        {
            get { return m_KeyD; }
            set { m_KeyD = value; }
        }
        public BigInteger KeyN
        {
            get { return m_KeyN; }
            set { m_KeyN = value; }
        }
        /// <summary>
        /// KeyName is neither written by ToXmlString nor read by FromXml, so it does not survive an
        /// XML round trip.
        /// </summary>
        private string m_KeyName;
        private BigInteger m_KeyN = new BigInteger();
        private BigInteger m_KeyD = new BigInteger();
        private BigInteger m_KeyE = new BigInteger();

    }
}
