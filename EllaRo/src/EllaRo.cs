/*
 * Sets up a device-programming driver for one part. The constructor fixes the part's identity,
 * flash geometry, register addresses and default job. Init builds one SwdBriteroPsoc6Parameters
 * object and hands it, with the shared data, command and helper objects, to every operation and
 * memory region. Operations are kept in pre-region, pre-region set 2, region and post-region
 * lists, and ConstructOperationQueue picks from these lists, partly by list position, to build the
 * step queue for the selected job. CollectDeviceInfo turns what BriteroPsoc6Data currently holds
 * into a JSON report, and two lookup methods return PKCS#11 mechanisms and key templates by string
 * key. Init must run before Validate, ConstructOperationQueue or the lookups, because they read
 * objects that only Init creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json;
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using AlgoSwd;
using DataIO.Viper.DriverBase.Driver;
using AlgoSwdDesignJwtPsoc6;
using DataIO.Viper.DriverInterface.Driver;

namespace EllaRo
{
    /// <summary>
    /// Describes the driver and also builds its operation queue. Public properties without
    /// XmlIgnore go to the configuration XML. The two XmlIgnore dictionaries are never stored and
    /// are rebuilt on every Init.
    /// </summary>
    public class EllaRo : BaseAlgo, IDriverUseCaseDefinitions, IDriverOperationQueue
    {

        #region Add parameters needed by algo 
        // This region contains algo parameters that will be exported/imported to/from configuration xml file
        public SwdBriteroPsoc6Parameters SwdBriteroPsoc6Parameters { get; set; }
        #endregion Add paramters needed by algo

        #region Define algo specific commands and data as members and initialize them
        /// <summary>
        /// Filled only in Init; the constructor leaves it null, so GetUseCaseMechanism throws a
        /// NullReferenceException if it is called before Init.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, IMechanism> PsocMechanisms;
        /// <summary>
        /// Filled only in Init like PsocMechanisms, so GetUseCaseObjectTemplate also needs Init to
        /// have run first.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, List<IObjectAttribute>> PsocAttributes;
        /// <summary>
        /// A single instance, created in the constructor with a reference to this driver and passed
        /// to nearly every operation, so a value one step stores in it can be read by later steps
        /// and by CollectDeviceInfo.
        /// </summary>
        public AlgoBriteroPsoc6Data BriteroPsoc6Data { get; set; }
        /// <summary>
        /// Built around the same BriteroPsoc6Data instance, then passed to the parameters object
        /// and to the operations, so the commands and the operations share one data object.
        /// </summary>
        public AlgoBriteroPsoc6Commands BriteroPsoc6Commands { get; set; }
        /// <summary>
        /// Passed only to the JWT file readers, the entrance-exam processor and the post-region
        /// provisioning steps that take a helper argument.
        /// </summary>
        public AlgoBriteroPsoc6Helper BriteroPsoc6Helper { get; set; }
        #endregion Define algo specific commands and data as members and initialize them

        #region Add operation classes for this algo.
        /// <summary>
        /// Created in Init and added first to MemoryRegions, so it is the first region the Program
        /// and Verify steps see.
        /// </summary>
        [MemoryRegion("PSOC 6")]
        public MainFlashOperation Flash { get; set; }
        // Meta data
        [MemoryRegion("PSOC 6")]
        public MemoryRegionV4 Checksum { get; set; }
        // Meta data
        [MemoryRegion("PSOC 6")]
        public MemoryRegionV4 Metadata { get; set; }
        /// <summary>
        /// Stays null when WorkFlashRowNum is zero, because Init creates and registers this region
        /// only for a nonzero row count.
        /// </summary>
        [MemoryRegion("PSOC 6")]
        public MemoryRegionV4 Wflash { get; set; }

        // Configurable parameters
        [Configurable("Chip ID ", ConfigurationAccess.ReadOnly, "Defined by Algo in HEX", ConfigurationPresentation.Hidden)]
        public uint ChipId { get; set; }

        /// <summary>
        /// Passed with ChipId to the JWT file readers, the silicon-ID reader, the entrance-exam
        /// processor and the device-response step.
        /// </summary>
        [Configurable("Family ID ", ConfigurationAccess.ReadOnly, "Defined by Algo in HEX", ConfigurationPresentation.Hidden)]
        public uint FamilyId { get; set; }

        /// <summary>
        /// Defaults to 0x200, which is 512 bytes per row; Init multiplies it by
        /// NumberOfMainFlashRows to get MainFlashSize.
        /// </summary>
        [Configurable("Main Flash Row Size", ConfigurationAccess.ReadOnly, "In bytes", ConfigurationPresentation.Integer)]
        public uint MainFlashRowSize { get; set; }

        /// <summary>
        /// A row count. With the defaults, 4096 rows × 512 bytes = 2,097,152 bytes, which matches
        /// the "2MByte" MemorySize string.
        /// </summary>
        [Configurable("Number Of Main Flash Rows", ConfigurationAccess.ReadOnly, "In bytes", ConfigurationPresentation.Integer)]
        public uint NumberOfMainFlashRows { get; set; }

        /// <summary>
        /// Defaults to 512 rows, so one sector is 512 × 512 = 262,144 bytes and the 4096 main rows
        /// form 8 sectors.
        /// </summary>
        [Configurable("Main Flash Rows per Sector", ConfigurationAccess.ReadOnly, "In bytes", ConfigurationPresentation.Integer)]
        public uint MainFlashRowsPerSector { get; set; }
        /// <summary>
        /// Not configurable. Init recomputes it from rows × row size on every call, so any value
        /// set before Init is overwritten.
        /// </summary>
        public uint MainFlashSize { get; set; }

        /// <summary>
        /// Used both as the work-flash row size and as the per-row size passed to the work-flash
        /// write, read and verify operations.
        /// </summary>
        [Configurable("Work Flash Row Size", ConfigurationAccess.ReadOnly, "In bytes", ConfigurationPresentation.Integer)]
        public uint WorkFlashRowSize { get; set; }

        /// <summary>
        /// Holds a row count, not a size. Init computes WorkFlashSize as 64 × 512 = 32,768 bytes
        /// with the defaults, and a value of zero drops the work-flash region entirely.
        /// </summary>
        [Configurable("Work Flash Size", ConfigurationAccess.ReadOnly, "In bytes", ConfigurationPresentation.Integer)]
        public uint WorkFlashRowNum { get; set; }
        /// <summary>
        /// This value and the six after it reach BriteroPsoc6Data only as positional uint arguments
        /// in Init, so swapping two of them there would still compile.
        /// </summary>
        public uint AddressMemSizeRom { get; set; }
        public uint AddressMemBaseIpc { get; set; }
        public uint AddressVtBase { get; set; }
        public uint AddressMemBasePpu4 { get; set; }
        public uint AddressIpcIntrStruct { get; set; }
        public uint OffsetIpcStructLockStatus { get; set; }
        /// <summary>
        /// Last argument of BriteroPsoc6Data.Init.
        /// </summary>
        public uint DefaultSramScratchAddr { get; set; }
        /// <summary>
        /// Holds a JobBceProcessBriteroPsoc6 value; typed as Enum so any enum can be assigned.
        /// </summary>
        public Enum JobBceProcessEnum { get; set; }
        #endregion Add operation classes for this algo

        #region Declare and implement Job Process Enums
        /// <summary>
        /// The numeric values matter because JobProcess stores the job as an int, and both
        /// CollectDeviceInfo and ConstructOperationQueue compare against these numbers.
        /// DataProgrammingVerify is 0 and VerifyOnly is implicitly 1.
        /// </summary>
        public enum JobProgVerifyProcessBriteroPsoc6
        {
            [Description("Data Programming and Verify")]
            DataProgrammingVerify,
            [Description("Data Verify Only")]
            VerifyOnly,
            /// <summary>
            /// Value 4. ConstructOperationQueue has no explicit test for it: it falls into the
            /// final branch together with any number not listed here.
            /// </summary>
            [Description("Security Provisioning plus Data Programming and Verify ")]
            SecurityProvisioningAndDataProgrammingVerify = 4,
            /// <summary>
            /// Value 10, which selects the queue that ends after the erase step.
            /// </summary>
            [Description("Erase Flash")]
            EraseFlash = 10,
        }
        /// <summary>
        /// Has only one member, Erase = 1, which the constructor assigns to JobBceProcessEnum.
        /// </summary>
        public enum JobBceProcessBriteroPsoc6
        {
            [Description("Auto Erase")]
            Erase = 1,
        }
        /// <summary>
        /// Has only None = 0, which the constructor assigns to JobSecureProcessEnum.
        /// </summary>
        public enum JobSecureProcessBriteroPsoc6
        {
            [Description("No Secure Verify for this device")]
            None = 0,
        }
        #endregion Declare and implement Job Process Enums

        #region Empty constructor is required for dynamically loaded module. Additional constructors can be provided as well.
        /// <summary>
        /// Empty constructor is required for dynamically loaded module. Additional constructors can be provided as well.
        /// </summary>
        public EllaRo()
        {
            // Part of the fixed identity block; the ordering rule for this region is given in the
            // region title above.
            FamilyFlag = DriverFamilyFlag.MB_3;
            ReleaseStatus = DriverReleaseStatus.Alpha;
            #region Set specific values for the algo ( Do not change the order of the statements )
            Name = "PsoC 6 support";
            DriverFeature = "Security Provisioning and Data Programming";
            Keywords = "PSOC 6";
            AlgoTypeVersion = 2;
            Version = 4;
            AlgoFlavor = 0;
            Manufacturer = ManufacturerList.Cypress;
            // One of the four inputs to CalculateDriverId further down.
            DeviceId = 0x4F1A;
            MemorySize = "2MByte";
            DeviceMenuName = "CYS0644ABZI-S2D44";
            // Kept as a string here and turned into the PartNames list by
            // CreatePartNamesListFromPartNamesString in Init.
            PartNamesString = "CYS0644ABZI-S2D44";
            DevicePackage = "BGA124";
            // Kept as a string here and parsed into AdapterIds in Init.
            AdapterListString = "110111";
            // Passed to the file readers, the silicon-ID reader, the entrance-exam processor, the
            // metadata operations and the device-response step.
            ChipId = 0xE4A01200;
            FamilyId = 0x102;
            // 4096 × 512-byte rows gives the 2,097,152-byte MainFlashSize computed in Init.
            NumberOfMainFlashRows = 4096;
            WorkFlashRowNum = 64;
            // Computed from DeviceId, Version, AlgoTypeVersion and AlgoFlavor. It must stay after
            // all four assignments; placed earlier, it would use their previous values.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
            WorkFlashRowSize = 0x200;
            MainFlashRowSize = 0x200;
            MainFlashRowsPerSector = 512;
            //Added for PSoC=6 Address mapping
            AddressMemSizeRom = 0x10000;
            AddressMemBaseIpc = 0x40220000;
            AddressVtBase = 0x40201120;
            AddressMemBasePpu4 = 0x40010100;
            AddressIpcIntrStruct = 0x40221000;
            OffsetIpcStructLockStatus = 0x1C;
            DefaultSramScratchAddr = 0x080EC000;
            // Both timeouts are in milliseconds and are set here only, not recomputed in Init.
            InitTimeoutMs = 3000;
            BusyTimeoutMs = 500;
            IoVoltageLevels = VoltageLevels.V18;
            PinResourceFilter = new[] { "EX5", "EX6", "EX9", "EX17", "EX18" };
            #endregion Set specific values for the algo ( Do not change the order of the statements )

            // The data object must exist before the commands, because AlgoBriteroPsoc6Commands
            // takes it as its constructor argument.
            BriteroPsoc6Data = new AlgoBriteroPsoc6Data(this);
            BriteroPsoc6Commands = new AlgoBriteroPsoc6Commands(BriteroPsoc6Data);
            BriteroPsoc6Helper = new AlgoBriteroPsoc6Helper();

            #region Set job process enum
            // Default job is the full provisioning flow. Init copies this into
            // SwdBriteroPsoc6Parameters.JobProcess, and Validate copies it again.
            JobProcessEnum = JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify;
            // JobBceProcessEnum is typed as Enum, so this enum member is stored boxed as an Enum.
            JobBceProcessEnum = JobBceProcessBriteroPsoc6.Erase;
            JobSecureProcessEnum = JobSecureProcessBriteroPsoc6.None;
            #endregion Set job process enum

            #region Set the algo version
            AlgoVersioning = new AlgoVersioning("MB_3_V02");
            #endregion Set the algo version

            #region Set foot notes
            // User-facing help text. Its job options (A) to (D) line up with the four members of
            // JobProgVerifyProcessBriteroPsoc6.
            FootNotes = "This interface allows you to provisioning and/or program Cypress PSoC6 chip.\r\n" +
                        "\r\n" +
                        "Please note the following:\r\n" +
                        "* Serialized Data is not supported.\r\n" +
                        "* PSoC64 does not allow programming Supervisory Flash (SFlash) and eFuse Section.\r\n" +
                        "* The DMS allows you to read the chip using the \"Read From Master Device\" under the \"Tools\" pull-down menu.\r\n" +
                        "      Please note that reading METADATA and CHECKSUM does not perform a read operation on the chip, and it always\r\n" +
                        "      returns zeros.\r\n" +
                        "\r\n" +
                        "You can choose from one of the following in the \"Job Process Selection\":\r\n" +
                        "(A) Data Programming and Verify: This option programs Flash memory with the contents of your Intel Hex File,\r\n" +
                        "      and then verifies that the contents of Flash memory matches the contents of your Intel Hex File.\r\n" +
                        "      This option does not perform Security Provisioning.\r\n" +
                        "(B) Data Verify only: This option verifies that the contents of Flash memory matches the contents of your Intel Hex File.\r\n" +
                        "(C) Security Provisioning plus Data Programming and Verify: This option performs both \"Security Provisioning\" and\r\n" +
                        "      \"Data Programming and Verify\".\r\n" +
                        "    (NOTE: PSoC64 requires programming Main Flash with an image before performing Security Provisioning)\r\n" +
                        "(D) Erase Flash: This option erases MAIN and WORK Flash\r\n" +
                        "\r\n" +
                        "Data Programming and Verify:\r\n" +
                        "====================\r\n" +
                        "You can program and verify the following:\r\n" +
                        "1. Main Flash\r\n" +
                        "2. Work Flash\r\n" +
                        "\r\n" +
                        "Security Provisioning:\r\n" +
                        "==============\r\n" +
                        "This use case requires you to import files. key-files, certificate template file and files in JWT format,\r\n" +
                        "Use the \"Settings\" in the \"SECURITY\" section to import the files:\r\n" +
                        "   (a) HSM Private Key\r\n" +
                        "   (b) Signing Private Key\r\n" +
                        "   (c) Device Certificate Template\r\n" +
                        "   (d) (opt) Certificate CN update: Prefix\r\n" +
                        "       (opt) Certificate CN update: SN digits\r\n" +
                        "   (e) (opt) Certificate One for OEM Chain-of-Trust \r\n" +
                        "   (f) (opt) Private Key ECC256 for OEM Chain-of-Trust\r\n" +
                        "   (g) (opt) Certificate Two for OEM Chain-of-Trust\r\n" +
                        "   (h) (opt) Certificate for HSM Signing\r\n" +
                        "   (i) CY_AUTH file: The filename usually comes as cy_auth.jwt\r\n" +
                        "   (j) ROT_AUTH file: The filename usually comes as rot_auth.jwt\r\n" +
                        "   (k) ENTRANCE EXAM file: The filename usually comes as entrance_exam.jwt\r\n" +
                        "   (l) PROV_REQ file: The filename usually comes as prov_req.jwt\r\n" +
                        "   (m) IMAGE_CERT file: The filename usually comes as image_cert.jwt\r\n" +
                        "   (n) PROV_PRIV_KEY file: The filename usually comes as prov_priv_key.jwt\r\n" +
                        "\r\n" +
                        "To import a file, click on \"...\" under the \"Edit\" column, then browse for the corresponding file.\r\n" +
                        "To delete a file that is already imported, click on \"X\" under the \"Del\"\r\n";
            #endregion Set foot notes
        }
        #endregion Empty constructor is required for dynamically loaded module. Additional constructors can be provided as well.

        #region Initialize algo
        /// <summary>
        /// This function performs the following operations:
        /// 1. Initialize Algo multi-step reset, operation queue algorithms.
        /// 2. Initialize Algo parameters that will be imported from configuration xml file.
        /// 3. Create and initialize operations and commands. NOTE: Operations and commands do not have Parameters property.
        ///    They must be initialize with Init(CommonV5), where CommonV5 object will have appropriate Parameters properties.
        /// 4. Associate operations and commands to dictionaries to support operation queue.
        /// </summary>
        public override void Init()
        {
            // The as cast gives null when FpgaApi does not implement IAlgoFpgaMB3. Operations
            // given FpgaApiMb3 then receive null, while PowerUp, PowerDown, Flash, EraseOperation
            // and the post-region steps take FpgaApi directly.
            FpgaApiMb3 = FpgaApi as IAlgoFpgaMB3;

            // Must run before any operation uses BriteroPsoc6Data, because the constructor only stores
            // the address values on this driver.
            BriteroPsoc6Data.Init(AddressMemSizeRom, AddressMemBaseIpc, AddressVtBase, AddressMemBasePpu4, AddressIpcIntrStruct, OffsetIpcStructLockStatus, DefaultSramScratchAddr);

            // Rebuilt from AdapterListString on every Init, so a changed string takes effect here.
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);

            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            //Main Flash
            this.MainFlashSize = this.NumberOfMainFlashRows * this.MainFlashRowSize;

            #region RoT algorithm
            // Must be built before any operation below, because each one takes it as a constructor
            // argument. JobProcess is a snapshot of JobProcessEnum that Validate refreshes.
            // WorkFlashSize is 64 × 512 = 32,768 bytes, and WorkFlashStartAddress must match the
            // 0x14000000 base given to Wflash.
            this.SwdBriteroPsoc6Parameters = new SwdBriteroPsoc6Parameters()
            {
                DutId = this.DutId,
                ApSelectInitVal = 0x00000000,
                ApCswInitValue = 0x03000040,
                NvicBaseAddress = 0xE000E000,
                DwtBaseAddress = 0xE0001000,
                FlashStartAddress = 0x10000000,
                JobProcess = Convert.ToInt32(JobProcessEnum),

                AlgoSwdDesignJwtPsoc6 = new AlgoSwdDesignJwtPsoc6.AlgoSwdDesignJwtPsoc6(FpgaApiMb3),
                MainFlashSize = this.MainFlashSize,
                MainFlashRowSize = this.MainFlashRowSize,
                MainFlashRowsPerSector = this.MainFlashRowsPerSector,
                WorkFlashStartAddress = 0x14000000,
                WorkFlashSize = ( this.WorkFlashRowNum * WorkFlashRowSize ),
                WorkFlashRowSize = this.WorkFlashRowSize,
                BriteroPsoc6Commands = BriteroPsoc6Commands,
            };
            #endregion RoT algorithm

            #region Create memory region for the PSoC 6 Main Flash. Add slice operations that can be accessed through slice.Operations or graphic user interphase.
            // 262,144 bytes equals MainFlashRowsPerSector × MainFlashRowSize with the defaults
            // (512 × 512), which is one sector.
            var mapAttributes = new Dictionary<string, string>
            {
                {"MaxSubRangeSize", "262144"}
            };
            // Receives the same parameters and data objects as the operations, so region work and
            // queued operations use the same shared state.
            Flash = new MainFlashOperation("MAIN FLASH", NumberOfMainFlashRows, MainFlashRowSize, mapAttributes, FpgaApi, SwdBriteroPsoc6Parameters, BriteroPsoc6Data);
            #endregion Create memory region for the PSoC 6 Main Operations

            #region Create memory region for the PSoC 6 Work Flash. Add slice operations that can be accessed through slice.Operations or graphic user interphase.
            // One dictionary instance shared by Wflash, Checksum and Metadata.
            var mapAttributesData = new Dictionary<string, string> { { "IsDataAlgoBound", "true" } };
            if (WorkFlashRowNum != 0)
            {
                // WorkFlashRowNum rows of WorkFlashRowSize bytes at 0x14000000. If either this
                // base or WorkFlashStartAddress in the parameters is changed, the other must
                // change with it.
                Wflash = new MemoryRegionV4("WFLASH", WorkFlashRowNum, WorkFlashRowSize, 0, 0, WorkFlashRowSize, false, 0x14000000,
                            mapAttributesData);
            }
            #endregion Create memory region for the PSoC 6 Main Operations


            #region Create memory region for the PSoC 6 Metadata. Add slice operations that can be accessed through slice.Operations or graphic user interphase.
            // Two 1-byte rows for Checksum and twelve 1-byte rows for Metadata, each at its own
            // fixed base address. Each region also gets its write, read and verify operations
            // further down.
            Checksum = new MemoryRegionV4("CHECKSUM", 2, 1, 0, 0, 1, false, 0x90300000, mapAttributesData);
            Metadata = new MemoryRegionV4("METADATA", 12, 1, 0, 0, 1, false, 0x90500000, mapAttributesData);
            #endregion Create memory region for the PSoC 6 Metadata Operations


            #region Set algo operations.
            // PowerUp and PowerDown are assigned directly rather than added to a list, so
            // ConstructOperationQueue never enqueues them.
            PowerUp = new AlgoBriteroPsoc6PowerUp(FpgaApi);
            // Everything added to PreRegionOperations runs only in the final branch of
            // ConstructOperationQueue, in the order added here, and before SetupMb.
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadProductProperties(FpgaApiMb3, SwdBriteroPsoc6Parameters, BriteroPsoc6Data, BriteroPsoc6Commands));
            // Read JWT files and import related sign and/or encryption keys
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadCyAuthFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadRotAuthFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadProvReqFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadImageCertFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadEntranceExamFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));
            // Last of the six file-reading steps; no other job queues any of them.
            PreRegionOperations.Add(new AlgoBriteroPsoc6ReadGroupKeyFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));

            // ConstructOperationQueue uses this list by position. The Add order here fixes SetupMb
            // at 0, JtagToSwd at 1, ReadSiliconId at 2 and ProcessEntranceExamFile at 3, so
            // inserting another Add between them would shift the steps of every job.
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6SetupMb(FpgaApiMb3, SwdBriteroPsoc6Parameters));
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6JtagToSwd(FpgaApiMb3, SwdBriteroPsoc6Parameters));
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6ReadSiliconId(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands));

            // Not added to any list. ConstructOperationQueue enqueues it directly as the Erase
            // step, and it gets the full main- and work-flash geometry.
            EraseOperation = new AlgoBriteroPsoc6EraseFlash(FpgaApi, SwdBriteroPsoc6Parameters, BriteroPsoc6Data,
                                                        MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                                        WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands);
            // Index 3 of PreRegionOperationsSet2. Only the final branch of ConstructOperationQueue
            // runs it, right after the erase step.
            PreRegionOperationsSet2.Add(new AlgoBriteroPsoc6ProcessEntranceExamFile(FpgaApiMb3, SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, BriteroPsoc6Commands, BriteroPsoc6Helper));

            // The order of these Add calls sets the order of MemoryRegions: main flash, then work
            // flash if present, then checksum, then metadata.
            MemoryRegions.Add(Flash);
            // Must match the earlier check on WorkFlashRowNum, because Wflash is null when that
            // check failed.
            if (WorkFlashRowNum != 0)
            {
                MemoryRegions.Add(Wflash);
                // Write and verify get the full main and work geometry, while read takes only the
                // row size.
                Wflash.Operations.Add(new AlgoBriteroPsoc6WorkFlashWrite(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, BriteroPsoc6Data,
                                                        WorkFlashRowSize, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                                        WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands));
                Wflash.Operations.Add(new AlgoBriteroPsoc6WorkFlashRead(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, WorkFlashRowSize, BriteroPsoc6Commands));
                Wflash.Operations.Add(new AlgoBriteroPsoc6WorkFlashVerify(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, BriteroPsoc6Data,
                                                        WorkFlashRowSize, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                                        WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands));
            }

            MemoryRegions.Add(Checksum);
            // The checksum write, read and verify all receive the same parameters and command
            // objects.
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumWrite(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, 1, BriteroPsoc6Commands));
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumRead(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, 1, BriteroPsoc6Commands));
            Checksum.Operations.Add(new AlgoBriteroPsoc6ChecksumVerify(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, 1, BriteroPsoc6Commands));

            MemoryRegions.Add(Metadata);
            // The metadata operations also receive ChipId, which the checksum operations do not.
            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataWrite(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, 1, ChipId, BriteroPsoc6Commands));
            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataRead(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, 1, ChipId, BriteroPsoc6Commands));
            Metadata.Operations.Add(new AlgoBriteroPsoc6MetadataVerify(FpgaApiMb3, this.SwdBriteroPsoc6Parameters, 1, ChipId, BriteroPsoc6Commands));

            // These four run only in the final branch of ConstructOperationQueue, after program
            // and verify, in this order: create RoT command, receive and process device response,
            // generate device-key certificate, create provisioning command.
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6CreateRotCmd(FpgaApi, this.SwdBriteroPsoc6Parameters, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                                                    WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6ReceiveAndProcessDevRsp(FpgaApi, this.SwdBriteroPsoc6Parameters, ChipId, FamilyId, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                                                    WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands, BriteroPsoc6Helper));
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6GenCertForDeviceKey(FpgaApi, this.SwdBriteroPsoc6Parameters, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                                                    WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands));
            PostRegionOperationsSet2.Add(new AlgoBriteroPsoc6CreateProvCmd(FpgaApi, this.SwdBriteroPsoc6Parameters, BriteroPsoc6Data, MainFlashSize, MainFlashRowSize, MainFlashRowsPerSector,
                                                                    WorkFlashRowNum, WorkFlashRowSize, BriteroPsoc6Commands, BriteroPsoc6Helper));
            // Paired with PowerUp; neither appears in the queue built by ConstructOperationQueue.
            PowerDown = new AlgoBriteroPsoc6PowerDown(FpgaApi);
            #endregion Set algo operations.
            // Callers must use these exact keys. The first key's text differs from the CKM
            // constant it maps to, so a lookup by the constant's name fails and returns null.
            PsocMechanisms = new Dictionary<string, IMechanism> {
                { "CKM_ECDSA_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_EC_KEY_PAIR_GEN) },
                { "CKM_RSA_PKCS_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_RSA_PKCS_KEY_PAIR_GEN) },
                { "CKM_ECDSA_SHA256", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_ECDSA_SHA256) },
                { "CKM_AES_CBC_PAD", AlgoUseCaseMech.GetMechanismObject(Net.Pkcs11Interop.Common.CKM.CKM_AES_CBC_PAD) },
            };
            // Both templates pass the same curve identifier string, so the public and private
            // templates describe the same key type. They are returned as lists for
            // GetUseCaseObjectTemplate.
            PsocAttributes = new Dictionary<string, List<IObjectAttribute>> {
                    //--------------------------------------------------------------------------------
                    // Public Key Attributes for ECC keys
                    //--------------------------------------------------------------------------------
                    { "ECDSA_PUBLIC_KEY_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.2.840.10045.3.1.7") },
                    
                    //--------------------------------------------------------------------------------
                    // Private Key Attributes for ECC keys
                    //--------------------------------------------------------------------------------
                    { "ECDSA_PRIVATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.2.840.10045.3.1.7", false) }, // extractable parameter is passed as false 
            };

        }
        #endregion Initialize algo


        #region virtual bool Validate(ref Collection<DriverValidationError> errors)
        /// <summary>
        /// Returns true only when ValidateOperations accepts the four operation lists, and that
        /// call fills errors. Memory-region operations, EraseOperation, PowerUp and PowerDown are
        /// not passed to it.
        /// </summary>
        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            bool status = false;
            // Without this copy, a job changed after Init would not reach
            // SwdBriteroPsoc6Parameters until Init ran again. It also overwrites the 255 that
            // Put("algo_read") stores.
            SwdBriteroPsoc6Parameters.JobProcess = Convert.ToInt32(JobProcessEnum); // NOTE: Added to support Integration testing

            if (this.ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2))
            {
                status = true;
            }
            return status;
        }
        #endregion Validate(ref Collection<DriverValidationError> errors)

        /// <summary>
        /// Reads only what BriteroPsoc6Data already holds and never accesses the device. It returns
        /// JSON shaped as {"Status":1,"Info":{...},"Data":null}.
        /// </summary>
        public override string CollectDeviceInfo()
        {
            // Used only to turn hex certificate strings into bytes before they are formatted
            // again.
            SentriXScriptRpcFormatter formatter = new SentriXScriptRpcFormatter();
            // Identity fields are reported for every job; the key and certificate fields below are
            // filled only for the provisioning job.
            string prdId = this.BriteroPsoc6Data.BriteroPsoc6ProdId;
            byte[] uid = this.BriteroPsoc6Data.chipUniqueID;
            string devDesc = this.BriteroPsoc6Data.BriteroPsoc6DeviceDescription;
            string chipFamilyId = this.BriteroPsoc6Data.BriteroPsoc6DeviceID;
            uint chipSilId = this.BriteroPsoc6Data.chipSiliconID;
            byte[] chipSilIdHL = this.BriteroPsoc6Data.chipSiliconIDHiLo;
            byte[] chipRevMaj = this.BriteroPsoc6Data.chipRevisionMajor;
            byte[] chipRevMin = this.BriteroPsoc6Data.chipRevisionMinor;
            byte[] chipFamId = this.BriteroPsoc6Data.chipFamilyID;

            // These stay null unless the job is the provisioning one, so other jobs report null
            // certificate fields.
            string hsmSigCert = null;
            byte[] hsmSigPubkey = null;
            byte[] hsmPubkey = null;
            string devCert = null;
            byte[] devPubkey = null;
            string cotCert1 = null;
            string cotCert2 = null;
            byte[] oemPubkey = null;
            byte[] extSigPubkey = null;

            // Compares against 4. After Put("algo_read") sets JobProcess to 255, this test fails
            // and every provisioning field stays null.
            if (this.SwdBriteroPsoc6Parameters.JobProcess == (int)JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                // Order of preference: "Not Provided" when there is no hex string, the PEM text
                // when it is present, otherwise the hex string converted to bytes and formatted
                // again.
                if (this.BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateAsString == null)
                    hsmSigCert = "Not Provided";
                else if (this.BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateInPemFormat == null)
                {
                    byte[] hsmSigCertBytes = formatter.ConvertHexStringToByteArray(this.BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateAsString, false);
                    hsmSigCert = this.BriteroPsoc6Data.ConvertByteToString(hsmSigCertBytes, true);
                }
                else
                    hsmSigCert = this.BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateInPemFormat;
                hsmSigPubkey = this.BriteroPsoc6Data.BriteroPsoc6HsmSigningPublicKey;

                hsmPubkey = this.BriteroPsoc6Data.BriteroPsoc6HsmPublicKey;

                // Unlike the other certificates, this one has no null check and no PEM
                // alternative; the hex string is converted directly.
                byte[] devCertBytes = formatter.ConvertHexStringToByteArray(this.BriteroPsoc6Data.BriteroPsoc6DeviceCertificateAsString, false);
                devCert = this.BriteroPsoc6Data.ConvertByteToString(devCertBytes, true);
                devPubkey = this.BriteroPsoc6Data.BriteroPsoc6DevicePublicKey;

                // A zero in the first byte of the size array counts as "no certificate". Only that
                // byte is checked, not the whole array.
                if (this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneSize[0] == 0)
                    cotCert1 = "Not Provided";
                else if (this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneInPemFormat == null)
                {
                    byte[] cotCert1Bytes = formatter.ConvertHexStringToByteArray(this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneAsString, false);
                    cotCert1 = this.BriteroPsoc6Data.ConvertByteToString(cotCert1Bytes, true);
                }
                else
                    cotCert1 = this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneInPemFormat;

                // Same three-way choice as certificate one, driven by its own size array and PEM
                // field.
                if (this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoSize[0] == 0)
                    cotCert2 = "Not Provided";
                else if (this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoInPemFormat == null)
                {
                    byte[] cotCert2Bytes = formatter.ConvertHexStringToByteArray(this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoAsString, false);
                    cotCert2 = this.BriteroPsoc6Data.ConvertByteToString(cotCert2Bytes, true);
                }
                else
                    cotCert2 = this.BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoInPemFormat;

                // Taken as raw bytes and formatted only when the anonymous object is built.
                oemPubkey = this.BriteroPsoc6Data.BriteroPsoc6OemPublicKey;

                extSigPubkey = this.BriteroPsoc6Data.BriteroPsoc6CypressPublicKey;
            }

            // Reported for every job, as a string straight from BriteroPsoc6Data.
            string chipStatus = this.BriteroPsoc6Data.BriteroPsoc6ChipProtectionState;

            // The property names of this anonymous type become the JSON keys, so renaming one
            // changes the output that readers of this report receive.
            var pubKeys = new
            {
                ProductId = prdId,
                UniqueId = this.BriteroPsoc6Data.ConvertByteToString(uid, true),
                DeviceDescription = devDesc,
                DeviceId = chipFamilyId,
                SiliconId = "0x" + chipSilId.ToString("X"),
                SiliconIdHiLo = this.BriteroPsoc6Data.ConvertByteToString( chipSilIdHL, true ),
                RevisionMajor = this.BriteroPsoc6Data.ConvertByteToString( chipRevMaj, true ),
                RevisionMinor = this.BriteroPsoc6Data.ConvertByteToString( chipRevMin, true ),
                FamilyId = this.BriteroPsoc6Data.ConvertByteToString( chipFamId, true ),
                ProtectionState = chipStatus,
                HsmSigningCertificate = hsmSigCert,
                HsmSigningPublicKey = this.BriteroPsoc6Data.ConvertByteToString( hsmSigPubkey, true ),
                HsmPublicKey = this.BriteroPsoc6Data.ConvertByteToString( hsmPubkey, true ),
                DeviceCertificate = devCert,
                DevicePublicKey = this.BriteroPsoc6Data.ConvertByteToString( devPubkey, true ),
                ChainOfTrustCertificateOne = cotCert1,
                ChainOfTrustCertificateTwo = cotCert2,
                OemPublicKey = this.BriteroPsoc6Data.ConvertByteToString( oemPubkey, true ),
                ExternalSigningPublicKey = this.BriteroPsoc6Data.ConvertByteToString( extSigPubkey, true )
            };

            // Status is always 1 and Data always null; all content is in Info.
            var obj = new { Status = 1, Info = pubKeys, Data = (byte[])null };

            // Newtonsoft.Json's default settings keep null members, so keys without a value still
            // appear in the output.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Recognises only the exact, case-sensitive string "algo_read". Any other command returns
        /// "unknown command" and changes nothing.
        /// </summary>
        public override string Put(string cmd)
        {
            // Logs every call, including unrecognised commands.
            AlgoPhy.FpgaDesign.Logger.Info("Dut {0}: BasicAlgo --> Put(string cmd) is called with: '{1}'", DutId, cmd);
            string res = "unknown command";
            // The following manual  processing of non-serialized RT commands is for DmsTool, but not required from DriverConnector
            if (cmd == "algo_read")
            {
                // 255 matches no JobProgVerifyProcessBriteroPsoc6 member. CollectDeviceInfo then
                // leaves the provisioning fields out, and the next Validate replaces the value.
                SwdBriteroPsoc6Parameters.JobProcess = 255;
                res = "ok";
            }
            return res;
        }

        /// <summary>
        /// Passes all four arguments unchanged to the base InvokeProvideChipData; being virtual, a
        /// subclass can intercept the call.
        /// </summary>
        public virtual byte[] BriteroPsoc6InvokeProvideChipData(int dutId, string pluginId, string operation, byte[] input)
        {
            return InvokeProvideChipData(dutId, pluginId, operation, input);
        }

        //------------------------------------------------------------------------------------------------
        // Dms is calling the following methods to get Use Case parameters
        //------------------------------------------------------------------------------------------------
        public object GetUseCaseMechanism(string key)
        {
            // An unknown key is logged to the console and gives null rather than an exception, so
            // callers must check for null.
            if (!PsocMechanisms.TryGetValue(key, out IMechanism mech))
            {
                Console.WriteLine(" ********** GetUseCaseMechanism() - Key '{0}' not found !!!  ********** ", key);
                return null;
            }
            return mech;
        }

        public object GetUseCaseObjectTemplate(string key)
        {
            // Behaves like GetUseCaseMechanism: an unknown key is logged and gives null, and the
            // method needs Init to have filled PsocAttributes.
            if (!PsocAttributes.TryGetValue(key, out List<IObjectAttribute> objAttrList))
            {
                Console.WriteLine(" ********** GetUseCaseObjectTemplate() - Key '{0}' not found !!!  ********** ", key);
                return null;
            }
            return objAttrList;
        }


        /// <summary>
        /// Builds the ordered steps for one run. Every job opens with SetupMb, JtagToSwd and
        /// ReadSiliconId. A flow type other than MainExecution or OtherExecution yields an empty queue.
        /// </summary>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            // A new queue is built on every call, so no steps carry over between runs.
            Queue<DriverOperation> operationQueue = new Queue<DriverOperation>();
            // Reads JobProcessEnum directly rather than SwdBriteroPsoc6Parameters.JobProcess, so
            // Put("algo_read") does not change the job chosen here.
            int jobProc = Convert.ToInt32(JobProcessEnum);
            // Any other ExecutionFlowType skips both branches and returns the empty queue.
            if (type == ExecutionFlowType.MainExecution)
            {
                // Job 0: the three setup steps, erase, then program and verify. No JWT file is
                // read.
                if (jobProc == Convert.ToInt32(JobProgVerifyProcessBriteroPsoc6.DataProgrammingVerify))
                {
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation, null));
                    // Here Program and Verify are queued even when enabledRegions is null or
                    // empty; the final branch checks for that case first.
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Program, null, enabledRegions));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                }
                else if (jobProc == Convert.ToInt32(JobProgVerifyProcessBriteroPsoc6.VerifyOnly))
                {
                    // Job 1 has no erase or program step, so flash contents are only compared.
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                }
                else if (jobProc == Convert.ToInt32(JobProgVerifyProcessBriteroPsoc6.EraseFlash))
                {
                    // Job 10 stops after the erase, with no program or verify step.
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation, null));
                }
                else
                {
                    // Reached by job 4 and by any number not tested above. The file readers come
                    // first, so keys and JWT data are loaded before the device is contacted.
                    foreach (IRun operation in PreRegionOperations)
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, operation, null));

                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2], null));
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation, null));
                    // The entrance-exam processing runs after the erase and before any
                    // programming.
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[3], null));

                    // With null or empty regions, program and verify are skipped but the
                    // provisioning steps below still run, so provisioning can happen without a
                    // data image.
                    if (enabledRegions != null && enabledRegions.Length != 0)
                    {
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Program, null, enabledRegions));
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                    }

                    // The post-region steps run last and in the order Init added them.
                    foreach (IRun operation in PostRegionOperationsSet2)
                        operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, operation, null));


                }
            }
            else if (type == ExecutionFlowType.OtherExecution)
            {
                // OtherExecution always runs the three setup steps; the ReProgram step follows
                // only when regions are given.
                operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[0], null));
                operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[1], null));
                operationQueue.Enqueue(new DriverOperation(DriverOperationType.Operation, PreRegionOperationsSet2[2], null));
                if (enabledRegions != null && enabledRegions.Length != 0)
                {
                    operationQueue.Enqueue(new DriverOperation(DriverOperationType.ReProgram, null, enabledRegions));
                }
            }

            // The caller receives the queue and runs its steps in order.
            return operationQueue;
        }
    }
}
