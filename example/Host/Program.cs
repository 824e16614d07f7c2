// The example host: it does the programming system's part for one run of a driver on the board
// stand-in, and is how a user starts the driver here. See README.md for its command line.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AlgoBase.Cryptography.Pkcs11;
using BoardStandIn;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using EllaRo;
using Net.Pkcs11Interop.HighLevelAPI;

namespace EllaRoHost
{
    public class Program
    {
        /// <summary>
        /// Maps the first command-line word to a driver type; Run and NewChip cast each instance to
        /// EllaRo.EllaRo, so every entry must be that class or derive from it.
        /// </summary>
        private static readonly Dictionary<string, Type> Drivers = new Dictionary<string, Type>
        {
            { "EllaRo", typeof(EllaRo.EllaRo) },
            { "EllaRoX5", typeof(EllaRo.CY8C6xx5.EllaRoX5) },
            { "EllaRoX6X7", typeof(EllaRo.CY8C6xx6_CY8C6007.EllaRoX6X7) },
        };

        /// <summary>
        /// The static Run fills this from name and value pairs with leading dashes removed; a
        /// repeated name keeps its last value.
        /// </summary>
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>();
        private readonly TextWriter _out;
        private EllaRo.EllaRo _driver;
        private ProgrammerBoard _board;

        public static int Main(string[] args)
        {
            // Exit code 0 means the run succeeded, 1 that a step failed, and 2 a usage, file or
            // validation error.
            return Run(args, Console.Out);
        }

        /// <summary> One run: the driver, then --chip FILE and the options README.md lists. </summary>
        public static int Run(string[] args, TextWriter output)
        {
            var host = new Program(output);
            try
            {
                if (args.Length == 0 || !Drivers.ContainsKey(args[0]))
                    throw new ArgumentException("usage: Host.exe EllaRo|EllaRoX5|EllaRoX6X7 --chip FILE [options], see README.md");
                // Arguments after the driver go in pairs: for "EllaRo --chip c.bin --dut 3", i = 1
                // stores chip = c.bin and i = 3 stores dut = 3; a last name with no value gets an
                // empty string, which Option reports as given.
                for (int i = 1; i < args.Length; i += 2)
                    host._options[args[i].TrimStart('-')] = i + 1 < args.Length ? args[i + 1] : "";
                return host.Run(args[0]);
            }
            catch (Exception e) when (e is ArgumentException || e is IOException)
            {
                // Only ArgumentException and IOException, FileNotFoundException included, end here
                // with exit code 2; any other exception, such as a FormatException from a
                // non-numeric --dut, leaves Run.
                output.WriteLine("error: " + e.Message);
                return 2;
            }
        }

        private Program(TextWriter output)
        {
            _out = output;
        }

        private string Option(string name)
        {
            // null means the option was not given; an empty string means it was given without a
            // value.
            return _options.TryGetValue(name, out string value) ? value : null;
        }

        private int Run(string driverName)
        {
            _driver = (EllaRo.EllaRo)Activator.CreateInstance(Drivers[driverName]);
            string chipFile = Option("chip") ?? throw new ArgumentException("--chip FILE is needed: the chip on the board's socket");
            // An existing chip file is loaded, so one chip's state carries over between runs;
            // otherwise an erased chip is built for --part, or for the driver's own part when
            // --part is absent.
            _board = new ProgrammerBoard(File.Exists(chipFile) ? Psoc6Chip.Load(chipFile) : NewChip(Option("part") ?? driverName));
            var hsm = new HsmCall();
            _driver.FpgaApi = _board;
            _driver.HsmCall = hsm;
            _driver.DutId = int.Parse(Option("dut") ?? "0");
            _driver.JobProcessEnum = Job(Option("job") ?? "DataProgrammingVerify");
            _driver.Init();
            // Use-case queries answer and return 0 before any settings, validation or power-up,
            // and the chip file is not saved.
            if (Option("mechanism") != null || Option("template") != null)
                return UseCases();
            // Single needs exactly one AlgoBriteroPsoc6ReadProductProperties among the pre-region
            // operations; otherwise it throws InvalidOperationException, which neither Run
            // catches.
            ApplySettings(_driver.PreRegionOperations.OfType<AlgoBriteroPsoc6ReadProductProperties>().Single(), hsm);

            var errors = new Collection<DriverValidationError>();
            // A validation failure returns 2 before power-up and before the try whose finally
            // saves the chip.
            if (!_driver.Validate(ref errors))
            {
                foreach (DriverValidationError error in errors)
                    _out.WriteLine($"Validation error {error.Code}: {error.Message}");
                return 2;
            }
            try
            {
                // If PowerUp fails, the inner try is never entered and PowerDown does not run;
                // once PowerUp succeeds, PowerDown runs whether the read or the queue succeeds or
                // fails.
                Step(_driver.PowerUp);
                try
                {
                    if (Option("read") != null)
                        ReadMasterDevice(Option("read"));
                    else
                        RunQueue();
                }
                finally
                {
                    Step(_driver.PowerDown);
                }
            }
            catch (StepFailed)
            {
                // The failed step, PowerDown included, has already printed its message; the run
                // ends with 1 and prints no device information.
                return 1;
            }
            finally
            {
                // The chip is saved on every path that reaches power-up, on success or failure, so
                // the next run loads a partly programmed chip as it was left.
                _board.Chip.Save(chipFile);
            }
            _out.WriteLine("Device information: " + _driver.CollectDeviceInfo());
            return 0;
        }

        /// <summary> A chip of the named driver's part, erased, as it comes to the socket. </summary>
        private static Psoc6Chip NewChip(string partDriver)
        {
            if (!Drivers.ContainsKey(partDriver))
                throw new ArgumentException("--part names a driver: " + string.Join(", ", Drivers.Keys));
            var part = (EllaRo.EllaRo)Activator.CreateInstance(Drivers[partDriver]);
            // Flash sizes in bytes are rows times row size, for main flash and for work flash,
            // cast to int.
            return Psoc6Chip.Create(part.FamilyId, part.ChipId, (int)(part.NumberOfMainFlashRows * part.MainFlashRowSize), (int)(part.WorkFlashRowNum * part.WorkFlashRowSize));
        }

        private static Enum Job(string job)
        {
            // TryParse ignores case and also accepts numbers; IsDefined then rejects a number that
            // names no member, so "99" fails unless 99 is a member.
            if (!Enum.TryParse(job, true, out EllaRo.EllaRo.JobProgVerifyProcessBriteroPsoc6 value) || !Enum.IsDefined(value.GetType(), value))
                throw new ArgumentException("--job is one of " + string.Join(", ", Enum.GetNames(typeof(EllaRo.EllaRo.JobProgVerifyProcessBriteroPsoc6))) + " or its value");
            return value;
        }

        private int UseCases()
        {
            if (Option("mechanism") != null)
            {
                var mechanism = (IMechanism)_driver.GetUseCaseMechanism(Option("mechanism"));
                _out.WriteLine(mechanism == null ? "Mechanism: not found" : $"Mechanism: 0x{mechanism.Type:X8}");
            }
            if (Option("template") != null)
            {
                var template = (List<IObjectAttribute>)_driver.GetUseCaseObjectTemplate(Option("template"));
                // Each attribute prints as its type in 8 hex digits, '=', and its value bytes in
                // hex without separators.
                _out.WriteLine(template == null ? "Template: not found" : "Template: " +
                    string.Join(", ", template.Select(a => $"0x{a.Type:X8}=" + BitConverter.ToString(a.GetValueAsByteArray()).Replace("-", ""))));
            }
            return 0;
        }

        /// <summary> The security settings, from the files that the command line names. </summary>
        private void ApplySettings(AlgoBriteroPsoc6ReadProductProperties settings, HsmCall hsm)
        {
            // Keys go into the HSM through Import; the other settings take plain file bytes, and
            // each Available flag is true whenever its option was given, even with no value, in
            // which case FileOrNull reads an empty path and the run exits with 2.
            if (Option("hsm-key") != null)
                settings.HsmPrivateKey.Import(hsm, File.ReadAllBytes(Option("hsm-key")));
            if (Option("signing-key") != null)
                settings.SigningPrivateKey.Import(hsm, File.ReadAllBytes(Option("signing-key")));
            settings.DeviceCertificateTemplate.Value = FileOrNull("cert-template");
            settings.OemChainOfTrustCertOne.Value = FileOrNull("cot-cert1");
            settings.OemCertOneAvailable = Option("cot-cert1") != null;
            settings.OemChainOfTrustPrivateKey.Value = FileOrNull("cot-key");
            settings.OemChainOfTrustKeyAvailable = Option("cot-key") != null;
            settings.OemChainOfTrustCertTwo.Value = FileOrNull("cot-cert2");
            settings.OemCertTwoAvailable = Option("cot-cert2") != null;
            settings.HsmSigningCert.Value = FileOrNull("hsm-cert");
            settings.HsmCertAvailable = Option("hsm-cert") != null;
            if (Option("cn-prefix") != null)
            {
                settings.CertCnUpdate = true;
                settings.CnPrefix = Option("cn-prefix");
                // --cn-digits is read only together with --cn-prefix and defaults to the current
                // SerialNumberDigitsInCn.
                settings.SerialNumberDigitsInCn = uint.Parse(Option("cn-digits") ?? settings.SerialNumberDigitsInCn.ToString());
            }
            if (Option("serial-file") != null)
            {
                // A serial-number file switches the source to the CSV file and loads the file into
                // the HSM.
                settings.SerialNumberSourceSelection = AlgoBriteroPsoc6ReadProductProperties.SerialNumberSelectionBriteroPsoc6.FromCsvFile;
                hsm.LoadSerialNumberFile(Option("serial-file"));
            }
            settings.CyAuth = FileOrNull("cy-auth");
            settings.RotAuth = FileOrNull("rot-auth");
            settings.EntranceExam = FileOrNull("entrance-exam");
            settings.ProvReq = FileOrNull("prov-req");
            settings.ImageCert = FileOrNull("image-cert");
            settings.GroupKey = FileOrNull("prov-priv");
        }

        private byte[] FileOrNull(string option)
        {
            return Option(option) == null ? null : File.ReadAllBytes(Option(option));
        }

        private void RunQueue()
        {
            // Without --image, images is empty: the queue is built with no region indices, and
            // every Regions call skips every region.
            Dictionary<int, Image> images = ReadImage(Option("image"));
            // Only the exact value "second" picks OtherExecution; any other value, or none, runs
            // the main flow.
            var flow = Option("flow") == "second" ? ExecutionFlowType.OtherExecution : ExecutionFlowType.MainExecution;
            foreach (DriverOperation step in _driver.ConstructOperationQueue(flow, images.Keys.OrderBy(i => i).ToArray()))
            {
                switch (step.Type)
                {
                    case DriverOperationType.Operation:
                    case DriverOperationType.Erase:
                        Step(step.Operation);
                        break;
                    case DriverOperationType.Program:
                    case DriverOperationType.ReProgram:
                        Regions(step.Regions, images, write: true);
                        break;
                    case DriverOperationType.Verify:
                        Regions(step.Regions, images, write: false);
                        break;
                    // A Special step writes each region and then verifies it against the same
                    // image.
                    case DriverOperationType.Special:
                        Regions(step.Regions, images, write: true);
                        Regions(step.Regions, images, write: false);
                        break;
                }
            }
        }

        /// <summary> Writes or verifies each region, range by range, as one multi-slice a range. </summary>
        private void Regions(int[] regions, Dictionary<int, Image> images, bool write)
        {
            // Regions that have no image data are skipped, so programming and verifying cover only
            // regions that the HEX file touched.
            foreach (int index in regions.Where(images.ContainsKey))
            {
                var region = (MemoryRegionV3)_driver.MemoryRegions[index];
                // With write true this takes the first data operation that modifies the device;
                // with false, the first one that does not.
                IConsumeDataV3 operation = region.Operations.OfType<IConsumeDataV3>().First(o => o.ModifiesDevice == write);
                Step(operation, region.Name, () =>
                {
                    // Only ranges holding at least one byte from the image are sent; unwritten
                    // bytes inside such a range go as 0.
                    foreach (var range in Ranges(region).Where(r => images[index].Holds(r.Item1 * region.SliceSizeBytes, r.Item2 * region.SliceSizeBytes)))
                    {
                        var slice = new MultiSlice(region, range.Item1, range.Item2, images[index].Data);
                        operation.BeginRange(region, range.Item1);
                        // Unless the region has the IsDataAlgoBound feature, the range's bytes are
                        // loaded onto the board before BeginWrite, so the board holds them when
                        // the write starts.
                        if (!region.Features.ContainsKey("IsDataAlgoBound"))
                            _board.LoadRangeData(slice.Data);
                        operation.BeginWrite(slice);
                        operation.EndWrite(slice);
                        operation.EndRange(new[] { (int)ProgrammerBoard.Crc32(slice.Data, 0, slice.Data.Length) });
                    }
                });
            }
        }

        /// <summary> Read from master device: the setup steps, then every region's read, into a HEX file. </summary>
        private void ReadMasterDevice(string path)
        {
            // The driver is told this is a read before the first three PreRegionOperationsSet2
            // steps run; Take(3) runs fewer steps if there are fewer.
            _driver.Put("algo_read");
            foreach (IRun setup in _driver.PreRegionOperationsSet2.Take(3))
                Step(setup);
            using (var writer = new StreamWriter(path))
            {
                foreach (MemoryRegionV3 region in _driver.MemoryRegions)
                {
                    IProduceDataV3 operation = region.Operations.OfType<IProduceDataV3>().First();
                    // Each region's buffer covers all its slices, so its HEX block spans the whole
                    // region.
                    byte[] data = new byte[region.NumberOfSlices * region.SliceSizeBytes];
                    Step(operation, region.Name, () =>
                    {
                        foreach (var range in Ranges(region))
                        {
                            var slice = new MultiSlice(region, range.Item1, range.Item2, data);
                            operation.BeginRange(region, range.Item1);
                            operation.Read(slice);
                            operation.EndRange(null);
                            // MultiSlice copies its bytes out of the buffer, so what Read filled
                            // must be copied back, starting at the range's first slice times the
                            // slice size.
                            Array.Copy(slice.Data, 0, data, range.Item1 * region.SliceSizeBytes, slice.Data.Length);
                        }
                    });
                    // Regions are written in MemoryRegions order, each at its StartAddress, and
                    // the end record follows the last one.
                    IntelHex.Write(writer, (uint)region.StartAddress, data);
                }
                IntelHex.WriteEnd(writer);
            }
            _out.WriteLine("Read from master device: " + path);
        }

        /// <summary> The region's ranges as (first slice, slice count), at most MaxSubRangeSize bytes each. </summary>
        private static IEnumerable<Tuple<long, long>> Ranges(IMemoryRegion region)
        {
            // Without MaxSubRangeSize the whole region is one range. Example: 10 slices of 512
            // bytes with MaxSubRangeSize 2048 give 4 slices a range: (0, 4), (4, 4), (8, 2).
            long perRange = region.Features.TryGetValue("MaxSubRangeSize", out string max) ? long.Parse(max) / region.SliceSizeBytes : region.NumberOfSlices;
            for (long first = 0; first < region.NumberOfSlices; first += perRange)
                yield return Tuple.Create(first, Math.Min(perRange, region.NumberOfSlices - first));
        }

        /// <summary> The image file's data, by region index; unwritten bytes are erased (0). </summary>
        private Dictionary<int, Image> ReadImage(string path)
        {
            var images = new Dictionary<int, Image>();
            if (path == null)
                return images;
            foreach (var record in IntelHex.Read(path))
            {
                for (int i = 0; i < record.Value.Length; i++)
                {
                    long address = record.Key + i;
                    // Each byte is placed by its own address, so a record that runs from one
                    // region into the next is split between them; an address in no region ends the
                    // run with exit code 2.
                    int index = _driver.MemoryRegions.FindIndex(r => address >= r.StartAddress && address < r.StartAddress + r.NumberOfSlices * r.SliceSizeBytes);
                    if (index < 0)
                        throw new ArgumentException($"{path}: 0x{address:X8} is in none of the part's regions");
                    IMemoryRegion region = _driver.MemoryRegions[index];
                    // A region's image is created at its first byte, at the region's full size,
                    // all 0 and marked unwritten.
                    if (!images.ContainsKey(index))
                        images[index] = new Image(region.NumberOfSlices * region.SliceSizeBytes);
                    images[index].Set(address - region.StartAddress, record.Value[i]);
                }
            }
            return images;
        }

        private void Step(IRun operation)
        {
            Step(operation, null, operation.Run);
        }

        private void Step(IOperation operation, string region, Action run)
        {
            string name = region == null ? operation.Name : $"{operation.Name} {region}";
            try
            {
                // Any exception from the step is printed with its message and replaced by
                // StepFailed, so the caller learns only that a step failed; the original type and
                // stack are not kept.
                run();
                _out.WriteLine($"Step: {name} ... OK");
            }
            catch (Exception e)
            {
                _out.WriteLine($"Step: {name} ... FAILED:{e.Message}");
                throw new StepFailed();
            }
        }

        private class StepFailed : Exception
        {
        }

        private class Image
        {
            /// <summary>
            /// Marks which bytes came from the image, since a 0 in Data cannot tell written from
            /// erased.
            /// </summary>
            private readonly bool[] _written;

            public Image(long size)
            {
                Data = new byte[size];
                _written = new bool[size];
            }

            public byte[] Data { get; }

            public void Set(long offset, byte value)
            {
                Data[offset] = value;
                _written[offset] = true;
            }

            public bool Holds(long offset, long length)
            {
                // True when any byte in [offset, offset + length) was written: for offset 0 and
                // length 2048, one written byte at 100 is enough.
                return Array.IndexOf(_written, true, (int)offset, (int)length) >= 0;
            }
        }

        /// <summary> A range of slices of a region, with its bytes. </summary>
        private class MultiSlice : IMultiSlice
        {
            public MultiSlice(IMemoryRegion region, long firstSlice, long slices, byte[] regionData)
            {
                SliceOffset = firstSlice;
                NumberOfSlices = slices;
                Length = (uint)(slices * region.SliceSizeBytes);
                Data = new byte[Length];
                // The slice owns a copy of its range: Length bytes from regionData starting at
                // firstSlice times the slice size, so later changes to Data do not reach
                // regionData.
                Array.Copy(regionData, firstSlice * region.SliceSizeBytes, Data, 0, Length);
            }

            public long SliceOffset { get; }
            public long NumberOfSlices { get; }
            public uint Length { get; }
            public byte[] Data { get; }
        }
    }
}
