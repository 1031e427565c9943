/*
 * Carries the serial ports and baud rates of the control panel and the CNC board, plus the
 * engraving values, as read-only properties fixed by the constructor. PetPrintMachine hands them
 * to TagPrinter.Connect and puts the ports in its connection errors.
 */
namespace BelbeTra.VendingMachines.Tagging.Core
{
    /// <summary>
    /// Ports of the machine's boards and the engraving settings chosen by staff.
    /// </summary>
    public class StartupParameters
    {
        /// <summary>
        /// Values are stored as given, with no range checks; the controller arguments come before
        /// the CNC ones.
        /// </summary>
        public StartupParameters(string controllerPort, int controllerBaudRate, string cncPort, int cncBaudRate,
            double bezierPointsPerCurve, double engravingPressure, double engravingThickness, bool cncDebug)
        {
            ControllerPort = controllerPort;
            ControllerBaudRate = controllerBaudRate;
            CNCPort = cncPort;
            CNCBaudRate = cncBaudRate;
            BezierPointsPerCurve = bezierPointsPerCurve;
            EngravingPressure = engravingPressure;
            EngravingThickness = engravingThickness;
            CNCDebug = cncDebug;
        }

        public string ControllerPort { get; }
        public int ControllerBaudRate { get; }
        public string CNCPort { get; }
        public int CNCBaudRate { get; }
        public double BezierPointsPerCurve { get; }
        public double EngravingPressure { get; }
        public double EngravingThickness { get; }
        public bool CNCDebug { get; }
    }
}
