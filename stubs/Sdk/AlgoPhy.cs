// Stand-in for the programmer SDK's hardware interface (AlgoPhy, AlgoUtilities, ControlPanel), which can't be had:
// what an algo calls on the programmer's FPGA, and what the host calls to load byte code and push DMA data.
using DataIO.Viper.DriverInterface.ControlPanel;
using AlgoUtilities;

namespace AlgoPhy
{
    public interface IAlgoFpgaApi
    {
        uint MBReadMemory(uint address);
        void MBWriteMemory(uint value, uint address);
        void MBLoadByteCode(byte[] byteCode);
        void StartReadDmaTransfer(byte[] data, int length);
        void StartWriteDmaTransfer(byte[] data, int length);
        void MBControl(MBControlE control, bool enable);
        void SetPin(TargetConnections pin, bool level);
        void VccPowerUp(float voltage);
        void VioPowerUp(float voltage);
        void VioPowerDown();
        void VccPowerDown();
    }
}

namespace AlgoUtilities
{
    public enum TargetConnections
    {
        EX1 = 1,
        EX9 = 9,
        EX10 = 10,
        EX11 = 11,
        EX17 = 17,
    }
}

namespace DataIO.Viper.DriverInterface.ControlPanel
{
    public enum MBControlE
    {
        MB_PRIVED,
    }
}
