/*
 * Tests the DrasaNor crypto helpers with RSAKey pairs: saving a key as separate public and private
 * XML halves, a string round trip, decrypting a Rijndael payload whose wrapped key starts with
 * zero bytes, and RenroNorCert and SLTitleScriptCert data written encrypted or plain and read
 * back.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using DrasaNor;
using Xunit;

namespace DrasaNor.Tests
{
    public class DrasaNorTests
    {
        // Key generation is slow; the tests share two pairs.
        static readonly RSAKey Pair = RSAKey.CreateKey();
        /// <summary>
        /// A second pair lets the certificate test show that the wrong private key fails.
        /// </summary>
        static readonly RSAKey OtherPair = RSAKey.CreateKey();

        /// <summary>
        /// Copies one half of a key through its XML form, so each test works with separate public
        /// and private objects.
        /// </summary>
        static RSAKey Half(RSAKey key, RSAKey.WhatKeySave what)
        {
            RSAKey half = new RSAKey();
            half.FromXmlString(key.ToXmlString(what));
            return half;
        }

        [Fact]
        public void KeyPairSavedInHalvesLoadsBack()
        {
            string encrypt = Pair.ToXmlString(RSAKey.WhatKeySave.encript);
            string decrypt = Pair.ToXmlString(RSAKey.WhatKeySave.decrypt);
            // The encrypt half carries E and no D; the decrypt half carries no E.
            Assert.Contains("<E>", encrypt);
            Assert.DoesNotContain("<D>", encrypt);
            Assert.DoesNotContain("<E>", decrypt);

            RSAKey pub = Half(Pair, RSAKey.WhatKeySave.encript), priv = Half(Pair, RSAKey.WhatKeySave.decrypt);
            // Key values are compared as strings because the key parts are number objects.
            Assert.Equal(Pair.KeyE.ToString(), pub.KeyE.ToString());
            Assert.Equal(Pair.KeyN.ToString(), pub.KeyN.ToString());
            Assert.Equal(Pair.KeyN.ToString(), priv.KeyN.ToString());
            Assert.Equal(Pair.KeyD.ToString(), priv.KeyD.ToString());
        }

        [Fact]
        public void TextAndBytesRoundTripThroughAKeyPair()
        {
            RSAKey pub = Half(Pair, RSAKey.WhatKeySave.encript), priv = Half(Pair, RSAKey.WhatKeySave.decrypt);
            // Non-ASCII characters plus 300 more characters check that UTF-8 text of some length
            // survives public-key encryption and private-key decryption.
            string text = "Title script — ünïcode text " + new string('x', 300);
            Assert.Equal(text, Cryptography.DecryptString(Cryptography.EncryptString(text, pub), priv));
        }

        [Fact]
        public void WrappedKeyKeepsItsLeadingZeroBytes()
        {
            // the Rijndael key that RSA wraps is random: one in 256 starts with a zero byte;
            // this cipher is laid out as EncryptBinary lays it out, with such a key
            RijndaelManaged rijndael = new RijndaelManaged { KeySize = 256, BlockSize = 256, Mode = CipherMode.CBC };
            byte[] key = rijndael.Key, plain = Encoding.UTF8.GetBytes("Title script");
            // With two leading zero bytes the key is still 32 bytes long, and decryption only
            // works if all 32 come back.
            key[0] = 0; key[1] = 0;
            rijndael.Key = key;
            byte[] wrapped = RSA.Encrypt(key, Pair), body = rijndael.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            // Layout: int32 wrapped-key length, int32 IV length (32 for a 256-bit block), the
            // wrapped key, the IV, then the body, all base64-encoded for DecryptBinary.
            byte[] cipher = BitConverter.GetBytes(wrapped.Length).Concat(BitConverter.GetBytes(rijndael.IV.Length))
                .Concat(wrapped).Concat(rijndael.IV).Concat(body).ToArray();
            Assert.Equal(plain, Cryptography.DecryptBinary(Convert.ToBase64String(cipher), Pair));
        }

        [Fact]
        public void DeveloperCertificateOpensWithTheOtherKeyOnly()
        {
            RenroNorCert cert = new RenroNorCert();
            cert.Owner = "Developer One";
            cert.PubKey = Half(OtherPair, RSAKey.WhatKeySave.encript);
            // The certificate is encrypted under Pair's public half, so only Pair's private half
            // can open it.
            string cipher = cert.Serialize(Half(Pair, RSAKey.WhatKeySave.encript));

            RenroNorCert back = RenroNorCert.Create(cipher, Half(Pair, RSAKey.WhatKeySave.decrypt));
            Assert.Equal("Developer One", back.Owner);
            Assert.Equal(OtherPair.KeyN.ToString(), back.PubKey.KeyN.ToString());
            Assert.True(back.IsEncrypted());

            // ThrowsAny accepts any exception type that the wrong key causes.
            Assert.ThrowsAny<Exception>(() => RenroNorCert.Create(cipher, Half(OtherPair, RSAKey.WhatKeySave.decrypt)));
        }

        [Fact]
        public void ScriptInformationWrittenEncryptedAndPlainReadsBack()
        {
            // The engine version passed to the constructor comes back as EngineVersion.
            SLTitleScriptCert info = new SLTitleScriptCert("2.1.0.0");
            info.ScriptName = "Ticker";
            info.Developer = "Developer One";
            info.EMail = "dev@example.org";

            // Runs once with a public key, giving encrypted="true", and once with null, giving
            // plain XML; the same private key is passed when reading both.
            foreach (RSAKey key in new[] { Half(Pair, RSAKey.WhatKeySave.encript), null })
            {
                StringBuilder xml = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(xml))
                    info.ToXml(w, key);
                Assert.Contains("encrypted=\"" + (key != null ? "true" : "false") + "\"", xml.ToString());

                XmlReader r = XmlReader.Create(new StringReader(xml.ToString()));
                // FromXml starts from the reader placed on the root element.
                r.ReadToFollowing(SLTitleScriptCert.strXmlRootName);
                SLTitleScriptCert back = SLTitleScriptCert.FromXml(r, Half(Pair, RSAKey.WhatKeySave.decrypt));
                Assert.Equal("Ticker", back.ScriptName);
                Assert.Equal("Developer One", back.Developer);
                Assert.Equal("dev@example.org", back.EMail);
                Assert.Equal("2.1.0.0", back.EngineVersion);
                Assert.Equal(key != null, back.IsEncrypted());
            }
        }
    }
}
