// Stand-in for the programming system's driver SDK: the memory regions (namespace
// DataIO.Viper.DriverBase.Driver), the SWD parameters (AlgoSwd) and the driver base class that
// the host loads (AlgoBase.BaseAlgo). It keeps what the drivers set and what the host reads.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverBase.Driver
{
    public class MemoryRegionV3 : IMemoryRegion
    {
        public MemoryRegionV3(string name, long numberOfSlices, long sliceSizeBytes, long startAddress, IDictionary<string, string> features)
        {
            Name = name;
            NumberOfSlices = numberOfSlices;
            SliceSizeBytes = sliceSizeBytes;
            StartAddress = startAddress;
            Features = features;
        }

        public string Name { get; }
        public long NumberOfSlices { get; }
        public long SliceSizeBytes { get; }
        public long StartAddress { get; }
        public IDictionary<string, string> Features { get; }

        /// <summary> The region's write, read and verify operations. </summary>
        public List<IOperation> Operations { get; } = new List<IOperation>();
    }

    public class MemoryRegionV4 : MemoryRegionV3
    {
        /// <param name="spareSlices"> Spare slices past the user slices (none on these parts). </param>
        /// <param name="spareSizeBytes"> Size of a spare slice. </param>
        /// <param name="pageSizeBytes"> Program page size. </param>
        /// <param name="readOnly"> Whether the region may only be read. </param>
        public MemoryRegionV4(string name, long numberOfSlices, long sliceSizeBytes, long spareSlices, long spareSizeBytes,
            long pageSizeBytes, bool readOnly, long startAddress, IDictionary<string, string> features)
            : base(name, numberOfSlices, sliceSizeBytes, startAddress, features)
        {
        }
    }
}

namespace AlgoSwd
{
    [Serializable]
    public class SwdParameters
    {
        public int DutId;
        public uint ApSelectInitVal;
        public uint ApCswInitValue;
        public uint NvicBaseAddress;
        public uint DwtBaseAddress;
        public uint FlashStartAddress;
        /// <summary> The job value the steps test. </summary>
        public int JobProcess;
    }
}

namespace AlgoBase
{
    public abstract class BaseAlgo
    {
        // Identity that the host shows in its device list.
        public DriverFamilyFlag FamilyFlag { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public int DeviceId { get; set; }
        public string MemorySize { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public uint DriverId { get; set; }
        public int InitTimeoutMs { get; set; }
        public int BusyTimeoutMs { get; set; }
        public VoltageLevels IoVoltageLevels { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public string FootNotes { get; set; }
        public List<string> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }

        /// <summary> The job the host selected; one of the driver's job enums. </summary>
        public Enum JobProcessEnum { get; set; }
        public Enum JobSecureProcessEnum { get; set; }

        // What the host hands the driver before Init.
        public IAlgoFpgaApi FpgaApi { get; set; }
        public IAlgoFpgaMB3 FpgaApiMb3 { get; set; }
        public int DutId { get; set; }
        public Cryptography.Pkcs11.HsmCall HsmCall { get; set; }

        // The steps and regions that Init builds and the host runs.
        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public IRun EraseOperation { get; set; }
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IMemoryRegion> MemoryRegions { get; } = new List<IMemoryRegion>();

        public abstract void Init();

        public virtual bool Validate(ref Collection<DriverValidationError> errors)
        {
            return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);
        }

        public virtual string CollectDeviceInfo()
        {
            return null;
        }

        public virtual string Put(string cmd)
        {
            return null;
        }

        /// <summary> Asks every operation of the lists; true when none of them added an error. </summary>
        protected bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] operationLists)
        {
            if (errors == null)
                errors = new Collection<DriverValidationError>();
            int before = errors.Count;
            foreach (IRun operation in operationLists.SelectMany(list => list))
                operation.Validate(errors);
            return errors.Count == before;
        }

        /// <summary> Packs the device id, version, algo type version and flavor into one id. </summary>
        protected uint CalculateDriverId(int deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return ((uint)deviceId << 16) | ((uint)(version & 0xFF) << 8) | ((uint)(algoTypeVersion & 0xF) << 4) | (uint)(algoFlavor & 0xF);
        }

        protected List<string> CreateAdapterListFromAdapterString(string adapters)
        {
            return SplitList(adapters);
        }

        protected List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return SplitList(partNames);
        }

        private static List<string> SplitList(string list)
        {
            return (list ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim()).ToList();
        }

        /// <summary> Asks a host plug-in for per-chip data; the HSM serves "CryptokiCall". </summary>
        protected byte[] InvokeProvideChipData(int dutId, string pluginId, string operation, byte[] input)
        {
            return pluginId == "CryptokiCall" ? HsmCall?.ProvideChipData(dutId, operation, input) : null;
        }
    }
}
