/*
 * Runs the example host end to end through the provisioning job, and runs single driver steps
 * directly, then checks what ended up on the simulated chip and in the output. Each test gets its
 * own TestFiles folder holding fresh keys, JWT files and a certificate template. Provision writes
 * a fixed image and runs the host in-process with the chip and image options first. Later checks
 * load the chip file back, verify the last rot_cmd and prov_cmd against the HSM key, and decode
 * the device certificate from prov_cmd. The remaining tests build a driver, fill in its inputs and
 * run only the file-reading or response steps, checking the error names they report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BoardStandIn;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Xunit;

namespace EllaRo.Tests
{
    /// <summary> The provisioning job: JWT files, the HSM's signatures, the device certificate and its serial. </summary>
    public class ProvisioningTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own folder and
        /// keys, and Dispose removes them afterwards.
        /// </summary>
        private readonly TestFiles _files = new TestFiles();

        public void Dispose() => _files.Dispose();

        private (int Code, string Output) Provision(string driver, IEnumerable<string> options, params string[] more)
        {
            // The image is 4096 bytes at 0x10000000 from seed 3, so its content is identical on
            // every run.
            string image = _files.Image("main.hex", (0x10000000, TestFiles.Bytes(4096, 3)));
            return _files.Host(new[] { driver, "--chip", "@chip.bin", "--image", image }.Concat(options).Concat(more).ToArray());
        }

        private static X509Certificate DeviceCertificate(Psoc6Chip chip)
        {
            // The certificate is the first entry of chain_of_trust in the last prov_cmd payload,
            // stored as PEM text.
            string pem = (string)TestFiles.Payload(chip.LastProvCmd)["chain_of_trust"][0];
            return new X509CertificateParser().ReadCertificate(Encoding.ASCII.GetBytes(pem));
        }

        [Fact]
        public void ProvisioningSignsRotCmdAndProvCmdAndCertifiesTheDeviceKey()
        {
            // The CN prefix and digit count set here determine the subject CN asserted below.
            var run = Provision("EllaRoX6X7", _files.Provisioning(), "--cn-prefix", "Dev_", "--cn-digits", "8");
            Assert.True(run.Code == 0, run.Output);
            Assert.Contains("Step: Processing Entrance Exam file ... OK", run.Output);
            Assert.Contains("Step: Create prov_cmd ... OK", run.Output);

            Psoc6Chip chip = _files.Chip("chip.bin");
            // Both commands must carry a valid ES256 signature from the key that Provisioning
            // wrote to hsm.pem.
            Assert.True(TestFiles.Verifies(chip.LastRotCmd, _files.Hsm.Public));
            Assert.True(TestFiles.Verifies(chip.LastProvCmd, _files.Hsm.Public));
            Assert.Equal("product_1", (string)TestFiles.Payload(chip.LastRotCmd)["prod_id"]);

            X509Certificate certificate = DeviceCertificate(chip);
            // Verify throws, and so fails the test, unless the signing key from signing.pem signed
            // the certificate.
            certificate.Verify(_files.Signing.Public);
            var curve = ECNamedDomainParameters.LookupOid(SecObjectIdentifiers.SecP256r1);
            // The certified key must be the chip's private scalar times the P-256 generator, which
            // ties the certificate to this particular chip.
            Assert.Equal(curve.G.Multiply(new BigInteger(1, chip.DevicePrivateKey)), ((ECPublicKeyParameters)certificate.GetPublicKey()).Q);
            // The expected serial is 20 bytes: 0x01, seven zero bytes, then the first 12 SFlash
            // bytes. BigInteger with sign 1 reads these bytes as unsigned big-endian.
            byte[] serial = new byte[] { 1 }.Concat(new byte[7]).Concat(chip.SFlash.Take(12)).ToArray();
            Assert.Equal(new BigInteger(1, serial), certificate.SerialNumber);
            // The CN is the prefix followed by serial bytes 12 to 19. That is the last 8 bytes as
            // 16 lowercase hex characters, for example "Dev_0a1b…".
            Assert.Equal("Dev_" + BitConverter.ToString(serial, 12).Replace("-", "").ToLower(), certificate.SubjectDN.GetValueList(X509Name.CN).Single());
            // The O value matches the one in the template's subject, "O=Example OEM".
            Assert.Equal("Example OEM", certificate.SubjectDN.GetValueList(X509Name.O).Single());

            // The prefix "Device information: " is 20 characters long, and the rest of that one
            // line must parse as JSON.
            JObject info = JObject.Parse(run.Output.Split('\n').Single(l => l.StartsWith("Device information: ")).Substring(20));
            Assert.Equal("product_1", (string)info["Info"]["ProductId"]);
            // DeviceId is the first 12 SFlash bytes as uppercase hex with no separators. The
            // certificate is its DER bytes in hex separated by spaces, trimmed before comparing.
            Assert.Equal(BitConverter.ToString(chip.SFlash, 0, 12).Replace("-", ""), (string)info["Info"]["DeviceId"]);
            Assert.Equal(BitConverter.ToString(certificate.GetEncoded()).Replace("-", " "), ((string)info["Info"]["DeviceCertificate"]).Trim());
        }

        [Fact]
        public void SerialNumbersComeFromTheFileOneADeviceUntilItIsUsedUp()
        {
            // The file holds one serial of 40 hex digits, which is 20 bytes.
            File.WriteAllText(_files["serials.csv"], "00112233445566778899AABBCCDDEEFF01020304\n");
            var options = _files.Provisioning().Concat(new[] { "--serial-file", _files["serials.csv"] }).ToList();
            Assert.Equal(0, Provision("EllaRo", options).Code);
            Assert.Equal(new BigInteger("00112233445566778899AABBCCDDEEFF01020304", 16), DeviceCertificate(_files.Chip("chip.bin")).SerialNumber);
            // After a serial is used, its line ends in ",used".
            Assert.EndsWith(",used", File.ReadAllText(_files["serials.csv"]).Trim());

            File.Delete(_files["chip.bin"]);
            // The file's only serial is now marked used, so the certificate step fails and the
            // host exits with 1.
            var usedUp = Provision("EllaRo", options);
            Assert.Equal(1, usedUp.Code);
            Assert.Contains("Step: Generate Certificate for DEV_PUB_KEY ... FAILED", usedUp.Output);
            Assert.Contains("ERROR_GEN_CERT_DEVICE_SERIAL_NUM_FROMFILE_NULL", usedUp.Output);
        }

        [Theory]
        [InlineData("signature", "ERROR_READ_CY_AUTH_FILE_SIGNATURE_VALIDATION")]
        [InlineData("type", "ERROR_CY_AUTH_PROCESSING_TYPE_INVALID")]
        [InlineData("expired", "ERROR_CY_AUTH_PROCESSING_EXPIRED")]
        public void ABadCyAuthStopsTheJobBeforeTheChipIsTouched(string fault, string error)
        {
            // "type" gives the wrong type and "expired" sets exp one day in the past. Both are
            // still signed correctly, so each check is reached on its own.
            JObject payload = _files.CyAuth(fault == "type" ? "OEM_ROT_AUTH" : "CY_AUTH", fault == "expired" ? -1 : 365);
            // For "signature", the JWT is signed with the OEM key rather than the key the host
            // checks CY_AUTH against.
            var run = Provision("EllaRoX5", _files.Provisioning(cyAuth: TestFiles.Jwt(payload, fault == "signature" ? _files.Oem : _files.Cypress)));
            Assert.Equal(1, run.Code);
            Assert.Contains("Step: Read CY_AUTH file ... FAILED", run.Output);
            Assert.Contains(error, run.Output);
            // In the provisioning queue the file steps come before Setup, so a missing setup step
            // shows the job stopped before any chip operation.
            Assert.DoesNotContain("Micro Blaze Setup", run.Output);
        }

        [Fact]
        public void AnEntranceExamSignedByAnotherKeyFails()
        {
            // The entrance exam is signed with the OEM key instead of the key that signs CY_AUTH,
            // so its signature check fails.
            var run = Provision("EllaRo", _files.Provisioning(entranceExam: TestFiles.Jwt(_files.EntranceExam(), _files.Oem)));
            Assert.Equal(1, run.Code);
            Assert.Contains("Step: Read ENTRANCE_EXAM file ... FAILED", run.Output);
            Assert.Contains("ERROR_READ_ENTRANCE_EXAM_FILE_SIGNATURE_VALIDATION", run.Output);
        }

        [Fact]
        public void CyAuthLeavesTheVendorAndHsmKeysAndEntranceExamItsPayload()
        {
            List<string> options = _files.Provisioning();
            EllaRo driver = QueueTests.Driver("EllaRo");
            driver.HsmCall = new AlgoBase.Cryptography.Pkcs11.HsmCall();
            driver.Init();
            var settings = driver.PreRegionOperations.OfType<AlgoBriteroPsoc6ReadProductProperties>().Single();
            settings.HsmPrivateKey.Import(driver.HsmCall, File.ReadAllBytes(_files["hsm.pem"]));
            settings.SigningPrivateKey.Import(driver.HsmCall, File.ReadAllBytes(_files["signing.pem"]));
            settings.DeviceCertificateTemplate.Value = File.ReadAllBytes(_files["template.der"]);
            settings.CyAuth = File.ReadAllBytes(_files["cy-auth.jwt"]);
            settings.RotAuth = settings.ProvReq = settings.ImageCert = settings.GroupKey = new byte[] { 0 };
            settings.EntranceExam = File.ReadAllBytes(_files["entrance-exam.jwt"]);
            // The steps run in queue order: settings first, then CY_AUTH, then the entrance exam,
            // whose signature is checked against the key CY_AUTH provides.
            settings.Run();
            driver.PreRegionOperations.OfType<AlgoBriteroPsoc6ReadCyAuthFile>().Single().Run();
            driver.PreRegionOperations.OfType<AlgoBriteroPsoc6ReadEntranceExamFile>().Single().Run();

            var hsm = ((ECPublicKeyParameters)_files.Hsm.Public).Q;
            AlgoBriteroPsoc6Data data = driver.BriteroPsoc6Data;
            // This key is kept as the 65-byte uncompressed point. The HSM key is kept without its
            // leading 0x04 byte, as 64 bytes of X then Y.
            Assert.Equal(((ECPublicKeyParameters)_files.Cypress.Public).Q.GetEncoded(false), data.BriteroPsoc6CypressPublicKey);
            Assert.Equal(hsm.GetEncoded(false).Skip(1), data.BriteroPsoc6HsmPublicKey);
            Assert.NotNull(data.BriteroPsoc6CypressPublicKeyHandle);
            // The payload is kept as the base64url text of the JWT's middle segment, not decoded.
            Assert.Equal(File.ReadAllText(_files["entrance-exam.jwt"]).Split('.')[1], data.BriteroPsoc6EntranceExamPayload);
        }

        [Theory]
        [InlineData("oem", "ERROR_DEVICE_RESPONSE_OEMPUBKEY_MISMATCH")]
        [InlineData("product", "ERROR_DEVICE_RESPONSE_PROD_ID_MISMATCH")]
        public void ADeviceResponseForAnotherOemOrProductIsRefused(string fault, string error)
        {
            EllaRo driver = QueueTests.Driver("EllaRo").With(d => d.Init());
            var oem = ((ECPublicKeyParameters)_files.Oem.Public).Q.GetEncoded(false);
            // The 65-byte uncompressed OEM point is copied into the driver's existing array.
            Array.Copy(oem, driver.BriteroPsoc6Data.BriteroPsoc6OemPublicKey, 65);
            driver.BriteroPsoc6Data.BriteroPsoc6ProdId = "product_1";
            // A fresh device key every time. For each fault, either oem_pub_key is swapped for an
            // unrelated key or prod_id becomes product_2.
            var response = new JObject
            {
                ["dev_pub_key"] = TestFiles.Jwk(TestFiles.NewKey()),
                ["oem_pub_key"] = TestFiles.Jwk(fault == "oem" ? TestFiles.NewKey() : _files.Oem),
                ["die_id"] = new JObject { ["lot"] = "1", ["wafer"] = "2", ["xpos"] = "3", ["ypos"] = "4", ["day"] = "5", ["month"] = "6", ["year"] = "26" },
                ["prod_id"] = fault == "product" ? "product_2" : "product_1",
                ["dev_id"] = "01",
            };
            var step = driver.PostRegionOperationsSet2.OfType<AlgoBriteroPsoc6ReceiveAndProcessDevRsp>().Single();
            // The result's ToString is the error name, so each fault must yield exactly its own
            // error.
            Assert.Equal(error, step.DevRspProcessing(Encoding.ASCII.GetBytes(response.ToString()), new SentriXScriptRpcFormatter()).ToString());
        }
    }
}
