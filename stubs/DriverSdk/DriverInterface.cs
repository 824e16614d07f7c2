// Stand-in for the programming system's driver SDK: the interfaces through which the host runs a
// driver's steps and regions, the queue entries, the settings attributes and the PKCS#11
// use-case helpers (namespace DataIO.Viper.DriverInterface.Driver).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;

namespace DataIO.Viper.DriverInterface.Driver
{
    public class DriverValidationError
    {
        public DriverValidationError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    /// <summary> A step or region operation as the host lists, validates and names it. </summary>
    public interface IOperation
    {
        string Name { get; }
        bool Validate(Collection<DriverValidationError> errors);
    }

    /// <summary> A step that runs on its own. </summary>
    public interface IRun : IOperation
    {
        void Run();
    }

    /// <summary> A run of slices of one region, with its data. </summary>
    public interface IMultiSlice
    {
        long SliceOffset { get; }
        long NumberOfSlices { get; }
        uint Length { get; }
        byte[] Data { get; }
    }

    public interface IMemoryRegion
    {
        string Name { get; }
        long NumberOfSlices { get; }
        long SliceSizeBytes { get; }
        long StartAddress { get; }
        IDictionary<string, string> Features { get; }
    }

    /// <summary> A region operation that takes the image's data: write or verify. </summary>
    public interface IConsumeDataV3 : IOperation
    {
        bool ModifiesDevice { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange(int[] rangeCrcs);
    }

    /// <summary> A region operation that fills the slices from the chip: read. </summary>
    public interface IProduceDataV3 : IOperation
    {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void Read(IMultiSlice slice);
        void EndRange(int[] rangeCrcs);
    }

    /// <summary> Marks a region operation that works on whole slices. </summary>
    public interface ISliceOperationV3
    {
    }

    /// <summary> The two flows a host can ask for: the driver's main one and its second one. </summary>
    public enum ExecutionFlowType
    {
        MainExecution = 0,
        OtherExecution = 1,
    }

    /// <summary>
    /// What a queued step asks of the host: run the step's operation, run the erase, write the
    /// regions, verify the regions, write the regions again without erase or verify, or run the
    /// regions' write and verify as one step.
    /// </summary>
    public enum DriverOperationType
    {
        Operation = 0,
        Erase = 1,
        Program = 2,
        Verify = 3,
        ReProgram = 4,
        Special = 5,
    }

    public class DriverOperation
    {
        public DriverOperation(DriverOperationType type, IRun operation, int[] regions = null)
        {
            Type = type;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType Type { get; }
        public IRun Operation { get; }
        public int[] Regions { get; }
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public interface IDriverUseCaseDefinitions
    {
        object GetUseCaseMechanism(string key);
        object GetUseCaseObjectTemplate(string key);
    }

    public enum ConfigurationAccess { ReadOnly, EndUser }

    public enum ConfigurationPresentation { Hidden, Integer, File }

    public enum Condition { Equals }

    // The host reads these attributes to build its settings pages; this stand-in has none.
    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string group) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string name, ConfigurationAccess access, string description, ConfigurationPresentation presentation) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SecurityConfigurableAttribute : Attribute
    {
        public SecurityConfigurableAttribute(string name, ConfigurationAccess access, string description) { }
        public SecurityConfigurableAttribute(string name, ConfigurationAccess access, string description, ConfigurationPresentation presentation) { }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependentConfigurableAttribute : Attribute
    {
        public DependentConfigurableAttribute(string dependsOn, Condition condition, object value) { }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class NotNullAttribute : Attribute
    {
    }

    /// <summary> Builds the PKCS#11 mechanisms that the drivers hand the host by name. </summary>
    public static class AlgoUseCaseMech
    {
        public static IMechanism GetMechanismObject(CKM mechanism)
        {
            return new Pkcs11InteropFactories().MechanismFactory.Create(mechanism);
        }
    }

    /// <summary> Builds the PKCS#11 key templates that the drivers hand the host by name. </summary>
    public static class AlgoUseCaseAttr
    {
        public static List<IObjectAttribute> GetPublicKeyAttributes(string curveOid)
        {
            var factory = new Pkcs11InteropFactories().ObjectAttributeFactory;
            return new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY),
                factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_EC),
                factory.Create(CKA.CKA_EC_PARAMS, new DerObjectIdentifier(curveOid).GetEncoded()),
                factory.Create(CKA.CKA_VERIFY, true),
            };
        }

        /// <param name="signValue"> The key's CKA_EXTRACTABLE value; the drivers pass false. </param>
        public static List<IObjectAttribute> GetPrivateKeyAttributes(string curveOid, bool signValue)
        {
            var factory = new Pkcs11InteropFactories().ObjectAttributeFactory;
            return new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_EC),
                factory.Create(CKA.CKA_EC_PARAMS, new DerObjectIdentifier(curveOid).GetEncoded()),
                factory.Create(CKA.CKA_SIGN, true),
                factory.Create(CKA.CKA_SENSITIVE, true),
                factory.Create(CKA.CKA_EXTRACTABLE, signValue),
            };
        }
    }
}

namespace DataIO.Viper.DriverInterface.Driver.SpecialFeature
{
    /// <summary> A security setting whose file the host imports for a driver. </summary>
    public abstract class SpecialFeature
    {
        public enum SecurityDataUser { Provisioning, HSM }

        protected SpecialFeature(SecurityDataUser user, bool required)
        {
        }

        /// <summary> The imported file's bytes; null while none was imported. </summary>
        public object Value { get; set; }
    }

    public class CertificateSpecialFeature : SpecialFeature
    {
        public CertificateSpecialFeature(SecurityDataUser user, bool required) : base(user, required) { }
    }

    public class CertificateTemplateSpecialFeature : SpecialFeature
    {
        public CertificateTemplateSpecialFeature(SecurityDataUser user, bool required) : base(user, required) { }
    }

    /// <summary> A key that the host keeps in its HSM; the driver sees its handle. </summary>
    public class KeySpecialFeature : SpecialFeature
    {
        public KeySpecialFeature(SecurityDataUser user, bool required) : base(user, required) { }

        public string UseCaseTemplateKey { get; set; }
        public string Handle { get; set; }
        public string DataChecksum { get; set; }

        /// <summary> Imports a PEM EC private key file into the HSM, as the host does. </summary>
        public void Import(AlgoBase.Cryptography.Pkcs11.HsmCall hsm, byte[] pemFile)
        {
            Value = pemFile;
            Handle = hsm.ImportPrivateKey(pemFile);
            using (var sha = System.Security.Cryptography.SHA256.Create())
                DataChecksum = BitConverter.ToString(sha.ComputeHash(pemFile)).Replace("-", "");
        }
    }
}
