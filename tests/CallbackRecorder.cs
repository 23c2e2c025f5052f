/*
 * Wraps the native core for tests. The constructor writes the rooms text to a temporary file,
 * registers itself as the core's callback and sets the core up with that file, in that order, so
 * the callback is in place before setup runs. Each callback becomes a short string in a
 * thread-safe blocking queue. Tests take these strings in arrival order with Next or NextIfAny,
 * and a timeout yields "none" instead of blocking forever. Dispose only deletes the rooms file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using DittoDirectorNative;

namespace DittoDirector.Tests
{
    /// <summary>
    /// Records the calls of the native core into IDittoDirectorCallback, which come on the core's own thread.
    /// </summary>
    internal sealed class CallbackRecorder : IDittoDirectorCallback, IDisposable
    {
        /// <summary>
        /// The collection is unbounded, so Add on the core's thread never blocks, while TryTake
        /// waits up to its timeout for an item.
        /// </summary>
        private readonly BlockingCollection<string> calls = new BlockingCollection<string>();
        /// <summary>
        /// Path.GetTempFileName creates an empty file at construction, and WriteRooms overwrites
        /// it.
        /// </summary>
        private readonly string roomsFile = Path.GetTempFileName();

        public CallbackRecorder(string rooms)
        {
            WriteRooms(rooms);
            Native = new DittoDirectorNative.DittoDirectorNative();
            Native.SetNativeCallback(this);
            Native.Setup(false, roomsFile);
        }

        public DittoDirectorNative.DittoDirectorNative Native { get; }

        /// <summary>
        /// This can be called again later to change what the core reads; the native tests use it to
        /// swap a room's security type before connecting.
        /// </summary>
        public void WriteRooms(string rooms)
        {
            File.WriteAllText(roomsFile, rooms);
        }

        /// <summary>The next call, or "none" when nothing comes within five seconds.</summary>
        public string Next()
        {
            string call;
            return calls.TryTake(out call, TimeSpan.FromSeconds(5)) ? call : "none";
        }

        /// <summary>The next call, or "none" when nothing comes within half a second.</summary>
        public string NextIfAny()
        {
            string call;
            // The short wait is used to assert that nothing further came. A call that arrives
            // later than this would stay queued for the next take.
            return calls.TryTake(out call, TimeSpan.FromMilliseconds(500)) ? call : "none";
        }

        public void Dispose()
        {
            File.Delete(roomsFile);
        }

        /// <summary>
        /// Enum values are concatenated by name, so a search result reads, for example, "search
        /// Started".
        /// </summary>
        public void DTNativeConfigSearchStatusCallback(DTNConfigSearchStatus status) { calls.Add("search " + status); }
        public void DTNativeRemoteDeviceWantsAuthCallback(DTNRemoteSecurityType securityType, string roomName) { calls.Add("wants auth " + securityType + " " + roomName); }
        public void DTNativeRemoteDeviceConnectedCallback() { calls.Add("connected"); }
        /// <summary>
        /// The error code is dropped, and only the any-connected flag ends up in the string.
        /// </summary>
        public void DTNativeRemoteDeviceDisconnectedCallback(int error, bool anyReceiversConnected) { calls.Add("disconnected, any connected: " + anyReceiversConnected); }
        public void DTNativeRemoteDeviceListUpdatedCallback() { calls.Add("list updated"); }
        public void DTNativeRemoteAlreadyHasModeratorCallback() { calls.Add("already has moderator"); }
        public void DTNativeRemoteModeratorControlsDisabledCallback(string roomName) { calls.Add("controls disabled " + roomName); }
        public void DTNativeRemoteModeratorSecurityChangedCallback() { calls.Add("security changed"); }
    }
}
