/*
 * Runs the main window of a desktop client that looks up a room by code, connects to that room's
 * receivers as moderator and lets the user approve or deny their connections. The constructor
 * creates the native engine, registers this window as its callback target and starts it; the
 * engine then reports progress through the IDittoDirectorCallback methods, each of which posts its
 * work to the UI dispatcher. SetAppState switches between three views: leaving the connected state
 * disconnects from devices, and entering it reloads the room and device list. Loss of network,
 * session lock, display off and away mode all force the room-code view. The static
 * MainWindowInstance lets the update path close the app through CloseDitto.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

using Microsoft.Win32;

using Zaltefen;


using DittoDirectorNative;

using CyteNor;
using ElriBex;

namespace DittoDirector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDittoDirectorCallback
    {
        /// <summary>
        /// Prefix that marks this window's entries in the log.
        /// </summary>
        private const string TAG = "MainWindow";
        /// <summary>
        /// Created once in the constructor and used by every handler below; CloseDitto disconnects
        /// it and then drops the reference.
        /// </summary>
        internal DittoDirectorNative.DittoDirectorNative DittoNative;

        /// <summary>
        /// At most one password prompt exists at a time; PasswordWindowInstance_Closed clears this
        /// so the next prompt builds a new window.
        /// </summary>
        private PasswordWindow PasswordWindowInstance;

        private bool showingConnectedView = false;

        /// <summary>
        /// After SetAppState runs, exactly one of the three matching views is visible.
        /// </summary>
        private enum AppStates
        {
            RoomCodeView,
            ConnectedView,
            NoWifiView
        }

        private bool _isLoading = false;

        /// <summary>
        /// Device list from the last ReloadRemoteConnections call, replaced on each reload.
        /// </summary>
        private List<DittoRemoteDevice> Receivers;

        /// <summary>
        /// The callback is attached before Setup is called, so the engine has its target in place
        /// when it starts.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            ZaltefenWindowsEnvironment.AppName = "DittoDirector";

            // The tracker reports moves to SaveWindowPosition; setting TrackSize makes size
            // changes report as well.
            CalviRioWindowPositionTracker.BeginTrackingWindowPosition(
                this,
                new CalviRioWindowPositionTracker.WindowPositionChangedDelegate(SaveWindowPosition)).TrackSize = true;

            // Static reference that CloseBecauseOfUpdating uses to reach this window.
            MainWindowInstance = this;

            DittoNative = new DittoDirectorNative.DittoDirectorNative();

            // The ApiServer app setting is passed to Setup together with the false flag.
            string devApiServer = ZaltefenConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "ApiServer");

            DittoNative.SetNativeCallback(this);

            DittoNative.Setup(false, devApiServer);

            Logger.Info(TAG, "Ditto Director startup " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss"));

            // Log environment
            Logger.Info(TAG, "Environment settings");
            Logger.Info(TAG, "  OsVersion: " + ZaltefenWindowsEnvironment.OsVersion.ToString());
            Logger.Info(TAG, "  Service Pack: " + ZaltefenWindowsEnvironment.OsVersion.ServicePack);
            Logger.Info(TAG, "  Is 64-bit: " + ZaltefenWindowsEnvironment.Is64BitOs.ToString());
            Logger.Info(TAG, "  CurrentDirectory: " + ZaltefenWindowsEnvironment.CurrentDirectory.ToString());
            Logger.Info(TAG, " App Version: " + ZaltefenWindowsEnvironment.AppVersion);

            // The same menu is attached to the main grid and to the window, so a right-click on
            // either opens it.
            ContextMenu menu = new ContextMenu();

            MenuItem aboutMenuItem = new MenuItem();
            aboutMenuItem.Header = "About Ditto Director";

            aboutMenuItem.Click += AboutMenuItem_Click;
            
            menu.Items.Add(aboutMenuItem);

            GridMain.ContextMenu = menu;
            this.ContextMenu = menu;

            // The automatic update check runs only when the registry setting leaves updates
            // enabled and the user is an administrator; otherwise the skip is logged.
            if (DittoDirectorRegistrySettings.DisableAutoUpdates == false)
            {
                Logger.Info(TAG, "[UX] [Startup] [UPDATES] Checking for updates");

                if (ZaltefenWindowsEnvironment.CheckIsUserAdmin()) App.CheckForUpdatesAsync(this.Dispatcher, false);
                else Logger.Info(TAG, "[UX] [Startup] [UPDATES] User is not admin, not checking for update automatically");
            }
        }

        /// <summary>
        /// Runs once the window has a native handle, which the message hook and the power
        /// registrations both need.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Verbose(TAG, "Main Window Loaded");

            // The handler posts its work to the dispatcher, because the controls it changes belong
            // to the UI thread.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

            // callback for power events
            WindowInteropHelper windowInterop = new WindowInteropHelper(this);
            // The hook routes this window's raw messages, including power broadcasts, to HwndHook.
            HwndSource windowSource = HwndSource.FromHwnd(windowInterop.Handle);
            windowSource.AddHook(new HwndSourceHook(HwndHook));

            // Subscribe for power setting notifications.
            // Also see https://msdn.microsoft.com/en-us/library/windows/desktop/aa363431(v=vs.85).aspx
            RegisterPowerSettingNotification(windowInterop.Handle, ref GUID_CONSOLE_DISPLAY_STATE, DEVICE_NOTIFY_WINDOW_HANDLE);
            // Both registrations name this window's handle as the recipient, so their
            // notifications arrive as messages in HwndHook.
            RegisterPowerSettingNotification(windowInterop.Handle, ref GUID_SYSTEM_AWAYMODE, DEVICE_NOTIFY_WINDOW_HANDLE);
            
            // channel for changes in session state(lock screen)
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

            // positioning of it
            WindowPosition savedMainWindowPosition = DittoDirectorSettings.MainWindowPos;
            // A null position means nothing was saved yet, and the window keeps its default
            // placement; a failed apply is only logged.
            if (savedMainWindowPosition != null && !savedMainWindowPosition.ApplyPositionToWindow(this))
            {
                Logger.Error(TAG, "Failed to apply previous window position.");
            }
        }

        internal static MainWindow MainWindowInstance;

        private AboutWindow AboutWindowInstance;

        #region UX methods

        #region Authentication

        //Called by native code about room code search status
        public void ConfigSearchStarted()
        {
            // While a search runs the connect button stays hidden; only ConfigSearchSucceeded
            // shows it again.
            RoomCodeConnectButton.Visibility = Visibility.Hidden;
            LoadingIndicator.Visibility = Visibility.Visible;
            RoomCodeCheckImage.Visibility = Visibility.Hidden;
        }

        //Called by native code about room code search status
        public void ConfigSearchFailed()
        {
            // Hides all three indicators, so after a failed search there is nothing to click.
            RoomCodeConnectButton.Visibility = Visibility.Hidden;
            LoadingIndicator.Visibility = Visibility.Hidden;
            RoomCodeCheckImage.Visibility = Visibility.Hidden;
        }

        //Called by native code about room code search status
        public void ConfigSearchSucceeded()
        {
            RoomCodeConnectButton.Visibility = Visibility.Visible;
            LoadingIndicator.Visibility = Visibility.Hidden;
            RoomCodeCheckImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Setting Text to empty raises RoomCodeTextBox_TextChanged when the box had text, which
        /// passes the empty code to the native side.
        /// </summary>
        public void ResetRoomCodeTextEntry()
        {
            RoomCodeTextBox.Text = "";
            RoomCodeCheckImage.Visibility = Visibility.Hidden;
            ConfigSearchFailed();
        }

        /// <summary>
        /// When true, it locks the code entry and shows the spinner. When false, it unlocks the
        /// entry and shows the check image only if the search succeeded and the box has text.
        /// Example: status Succeeded with an empty box leaves the check hidden. The connect button
        /// is only enabled or disabled here, never shown or hidden.
        /// </summary>
        public void SetShowLoading(bool isLoading)
        {
            if (isLoading)
            {
                LoadingIndicator.Visibility = Visibility.Visible;
                RoomCodeCheckImage.Visibility = Visibility.Hidden;
                RoomCodeConnectButton.IsEnabled = false;
                RoomCodeTextBox.IsEnabled = false;
            }
            else
            {
                // if isConfigAvailable show checkbox
                if (DittoNative.GetConfigStatus() == DittoDirectorNative.DTNConfigSearchStatus.Succeeded
                    && RoomCodeTextBox.Text.Length > 0)
                {
                    RoomCodeCheckImage.Visibility = Visibility.Visible;
                }
                else
                {
                    RoomCodeCheckImage.Visibility = Visibility.Hidden;
                }
                
                RoomCodeTextBox.IsEnabled = true;
                LoadingIndicator.Visibility = Visibility.Hidden;
                RoomCodeConnectButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// An existing prompt is shown and activated again, and the security type and room name of
        /// this later call are not applied to it. The password is sent from the Closed handler.
        /// </summary>
        public void PresentAuthenticationPrompt(DTNRemoteSecurityType securityType, string roomName)
        {
            if (PasswordWindowInstance == null)
            {
                PasswordWindowInstance = new PasswordWindow(securityType, roomName);
                PasswordWindowInstance.Closed += PasswordWindowInstance_Closed;
            }

            PasswordWindowInstance.Show();
            PasswordWindowInstance.Activate();
        }

        public void ShowModeratorControlsDisabled()
        {
            // The room name goes through ConvertSpecialChars before it is put into the message.
            string roomName = AlmeZa.ConvertSpecialChars(DittoNative.GetRoomName());
            CyteNor.MessageWindow.ShowDialog("Moderator Controls are not enabled for this room ("
                + roomName + "). Contact your IT admin.", "Error", this);
        }

        /// <summary>
        /// Both RoomCodeView and NoWifiView disconnect from devices first, so every path back to
        /// entry drops the session. ConnectedView reloads the room name and device list before it
        /// becomes visible. NoWifiView also clears the code entry and does not call SetShowLoading.
        /// </summary>
        private void SetAppState(AppStates state)
        {
            switch (state)
            {
                case AppStates.RoomCodeView:
                    DittoNative.DTNativeDisconnectFromDevices();
                    ConnectedView.Visibility = Visibility.Hidden;
                    RoomCodeView.Visibility = Visibility.Visible;
                    NoWifiView.Visibility = Visibility.Hidden;
                    SetShowLoading(false);
                    break;
                case AppStates.ConnectedView:
                    ReloadRoomInfo();
                    ConnectedView.Visibility = Visibility.Visible;
                    RoomCodeView.Visibility = Visibility.Hidden;
                    NoWifiView.Visibility = Visibility.Hidden;
                    SetShowLoading(false);
                    break;
                case AppStates.NoWifiView:
                    DittoNative.DTNativeDisconnectFromDevices();
                    ResetRoomCodeTextEntry();
                    ConnectedView.Visibility = Visibility.Hidden;
                    RoomCodeView.Visibility = Visibility.Hidden;
                    NoWifiView.Visibility = Visibility.Visible;
                    break;
            }
        }

        public void ReloadRoomInfo()
        {
            string roomName = AlmeZa.ConvertSpecialChars(DittoNative.GetRoomName());
            ManageDevicesText.Text = "Manage Devices in " + roomName;
            ReloadRemoteConnections();
        }

        /// <summary>
        /// Flattens the list: each device is followed by its own connections. Example: device A
        /// with connections c1 and c2, and device B with none, gives rows A, c1, c2, B. Assigning a
        /// new list replaces the whole ItemsSource.
        /// </summary>
        public void ReloadRemoteConnections()
        {
            Receivers = DittoNative.GetDevices();

            List<DeviceListBoxItem> deviceListBoxItemItems = new List<DeviceListBoxItem>();

            foreach (DittoRemoteDevice deviceItem in Receivers)
            {
                DeviceListBoxItem deviceItemModel = new DeviceListBoxItem(deviceItem);
                deviceListBoxItemItems.Add(deviceItemModel);

                foreach (DittoRemoteConnection conn in deviceItem.Connections)
                {
                    DeviceListBoxItem conItemModel = new DeviceListBoxItem(conn);
                    deviceListBoxItemItems.Add(conItemModel);
                }
            }

            DevicesList.ItemsSource = deviceListBoxItemItems;
        }

        #endregion Authentication


        /// <summary>
        /// Runs on each availability change. Regaining the network also goes through RoomCodeView,
        /// so it disconnects and returns to code entry rather than resuming a session.
        /// </summary>
        private void UpdateNetworkReachability()
        {
            bool isConnected = NetworkInterface.GetIsNetworkAvailable();

            Logger.Info(TAG, "[UX] [MNWND] Has network connectivity: " + isConnected);

            if (isConnected)
            {
                // if we are showing an error for no network connectivity, hide it
                SetAppState(AppStates.RoomCodeView);
            }
            else
            {
                // else show network error
                SetAppState(AppStates.NoWifiView);
            }
        }

        /// <summary>
        /// The dialog is modal and owned by this window. AboutWindowInstance_Closed clears the
        /// field, so each later open builds a new window, because a closed WPF window cannot be
        /// shown again.
        /// </summary>
        private void ShowAboutWindow()
        {
            if (AboutWindowInstance == null)
            {
                AboutWindowInstance = new AboutWindow(DittoNative);
                AboutWindowInstance.Owner = this;
                AboutWindowInstance.Closed += AboutWindowInstance_Closed;
            }

            AboutWindowInstance.ShowDialog();
        }

        internal static void CloseBecauseOfUpdating()
        {
            Logger.Info(TAG, "[UX] [Update] [CLOSE] Closing because of installing an update");
            // Goes through the static instance set in the constructor.
            MainWindowInstance.CloseDitto();
        }

        /// <summary>
        /// Disconnects and drops the native engine, then closes owned windows and this window, then
        /// queues the shutdown at ApplicationIdle so the close work already queued runs first.
        /// Errors from the close steps are swallowed so the shutdown is still queued.
        /// </summary>
        private void CloseDitto()
        {
            JalriLixLogger.WriteLine("Closing Ditto Director");
            if (DittoNative != null)
            {
                DittoNative.DTNativeDisconnectFromDevices();
            }

            DittoNative = null;

            try
            {
                // See if we own any windows we should be closing
                if (this.OwnedWindows != null && this.OwnedWindows.Count > 0)
                {
                    foreach (Window ownedWindow in this.OwnedWindows)
                    {
                        ownedWindow.Close();
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Close our window
                this.Close();
            }
            catch { }


            // Ask the system to close us when the app is idle
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                JalriLixLogger.WriteLine("  ...shutdown app");
                try
                {
                    // If the first shutdown throws, it waits one second and calls Shutdown again
                    // on the dispatcher thread.
                    Application.Current.Shutdown();
                }
                catch (Exception e)
                {
                    // Sometimes we have to do it twice because we own windows that own windows
                    JalriLixLogger.WriteLine("Unable to properly shutdown app.  Exception: " + e.Message);
                    Thread.Sleep(1000);
                    Application.Current.Shutdown();
                }
            }));
        }


        #endregion

        #region Internal methods for our UI events

        /// <summary>
        /// Ignores reports about other windows or null positions, and saves settings to storage on
        /// every report; a failed save is logged and does not stop the app.
        /// </summary>
        private void SaveWindowPosition(Window window, WindowPosition windowPosition)
        {
            if (window != this || windowPosition == null)
            {
                return;
            }

            try
            {
                Logger.Verbose(TAG, "[UX] [DT] Saving window position: " + windowPosition.ToString());

                DittoDirectorSettings.MainWindowPos = windowPosition;
                DittoDirectorSettings.SaveSettings();
            }
            catch (Exception ex)
            {
                Logger.Error(TAG, "[UX] [DT] ERROR: Could not save annotation toolbox window position.  Exception: " + ex.Message);
            }
        }

        #endregion

        #region Event Handers

        /// <summary>
        /// The availability check and view change are posted at Background priority to the UI
        /// dispatcher.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                UpdateNetworkReachability();
            }));
        }

        /// <summary>
        /// The watermark shows only when the box is unfocused and empty. Every edit sends the
        /// current text to the native side, and it reports progress through
        /// DTNativeConfigSearchStatusCallback.
        /// </summary>
        private void RoomCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (RoomCodeTextBox.IsFocused || (RoomCodeTextBox.Text != null && RoomCodeTextBox.Text.Length > 0))
            {
                RoomCodeTextBoxWatermark.Visibility = Visibility.Hidden;
            }
            else
            {
                RoomCodeTextBoxWatermark.Visibility = Visibility.Visible;
            }

            bool updated = DittoNative.DTNativeGetConfigWithRoomCode(RoomCodeTextBox.Text);

            // A false return means no search was started for this text, so the indicators from an
            // earlier code must not stay on screen.
            if (!updated)
            {
                // Hide check out of date
                RoomCodeConnectButton.Visibility = Visibility.Hidden;
                LoadingIndicator.Visibility = Visibility.Hidden;
                RoomCodeCheckImage.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// With security type None, the click only shows the disabled message and does not connect.
        /// Otherwise the spinner stays on until a callback such as connected, wants auth or already
        /// has moderator arrives.
        /// </summary>
        private void RoomCodeConnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (DittoNative.GetSecurityType() == DTNRemoteSecurityType.None)
            {
                ShowModeratorControlsDisabled();
                return;
            }

            SetShowLoading(true);
            DittoNative.DTNativeConnectToDevices();
        }

        private void btnLeaveRoom_Click(object sender, RoutedEventArgs e)
        {
            // RoomCodeView disconnects from devices, so this ends the session.
            SetAppState(AppStates.RoomCodeView);
        }

        private void BtnApprove_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the DeviceListBoxItem of its row; its Device goes to the
            // native side with true for approve.
            DeviceListBoxItem item = (DeviceListBoxItem)(sender as FrameworkElement).DataContext;
            DittoNative.ApproveDenyReceiverConnection(item.Device, true);
        }

        private void BtnDeny_Click(object sender, RoutedEventArgs e)
        {
            DeviceListBoxItem item = (DeviceListBoxItem)(sender as FrameworkElement).DataContext;
            // Same row lookup as BtnApprove_Click, with false for deny.
            DittoNative.ApproveDenyReceiverConnection(item.Device, false);
        }

        /// <summary>
        /// A non-empty password is sent, and the spinner stays on while the native side goes on
        /// with the connection. A null or empty password sends null and stops the spinner, so
        /// closing the prompt without input cancels.
        /// </summary>
        private void PasswordWindowInstance_Closed(object sender, EventArgs e)
        {
            if (PasswordWindowInstance == null)
            {
                return;
            }

            if (PasswordWindowInstance.Password != null && PasswordWindowInstance.Password.Length > 0)
            {
                DittoNative.DTNativeSendRoomPassword(PasswordWindowInstance.Password);
                // don't stop the spinner
            }
            else
            {
                DittoNative.DTNativeSendRoomPassword(null);
                SetShowLoading(false);
                // stop the spinner
            }

            PasswordWindowInstance = null;
        }

        private void chkAcceptAll_Checked(object sender, RoutedEventArgs e)
        {
            // The value is inverted: checking accept all turns approve and deny off.
            DittoNative.SetEnableApproveDeny(!chkAcceptAll.IsChecked.Value);
        }

        private void BtnErrorReceiver_Click(object sender, RoutedEventArgs e)
        {
            // The room name is converted the same way as in ShowModeratorControlsDisabled before
            // it goes into the message.
            string roomName = AlmeZa.ConvertSpecialChars(DittoNative.GetRoomName());
            CyteNor.MessageWindow.ShowDialog("This receiver in this room ("
                + roomName + ") was not found on your network. Contact your IT admin.", "Unable to connect", this);
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs ev)
        {
            ShowAboutWindow();
        }

        /// <summary>
        /// Clearing the field lets ShowAboutWindow build a new window next time.
        /// </summary>
        private void AboutWindowInstance_Closed(object sender, EventArgs e)
        {
            if (AboutWindowInstance == null)
            {
                return;
            }

            AboutWindowInstance = null;
        }

        /// <summary>
        /// The power message and the wParam value that HwndHook filters on.
        /// </summary>
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_POWERSETTINGCHANGE = 0x8013;

        /// <summary>
        /// Passed by ref to the registration and compared with the setting in each notification;
        /// they are static fields rather than readonly because passing by ref needs a writable
        /// variable.
        /// </summary>
        public static Guid GUID_CONSOLE_DISPLAY_STATE = new Guid(0x6fe69556, 0x704a, 0x47a0, 0x8f, 0x24, 0xc2, 0x8d, 0x93, 0x6f, 0xda, 0x47);
        public static Guid GUID_SYSTEM_AWAYMODE = new Guid("98a7f580-01f7-48aa-9c0f-44352c29e5c0");

        /// <summary>
        /// Flag telling RegisterPowerSettingNotification that the recipient is a window handle.
        /// </summary>
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0; //from win32 api - DEVICE_NOTIFY_WINDOW_HANDLE

        /// <summary>
        /// Matches the native layout of the notification data. Data is declared as a single byte,
        /// so only the first byte of the payload is read, which covers the values 0, 1 and 2 tested
        /// in HwndHook.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        /// <summary>
        /// Locking the session goes through RoomCodeView, which disconnects. Unlocking is only
        /// logged, so the user must enter a room code again.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    Logger.Debug(TAG, "[UX] Session locked. Attempting disconnects...");
                    SetAppState(AppStates.RoomCodeView);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    Logger.Debug(TAG, "[UX] Session unlocked");
                    break;
            }
        }




        [DllImport("User32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

        /// <summary>
        /// Turning the display off (0) or entering away mode (1) sends the app back to room-code
        /// view and disconnects; the display on and dimmed states are only logged. Handled is never
        /// set and the hook returns zero, so WPF keeps processing each message.
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST)
            {
                if (wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
                {
                    POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));

                    if (ps.PowerSetting == GUID_CONSOLE_DISPLAY_STATE)
                    {
                        if (ps.Data == 0)
                        {
                            Logger.Info(TAG, "GUID_CONSOLE_DISPLAY_STATE: display off");
                            SetAppState(AppStates.RoomCodeView);
                        }
                        else if (ps.Data == 1)
                        {
                            Logger.Info(TAG, "GUID_CONSOLE_DISPLAY_STATE: display on");
                        }
                        else if (ps.Data == 2)
                        {
                            Logger.Info(TAG, "GUID_CONSOLE_DISPLAY_STATE: display dimmed");
                        }
                    }
                    else if (ps.PowerSetting == GUID_SYSTEM_AWAYMODE)
                    {
                        if (ps.Data == 1)
                        {
                            SetAppState(AppStates.RoomCodeView);
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }

        #endregion


        #region IDittoDirectorCallback

        /// <summary>
        /// Each callback posts its work to the UI dispatcher at Background priority before it
        /// touches controls. Status values other than the three listed are ignored.
        /// </summary>
        public void DTNativeConfigSearchStatusCallback(DTNConfigSearchStatus status)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                switch (status)
                {
                    case DTNConfigSearchStatus.Started:
                        ConfigSearchStarted();
                        break;
                    case DTNConfigSearchStatus.Failed:
                        ConfigSearchFailed();
                        break;
                    case DTNConfigSearchStatus.Succeeded:
                        ConfigSearchSucceeded();
                        break;
                }
            }));
        }

        public void DTNativeRemoteDeviceWantsAuthCallback(DTNRemoteSecurityType securityType, string roomName)
        {
            // This log entry is written on the calling thread, before the prompt is queued.
            Logger.Info(TAG, "Director wants auth callback: " + roomName);

            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                PresentAuthenticationPrompt(securityType, roomName);
            }));
        }

        public void DTNativeRemoteDeviceConnectedCallback()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                SetAppState(AppStates.ConnectedView);
            }));
        }

        /// <summary>
        /// With no receivers left, the app returns to code entry and shows a modal error; otherwise
        /// it only refreshes the device rows.
        /// </summary>
        public void DTNativeRemoteDeviceDisconnectedCallback(int error, bool anyReceiversConnected)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (!anyReceiversConnected) {
                    SetAppState(AppStates.RoomCodeView);
                    CyteNor.MessageWindow.ShowDialog("Ditto Receiver in this room is not currently available. Make sure you’re connected to the correct network and try again.", "Error", this);
                } else {
                    ReloadRemoteConnections();
                }
            }));
        }

        public void DTNativeRemoteDeviceListUpdatedCallback()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                ReloadRemoteConnections();
            }));
        }

        public void DTNativeRemoteAlreadyHasModeratorCallback()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Stops the spinner and stays on the room-code view, so the user can try again
                // later.
                SetShowLoading(false);
                CyteNor.MessageWindow.ShowDialog("A moderator is active in this room. Try again once the moderator disconnects.", "Error", this);
            }));
        }

        public void DTNativeRemoteModeratorControlsDisabledCallback(string roomName)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Clears the entry before the view change, so the user has to type the code again.
                ResetRoomCodeTextEntry();
                SetAppState(AppStates.RoomCodeView);
                ShowModeratorControlsDisabled();
            }));
        }

        public void DTNativeRemoteModeratorSecurityChangedCallback()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Same reset as the moderator-disabled callback, followed by a prompt to
                // reconnect.
                ResetRoomCodeTextEntry();
                SetAppState(AppStates.RoomCodeView);
                CyteNor.MessageWindow.ShowDialog("Ditto moderator settings have changed. Please re-connect.", "Error", this);
            }));
        }

        #endregion
    }
}
