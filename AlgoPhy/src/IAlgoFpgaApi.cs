namespace AlgoPhy
{
    /// <summary>
    /// The programmer board as the drivers drive it: pins, the MicroBlaze controls and mailbox,
    /// and the DUT supplies. The board itself implements it.
    /// </summary>
    public interface IAlgoFpgaApi
    {
        void SetPin(string pinName, bool high);
        void MBControl(MBControlE control, bool active);
        /// <summary> Reads one word of the MicroBlaze memory. </summary>
        uint MBReadMemory(uint address, bool debug);
        /// <summary> Writes one word of the MicroBlaze memory; the value comes first. </summary>
        void MBWriteMemory(uint value, uint address);
        void VccPowerUp(float voltage);
        void VioPowerUp(float voltage);
        void VccPowerDown();
        void VioPowerDown();
    }

    /// <summary> A board of the MB3 family, which also drives the SWD port directly. </summary>
    public interface IAlgoFpgaMB3 : IAlgoFpgaApi
    {
        void SWD_Setup(uint frequencyHz, bool pushPull, bool lineReset);
        uint SwdRead32(uint request, ref uint data);
    }

    public enum MBControlE
    {
        Reset,
    }

    /// <summary> The answer of a MicroBlaze API call. </summary>
    public class MbApiResponse
    {
        public bool Fail { get; set; }
        public string ResponseString { get; set; }
    }

    public static class FpgaDesign
    {
        public static readonly DataIO.Logger.DAIOLogger Logger = new DataIO.Logger.DAIOLogger("FpgaDesign");
    }
}
