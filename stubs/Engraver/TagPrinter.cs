// Stand-in for the engraving machine's boards (the CNC board, and the controller board with its card
// reader and drawer), which cannot be had here. The CNC board connects when its port is named; the
// controller board is the folder EngraverStandIn under the program folder, so it connects on any port: a file "*.card" holding "CardID;ReadAvailable;ProductCode" is a card presented to
// the reader, a file "door.open" is the drawer standing open, and each job is written to "jobs.log".
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BelbeTra.VendingMachines.Tagging.Objects;

namespace BelbeTra.VendingMachines.Tagging.Core
{
    public class TagPrinter : IDisposable
    {
        private const string CK_Folder = "EngraverStandIn";
        private const string CK_CardPattern = "*.card";
        private const string CK_DoorFile = "door.open";
        private const string CK_JobsFile = "jobs.log";
        private const string CK_SerialNumber = "STANDIN-0001";
        private const string CK_FirmwareVersion = "stand-in";
        private const int CK_PollInterval = 100;

        private readonly string _folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CK_Folder);
        private readonly Dictionary<string, int> _balances = new Dictionary<string, int>();
        private StartupParameters _parameters;
        private Timer _reader;
        private string _lastCardId;
        private int _engravingsStarted, _engravingsEnded, _jobsExecuted;

        public event Action OnCNCConnected;
        public event Action<CardInfo> OnProductReceived;

        public bool IsCNCConnected { get; private set; }
        public bool IsControllerConnected { get; private set; }

        /// <summary>
        /// The CNC board is connected when its port is named; the controller board always is.
        /// </summary>
        public void Connect(StartupParameters parameters)
        {
            _parameters = parameters;
            Directory.CreateDirectory(_folder);
            IsControllerConnected = true;
            IsCNCConnected = !string.IsNullOrEmpty(parameters.CNCPort);
            if (IsCNCConnected)
                OnCNCConnected?.Invoke();
        }

        public void TurnProductReaderOn()
        {
            _reader = new Timer(ReadCards, null, 0, CK_PollInterval);
        }

        public void TurnProductReaderOff()
        {
            _reader?.Dispose();
            _reader = null;
        }

        /// <summary>
        /// A card keeps the balance of its first read; later reads report what is left of it.
        /// </summary>
        private void ReadCards(object state)
        {
            lock (_balances)
            {
                foreach (var file in Directory.GetFiles(_folder, CK_CardPattern))
                {
                    string[] fields;
                    try
                    {
                        fields = File.ReadAllText(file).Trim().Split(';');
                        File.Delete(file);
                    }
                    catch (IOException)
                    {
                        // Still being written: read on the next pass.
                        continue;
                    }

                    if (!_balances.ContainsKey(fields[0]))
                        _balances[fields[0]] = int.Parse(fields[1]);
                    _lastCardId = fields[0];
                    OnProductReceived?.Invoke(new CardInfo { CardID = fields[0], ReadAvailable = _balances[fields[0]], Product = fields[2] });
                }
            }
        }

        /// <summary>
        /// Takes one engraving from the last card read.
        /// </summary>
        public void DebitCard()
        {
            lock (_balances)
            {
                if (_lastCardId != null)
                    _balances[_lastCardId]--;
            }
        }

        public bool WaitDoorOpen(int seconds)
        {
            return WaitFor(() => File.Exists(Path.Combine(_folder, CK_DoorFile)), seconds);
        }

        public bool WaitDoorClose(int seconds)
        {
            return WaitFor(() => !File.Exists(Path.Combine(_folder, CK_DoorFile)), seconds);
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now >= deadline)
                    return false;
                Thread.Sleep(CK_PollInterval);
            }
            return true;
        }

        public void LockDoor()
        {
            AppendToJobs("door locked");
        }

        /// <summary>
        /// Writes the job (card, product, side, text, font and the startup parameters) to jobs.log.
        /// </summary>
        public void Engrave(Tag tag, bool back)
        {
            Interlocked.Increment(ref _engravingsStarted);
            var text = back ? tag.TextToEngraveOnBack : tag.TextToEngraveOnFront;
            var font = back ? tag.FontToEngraveOnBack : tag.FontToEngraveOnFront;
            AppendToJobs(string.Join(";", tag.CardCode, tag.ProductCode, back ? "back" : "front", text.Replace("\r\n", "|"), font.Source,
                _parameters.BezierPointsPerCurve, _parameters.EngravingPressure, _parameters.EngravingThickness, _parameters.CNCDebug));
            Interlocked.Increment(ref _engravingsEnded);
            Interlocked.Increment(ref _jobsExecuted);
        }

        public MachineInfo GetMachineInfo()
        {
            return new MachineInfo
            {
                SerialNumber = CK_SerialNumber,
                FirmwareVersion = CK_FirmwareVersion,
                EngravingsStarted = _engravingsStarted,
                EngravingsEnded = _engravingsEnded,
                JobsExecuted = _jobsExecuted
            };
        }

        private void AppendToJobs(string line)
        {
            File.AppendAllText(Path.Combine(_folder, CK_JobsFile), $"{DateTime.Now:s};{line}{Environment.NewLine}");
        }

        public void Dispose()
        {
            TurnProductReaderOff();
            IsCNCConnected = IsControllerConnected = false;
        }
    }
}
