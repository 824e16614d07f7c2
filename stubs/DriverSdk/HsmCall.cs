// Stand-in for the programming system's HSM, as the drivers reach it through BaseAlgo.HsmCall:
// ECDSA P-256 keys by handle, signatures as the 64-byte r||s of PKCS#11 CKM_ECDSA_SHA256,
// device certificates made from a DER template, and the host's serial number file.
// The cryptography is BouncyCastle's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;

namespace AlgoBase.Cryptography.Pkcs11
{
    public class HsmCall
    {
        private static readonly ECDomainParameters Curve = ECNamedDomainParameters.LookupOid(SecObjectIdentifiers.SecP256r1);
        private readonly Dictionary<string, AsymmetricKeyParameter> _objects = new Dictionary<string, AsymmetricKeyParameter>();
        private string _serialNumberFile;

        /// <summary> Imports a PEM EC private key ("EC PRIVATE KEY" or PKCS#8) and returns its handle. </summary>
        public string ImportPrivateKey(byte[] pemFile)
        {
            object pem = new PemReader(new StringReader(System.Text.Encoding.ASCII.GetString(pemFile))).ReadObject();
            var key = pem as AsymmetricCipherKeyPair;
            return Store(key != null ? key.Private : (AsymmetricKeyParameter)pem);
        }

        /// <summary> Creates a public key object from 0x04|X|Y and returns its handle. </summary>
        public string CreateObjectFromBinary(string templateName, byte[] data)
        {
            if (templateName != "ECDSA_PUBLIC_KEY_TEMPLATE")
                throw new NotSupportedException("HSM template " + templateName);
            return Store(new ECPublicKeyParameters(Curve.Curve.DecodePoint(data), Curve));
        }

        public byte[] Sign(string mechanism, string privateKeyHandle, byte[] data)
        {
            ECDsaSigner signer = Signer(mechanism);
            signer.Init(true, _objects[privateKeyHandle]);
            BigInteger[] rs = signer.GenerateSignature(Sha256(data));
            return Fixed32(rs[0]).Concat(Fixed32(rs[1])).ToArray();
        }

        public bool Verify(string mechanism, string publicKeyHandle, byte[] data, byte[] signature)
        {
            AsymmetricKeyParameter key;
            if (publicKeyHandle == null || !_objects.TryGetValue(publicKeyHandle, out key) || signature.Length != 64)
                return false;
            ECDsaSigner signer = Signer(mechanism);
            signer.Init(false, key);
            return signer.VerifySignature(Sha256(data), new BigInteger(1, signature, 0, 32), new BigInteger(1, signature, 32, 32));
        }

        /// <summary>
        /// Builds the to-be-signed part of a certificate from a DER certificate template: the
        /// template's issuer, validity and extensions with the given serial number, public key
        /// (0x04|X|Y) and signature algorithm, and the subject's CN replaced when cn is not empty.
        /// The issuer and subject names, organization, unit and country that the drivers pass as
        /// null or empty keep the template's.
        /// </summary>
        public byte[] UpdateCertificate(byte[] template, byte[] issuerName, byte[] subjectName, byte[] publicKey, string cn,
            byte[] serialNumber, string organization, string organizationalUnit, string country, string signatureOid)
        {
            TbsCertificateStructure tbs = X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(template)).TbsCertificate;
            var generator = new V3TbsCertificateGenerator();
            generator.SetSerialNumber(new DerInteger(new BigInteger(1, serialNumber)));
            generator.SetSignature(new AlgorithmIdentifier(new DerObjectIdentifier(signatureOid)));
            generator.SetIssuer(tbs.Issuer);
            generator.SetStartDate(tbs.StartDate);
            generator.SetEndDate(tbs.EndDate);
            generator.SetSubject(string.IsNullOrEmpty(cn) ? tbs.Subject : WithCommonName(tbs.Subject, cn));
            generator.SetSubjectPublicKeyInfo(new SubjectPublicKeyInfo(
                new AlgorithmIdentifier(X9ObjectIdentifiers.IdECPublicKey, SecObjectIdentifiers.SecP256r1), publicKey));
            if (tbs.Extensions != null)
                generator.SetExtensions(tbs.Extensions);
            return generator.GenerateTbsCertificate().GetDerEncoded();
        }

        /// <summary> Joins a to-be-signed certificate and its r||s signature into the DER certificate. </summary>
        public byte[] MergeCertificateSignature(byte[] tbsCertificate, byte[] signature, string signatureOid)
        {
            var ecdsaSignature = new DerSequence(new DerInteger(new BigInteger(1, signature, 0, 32)), new DerInteger(new BigInteger(1, signature, 32, 32)));
            return new DerSequence(Asn1Object.FromByteArray(tbsCertificate), new AlgorithmIdentifier(new DerObjectIdentifier(signatureOid)),
                new DerBitString(ecdsaSignature.GetDerEncoded())).GetDerEncoded();
        }

        /// <summary>
        /// The host's serial number file: a line a device, the 20-byte serial number in hex as
        /// the first comma-separated field. A record handed out is marked ",used" in the file.
        /// </summary>
        public void LoadSerialNumberFile(string path)
        {
            _serialNumberFile = path;
        }

        /// <summary> Answers the "CryptokiCall" plug-in's chip data requests. </summary>
        public byte[] ProvideChipData(int dutId, string operation, byte[] input)
        {
            if (operation != "GetNextSerialRecord" || _serialNumberFile == null)
                return null;
            string[] lines = File.ReadAllLines(_serialNumberFile);
            int next = Array.FindIndex(lines, line => line.Trim().Length > 0 && !line.TrimEnd().EndsWith(",used"));
            if (next < 0)
                return null;
            string hex = lines[next].Split(',')[0].Trim();
            lines[next] = lines[next].TrimEnd() + ",used";
            File.WriteAllLines(_serialNumberFile, lines);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private string Store(AsymmetricKeyParameter key)
        {
            string handle = "HSM_OBJECT_" + (_objects.Count + 1);
            _objects[handle] = key;
            return handle;
        }

        private static X509Name WithCommonName(X509Name name, string cn)
        {
            var oids = name.GetOidList().ToList();
            var values = name.GetValueList().ToList();
            int index = oids.IndexOf(X509Name.CN);
            if (index < 0)
            {
                oids.Add(X509Name.CN);
                values.Add(cn);
            }
            else
                values[index] = cn;
            return new X509Name(oids, values);
        }

        private static ECDsaSigner Signer(string mechanism)
        {
            if (mechanism != "CKM_ECDSA_SHA256")
                throw new NotSupportedException("HSM mechanism " + mechanism);
            return new ECDsaSigner(new HMacDsaKCalculator(new Sha256Digest()));
        }

        private static byte[] Sha256(byte[] data)
        {
            var digest = new Sha256Digest();
            digest.BlockUpdate(data, 0, data.Length);
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            return hash;
        }

        private static byte[] Fixed32(BigInteger value)
        {
            byte[] bytes = value.ToByteArrayUnsigned();
            return new byte[32 - bytes.Length].Concat(bytes).ToArray();
        }
    }
}
