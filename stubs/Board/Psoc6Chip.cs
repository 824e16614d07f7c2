// Stand-in for the chip on the programmer board: a PSoC 6 part's flash, SFLASH, eFuses, SRAM
// and registers, and its SROM calls, as the drivers reach them over SWD. Not the real part:
// it keeps what was written and answers the calls the drivers make, nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;

namespace BoardStandIn
{
    [Serializable]
    public class Psoc6Chip
    {
        public const uint MainFlashBase = 0x10000000, WorkFlashBase = 0x14000000, SFlashBase = 0x16000000;
        public const uint SromSuccess = 0xA0000000, SromInvalidOpcode = 0xF0000001, SromInvalidAddress = 0xF000000B;
        private const uint SramBase = 0x08000000, SramEnd = 0x08100000, SectorSize = 0x40000, RowSize = 0x200;

        public uint FamilyId;
        /// <summary> Silicon ID in bits 31..16, revision in 15..12, minor revision in 11..8, as a driver's ChipId. </summary>
        public uint ChipId;
        public byte[] MainFlash;
        public byte[] WorkFlash;
        public byte[] SFlash = new byte[0x8000];
        public byte[] EFuses = new byte[128];
        public byte[] DieId = new byte[7];
        /// <summary> The device key the chip makes when it first answers a rot_cmd. </summary>
        public byte[] DevicePrivateKey;
        /// <summary> The last rot_cmd and prov_cmd the chip was sent. </summary>
        public string LastRotCmd, LastProvCmd;
        [NonSerialized] private Dictionary<uint, uint> _words = new Dictionary<uint, uint>();

        public static Psoc6Chip Create(uint familyId, uint chipId, int mainFlashBytes, int workFlashBytes)
        {
            var chip = new Psoc6Chip { FamilyId = familyId, ChipId = chipId, MainFlash = new byte[mainFlashBytes], WorkFlash = new byte[workFlashBytes] };
            using (var rng = RandomNumberGenerator.Create())
            {
                // The die ID and the first 12 bytes of SFLASH are random bytes drawn each time
                // Create makes a chip, while a real part carries fixed values set at manufacture.
                // Save and Load keep these bytes across runs.
                rng.GetBytes(chip.DieId);
                byte[] uniqueId = new byte[12];
                rng.GetBytes(uniqueId);
                Array.Copy(uniqueId, chip.SFlash, uniqueId.Length);
            }
            return chip;
        }

        public static Psoc6Chip Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var chip = (Psoc6Chip)new BinaryFormatter().Deserialize(stream);
                chip._words = new Dictionary<uint, uint>();
                return chip;
            }
        }

        public void Save(string path)
        {
            using (var stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, this);
        }

        /// <summary> SRAM and registers lose their content when the part is powered down. </summary>
        public void PowerCycle()
        {
            _words.Clear();
        }

        /// <summary> The memory that holds an address and the index of the address in it; null outside. </summary>
        public byte[] Memory(uint address, uint length, out int index)
        {
            foreach (var area in new[] { (MainFlashBase, MainFlash), (WorkFlashBase, WorkFlash), (SFlashBase, SFlash) })
            {
                if (address >= area.Item1 && (ulong)address + length <= area.Item1 + (ulong)area.Item2.Length)
                {
                    index = (int)(address - area.Item1);
                    return area.Item2;
                }
            }
            index = 0;
            return null;
        }

        public bool ReadWord(uint address, out uint value)
        {
            byte[] memory = Memory(address, 4, out int index);
            if (memory != null)
            {
                value = BitConverter.ToUInt32(memory, index);
                return true;
            }
            // A register or SRAM word that has not been written reads as zero here, and PowerCycle
            // clears it back to zero, while on a real part a register reads its own reset value.
            _words.TryGetValue(address, out value);
            return IsVolatile(address);
        }

        public bool WriteWord(uint address, uint value)
        {
            if (!IsVolatile(address))
                return false;
            _words[address] = value;
            return true;
        }

        /// <summary>
        /// Runs an SROM call: an inline call word (bit 0 set) or the address of a parameter block
        /// in SRAM, whose first word is the command and gets the status word back.
        /// </summary>
        public uint CallSrom(uint callWord)
        {
            bool inline = (callWord & 1) != 0;
            uint block = callWord;
            uint command = inline ? callWord : Word(block);
            uint status;
            switch (command >> 24)
            {
                case 0x00: status = SiliconId((command >> 8) & 0xFF); break;
                case 0x01: status = BlowFuseBit(command); break;
                case 0x03: status = SromSuccess | EFuses[(command >> 8) & 0x7F]; break;
                case 0x27: status = SromSuccess; break;
                case 0x05:
                case 0x06: status = inline ? SromInvalidOpcode : ProgramRow(Word(block + 8), Word(block + 12)); break;
                case 0x14: status = inline ? SromInvalidOpcode : EraseSector(Word(block + 4)); break;
                case 0x31: status = inline ? SromInvalidOpcode : RegionHash(block); break;
                case 0x33: status = inline ? SromInvalidOpcode : RotOrProvCmd(block, (command >> 16) & 0xFF); break;
                default: status = SromInvalidOpcode; break;
            }
            if (!inline)
                WriteWord(block, status);
            return status;
        }

        private uint SiliconId(uint type)
        {
            if (type == 0)
                return SromSuccess | ((ChipId >> 12) & 0xF) << 20 | ((ChipId >> 8) & 0xF) << 16 | (FamilyId & 0xFFFF);
            return type == 1 ? SromSuccess | (ChipId >> 16) : SromInvalidOpcode;
        }

        private uint BlowFuseBit(uint command)
        {
            uint index = ((command >> 12) & 0xF) * 32 + ((command >> 16) & 0xFF);
            if (index >= EFuses.Length)
                return SromInvalidAddress;
            EFuses[index] |= (byte)(1 << (int)((command >> 8) & 0x7));
            return SromSuccess;
        }

        private uint ProgramRow(uint address, uint dataAddress)
        {
            byte[] memory = Memory(address, RowSize, out int index);
            if (memory == null || memory == SFlash || address % RowSize != 0)
                return SromInvalidAddress;
            Array.Copy(ReadSram(dataAddress, RowSize), 0, memory, index, RowSize);
            return SromSuccess;
        }

        private uint EraseSector(uint address)
        {
            if (Memory(address, SectorSize, out int index) != MainFlash || index % SectorSize != 0)
                return SromInvalidAddress;
            Array.Clear(MainFlash, index, (int)SectorSize);
            return SromSuccess;
        }

        /// <summary> SHA-256 over the region that the block's descriptor names, answered through scratch+4. </summary>
        private uint RegionHash(uint block)
        {
            uint descriptor = Word(block + 4);
            uint size = Word(descriptor), address = Word(descriptor + 4);
            byte[] memory = Memory(address, size, out int index);
            if (memory == null)
                return SromInvalidAddress;
            using (var sha = SHA256.Create())
                Respond(block, sha.ComputeHash(memory, index, (int)size));
            return SromSuccess;
        }

        /// <summary>
        /// rot_cmd (0): answers a dev_rsp JWT signed by the chip's device key, with the OEM key of
        /// the rot_auth and the product ID that the rot_cmd carries. prov_cmd (1): keeps it.
        /// </summary>
        private uint RotOrProvCmd(uint block, uint cmd)
        {
            uint descriptor = Word(block + 4);
            string jwt = Encoding.ASCII.GetString(ReadSram(descriptor + 4, Word(descriptor) - 4));
            if (cmd != 0)
            {
                LastProvCmd = jwt;
                return SromSuccess;
            }
            LastRotCmd = jwt;
            JObject rotCmd = JwtPayload(jwt);
            JObject rotAuth = JwtPayload((string)rotCmd["rot_auth"]);
            var curve = ECNamedDomainParameters.LookupOid(SecObjectIdentifiers.SecP256r1);
            if (DevicePrivateKey == null)
            {
                DevicePrivateKey = new byte[32];
                using (var rng = RandomNumberGenerator.Create())
                    rng.GetBytes(DevicePrivateKey);
            }
            var key = new ECPrivateKeyParameters(new BigInteger(1, DevicePrivateKey).Mod(curve.N), curve);
            var point = curve.G.Multiply(key.D).Normalize();
            var payload = new JObject
            {
                ["dev_pub_key"] = new JObject
                {
                    ["kty"] = "EC", ["use"] = "sig", ["crv"] = "P-256",
                    ["x"] = Base64Url(point.AffineXCoord.GetEncoded()), ["y"] = Base64Url(point.AffineYCoord.GetEncoded()),
                },
                ["oem_pub_key"] = rotAuth["oem_pub_key"],
                ["prod_id"] = rotCmd["prod_id"],
                ["die_id"] = new JObject
                {
                    ["lot"] = (DieId[0] | DieId[1] << 8 | DieId[2] << 16).ToString(), ["wafer"] = DieId[3].ToString(),
                    ["xpos"] = DieId[4].ToString(), ["ypos"] = DieId[5].ToString(),
                    ["day"] = (DieId[6] % 28 + 1).ToString(), ["month"] = (DieId[6] % 12 + 1).ToString(), ["year"] = (DieId[6] % 10 + 20).ToString(),
                },
                ["dev_id"] = BitConverter.ToString(SFlash, 0, 12).Replace("-", ""),
                ["type"] = "DEV_RSP",
            };
            string signedPart = Base64Url(Encoding.ASCII.GetBytes("{\"alg\":\"ES256\",\"typ\":\"JWT\"}")) + "." +
                                Base64Url(Encoding.ASCII.GetBytes(payload.ToString(Formatting.None)));
            var signer = new ECDsaSigner(new HMacDsaKCalculator(new Sha256Digest()));
            signer.Init(true, key);
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.ASCII.GetBytes(signedPart));
            BigInteger[] rs = signer.GenerateSignature(hash);
            byte[] signature = rs.SelectMany(v => new byte[32 - v.ToByteArrayUnsigned().Length].Concat(v.ToByteArrayUnsigned())).ToArray();
            Respond(block, Encoding.ASCII.GetBytes(signedPart + "." + Base64Url(signature)));
            return SromSuccess;
        }

        /// <summary> Leaves a reply where the drivers read it: scratch+4 points to {byte count, pointer to the bytes}. </summary>
        private void Respond(uint block, byte[] reply)
        {
            uint header = block + 8, data = block + 16;
            WriteWord(block + 4, header);
            WriteWord(header, (uint)reply.Length);
            WriteWord(header + 4, data);
            byte[] padded = reply.Concat(new byte[3]).ToArray();
            for (uint i = 0; i < reply.Length; i += 4)
                WriteWord(data + i, BitConverter.ToUInt32(padded, (int)i));
        }

        private static JObject JwtPayload(string jwt)
        {
            string payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            return JObject.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static bool IsVolatile(uint address)
        {
            return (address >= SramBase && address < SramEnd) || (address >= 0x40000000 && address < 0x50000000);
        }

        private uint Word(uint address)
        {
            ReadWord(address, out uint value);
            return value;
        }

        private byte[] ReadSram(uint address, uint length)
        {
            return Enumerable.Range(0, (int)(length + 3) / 4).SelectMany(i => BitConverter.GetBytes(Word(address + (uint)i * 4))).Take((int)length).ToArray();
        }
    }
}
