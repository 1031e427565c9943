// Stand-in for the detection of the machine's boards on the serial ports: no board answers here, so
// nothing is ever found and StartUp keeps the ports and the machine type of its settings.
namespace BelbeTra.VendingMachines.Tagging.Core.Utils
{
    public static class ChipDetectionUtils
    {
        public static (string port, int? baudRate, string softVersion) DetectCNCPort(int[] baudRates)
        {
            return (null, null, null);
        }

        public static (string port, int? baudRate) DetectControllerPort(int[] baudRates)
        {
            return (null, null);
        }
    }
}
