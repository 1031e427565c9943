/*
 * Tests of how PetPrintMachine configures each machine type, how its startup connects the
 * TagPrinter boards, and the Disable and Enable logging extensions. Each machine is disposed
 * through using. A MemoryAppender captures log events so they can be checked.
 */
using System;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Exceptions;
using BelbeTra.VendingMachines.Tagging.Core.Machines;
using BelbeTra.VendingMachines.Tagging.Utils;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace BelbeTra.VendingMachines.Tagging.Tests
{
    public class MachineTests
    {
        private static StartupParameters Ports(string controllerPort, string cncPort)
        {
            // The controller runs at 115200 and the CNC board at 57600. The trailing 4, 6, 2 and
            // false match the Settings defaults for BezierPointsPerCurve, EngravingPressure,
            // EngravingThickness and CNCDebug.
            return new StartupParameters(controllerPort, 115200, cncPort, 57600, 4, 6, 2, false);
        }

        [Fact]
        public void TypeSectionOverridesTheDefaultSection()
        {
            // A Kiosk must have all four features. A V4 keeps only the CNC controller.
            // DefaultProduct is equal for both machine types.
            using (var kiosk = new PetPrintMachine(MachineType.Kiosk, new TagPrinter()))
            using (var v4 = new PetPrintMachine(MachineType.V4, new TagPrinter()))
            {
                Assert.True(kiosk.AutoIdentifyProduct && kiosk.HasDrawer && kiosk.HasController && kiosk.HasCNCController);
                Assert.False(v4.AutoIdentifyProduct || v4.HasDrawer || v4.HasController);
                Assert.True(v4.HasCNCController);
                Assert.Equal(v4.SpecificMachineSettings["DefaultProduct"], kiosk.SpecificMachineSettings["DefaultProduct"]);
            }
        }

        [Fact]
        public void StartupRoutineConnectsBothBoardsOfAKioskAsStartUpStartsIt()
        {
            using (var machine = new PetPrintMachine(MachineType.Kiosk, new TagPrinter()))
            {
                var connections = 0;
                // Counts how often OnCNCConnected is raised during startup. Exactly one raise is
                // expected.
                machine.TagPrinter.OnCNCConnected += () => connections++;

                // The controller port is taken from the kiosk's own settings, so it is the one
                // that machine expects.
                machine.StartupRoutine(Ports(machine.SpecificMachineSettings["ControllerComPort"], "COM3"));

                Assert.True(machine.TagPrinter.IsCNCConnected && machine.TagPrinter.IsControllerConnected);
                Assert.Equal(1, connections);
            }
        }

        [Fact]
        public void StartupRoutineThrowsWhenTheCNCPortIsNotNamed()
        {
            using (var v4 = new PetPrintMachine(MachineType.V4, new TagPrinter()))
                Assert.Contains("porta", Assert.Throws<MachineNotConnectedException>(() => v4.StartupRoutine(Ports(null, null))).Message);
        }

        [Fact]
        public void DisableThenEnableTurnsLoggingOffAndOn()
        {
            var appender = new MemoryAppender();
            // BasicConfigurator sends the root logger's events to the memory appender. Only the
            // message logged after Enable may be recorded.
            BasicConfigurator.Configure(appender);
            var log = LogManager.GetLogger(typeof(MachineTests));

            log.Disable();
            log.Info("while disabled");
            log.Enable();
            log.Info("after enable");

            Assert.Equal(new[] { "after enable" }, Array.ConvertAll(appender.GetEvents(), e => e.RenderedMessage));
        }
    }
}
