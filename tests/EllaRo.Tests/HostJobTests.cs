/*
 * Runs the EllaRo, EllaRoX5 and EllaRoX6X7 drivers two ways. Most tests start the example host on
 * a chip file and check its exit code, its printed step lines and the chip file afterwards. The
 * rest drive one EllaRo driver directly against a ProgrammerBoard, calling the region operations'
 * BeginRange, BeginWrite, EndWrite, EndRange and Read in the order a host would. Each test
 * instance owns its own TestFiles, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BoardStandIn;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using EllaRoHost;
using ViperExceptions;
using Xunit;

namespace EllaRo.Tests
{
    /// <summary> The jobs, run as a user runs them: through the example host, on the board stand-in. </summary>
    public class HostJobTests : IDisposable
    {
        /// <summary>
        /// Main is 70000 bytes, so the read-back check at record 2000 (32 * 2000 = 64000 bytes in)
        /// still falls inside it. Work is 1024 bytes for the work flash.
        /// </summary>
        private static readonly byte[] Main = TestFiles.Bytes(70000, 1), Work = TestFiles.Bytes(1024, 2);
        private readonly TestFiles _files = new TestFiles();

        public void Dispose() => _files.Dispose();

        /// <summary>
        /// Puts data in every region the EllaRo program job writes. The 12 bytes at 0x90500000
        /// carry 0xE4 0xA0 at offsets 2 and 3. MetadataOfAnotherChipIdFailsTheWrite shows that 0xE7
        /// 0x0D there instead fails the write with ERROR_METADATA_MISMATCH.
        /// </summary>
        private string FullImage() => _files.Image("image.hex", (0x10000000, Main), (0x10080000, Main.Take(600).ToArray()), (0x14000000, Work),
            (0x90300000, new byte[] { 0x12, 0x34 }), (0x90500000, new byte[] { 0, 0, 0xE4, 0xA0, 0, 0, 0, 0, 0, 0, 0, 0 }));

        /// <summary>
        /// A host run counts as passed only if it exits with 0 and its first step line is the
        /// power-up. The whole output is the assert message, so a failure shows every step.
        /// </summary>
        private static void Passes((int Code, string Output) run)
        {
            Assert.True(run.Code == 0, run.Output);
            Assert.StartsWith("Step: Power Up ... OK", run.Output.TrimStart());
        }

        [Theory]
        [InlineData("EllaRo")]
        [InlineData("EllaRoX5")]
        [InlineData("EllaRoX6X7")]
        public void ProgramThenVerifyOnlyPassesAndFailsOnAChangedByte(string driver)
        {
            string image = _files.Image("main.hex", (0x10000000, Main));
            var program = _files.Host(driver, "--chip", "@chip.bin", "--image", image);
            Passes(program);
            Assert.Contains("Step: Verify MAIN FLASH ... OK", program.Output);
            // Only the image's length is compared; the rest of main flash is outside this test.
            Assert.Equal(Main, _files.Chip("chip.bin").MainFlash.Take(Main.Length));
            Passes(_files.Host(driver, "--chip", "@chip.bin", "--job", "VerifyOnly", "--image", image));

            Psoc6Chip chip = _files.Chip("chip.bin");
            // XOR with 0xFF changes the byte whatever it held. Index 0x10005 of main flash is
            // address 0x10000000 + 0x10005 = 0x10010005, the address the failure line must name.
            chip.MainFlash[0x10005] ^= 0xFF;
            chip.Save(_files["chip.bin"]);
            var verify = _files.Host(driver, "--chip", "@chip.bin", "--job", "1", "--image", image);
            Assert.Equal(1, verify.Code);
            Assert.Contains("Step: Verify MAIN FLASH ... FAILED: Verify failed: address 0x10010005", verify.Output);
            // Even after the verify fails, the job still ends with a successful power-down.
            Assert.EndsWith("Step: Power Down ... OK", verify.Output.TrimEnd());
        }

        [Fact]
        public void ProgramWritesEveryRegionAndReadBackGivesTheImage()
        {
            Passes(_files.Host("EllaRo", "--chip", "@chip.bin", "--image", FullImage()));
            Assert.Equal(Work, _files.Chip("chip.bin").WorkFlash.Take(Work.Length));
            Assert.Contains("Step: Verify WFLASH ... OK", _files.Host("EllaRo", "--chip", "@chip.bin", "--job", "VerifyOnly", "--image", FullImage()).Output);

            Passes(_files.Host("EllaRo", "--chip", "@chip.bin", "--read", "@read.hex"));
            // The read file is keyed by address, one 32-byte record per key, so each lookup below
            // is one record.
            var read = IntelHex.Read(_files["read.hex"]).ToDictionary(r => r.Key, r => r.Value);
            Assert.Equal(Main.Take(32), read[0x10000000]);
            Assert.Equal(Main.Skip(32 * 2000).Take(32), read[0x10000000 + 32 * 2000]);
            Assert.Equal(Work.Take(32), read[0x14000000]);
            // The test expects the two small regions at 0x90500000 and 0x90300000 to read back as
            // zeros, not as the image's bytes.
            Assert.Equal(new byte[12], read[0x90500000]);
            Assert.Equal(new byte[2], read[0x90300000]);
        }

        [Fact]
        public void EraseClearsMainFlashAndWritesZerosToWorkFlash()
        {
            Passes(_files.Host("EllaRo", "--chip", "@chip.bin", "--image", FullImage()));
            var erase = _files.Host("EllaRo", "--chip", "@chip.bin", "--job", "EraseFlash");
            Passes(erase);
            Assert.Contains("Step: Erase Flash ... OK", erase.Output);
            Psoc6Chip chip = _files.Chip("chip.bin");
            // After the erase job, every byte of both main and work flash reads zero.
            Assert.All(chip.MainFlash.Concat(chip.WorkFlash), b => Assert.Equal(0, b));
        }

        [Theory]
        [InlineData("EllaRo", "Step: Program MAIN FLASH ... OK")]
        [InlineData("EllaRoX5", "Step: Verify MAIN FLASH ... OK")]
        [InlineData("EllaRoX6X7", "Step: Verify MAIN FLASH ... OK")]
        public void SecondFlowRunsTheRegionsWithoutErase(string driver, string regionStep)
        {
            string image = _files.Image("main.hex", (0x10000000, Main));
            Passes(_files.Host(driver, "--chip", "@chip.bin", "--image", image));
            var second = _files.Host(driver, "--chip", "@chip.bin", "--image", image, "--flow", "second");
            Passes(second);
            Assert.DoesNotContain("Erase", second.Output);
            Assert.Contains(regionStep, second.Output);
        }

        [Fact]
        public void AChipOfAnotherPartFailsTheSiliconIdCheck()
        {
            // With --part, the chip file is made for another driver's part. The silicon ID step
            // must fail before any erase is reached.
            var run = _files.Host("EllaRo", "--chip", "@chip.bin", "--part", "EllaRoX5", "--image", _files.Image("main.hex", (0x10000000, Main)));
            Assert.Equal(1, run.Code);
            Assert.Contains("Step: Read Silicon ID ... FAILED", run.Output);
            Assert.Contains("ERROR_CHECK_SILICON_ID", run.Output);
            Assert.DoesNotContain("Erase Flash", run.Output);
        }

        [Fact]
        public void MetadataOfAnotherChipIdFailsTheWrite()
        {
            string image = _files.Image("meta.hex", (0x90500000, new byte[] { 0, 0, 0xE7, 0x0D, 0, 0, 0, 0, 0, 0, 0, 0 }));
            var run = _files.Host("EllaRo", "--chip", "@chip.bin", "--image", image);
            Assert.Equal(1, run.Code);
            Assert.Contains("Step: Program METADATA ... FAILED", run.Output);
            Assert.Contains("ERROR_METADATA_MISMATCH", run.Output);
        }

        /// <summary> An EllaRo driver on a new board, powered up and past its setup steps, as a job's queue leaves it. </summary>
        private static EllaRo SetUp(out ProgrammerBoard board)
        {
            board = new ProgrammerBoard(Psoc6Chip.Create(0x102, 0xE4A01200, 0x200000, 0x8000));
            EllaRo driver = QueueTests.Driver("EllaRo");
            driver.FpgaApi = board;
            driver.JobProcessEnum = EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify;
            driver.Init();
            driver.PowerUp.Run();
            // Region operations expect power-up and the first three steps of
            // PreRegionOperationsSet2 to have run. Skipping them leaves the driver unready for the
            // tests below.
            driver.PreRegionOperationsSet2.Take(3).ToList().ForEach(step => step.Run());
            return driver;
        }

        [Fact]
        public void ARangeCrcThatDiffersFromTheBoardsFailsTheWrite()
        {
            var region = (MemoryRegionV3)SetUp(out ProgrammerBoard board).MemoryRegions[0];
            var write = region.Operations.OfType<IConsumeDataV3>().First();
            var slice = new Slice { Data = Main.Take(1024).ToArray() };
            // The board must hold the slice's data before BeginWrite, as the range tests below
            // also do before each slice.
            board.LoadRangeData(slice.Data);
            write.BeginRange(region, 0);
            write.BeginWrite(slice);
            write.EndWrite(slice);
            // The correct CRC of the 1024 bytes plus one is the smallest possible mismatch, and
            // EndRange must reject it with "CRC Error".
            var error = Assert.Throws<ViperException>(() => write.EndRange(new[] { (int)ProgrammerBoard.Crc32(slice.Data, 0, 1024) + 1 }));
            Assert.Contains("CRC Error", error.Message);
        }

        [Fact]
        public void ARangeHandedInTwoSlicesIsWrittenVerifiedAndReadSliceAfterSlice()
        {
            var region = (MemoryRegionV3)SetUp(out ProgrammerBoard board).MemoryRegions[0];
            var slices = new[] { new Slice { Data = Main.Take(512).ToArray() }, new Slice { Data = Main.Skip(512).Take(512).ToArray() } };
            // The sort key !ModifiesDevice is false for the write and true for the verify, so the
            // write runs first and the verify checks what it wrote. Both start at slice index 2,
            // so each has its own slice loop.
            foreach (var operation in region.Operations.OfType<IConsumeDataV3>().OrderBy(o => !o.ModifiesDevice))
            {
                operation.BeginRange(region, 2);
                foreach (var slice in slices)
                {
                    board.LoadRangeData(slice.Data);
                    operation.BeginWrite(slice);
                    operation.EndWrite(slice);
                }
            }
            // The test expects slice index 2 to begin at byte 1024 of main flash, which is 2 * 512
            // with these 512-byte slices.
            Assert.Equal(Main.Take(1024), board.Chip.MainFlash.Skip(1024).Take(1024));

            var read = region.Operations.OfType<IProduceDataV3>().First();
            var readBack = new[] { new Slice { Data = new byte[512] }, new Slice { Data = new byte[512] } };
            read.BeginRange(region, 2);
            foreach (var slice in readBack)
                read.Read(slice);
            // Two reads from slice 2 joined together must give the same 1024 bytes that were
            // written.
            Assert.Equal(Main.Take(1024), readBack.SelectMany(s => s.Data));
        }

        [Fact]
        public void AVerifyTheBoardCannotStartFailsAtOnce()
        {
            var region = (MemoryRegionV3)SetUp(out ProgrammerBoard board).MemoryRegions[0];
            var verify = region.Operations.OfType<IConsumeDataV3>().First(o => !o.ModifiesDevice);
            verify.BeginRange(region, 0);
            // No range data was loaded onto the board for this verify, and the test expects
            // BeginWrite itself to throw rather than EndRange.
            var error = Assert.Throws<ViperException>(() => verify.BeginWrite(new Slice { Data = Main.Take(512).ToArray() }));
            Assert.Contains("ERROR_VERIFY_FLASH", error.Message);
        }

        [Theory]
        [InlineData(BriteroPsoc6ProtectionState.SECURE, null)]
        [InlineData(BriteroPsoc6ProtectionState.NORMAL, "ERROR_CPU_NOT_IN_SECURE_STATE")]
        public void TheProtectionStateIsTheChipsAndOnlySecurePasses(BriteroPsoc6ProtectionState state, string error)
        {
            EllaRo driver = SetUp(out ProgrammerBoard board);
            // The state is written straight into the chip word the step reads, so the driver
            // learns it only from the chip.
            board.Chip.WriteWord(0x402C082B, (uint)state);
            var step = new AlgoBriteroPsoc6ReadProtectionState(board, driver.SwdBriteroPsoc6Parameters, driver.BriteroPsoc6Data, driver.BriteroPsoc6Commands);
            if (error == null)
                step.Run();
            else
                Assert.Contains(error, Assert.Throws<ViperException>(() => step.Run()).Message);
            // The driver records the state name even when the step throws for a non-secure chip.
            Assert.Equal(state.ToString(), driver.BriteroPsoc6Data.BriteroPsoc6ChipProtectionState);
        }

        [Fact]
        public void UseCaseLookupsAnswerMechanismsAndTemplatesAndNullForUnknownNames()
        {
            // 0x00001044 is the PKCS#11 code of CKM_ECDSA_SHA256.
            Assert.Contains("Mechanism: 0x00001044", _files.Host("EllaRoX5", "--chip", "@chip.bin", "--mechanism", "CKM_ECDSA_SHA256").Output);
            var template = _files.Host("EllaRo", "--chip", "@chip.bin", "--template", "ECDSA_PRIVATE_KEY_TEMPLATE").Output;
            // CKA_EC_PARAMS (0x180) holds the DER encoding of the P-256 curve OID.
            Assert.Contains("0x00000180=06082A8648CE3D030107", template);
            // CKA_EXTRACTABLE (0x162) is false, because the drivers pass false as signValue.
            Assert.Contains("0x00000162=00", template);
            Assert.Contains("Mechanism: not found", _files.Host("EllaRo", "--chip", "@chip.bin", "--mechanism", "CKM_MD5").Output);
            Assert.Null(QueueTests.Driver("EllaRoX6X7").With(d => d.Init()).GetUseCaseObjectTemplate("RSA_TEMPLATE"));
        }

        [Fact]
        public void ValidateReportsEachMissingProvisioningSettingForTheProvisioningJobOnly()
        {
            // Job 4 is the provisioning job. It is run with no key, certificate or serial file,
            // and with 21 serial digits, one more than the allowed 20.
            var run = _files.Host("EllaRo", "--chip", "@chip.bin", "--job", "4", "--cn-prefix", "Dev_", "--cn-digits", "21");
            // Exit code 2 marks a validation failure, distinct from the 1 of a failed step.
            Assert.Equal(2, run.Code);
            var codes = run.Output.Split('\n').Where(l => l.StartsWith("Validation error")).Select(l => int.Parse(l.Split(' ', ':')[2])).ToList();
            // Each missing or bad setting reports its own code. Code 1002 appears twice, so two
            // different failures share that code.
            Assert.Equal(new[] { 1000, 1001, 1002, 1002, 1005, 1006, 1007, 1008, 1009, 1010 }, codes);
            Assert.Contains("Serial Number Digits must be smaller or equal to 20.", run.Output);
            // Validation stops the run before the chip file is ever created.
            Assert.False(File.Exists(_files["chip.bin"]));
            Assert.NotNull(typeof(AlgoBriteroPsoc6ReadProductProperties).GetProperty("HsmPrivateKey").GetCustomAttributes(typeof(SecurityConfigurableAttribute), false).SingleOrDefault());

            EllaRo driver = QueueTests.Driver("EllaRo").With(d => d.JobProcessEnum = EllaRo.JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify).With(d => d.Init());
            var errors = new Collection<DriverValidationError>();
            // The same missing settings give no error for the programming job, so they are
            // required only when provisioning.
            Assert.True(driver.Validate(ref errors));
            Assert.Empty(errors);
        }

        /// <summary>
        /// SliceOffset is always 0. NumberOfSlices is the data length divided by 512, rounded down:
        /// 1024 bytes give 2, and 600 bytes would give 1.
        /// </summary>
        private class Slice : IMultiSlice
        {
            public long SliceOffset => 0;
            public long NumberOfSlices => Data.Length / 512;
            public uint Length => (uint)Data.Length;
            public byte[] Data { get; set; }
        }
    }

    internal static class DriverExtensions
    {
        /// <summary>
        /// Runs the action on the driver and returns the same driver, so setup steps chain into one
        /// expression.
        /// </summary>
        public static EllaRo With(this EllaRo driver, Action<EllaRo> action)
        {
            action(driver);
            return driver;
        }
    }
}
