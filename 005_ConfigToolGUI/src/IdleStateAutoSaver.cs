/*
 * Runs a save action once per idle period. A System.Timers.Timer fires every 30 seconds and raises
 * its Elapsed event on a thread-pool thread. The handler asks Windows, through GetLastInputInfo,
 * how long ago the last user input occurred. Once that time exceeds 30 seconds the action runs,
 * and a flag blocks any repeat until input is seen again. Start must be called before anything
 * happens.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Timers;

namespace ConfigToolGUI
{
    internal class IdleStateAutoSaver
    {
        private const int IdleTimeTriggeringInSeconds = 30;
        private readonly Action _savingAction;
        private readonly Timer _elapsingTimer = new Timer();
        private bool _isAlreadySavedInIdle;

        public IdleStateAutoSaver(Action savingAction)
        {
            _elapsingTimer.Elapsed += ElapsingTimerElapsed;
            _savingAction = savingAction;
            _elapsingTimer.Interval = IdleTimeTriggeringInSeconds * 1000;
        }

        [DllImport("user32.dll", EntryPoint = "GetLastInputInfo")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwTime;
        }

        private static TimeSpan? GetInactiveTime()
        {
            var info = new LASTINPUTINFO();
            // The Win32 call requires cbSize to be set to the struct size before it is made.
            info.cbSize = (uint)Marshal.SizeOf(info);
            if (GetLastInputInfo(ref info))
            {
                // Unchecked unsigned subtraction handles the wrap of the tick count: with a tick
                // count of 5000 after the wrap and dwTime of 4294967000, the result is 5296 ms.
                var elapsedMilliSeconds = unchecked((uint)Environment.TickCount - info.dwTime);
                return TimeSpan.FromMilliseconds(elapsedMilliSeconds);
            }
            return null;
        }

        private void ElapsingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            TimeSpan? inactiveTime = GetInactiveTime();
            // A null value, from a failed call, is handled like recent input and clears the flag.
            if (inactiveTime.HasValue && inactiveTime.Value > TimeSpan.FromSeconds(IdleTimeTriggeringInSeconds))
            {
                if (!_isAlreadySavedInIdle)
                {
                    _savingAction.Invoke();
                    _isAlreadySavedInIdle = true;
                }
            }
            else
            {
                _isAlreadySavedInIdle = false;
            }
        }

        public void Stop()
        {
            _elapsingTimer.Stop();
        }

        public void Start()
        {
            _elapsingTimer.Start();
            // Cleared so that the first idle period after a restart triggers a save.
            _isAlreadySavedInIdle = false;
        }
    }
}
