/*
 * Posts the machine info and every pending survey as JSON, stores the answer's product list as the
 * new catalogue, and only then drops the surveys it sent. Run does this on a background thread and
 * ForceSendNow on the caller's thread. Both take one lock, so a second request waits for the
 * first, and a failure is only logged.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using BelbeTra.VendingMachines.Tagging.Core.Data;
using BelbeTra.VendingMachines.Tagging.Objects;
using log4net;
using Newtonsoft.Json;

namespace BelbeTra.VendingMachines.Tagging.Core
{
    /// <summary>
    /// Sends the machine info and the pending surveys to the sync server and stores the catalogue it
    /// answers with. One sync runs at a time.
    /// </summary>
    public class SyncManager
    {
        private static readonly ILog _logManager = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string CK_SyncPath = "sync";
        private const string CK_SyncError = "Error synchronizing with the sync server.";

        private readonly object _syncLock = new object();
        private volatile bool _syncing;
        private MachineInfo _machineInfo;

        public static SyncManager CurrentSyncManager { get; private set; }

        /// <summary>
        /// The appSettings key SyncServerUrl, ending with '/'.
        /// </summary>
        public static string SyncServerUrl { get; set; } = ConfigurationManager.AppSettings["SyncServerUrl"] ?? "http://localhost:5080/";

        public bool Syncing
        {
            get { return _syncing; }
        }

        public static void Create()
        {
            CurrentSyncManager = new SyncManager();
        }

        public static void Destroy()
        {
            CurrentSyncManager = null;
        }

        public void Run(MachineInfo machineInfo)
        {
            _machineInfo = machineInfo;
            // Set before the thread starts, so Syncing already reads true when Run returns;
            // volatile lets other threads see the change.
            _syncing = true;
            new Thread(Sync) { IsBackground = true }.Start();
        }

        public void ForceSendNow()
        {
            // Blocks the caller until the upload ends, after first waiting for any sync already in
            // progress.
            Sync();
        }

        private void Sync()
        {
            lock (_syncLock)
            {
                _syncing = true;
                try
                {
                    var surveys = BDHelper.GetPendingSurveys();
                    string answer;
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        answer = client.UploadString(SyncServerUrl + CK_SyncPath,
                            JsonConvert.SerializeObject(new { Machine = _machineInfo, Surveys = surveys }));
                    }

                    BDHelper.SaveProducts(JsonConvert.DeserializeAnonymousType(answer, new { Products = new List<Product>() }).Products);
                    // Removes by count the surveys read before the upload, so a survey saved
                    // during it stays. If the upload, the parse or the catalogue save throws, this
                    // step is skipped and the same surveys are sent again next time.
                    BDHelper.RemoveSentSurveys(surveys.Count);
                }
                catch (Exception ex)
                {
                    _logManager.Error(CK_SyncError, ex);
                }
                finally
                {
                    _syncing = false;
                }
            }
        }
    }
}
