using DittoDirectorNative;

namespace DittoDirector
{
    /// <summary>
    /// One row of the device list: a receiver of the room, or a device mirroring to it, with the buttons that apply to it.
    /// </summary>
    public class DeviceListBoxItem
    {
        public DeviceListBoxItem(DittoRemoteDevice receiver)
        {
            Name = receiver.Name;
            // A receiver row shows only the not-found button, and only while the receiver is not
            // connected. Device stays null here.
            ShowReceiverNotFound = !receiver.IsConnected;
        }

        public DeviceListBoxItem(DittoRemoteConnection connection)
        {
            Device = connection;
            Name = connection.Name;
            // Approve appears only for a connection waiting on a prompt. Deny is offered on every
            // mirroring device's row.
            ShowApprove = connection.StartupVisibility == DTNConnectionStartupVisibility.Prompt;
            ShowDeny = true;
        }

        /// <summary>The mirroring device that Approve and Deny act on; null on a receiver's row.</summary>
        public DittoRemoteConnection Device { get; }

        public string Name { get; }

        public bool ShowReceiverNotFound { get; }

        public bool ShowApprove { get; }

        public bool ShowDeny { get; }
    }
}
