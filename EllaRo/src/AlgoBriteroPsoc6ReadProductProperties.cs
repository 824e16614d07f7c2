/*
 * Collects PSoC 6 provisioning inputs from the security settings and hands them to the
 * AlgoBriteroPsoc6Data instance given at construction. These inputs are two private keys, a
 * certificate template, optional OEM and HSM certificates, certificate CN options, a serial-number
 * source and six JWT files. Validate checks the required items only when the job process is
 * security provisioning with data programming and verify, and it adds one error per missing item
 * to the caller's list. Run copies the settings into the data object under the same job-process
 * check, turning booleans into 0/1 flag bytes, certificates into hex strings and JWT bytes into
 * ASCII strings. Run assumes Validate's checks hold, since it casts and decodes the same values
 * without null checks. The remaining IRun and IOperation members return constants, null or the
 * enabled flag.
 */
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using ViperExceptions;

namespace EllaRo
{
    /// <summary>
    /// Class used to pass the PSoC 6 provisioning security settings to the data class.
    /// </summary>
    [Serializable]
    public class AlgoBriteroPsoc6ReadProductProperties : IRun
    {
        private readonly IAlgoFpgaApi _api = null;
        /// <summary>
        /// Parameter set whose JobProcess decides whether Validate checks anything and whether Run
        /// copies anything.
        /// </summary>
        private SwdBriteroPsoc6Parameters _params = default(SwdBriteroPsoc6Parameters);
        private AlgoBriteroPsoc6Commands _BriteroPsoc6Commands = default(AlgoBriteroPsoc6Commands);
        /// <summary>
        /// Target data object. Run writes every setting into it, and Validate already writes the
        /// cy_auth string, so any other holder of the same instance sees these values after the
        /// calls.
        /// </summary>
        private AlgoBriteroPsoc6Data _BriteroPsoc6Data = default(AlgoBriteroPsoc6Data);

        /// <summary>
        /// Only the key's Handle is passed on by Run, never its bytes. Validate treats the key as
        /// present when its DataChecksum is non-empty.
        /// </summary>
        [SecurityConfigurable("HSM Private Key", ConfigurationAccess.EndUser,
            "This is the Private Key of the HSM Key Pair.",
            ConfigurationPresentation.File)]
        public KeySpecialFeature HsmPrivateKey { get; set; }

        /// <summary>
        /// Handled like HsmPrivateKey: Run copies the Handle and Validate checks DataChecksum.
        /// </summary>
        [SecurityConfigurable("Signing Private Key", ConfigurationAccess.EndUser,
            "This is the Private Key of the Signing Key Pair.",
            ConfigurationPresentation.File)]
        public KeySpecialFeature SigningPrivateKey { get; set; }

        /// <summary>
        /// Required. Validate fails when Value is null, and Run casts Value to byte[] and copies it
        /// into a new array of the same length.
        /// </summary>
        [SecurityConfigurable("Device Certificate Template", ConfigurationAccess.EndUser,
            "The OEM certificate template that will be used to generate the one for the device.",
            ConfigurationPresentation.File)]
        public CertificateTemplateSpecialFeature DeviceCertificateTemplate { get; set; }

        /// <summary>
        /// Stored as byte 1 or 0 at UPDATE_DEV_CERT_CN. When false, Run clears the prefix and digit
        /// count in the data object whatever CnPrefix and SerialNumberDigitsInCn hold.
        /// </summary>
        [SecurityConfigurable("Device Certificate CN Update: Prefix + SN digits - Enable", ConfigurationAccess.EndUser,
           "check box if you want to update the CN field in the Device Certificate")]
        public bool CertCnUpdate { get; set; }

        /// <summary>
        /// The DependentConfigurable argument repeats the title of the CertCnUpdate setting word
        /// for word. The value reaches the data object only when CertCnUpdate is true.
        /// </summary>
        [SecurityConfigurable("Device Certificate CN: Prefix ", ConfigurationAccess.EndUser,
            "This string and the Serial Number will be placed in the CN field ")]
        [DependentConfigurable("Device Certificate CN Update: Prefix + SN digits - Enable", Condition.Equals, true)]
        public string CnPrefix { get; set; }

        /// <summary>
        /// Validate rejects values above 20 only while CertCnUpdate is set, so 20 passes and 21
        /// fails. The constructor sets it to 16.
        /// </summary>
        [SecurityConfigurable("Device Certificate CN: SN digits:", ConfigurationAccess.EndUser,
           "This amount of Serial Number digits will be placed in the CN field ")]
        [DependentConfigurable("Device Certificate CN Update: Prefix + SN digits - Enable", Condition.Equals, true)]
        public uint SerialNumberDigitsInCn { get; set; }

        /// <summary>
        /// Gates OemChainOfTrustCertOne in both Validate and Run. Its 0/1 byte goes to
        /// OEM_CERT_ONE_AVAILABLE.
        /// </summary>
        [SecurityConfigurable("Certificate 1 for OEM Chain-of-Trust", ConfigurationAccess.EndUser,
            "check box if you want to provide the OEM Chain-of-Trust Certificate")]
        public bool OemCertOneAvailable { get; set; }


        /// <summary>
        /// When available, Run stores its length and its hex string in the data object. Otherwise
        /// it stores size 0 and a null string.
        /// </summary>
        [SecurityConfigurable("OEM Chain-of-Trust Certificate One", ConfigurationAccess.EndUser,
            "The OEM certificate that is signed by a Trusted CA (e.g. DigiCert).",
            ConfigurationPresentation.File)]
        [DependentConfigurable("Certificate 1 for OEM Chain-of-Trust", Condition.Equals, true)]
        public CertificateSpecialFeature OemChainOfTrustCertOne { get; set; }

        /// <summary>
        /// Gates OemChainOfTrustPrivateKey and is stored at OEM_COFT_KEY_AVAILABLE.
        /// </summary>
        [SecurityConfigurable("Private Key - OEM Chain-of-Trust", ConfigurationAccess.EndUser,
            "check box if you want to provide the OEM Chain-of-Trust Private Key")]
        public bool OemChainOfTrustKeyAvailable { get; set; }

        /// <summary>
        /// Unlike the two primary keys, Run passes this key's raw Value bytes rather than a handle.
        /// Validate also checks Value here rather than DataChecksum.
        /// </summary>
        [SecurityConfigurable("OEM Chain of Trust Private Key", ConfigurationAccess.EndUser,
            "This is the OEM Chain of Trust Private Key. ",
            ConfigurationPresentation.File)]
        [DependentConfigurable("Private Key - OEM Chain-of-Trust", Condition.Equals, true)]
        public KeySpecialFeature OemChainOfTrustPrivateKey { get; set; }



        /// <summary>
        /// Gates OemChainOfTrustCertTwo and is stored at OEM_CERT_TWO_AVAILABLE.
        /// </summary>
        [SecurityConfigurable("Certificate 2 for OEM Chain-of-Trust", ConfigurationAccess.EndUser,
            "check box if you want to provide the OEM Chain-of-Trust Certificate")]
        public bool OemCertTwoAvailable { get; set; }

        [SecurityConfigurable("OEM Chain-of-Trust Certificate Two", ConfigurationAccess.EndUser,
            "The OEM certificate that is signed by a Trusted CA (e.g. DigiCert).",
            ConfigurationPresentation.File)]
        [DependentConfigurable("Certificate 2 for OEM Chain-of-Trust", Condition.Equals, true)]
        public CertificateSpecialFeature OemChainOfTrustCertTwo { get; set; }


        /// <summary>
        /// Gates HsmSigningCert and is stored at HSM_CERT_AVAILABLE.
        /// </summary>
        [SecurityConfigurable("Certificate for HSM Signing", ConfigurationAccess.EndUser,
            "check box if you will provide the HSM Signing Certificate")]
        public bool HsmCertAvailable { get; set; }

        /// <summary>
        /// Passed on like the OEM certificates: its length plus a hex string, or 0 and null when
        /// HsmCertAvailable is false.
        /// </summary>
        [SecurityConfigurable("HSM Signing Certificate", ConfigurationAccess.EndUser,
            "The HSM Signing certificate that is signed by the OEM.",
            ConfigurationPresentation.File)]
        [DependentConfigurable("Certificate for HSM Signing", Condition.Equals, true)]
        public CertificateSpecialFeature HsmSigningCert { get; set; }

        /// <summary>
        /// Run writes the enum's numeric value as a byte at USE_DIE_ID_AS_SN, so FromUuidFull
        /// becomes 1 and FromCsvFile becomes 0.
        /// </summary>
        [SecurityConfigurable("Device Certificate Serial Number Source", ConfigurationAccess.EndUser,
            "Select the source for the Device Certificate Serial Number")]
        public SerialNumberSelectionBriteroPsoc6 SerialNumberSourceSelection { get; set; }


        /// <summary>
        /// Raw file bytes. Validate requires them to be non-null and non-empty, and both Validate
        /// and Run decode them as ASCII into BriteroPsoc6JwtCyAuth.
        /// </summary>
        [SecurityConfigurable("cy_auth jwt file", ConfigurationAccess.EndUser,
            "This is the cy_auth in JWT format, provided by the chip vendor.",
            ConfigurationPresentation.File)]
        public byte[] CyAuth { get; set; }

        /// <summary>
        /// Each JWT byte array from here down is required by Validate and decoded as ASCII by Run.
        /// ASCII decoding maps any byte above 0x7F to '?'.
        /// </summary>
        [SecurityConfigurable("rot_auth jwt file", ConfigurationAccess.EndUser,
            "This is the rot_auth in JWT format, provided by OEM.",
            ConfigurationPresentation.File)]
        public byte[] RotAuth { get; set; }

        [SecurityConfigurable("entrance_exam jwt file", ConfigurationAccess.EndUser,
            "This is the entrance exam in JWT format, provided by the chip vendor.",
            ConfigurationPresentation.File)]
        public byte[] EntranceExam { get; set; }

        [SecurityConfigurable("prov_req jwt file", ConfigurationAccess.EndUser,
            "This is the prov_req in JWT format, provided by OEM.",
            ConfigurationPresentation.File)]
        public byte[] ProvReq { get; set; }

        [SecurityConfigurable("image_cert jwt file", ConfigurationAccess.EndUser,
            "This is the image_cert in JWT format, provided by Cypress or OEM.",
            ConfigurationPresentation.File)]
        public byte[] ImageCert { get; set; }

        /// <summary>
        /// Stored in the data object as BriteroPsoc6JwtOemGrpKeys.
        /// </summary>
        [SecurityConfigurable("prov_priv jwt file", ConfigurationAccess.EndUser,
            "This is the group private key in JWT format, provided by the OEM.",
            ConfigurationPresentation.File)]
        public byte[] GroupKey { get; set; }

        #region Helper Data

        /// <summary>
        /// Serial number selection.
        /// </summary>
        public enum SerialNumberSelectionBriteroPsoc6
        {
            /// <summary>
            /// Run writes these numeric values into a product-properties byte, so renumbering them
            /// changes the flag the data object receives.
            /// </summary>
            [Description("From CSV File")]
            FromCsvFile = 0,

            /// <summary>
            /// The constructor picks this value as the default.
            /// </summary>
            [Description("Device UUID")]
            FromUuidFull = 1,
        }

        #endregion Helper Data



        /// <summary>
        /// Initializes a new instance of the <see cref="AlgoBriteroPsoc6ReadProductProperties"/> class.
        /// </summary>
        /// <param name="api">The API.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="BriteroPsoc6Data">The instance of Data Class.</param>
        /// <param name="BriteroPsoc6Commands">The instance of Commands Class.</param> 
        public AlgoBriteroPsoc6ReadProductProperties([NotNull] IAlgoFpgaApi api, [NotNull] SwdBriteroPsoc6Parameters parameter, [NotNull] AlgoBriteroPsoc6Data BriteroPsoc6Data, [NotNull] AlgoBriteroPsoc6Commands BriteroPsoc6Commands)
        {
            // Only references are kept and nothing is checked here. The setting defaults below are
            // what Run and Validate see unless the properties are assigned later.
            _api = api;
            _params = parameter;
            _BriteroPsoc6Commands = BriteroPsoc6Commands;
            _BriteroPsoc6Data = BriteroPsoc6Data;            
            // Both primary keys use the Provisioning data user with the flag true. The optional
            // OEM and HSM items below use HSM with false.
            HsmPrivateKey = new KeySpecialFeature(SpecialFeature.SecurityDataUser.Provisioning, true)
            {
                UseCaseTemplateKey = "ECDSA_PRIVATE_KEY_TEMPLATE"
            };
            SigningPrivateKey = new KeySpecialFeature(SpecialFeature.SecurityDataUser.Provisioning, true)
            {
                UseCaseTemplateKey = "ECDSA_PRIVATE_KEY_TEMPLATE"
            };
            // Every optional feature starts disabled. A fresh instance therefore needs only the
            // two keys, the template and the JWT files to pass Validate.
            CertCnUpdate = false;
            CnPrefix = "Infineon_";
            // This default lies within the limit of 20 that Validate enforces when the CN update
            // is on.
            SerialNumberDigitsInCn = 16;
            OemCertOneAvailable = false;
            OemChainOfTrustCertOne = new CertificateSpecialFeature(SpecialFeature.SecurityDataUser.HSM, false);
            OemChainOfTrustKeyAvailable = false;
            OemChainOfTrustPrivateKey = new KeySpecialFeature(SpecialFeature.SecurityDataUser.HSM, false)
            {
                UseCaseTemplateKey = "ECDSA_PRIVATE_KEY_TEMPLATE"
            };
            OemCertTwoAvailable = false;
            OemChainOfTrustCertTwo = new CertificateSpecialFeature(SpecialFeature.SecurityDataUser.HSM, false);

            HsmCertAvailable = false;
            HsmSigningCert = new CertificateSpecialFeature(SpecialFeature.SecurityDataUser.HSM, false);
            DeviceCertificateTemplate = new CertificateTemplateSpecialFeature(SpecialFeature.SecurityDataUser.HSM, false);
            // The serial number defaults to the device UUID, which Run writes as byte 1.
            SerialNumberSourceSelection = SerialNumberSelectionBriteroPsoc6.FromUuidFull;
         }

        /// <summary>
        /// Copies the security settings into the data class.
        /// </summary>
        public void Run()
        {
            // Skipped when the data object already reports its product properties as initialized,
            // or for any job process other than provisioning with data programming and verify. In
            // those cases Run does nothing.
            if (!_BriteroPsoc6Data.BriteroPsoc6ProductPropertiesInitialized && _params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            { 
                // Used below to turn certificate bytes into hex strings.
                SentriXScriptRpcFormatter briteroPsoc6ScriptFormatter = new SentriXScriptRpcFormatter();

                // Only handles are copied for these two keys.
                _BriteroPsoc6Data.BriteroPsoc6HsmPrivateKeyHandle = HsmPrivateKey.Handle;

                _BriteroPsoc6Data.BriteroPsoc6SigningPrivateKeyHandle = SigningPrivateKey.Handle;
                // Value must hold a byte[]. A null Value would throw here; Validate reports that
                // case beforehand.
                int device_certificate_template_size = ((byte[])DeviceCertificateTemplate.Value).Length;
                // A fresh array separates the data object from the setting's own buffer, so later
                // changes to the setting do not alter the copied template.
                _BriteroPsoc6Data.BriteroPsoc6DeviceCertificateTemplate = new byte[device_certificate_template_size];
                //copy Device Certificate Template
                Array.Copy((byte[])DeviceCertificateTemplate.Value, _BriteroPsoc6Data.BriteroPsoc6DeviceCertificateTemplate, device_certificate_template_size);

                //OEM Certificates 
                _BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.OEM_CERT_ONE_AVAILABLE] = Convert.ToByte(OemCertOneAvailable);
                // Convert.ToByte on a bool gives 1 for true and 0 for false. These flags fill
                // product-properties slots, and the matching data follows below.
                _BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.OEM_COFT_KEY_AVAILABLE] = Convert.ToByte(OemChainOfTrustKeyAvailable);
                _BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.OEM_CERT_TWO_AVAILABLE] = Convert.ToByte(OemCertTwoAvailable);
                // The size goes into element 0 of the size array, and the certificate itself
                // travels as a hex string.
                if (OemCertOneAvailable)
                {
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneSize[0] = ((byte[])OemChainOfTrustCertOne.Value).Length;
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneAsString = briteroPsoc6ScriptFormatter.ConvertByteArrayToHexString((byte[])OemChainOfTrustCertOne.Value);
                }
                else
                {
                    // The else branches reset size and data explicitly. This stops values left
                    // from an earlier use of the same data object from surviving when the option
                    // is off.
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneSize[0] = 0;
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateOneAsString = null;
                }


                // Key size and bytes are gated on the flag, mirroring the certificates.
                if (OemChainOfTrustKeyAvailable)
                {
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustKeySize[0] = ((byte[])OemChainOfTrustPrivateKey.Value).Length;
                    // The data object now refers to the same array as the setting, not a copy.
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustKey = (byte[])OemChainOfTrustPrivateKey.Value;
                }
                else
                {
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustKeySize[0] = 0;
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustKey = null;
                }

                if (OemCertTwoAvailable)
                {
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoSize[0] = ((byte[])OemChainOfTrustCertTwo.Value).Length;
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoAsString = briteroPsoc6ScriptFormatter.ConvertByteArrayToHexString((byte[])OemChainOfTrustCertTwo.Value);
                }
                else
                {
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoSize[0] = 0;
                    _BriteroPsoc6Data.BriteroPsoc6OemChainOfTrustCertificateTwoAsString = null;
                }

                // HSM Certificate
                _BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.HSM_CERT_AVAILABLE] = Convert.ToByte(HsmCertAvailable);
                // Same pattern for the HSM signing certificate; its flag byte is written on the
                // line above.
                if (HsmCertAvailable)
                {
                    _BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateSize[0] = ((byte[])HsmSigningCert.Value).Length;
                    _BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateAsString = briteroPsoc6ScriptFormatter.ConvertByteArrayToHexString((byte[])HsmSigningCert.Value);
                }
                else
                {
                    _BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateSize[0] = 0;
                    _BriteroPsoc6Data.BriteroPsoc6HsmSigningCertificateAsString = null;
                }




                //CN update
                Console.WriteLine(" CN Field Update Selection:0x{0:X} ", Convert.ToByte(CertCnUpdate));
                // Written in both cases, so the slot holds an explicit 0 when the CN update is
                // off.
                _BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.UPDATE_DEV_CERT_CN] = Convert.ToByte(CertCnUpdate);
                if(CertCnUpdate)
                {
                    // Prefix and digit count pass through unchanged; Validate has already checked
                    // the 20-digit limit.
                    _BriteroPsoc6Data.BriteroPsoc6DeviceCertCnUpdatePrefix = CnPrefix;
                    _BriteroPsoc6Data.BriteroPsoc6SerialNumberDigitsInCn = SerialNumberDigitsInCn;
                }
                else
                {
                    _BriteroPsoc6Data.BriteroPsoc6DeviceCertCnUpdatePrefix = null;
                    _BriteroPsoc6Data.BriteroPsoc6SerialNumberDigitsInCn = 0 ;
                }

                //Serial Number source
                Console.WriteLine(" SerialNumberSourceSelection:0x{0:X} ", Convert.ToByte(SerialNumberSourceSelection));
                // Slot named for die-ID use. The log line above prints the same byte in hex.
                _BriteroPsoc6Data.BriteroPsoc6ProductProperties[(int)BriteroPsoc6ProductPropertiesIndex.USE_DIE_ID_AS_SN] = Convert.ToByte(SerialNumberSourceSelection);
                // JWT files
      
                _BriteroPsoc6Data.BriteroPsoc6JwtCyAuth = System.Text.Encoding.ASCII.GetString(CyAuth);
                // Same decoding for the other JWTs. GetString throws on a null array, which
                // Validate reports as an error first.
                _BriteroPsoc6Data.BriteroPsoc6JwtRotAuth = System.Text.Encoding.ASCII.GetString(RotAuth);
                _BriteroPsoc6Data.BriteroPsoc6JwtEntranceExam = System.Text.Encoding.ASCII.GetString(EntranceExam);
                _BriteroPsoc6Data.BriteroPsoc6JwtProvReq = System.Text.Encoding.ASCII.GetString(ProvReq);
                _BriteroPsoc6Data.BriteroPsoc6JwtImageCert = System.Text.Encoding.ASCII.GetString(ImageCert);
                // The prov_priv file ends up in the group-keys field.
                _BriteroPsoc6Data.BriteroPsoc6JwtOemGrpKeys =  System.Text.Encoding.ASCII.GetString(GroupKey);
            }


        }

        /// <summary>
        /// Validates the specified errors.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns>Returns false if all the parameters are valid else returns true.</returns>
        public bool Validate([NotNull] Collection<DriverValidationError> errors)
        {
            // Inverted convention: false means no problems. Any failed check sets it to true while
            // the remaining checks still run, so every missing item is reported in one pass.
            bool result = false;

            // Logged on every call, including when no checks apply.
            Logger.Info("job Process Flag: {0}", _params.JobProcess);

            // For any other job process nothing is checked, and false is returned with the list
            // untouched.
            if (_params.JobProcess == (int)EllaRo.JobProgVerifyProcessBriteroPsoc6.SecurityProvisioningAndDataProgrammingVerify)
            {
                // Private keys are judged by their DataChecksum, while the certificates and
                // template below are judged by a null Value.
                if (string.IsNullOrEmpty(HsmPrivateKey.DataChecksum))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1000, "HSM Private Key file has not been added in the Security Settings."));
                }
 
                if (string.IsNullOrEmpty(SigningPrivateKey.DataChecksum))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1001, "Signing Private Key file has not been added in the Security Settings."));
                }

                if (DeviceCertificateTemplate.Value == null)
                {
                    result = true;
                    errors.Add(new DriverValidationError(1002, "Device Certificate Template file has not been added in the Security Settings."));
                }

                // Example: with CertCnUpdate true, 16 or 20 digits pass and 21 adds an error. With
                // it false any count passes, since Run then ignores the count.
                if (CertCnUpdate && SerialNumberDigitsInCn > 20)
                {
                    result = true;
                    errors.Add(new DriverValidationError(1002, "Serial Number Digits must be smaller or equal to 20."));
                }

                // Each optional item is required only when its enable flag is set.
                if (OemCertOneAvailable && OemChainOfTrustCertOne.Value == null)
                {
                    result = true;
                    errors.Add(new DriverValidationError(1003, "OEM Chain Of Trust Certificate 1 file has not been added in the Security Settings."));
                }
                if (OemChainOfTrustKeyAvailable && OemChainOfTrustPrivateKey.Value == null)
                {
                    result = true;
                    errors.Add(new DriverValidationError(1003, "OEM Chain Of Trust Private Key file has not been added in the Security Settings."));
                }
                if (OemCertTwoAvailable && OemChainOfTrustCertTwo.Value == null)
                {
                    result = true;
                    errors.Add(new DriverValidationError(1003, "OEM Chain Of Trust Certificate 2 file has not been added in the Security Settings."));
                }
                if (HsmCertAvailable && HsmSigningCert.Value == null)
                {
                    result = true;
                    errors.Add(new DriverValidationError(1004, "HSM Signing Certificate file has not been added in the Security Settings."));
                }


                // The JWT checks treat a null array and an empty one alike.
                if ((CyAuth == null) || (CyAuth.Length == 0))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1005, "cy_auth JWT file has not been added in the Security Settings."));
                }
                else
                {
                   
                    // Side effect: a present cy_auth is decoded into the data object during
                    // validation, before Run and even if other checks fail.
                    _BriteroPsoc6Data.BriteroPsoc6JwtCyAuth = System.Text.Encoding.ASCII.GetString(CyAuth);
                }


                if ((RotAuth == null) || (RotAuth.Length == 0))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1006, "rot_auth JWT file has not been added in the Security Settings."));
                }

                if ((EntranceExam == null) || (EntranceExam.Length == 0))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1007, "entrance_exam JWT file has not been added in the Security Settings."));
                }
                if ((ProvReq == null) || (ProvReq.Length == 0))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1008, "prov_req JWT file has not been added in the Security Settings."));
                }
                if ((ImageCert == null) || (ImageCert.Length == 0))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1009, "image_cert JWT file has not been added in the Security Settings."));
                }
                if ((GroupKey == null) || (GroupKey.Length == 0))
                {
                    result = true;
                    errors.Add(new DriverValidationError(1010, "prov_priv JWT file has not been added in the Security Settings."));
                }


            }
            // True means at least one error was added to the list.
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AlgoBriteroPsoc6ReadProductProperties"/> is optional.
        /// </summary>
        /// <value><c>true</c> if optional; otherwise, <c>false</c>.</value>
        public bool Optional { get { return false; } }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AlgoBriteroPsoc6ReadProductProperties"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return "PSOC 6 SentriX Setup"; } }

        /// <summary>
        /// Gets a value indicating whether [modifies device].
        /// </summary>
        /// <value><c>true</c> if [modifies device]; otherwise, <c>false</c>.</value>
        public bool ModifiesDevice { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether [run serial].
        /// </summary>
        /// <value><c>true</c> if [run serial]; otherwise, <c>false</c>.</value>
        public bool RunSerial { get { return true; } }


        /// <summary>
        /// This is the logger
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private bool _enabled = true;


        /// <summary>
        /// Always returns false. Because it is virtual, a derived class may replace it.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors)
        { return false; }

        #region IOperation Members

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="dat">The dat.</param>
        /// <returns>Array of bytes</returns>
        public byte[] GetData(byte[] dat)
        {
            // Like the other IOperation members below, returns null without using its argument.
            return null;
        }

        /// <summary>
        /// Puts the data.
        /// </summary>
        /// <param name="dat">The dat.</param>
        /// <returns>Array of bytes</returns>
        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        /// <summary>
        /// Get the specified MSG.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <returns>string</returns>
        public string Get(string msg)
        {
            return null;
        }

        /// <summary>
        /// Serial command
        /// </summary>
        /// <param name="cmd"> The cmd.</param>
        /// <returns>string</returns>
        public string Put(string cmd)
        {
            return null;
        }


        #endregion
	}        


}
