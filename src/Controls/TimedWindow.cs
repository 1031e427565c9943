/*
 * A base window that runs a timer and, on each tick, reads how long there has been no user input.
 * Once that idle time reaches the interval and a TimeoutFunction is set, it marks TimedOut, runs
 * the function on the UI thread and stops the background sound. The timer starts in the
 * constructor, is stopped on close and disposed while closing.
 */
using log4net;
using BelbeTra.VendingMachines.Tagging.Core.Machines;
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using BelbeTra.VendingMachines.Tagging.UI.Core;
using BelbeTra.VendingMachines.Tagging.Utils;

namespace BelbeTra.VendingMachines.Tagging.UI.Controls
{
    public class TimedWindow : BaseWindow
    {
        private Timer _tmr;

        /// <summary>
        /// Seconds; the constructor turns 60 into 60000 milliseconds.
        /// </summary>
        private const int CK_TimerInterval = 60;
        
        private static readonly ILog _logManager
            = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties
        /// <summary>
        /// Gets or sets delegate that is to be called when a window do not get any user interaction for a given time.
        /// </summary>
        protected Action TimeoutFunction { get; set; }

        protected double Interval { get; private set; }

        protected TimedWindow NextWindow { get; set; }

        public bool TimedOut { get; protected set; }

        public bool Rollback { get; protected set; }
        #endregion

        public TimedWindow()
            : this(CK_TimerInterval)
        {
        }

        public TimedWindow(double secondsToTimeout)
        {
            // Interval is in milliseconds, both for the Timer and for the idle comparison, so 30
            // seconds gives 30000.
            Interval = secondsToTimeout * 1000;
            CreateTimer();
            _tmr.Start();
        }

        ~TimedWindow()
        {
            if (_tmr != null)
                _tmr.Stop();

        }


        private void CreateTimer()
        {
            _tmr = new Timer(Interval);
            _tmr.Elapsed += new System.Timers.ElapsedEventHandler(_tmr_Tick);
        }

        private void CheckIdle()
        {
            TimeSpan  idle = WinUtils.GetLastInput();
            
            // Idle time is checked only at ticks, so a timeout can fire nearly two intervals after
            // the last input. For example, with a 60 s interval and input 10 s after a tick, the
            // next tick sees 50 s idle and the one after sees 110 s. The timer keeps running, so
            // every later idle tick queues TimeoutFunction again.
            if (idle >= TimeSpan.FromMilliseconds(Interval))
            {
                if (this.TimeoutFunction != null )
                {
                    TimedOut = true;
                    _logManager.DebugFormat("Window Timeout on {0}, calling TimeoutFunction.", GetType().Name);
                    
                    // Elapsed runs off the UI thread, hence the dispatcher call.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            TimeoutFunction();
                            App.BackgroundSound.Stop();
                        })); 
                        
                        
                }
                
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_tmr != null)
                _tmr.Stop();

            base.OnClosed(e);
        }

        public void StopTimer()
        {
            // Pausing stops the ticks but does not reset idle time, which comes from
            // WinUtils.GetLastInput rather than from the timer.
            _tmr.Stop();

        }

        public void StartTimer()
        {
            _tmr.Start();
        }

        /// <summary>
        /// After base handling, the timer is stopped and disposed, and a full collection is forced.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            this.NextWindow = null;
            this.StopTimer();
            _tmr.Dispose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            
        }



        #region Properties

        /// <summary>
        /// Gets MachineInfo CurrenMachine property which returns the current machine.
        /// </summary>
        protected IPetPrintMachine CurrentMachine
        {
            get { return MachineInfo.CurrentMachine; }
        }
        #endregion



        #region Events

        void _tmr_Tick(object sender, EventArgs e)
        {
            CheckIdle();
        }


        #endregion

    }
}
