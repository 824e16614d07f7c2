/*
 * Defines the main flash memory region and registers its program, read and verify operations, each
 * built from the same api, parameters and image data.
 */
using System.Collections.Generic;
using DataIO.Viper.DriverBase.Driver;

namespace EllaRo
{
    public class MainFlashOperation : MemoryRegionV4
    {
        public MainFlashOperation(string name, long numUserPages, long sliceSize,
            IDictionary<string, string> regionFeature,
            AlgoPhy.IAlgoFpgaApi api,
            SwdBriteroPsoc6Parameters parameters,
            AlgoBriteroPsoc6Data BriteroPsoc6Data)
            : base(name, numUserPages, sliceSize, 0, 0, sliceSize, false,
                268435456, regionFeature)
        {

            // Operations are added in program, read, verify order.
            Operations.Add(new FlashWriteOperation(api, parameters, BriteroPsoc6Data, name));
            Operations.Add(new FlashReadOperation(api, parameters, BriteroPsoc6Data, name));
            Operations.Add(new FlashVerifyOperation(api, parameters, BriteroPsoc6Data, name));
        }
    }
}
