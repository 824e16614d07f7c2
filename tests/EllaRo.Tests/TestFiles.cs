/*
 * Makes a temporary folder per instance and fills it with what the example host reads: an Intel
 * HEX image, PEM private keys, a DER certificate template and ES256 JWT files. Four P-256 key
 * pairs created with the instance sign or appear in those files. Provisioning writes all of them
 * and returns the host options that name them. Host runs the host in-process, replacing "@name"
 * arguments with folder paths. The static helpers sign and check JWTs in the 64-byte r then s form
 * and decode payloads, so tests can inspect what the host wrote. Dispose deletes the folder with
 * its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BoardStandIn;
using EllaRoHost;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace EllaRo.Tests
{
    /// <summary> A folder of input files for runs of the example host: images, keys and JWT files. </summary>
    public class TestFiles : IDisposable
    {
        private static readonly ECDomainParameters Curve = ECNamedDomainParameters.LookupOid(SecObjectIdentifiers.SecP256r1);
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so every instance gets a distinct
        /// folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ellaro-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each instance gets new random keys, so nothing signed in one test verifies under another
        /// test's keys.
        /// </summary>
        public readonly AsymmetricCipherKeyPair Cypress = NewKey(), Hsm = NewKey(), Oem = NewKey(), Signing = NewKey();

        public TestFiles()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// This only builds a path in the folder; the file need not exist.
        /// </summary>
        public string this[string name] => Path.Combine(Dir, name);

        /// <summary> Runs the example host; returns its exit code and output. </summary>
        public (int Code, string Output) Host(params string[] args)
        {
            var output = new StringWriter();
            // Arguments starting with "@" lose the "@" and become folder paths, for example
            // "@chip.bin" becomes Dir/chip.bin. Everything the host writes goes to the
            // StringWriter.
            int code = Program.Run(args.Select(a => a.StartsWith("@") ? this[a.Substring(1)] : a).ToArray(), output);
            return (code, output.ToString());
        }

        /// <summary> An Intel HEX image with data at each address given. </summary>
        public string Image(string name, params (uint Address, byte[] Data)[] blocks)
        {
            using (var writer = new StreamWriter(this[name]))
            {
                // Blocks are written in the order given, followed by one end record.
                foreach (var block in blocks)
                    IntelHex.Write(writer, block.Address, block.Data);
                IntelHex.WriteEnd(writer);
            }
            return this[name];
        }

        public static byte[] Bytes(int count, int seed)
        {
            var bytes = new byte[count];
            // A seeded Random gives the same bytes for the same count and seed on a given runtime.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        public Psoc6Chip Chip(string name) => Psoc6Chip.Load(this[name]);

        public static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new ECKeyPairGenerator();
            // SecureRandom makes every call return a different pair.
            generator.Init(new ECKeyGenerationParameters(Curve, new SecureRandom()));
            return generator.GenerateKeyPair();
        }

        public static JObject Jwk(AsymmetricCipherKeyPair key)
        {
            // Normalize makes the affine coordinates valid. Each coordinate encodes to 32 bytes on
            // P-256.
            var point = ((ECPublicKeyParameters)key.Public).Q.Normalize();
            return new JObject { ["crv"] = "P-256", ["kty"] = "EC", ["use"] = "sig", ["x"] = Base64Url(point.AffineXCoord.GetEncoded()), ["y"] = Base64Url(point.AffineYCoord.GetEncoded()) };
        }

        public static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public static byte[] FromBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            // Padding restores a multiple of four: 22 characters get two "=", and 24 get none.
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        /// <summary> An ES256 JWT of the payload, signed by the key. </summary>
        public static string Jwt(JObject payload, AsymmetricCipherKeyPair key)
        {
            // The header is fixed and the payload is serialized without whitespace. The signed
            // input is the ASCII of header.payload.
            string signed = Base64Url(Encoding.ASCII.GetBytes("{\"alg\":\"ES256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.ASCII.GetBytes(payload.ToString(Newtonsoft.Json.Formatting.None)));
            // The nonce is derived from the key and digest, so the same key and payload always
            // give the same JWT.
            var signer = new ECDsaSigner(new HMacDsaKCalculator(new Sha256Digest()));
            signer.Init(true, key.Private);
            BigInteger[] rs = signer.GenerateSignature(DigestUtilities.CalculateDigest("SHA-256", Encoding.ASCII.GetBytes(signed)));
            // r and s are each left-padded to 32 bytes and concatenated, giving the 64-byte JWS
            // signature.
            return signed + "." + Base64Url(rs.SelectMany(v => v.ToByteArrayUnsignedFixed(32)).ToArray());
        }

        /// <summary> Whether the JWT's r||s signature verifies with the public key. </summary>
        public static bool Verifies(string jwt, AsymmetricKeyParameter publicKey)
        {
            // The signature is the segment after the last dot, and everything before it is the
            // signed input.
            int dot = jwt.LastIndexOf('.');
            byte[] signature = FromBase64Url(jwt.Substring(dot + 1));
            var signer = new ECDsaSigner();
            signer.Init(false, publicKey);
            // Bytes 0 to 31 are read as r and bytes 32 to 63 as s, both unsigned.
            return signer.VerifySignature(DigestUtilities.CalculateDigest("SHA-256", Encoding.ASCII.GetBytes(jwt.Substring(0, dot))),
                new BigInteger(1, signature, 0, 32), new BigInteger(1, signature, 32, 32));
        }

        /// <summary>
        /// The payload is the second dot-separated segment.
        /// </summary>
        public static JObject Payload(string jwt) => JObject.Parse(Encoding.ASCII.GetString(FromBase64Url(jwt.Split('.')[1])));

        /// <summary>
        /// A negative day count gives an exp in the past, which is how the expired case is built.
        /// </summary>
        public static long Expiry(int days) => DateTimeOffset.UtcNow.AddDays(days).ToUnixTimeSeconds();

        public JObject CyAuth(string type = "CY_AUTH", int days = 365) =>
            new JObject { ["type"] = type, ["exp"] = Expiry(days), ["cy_pub_key"] = Jwk(Cypress), ["hsm_pub_key"] = Jwk(Hsm) };

        public JObject EntranceExam() => new JObject
        {
            ["type"] = "ENTRANCE_EXAM", ["parameter_region"] = "0x08030000", ["parameter_region_size"] = "0x4000",
            ["ahb_reads"] = new JArray(new JObject { ["address"] = "0x10000000", ["mask"] = "0xFFFFFFFF", ["value"] = "0x00000000" }),
            ["region_hashes"] = new JArray(new JObject { ["address"] = "0x16000000", ["size"] = "0x200", ["hash_id"] = "0x1", ["value"] = "0x2" }),
        };

        /// <summary> The provisioning job's key, template and JWT files, and the host options that name them. </summary>
        public List<string> Provisioning(string cyAuth = null, string entranceExam = null)
        {
            // Keys and template are rewritten on every call, overwriting any earlier files.
            WritePem("hsm.pem", Hsm);
            WritePem("signing.pem", Signing);
            // The template is self-signed by the signing key. Its O value is what the device
            // certificate tests expect.
            var name = new X509Name("O=Example OEM,CN=template");
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
            generator.SetPublicKey(Signing.Public);
            File.WriteAllBytes(this["template.der"], generator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", Signing.Private)).GetEncoded());
            // Passing cyAuth or entranceExam replaces that file's contents. Null keeps the valid
            // default.
            var files = new Dictionary<string, string>
            {
                { "cy-auth", cyAuth ?? Jwt(CyAuth(), Cypress) },
                { "rot-auth", Jwt(new JObject { ["type"] = "OEM_ROT_AUTH", ["prod_id"] = "product_1", ["oem_pub_key"] = Jwk(Oem), ["hsm_pub_key"] = Jwk(Hsm) }, Oem) },
                { "entrance-exam", entranceExam ?? Jwt(EntranceExam(), Cypress) },
                { "prov-req", Jwt(new JObject { ["type"] = "PROV_REQ", ["prod_id"] = "product_1" }, Oem) },
                { "image-cert", Jwt(new JObject { ["type"] = "IMAGE_CERT", ["exp"] = Expiry(365) }, Cypress) },
                { "prov-priv", Jwt(new JObject { ["type"] = "OEM_GRP_PRIV_KEY", ["grp_priv_key"] = Jwk(NewKey()) }, Oem) },
            };
            // Every JWT file is added as "--name path" after the job, key and template options.
            var options = new List<string> { "--job", "SecurityProvisioningAndDataProgrammingVerify", "--hsm-key", this["hsm.pem"], "--signing-key", this["signing.pem"], "--cert-template", this["template.der"] };
            foreach (var file in files)
            {
                File.WriteAllText(this[file.Key + ".jwt"], file.Value);
                options.AddRange(new[] { "--" + file.Key, this[file.Key + ".jwt"] });
            }
            return options;
        }

        private void WritePem(string name, AsymmetricCipherKeyPair key)
        {
            using (var writer = new StreamWriter(this[name]))
                new Org.BouncyCastle.OpenSsl.PemWriter(writer).WriteObject(key.Private);
        }
    }

    internal static class BigIntegerExtensions
    {
        public static byte[] ToByteArrayUnsignedFixed(this BigInteger value, int length)
        {
            // ToByteArrayUnsigned drops leading zeros, so a 31-byte r gets one zero byte in front
            // to reach 32.
            byte[] bytes = value.ToByteArrayUnsigned();
            return new byte[length - bytes.Length].Concat(bytes).ToArray();
        }
    }
}
