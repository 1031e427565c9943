using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Data;
using BelbeTra.VendingMachines.Tagging.Objects;
using BelbeTra.VendingMachines.Tagging.Stubs;
using Xunit;

namespace BelbeTra.VendingMachines.Tagging.Tests
{
    public class SyncManagerTests
    {
        private static string FreeLoopbackUrl()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped right
            // away so that the server can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        private static void RunSync(string url)
        {
            SyncManager.SyncServerUrl = url;
            SyncManager.Create();
            SyncManager.CurrentSyncManager.Run(new MachineInfo { SerialNumber = "TEST-1" });
            // SpinUntil returns false after 20 seconds, which fails the test instead of letting it
            // hang.
            Assert.True(SpinWait.SpinUntil(() => !SyncManager.CurrentSyncManager.Syncing, 20000));
        }

        [Fact]
        public void SyncDeliversSurveysAndStoresTheReturnedCatalogue()
        {
            var folder = BDHelperTests.NewDataFolder();
            BDHelper.LoadDatabase();
            var cardId = Guid.NewGuid();
            BDHelper.SaveSurvey(cardId, new Survey());
            var url = FreeLoopbackUrl();
            var received = Path.Combine(folder, "received.json");

            using (var server = new SyncServer(url, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "products.json"), received))
            {
                server.Start();
                RunSync(url);
            }

            // First the in-memory catalogue is checked, then it is reloaded from disk to show it
            // was written. The received file must hold the survey's card id.
            Assert.NotNull(BDHelper.GetProductByCode("MEDALHA"));
            BDHelper.LoadDatabase();
            Assert.NotNull(BDHelper.GetProductByCode("MEDALHA"));
            Assert.Empty(BDHelper.GetPendingSurveys());
            Assert.Contains(cardId.ToString(), File.ReadAllText(received));
        }

        [Fact]
        public void SyncWithNoServerKeepsTheSurveysPending()
        {
            BDHelperTests.NewDataFolder();
            BDHelper.SaveSurvey(Guid.NewGuid(), new object());

            // Nothing listens at a fresh free port, so the sync cannot reach a server and the
            // single saved survey must remain pending.
            RunSync(FreeLoopbackUrl());

            Assert.Single(BDHelper.GetPendingSurveys());
        }
    }
}
