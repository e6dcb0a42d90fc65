/*
 * Encrypts and decrypts files with OpenPGP through BouncyCastle. EncryptFile wraps the output as
 * nested layers: the output file, optional ASCII armor, AES-256 encrypted data with an optional
 * integrity packet, ZIP compression, and finally the literal data of the input file. Decrypt peels
 * the same layers in reverse: it accepts armored or binary input, picks the encrypted packet for
 * which the private key file holds a secret key, unwraps an optional compression layer, copies the
 * literal data to the caller's stream and only then checks integrity. The nested using blocks
 * close inner layers first, which finalizes each packet before its outer layer.
 */
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace AlriDor.Prenosy
{
    /// <summary>
    /// Šifrování souboru veřejným klíčem OpenPGP (BouncyCastle), např. výstupů exportu mezd.
    /// </summary>
    public static class PGPEncrypt
    {
        /// <summary>
        /// Zašifruje soubor prvním šifrovacím klíčem ze souboru veřejných klíčů (obsah komprimovaný ZIP, AES-256).
        /// </summary>
        public static void EncryptFile(string inputFile, string outputFile, string publicKeyFile, bool armor, bool withIntegrityCheck)
        {
            PgpPublicKey key;
            using (Stream keyIn = File.OpenRead(publicKeyFile))
            {
                // Keys are searched across all rings in file order and the first key able to
                // encrypt wins, so a signing-only master key is skipped in favour of its
                // encryption subkey.
                key = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn)).GetKeyRings()
                    .SelectMany(r => r.GetPublicKeys()).FirstOrDefault(k => k.IsEncryptionKey)
                    ?? throw new ArgumentException("Soubor " + publicKeyFile + " neobsahuje veřejný šifrovací klíč.");
            }

            using (Stream fileOut = File.Create(outputFile))
            {
                Stream output = armor ? new ArmoredOutputStream(fileOut) : fileOut;
                // withIntegrityCheck adds an integrity packet that Decrypt verifies; the session
                // key comes from SecureRandom.
                PgpEncryptedDataGenerator encGen = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, withIntegrityCheck, new SecureRandom());
                encGen.AddMethod(key);
                // Passing a buffer (65536 bytes) makes the generator write partial-length packets,
                // so the encrypted size need not be known in advance.
                using (Stream encOut = encGen.Open(output, new byte[1 << 16]))
                {
                    PgpCompressedDataGenerator comData = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
                    // Disposing compOut and then encOut finalizes the compressed and then the
                    // encrypted packet; closing them in another order would cut the packets short.
                    using (Stream compOut = comData.Open(encOut))
                    {
                        PgpUtilities.WriteFileToLiteralData(compOut, PgpLiteralData.Binary, new FileInfo(inputFile));
                    }
                }
                if (armor)
                {
                    // Disposing the armored stream writes the armor trailer, which has to happen
                    // before the outer using closes fileOut.
                    output.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Dešifrování souboru OpenPGP soukromým klíčem (BouncyCastle), např. importních souborů zaměstnanců.
    /// </summary>
    public static class PGPDecrypt
    {
        /// <summary>
        /// Dešifruje soubor do proudu output a nastaví jej na začátek; soukromý klíč se hledá podle ID klíče zprávy.
        /// </summary>
        public static void Decrypt(string inputFile, string privateKeyFile, string passPhrase, Stream output)
        {
            // GetDecoderStream detects whether the input is armored, so both armored and binary
            // files are read.
            using (Stream input = PgpUtilities.GetDecoderStream(File.OpenRead(inputFile)))
            using (Stream keyIn = File.OpenRead(privateKeyFile))
            {
                PgpObjectFactory pgpF = new PgpObjectFactory(input);
                // The first object may be a marker packet, in which case the next object is taken;
                // if that is not an encrypted data list either, the cast throws.
                PgpEncryptedDataList enc = pgpF.NextPgpObject() as PgpEncryptedDataList ?? (PgpEncryptedDataList)pgpF.NextPgpObject();
                PgpSecretKeyRingBundle secretKeys = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));

                // With several recipients, the first public-key packet whose key ID has a matching
                // secret key is used.
                PgpPublicKeyEncryptedData pbe = enc.GetEncryptedDataObjects().OfType<PgpPublicKeyEncryptedData>()
                    .FirstOrDefault(d => secretKeys.GetSecretKey(d.KeyId) != null)
                    ?? throw new ArgumentException("Soubor " + privateKeyFile + " neobsahuje soukromý klíč pro zprávu " + inputFile + ".");
                // A null passphrase is treated as empty; a wrong passphrase makes key extraction
                // throw.
                PgpPrivateKey privateKey = secretKeys.GetSecretKey(pbe.KeyId).ExtractPrivateKey((passPhrase ?? "").ToCharArray());

                using (Stream clear = pbe.GetDataStream(privateKey))
                {
                    PgpObject message = new PgpObjectFactory(clear).NextPgpObject();
                    if (message is PgpCompressedData cData)
                    {
                        message = new PgpObjectFactory(cData.GetDataStream()).NextPgpObject();
                    }
                    // Anything other than literal data at this point is rejected, including a
                    // signed message whose first packet is not the literal data.
                    if (!(message is PgpLiteralData ld))
                    {
                        throw new PgpException("Soubor " + inputFile + " neobsahuje zašifrovaná data.");
                    }
                    // The data is copied before Verify because verification needs the whole stream
                    // read; when the check then fails, output already holds the data and the
                    // exception follows.
                    ld.GetInputStream().CopyTo(output);
                    // Messages without an integrity packet are accepted with no check.
                    if (pbe.IsIntegrityProtected() && !pbe.Verify())
                    {
                        throw new PgpException("Soubor " + inputFile + " neprošel kontrolou integrity.");
                    }
                }
            }
            // A stream that cannot seek is left at its end.
            if (output.CanSeek)
            {
                output.Position = 0;
            }
        }
    }
}
