/*
 * Watches a WPF window's location, size and maximized state and reports its settled position
 * through a callback. BeginTrackingWindowPosition creates one tracker per window, keeps it in a
 * static dictionary and hooks the window's LocationChanged, SizeChanged and StateChanged events.
 * StopTrackingWindowPosition removes the tracker and unhooks those events. Each qualifying event
 * restarts a 250 ms DispatcherTimer, so a drag or resize produces a single callback after the last
 * change. That callback carries a WindowPosition snapshot captured under the Track flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace ElriBex
{
    public class CalviRioWindowPositionTracker
    {
        #region Public Declarations
        public delegate void WindowPositionChangedDelegate(Window window, WindowPosition windowPosition);

        /// <summary>
        /// These flags choose which events restart the timer and which fields the snapshot fills.
        /// Maximized tracking is off by default, so StateChanged is ignored and IsMaximized stays
        /// null unless it is enabled.
        /// </summary>
        public bool TrackMaximized = false;
        public bool TrackLocation = true;
        public bool TrackSize = true;
        #endregion Public Declarations

        #region Private Declarations
        /// <summary>
        /// The handlers are stored so the exact delegate instances that were subscribed can later
        /// be removed in ClearPositionTrackingEvents.
        /// </summary>
        private EventHandler LocationChangedEventHandler;
        private WindowPositionChangedDelegate PositionChangedDelegate;
        private DispatcherTimer PositionChangedTimer;
        private SizeChangedEventHandler SizeChangedEventHandler;
        private EventHandler StateChangedEventHandler;
        private Window Window;
        /// <summary>
        /// The last snapshot passed to the callback; CheckIsValidPositionShift consults its
        /// IsApplyingPositionToWindow flag.
        /// </summary>
        private WindowPosition WindowPosition;

        /// <summary>
        /// Shared by all trackers and created on the first BeginTrackingWindowPosition call; it
        /// holds at most one tracker per window.
        /// </summary>
        private static Dictionary<Window, CalviRioWindowPositionTracker> WindowPositionTrackingDictionary;
        #endregion Private Declarations

        #region Constructors
        /// <summary>
        /// Private, so trackers are only created through BeginTrackingWindowPosition, which
        /// registers each one in the dictionary.
        /// </summary>
        private CalviRioWindowPositionTracker(Window window, WindowPositionChangedDelegate windowPositionChangedDelegate)
        {
            Window = window;
            PositionChangedDelegate = windowPositionChangedDelegate;

            LocationChangedEventHandler = new EventHandler(PositionTrackedWindow_LocationChanged);
            SizeChangedEventHandler = new SizeChangedEventHandler(PositionTrackedWindow_SizeChanged);
            StateChangedEventHandler = new EventHandler(PositionTrackedWindow_StateChanged);

            window.LocationChanged += LocationChangedEventHandler;
            window.SizeChanged += SizeChangedEventHandler;
            window.StateChanged += StateChangedEventHandler;

            // The timer is not started here; the first qualifying window event starts it, and
            // ticks run on the dispatcher of the creating thread.
            PositionChangedTimer = new DispatcherTimer();
            PositionChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            PositionChangedTimer.Tick += new EventHandler(PositionChangedTimer_Tick);
        }
        #endregion Constructors

        #region Private Functions
        private void PositionTrackedWindow_LocationChanged(object sender, EventArgs e)
        {
            if (!TrackLocation)
                return;

            // Stopping before starting restarts the 250 ms wait. Continuous movement therefore
            // keeps postponing the callback until the window has been still that long. The other
            // two handlers follow the same pattern.
            PositionChangedTimer.Stop();

            if (!CheckIsValidPositionShift())
                return;

            PositionChangedTimer.Start();
        }

        private void PositionTrackedWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!TrackSize)
                return;

            PositionChangedTimer.Stop();

            if (!CheckIsValidPositionShift())
                return;

            PositionChangedTimer.Start();
        }

        private void PositionTrackedWindow_StateChanged(object sender, EventArgs e)
        {
            if (!TrackMaximized)
                return;

            PositionChangedTimer.Stop();

            if (!CheckIsValidPositionShift())
                return;

            PositionChangedTimer.Start();
        }

        /// <summary>
        /// Validity is checked again because the window may have been hidden, or a position
        /// applied, during the wait. A null snapshot skips the callback and keeps the previous one.
        /// </summary>
        private void PositionChangedTimer_Tick(object sender, EventArgs e)
        {
            PositionChangedTimer.Stop();

            if (!CheckIsValidPositionShift())
                return;

            WindowPosition currentWindowPosition = WindowPosition.GetWindowPosition(Window, TrackLocation, TrackSize, TrackMaximized);
            if (currentWindowPosition == null)
                return;

            WindowPosition = currentWindowPosition;

            PositionChangedDelegate(Window, WindowPosition);
        }

        /// <summary>
        /// Rejects events while the window is not loaded or not visible, and while the stored
        /// snapshot is being applied to the window. Positions written by ApplyPositionToWindow on
        /// that object are therefore not reported back through the callback.
        /// </summary>
        private bool CheckIsValidPositionShift()
        {
            if (!Window.IsLoaded || !Window.IsVisible)
                return false;

            if (WindowPosition != null && WindowPosition.IsApplyingPositionToWindow)
                return false;

            return true;
        }
        /// <summary>
        /// Stops the timer and unsubscribes each handler still held, setting it to null so a
        /// repeated call skips it. A failure on one event is logged and the remaining events are
        /// still attempted.
        /// </summary>
        private void ClearPositionTrackingEvents()
        {
            PositionChangedTimer.Stop();

            if (Window == null)
                return;

            if (SizeChangedEventHandler != null)
            {
                try
                {
                    Window.SizeChanged -= SizeChangedEventHandler;
                    SizeChangedEventHandler = null;
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[SQWPF] [WNDPOSTRACK] ERROR: Unable to clear size changed event.  Exception: " + ex.Message, JalriLixLogger .JalriLixLoggingLevel.Error);
                }   
            }

            if (LocationChangedEventHandler != null)
            {
                try
                {
                    Window.LocationChanged -= LocationChangedEventHandler;
                    LocationChangedEventHandler = null;
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[SQWPF] [WNDPOSTRACK] ERROR: Unable to clear location changed event.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                }
            }

            if (StateChangedEventHandler != null)
            {
                try
                {
                    Window.StateChanged -= StateChangedEventHandler;
                    StateChangedEventHandler = null;
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[SQWPF] [WNDPOSTRACK] ERROR: Unable to clear state changed event.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                }
            }
        }
        #endregion Private Functions

        #region Public Functions
        /// <summary>
        /// Returns null without tracking when either argument is null. An existing tracker for the
        /// same window is stopped and replaced first, since Dictionary.Add would throw on a
        /// duplicate key.
        /// </summary>
        public static CalviRioWindowPositionTracker BeginTrackingWindowPosition(Window window, WindowPositionChangedDelegate windowPositionChangedDelegate)
        {
            if (window == null || windowPositionChangedDelegate == null)
                return null;

            if (CalviRioWindowPositionTracker.WindowPositionTrackingDictionary == null)
                CalviRioWindowPositionTracker.WindowPositionTrackingDictionary = new Dictionary<Window, CalviRioWindowPositionTracker>();

            //Ensure there isn't an existing position tracking object associated with this window
            if (CalviRioWindowPositionTracker.WindowPositionTrackingDictionary.ContainsKey(window))
                CalviRioWindowPositionTracker.StopTrackingWindowPosition(window);

            CalviRioWindowPositionTracker createdTracker = new CalviRioWindowPositionTracker(window, windowPositionChangedDelegate);

            CalviRioWindowPositionTracker.WindowPositionTrackingDictionary.Add(window, createdTracker);

            return createdTracker;
        }

        /// <summary>
        /// Null or untracked windows are ignored. The tracker is removed from the dictionary before
        /// its events are cleared, so a later Begin call starts from a fresh tracker.
        /// </summary>
        public static void StopTrackingWindowPosition(Window window)
        {
            if (window == null)
                return;

            CalviRioWindowPositionTracker windowPositionTracker = null;

            if (CalviRioWindowPositionTracker.WindowPositionTrackingDictionary != null && CalviRioWindowPositionTracker.WindowPositionTrackingDictionary.Count > 0 &&
                CalviRioWindowPositionTracker.WindowPositionTrackingDictionary.ContainsKey(window))
            {
                windowPositionTracker = CalviRioWindowPositionTracker.WindowPositionTrackingDictionary[window];
                CalviRioWindowPositionTracker.WindowPositionTrackingDictionary.Remove(window);
            }

            if (windowPositionTracker != null)
            {
                windowPositionTracker.ClearPositionTrackingEvents();
                windowPositionTracker = null;
            }
        }
        #endregion Public Functions
    }
}
