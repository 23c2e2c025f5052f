/*
 * Drives the native core through the recorder and checks both the callbacks it raises and the
 * state it reports. The Rooms text lists rooms, each followed by its receivers and their mirroring
 * devices, with one pipe-separated record per line. The tests pick a room by its code and then
 * connect, authenticate, approve, deny or disconnect. ConnectedToBoardRoom is the shared setup
 * that reaches a connected Board Room and asserts the exact callback order on the way.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DittoDirectorNative;
using Xunit;

namespace DittoDirector.Tests
{
    public class DittoDirectorNativeTests
    {
        /// <summary>
        /// As the tests read it, a room line holds code, name, security type, secret and a final
        /// yes/no field. A receiver line holds a name and a yes/no field. A device line holds
        /// client index, name, network address and startup visibility. A receiver marked no stays
        /// unconnected, and a room whose last field is yes gets the already-has-moderator event.
        /// </summary>
        private const string Rooms =
            "room|1234|Board Room|Password|secret|no\n" +
            "receiver|Board Room TV|yes\n" +
            "device|1|Alice's Laptop|192.0.2.21|ConnectAndShow\n" +
            "device|2|Bob's Phone|192.0.2.22|Prompt\n" +
            "receiver|Board Room Projector|yes\n" +
            "device|3|Carol's Tablet|192.0.2.23|ConnectAndHide\n" +
            "device|4|Dan's Phone|192.0.2.24|Prompt\n" +
            "receiver|Lobby Display|no\n" +
            "room|5678|Classroom|OnScreenCode|4821|no\n" +
            "receiver|Classroom Display|yes\n" +
            "room|9012|Cafeteria|None||no\n" +
            "receiver|Cafeteria Screen|yes\n" +
            "room|3456|Library|Password|secret|yes\n" +
            "receiver|Library Screen|yes\n" +
            "room|7890|Basement|Password|secret|no\n" +
            "receiver|Basement Screen|no\n";

        /// <summary>
        /// All three requests are issued before any callback is taken, so the asserts check the
        /// queued order: search started, search succeeded, one password prompt for the room, then
        /// one connected per reachable receiver, which is two here.
        /// </summary>
        internal static CallbackRecorder ConnectedToBoardRoom()
        {
            var recorder = new CallbackRecorder(Rooms);
            recorder.Native.DTNativeGetConfigWithRoomCode("1234");
            recorder.Native.DTNativeConnectToDevices();
            recorder.Native.DTNativeSendRoomPassword("secret");
            Assert.Equal("search Started", recorder.Next());
            Assert.Equal("search Succeeded", recorder.Next());
            Assert.Equal("wants auth Password Board Room", recorder.Next());
            Assert.Equal("connected", recorder.Next());
            Assert.Equal("connected", recorder.Next());
            return recorder;
        }

        [Fact]
        public void RoomCodeLookup()
        {
            using (var recorder = new CallbackRecorder(Rooms))
            {
                var native = recorder.Native;

                // An empty code is refused at once and raises no search callbacks.
                Assert.False(native.DTNativeGetConfigWithRoomCode(""));
                Assert.Equal("none", recorder.NextIfAny());

                Assert.True(native.DTNativeGetConfigWithRoomCode("5678"));
                Assert.Equal("search Started", recorder.Next());
                Assert.Equal("search Succeeded", recorder.Next());
                Assert.Equal(DTNConfigSearchStatus.Succeeded, native.GetConfigStatus());
                Assert.Equal("Classroom", native.GetRoomName());
                Assert.Equal(DTNRemoteSecurityType.OnScreenCode, native.GetSecurityType());

                // An unknown code is still accepted as a search request; the failure shows only in
                // the callback and in the status.
                Assert.True(native.DTNativeGetConfigWithRoomCode("0000"));
                Assert.Equal("search Started", recorder.Next());
                Assert.Equal("search Failed", recorder.Next());
                Assert.Equal(DTNConfigSearchStatus.Failed, native.GetConfigStatus());
            }
        }

        [Fact]
        public void ConnectAsksOnceForEveryReceiverAndTakesOnlyTheRightSecret()
        {
            using (var recorder = new CallbackRecorder(Rooms))
            {
                var native = recorder.Native;
                native.DTNativeGetConfigWithRoomCode("1234");
                Assert.Equal("search Started", recorder.Next());
                Assert.Equal("search Succeeded", recorder.Next());

                // One prompt covers the whole room even though it has three receivers, and
                // NextIfAny confirms that no second prompt follows.
                native.DTNativeConnectToDevices();
                Assert.Equal("wants auth Password Board Room", recorder.Next());
                Assert.Equal("none", recorder.NextIfAny());

                // A wrong secret produces the same prompt again, and again only once.
                native.DTNativeSendRoomPassword("wrong");
                Assert.Equal("wants auth Password Board Room", recorder.Next());
                Assert.Equal("none", recorder.NextIfAny());

                native.DTNativeSendRoomPassword("secret");
                Assert.Equal("connected", recorder.Next());
                Assert.Equal("connected", recorder.Next());
                // The third receiver is the one marked no in Rooms, so it stays unconnected.
                Assert.Equal(new[] { true, true, false }, native.GetDevices().Select(d => d.IsConnected));
            }
        }

        [Fact]
        public void ReceiversListTheirMirroringDevices()
        {
            using (var recorder = ConnectedToBoardRoom())
            {
                var receivers = recorder.Native.GetDevices();

                // Receivers keep the order of the Rooms text, and each device belongs to the
                // receiver line above it.
                Assert.Equal(new[] { "Board Room TV", "Board Room Projector", "Lobby Display" }, receivers.Select(r => r.Name));
                var laptop = receivers[0].Connections[0];
                Assert.Equal(1, laptop.ClientIndex);
                Assert.Equal("Alice's Laptop", laptop.Name);
                Assert.Equal("192.0.2.21", laptop.IpAddress);
                Assert.Equal(DTNConnectionStartupVisibility.ConnectAndShow, laptop.StartupVisibility);
                // The connection points back to the very receiver object it was listed under, not
                // to an equal copy.
                Assert.Same(receivers[0], laptop.Remote);
                Assert.Equal(DTNConnectionStartupVisibility.Prompt, receivers[0].Connections[1].StartupVisibility);
                Assert.Equal(new[] { 3, 4 }, receivers[1].Connections.Select(c => c.ClientIndex));
                Assert.Empty(receivers[2].Connections);

                // Each listing retains the native receivers; the wrappers that are let go release them again.
                int retained = RetainCount(receivers[0]);
                // GetDevices is called ten times inside a non-inlined method, so no wrapper from
                // those listings stays reachable from this frame. After a full collection and
                // finalization, their release must bring the count back to the value read before.
                ListAndLetGo(recorder.Native);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.Equal(retained, RetainCount(receivers[0]));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ListAndLetGo(DittoDirectorNative.DittoDirectorNative native)
        {
            for (int i = 0; i < 10; i++)
                native.GetDevices();
        }

        /// <summary>The stand-in core's retain count, the int after the object type at the head of each object.</summary>
        private static unsafe int RetainCount(DittoRemoteDevice receiver)
        {
            // Marshal.ReadInt32 with an offset reads at the pointer plus four bytes, which skips
            // the leading int.
            return Marshal.ReadInt32(new IntPtr(receiver.GetNativeReceiver()), sizeof(int));
        }

        [Fact]
        public void ApproveDenyAndDropChangeTheDeviceList()
        {
            using (var recorder = ConnectedToBoardRoom())
            {
                var native = recorder.Native;
                var tv = native.GetDevices()[0];

                // Approving the second device, a Prompt one, turns it into ConnectAndShow. The
                // wrappers do not update themselves, so RefreshConnections has to run after the
                // list-updated callback before the new state is read.
                native.ApproveDenyReceiverConnection(tv.Connections[1], true);
                Assert.Equal("list updated", recorder.Next());
                tv.RefreshConnections();
                Assert.Equal(DTNConnectionStartupVisibility.ConnectAndShow, tv.Connections[1].StartupVisibility);

                // Denying removes the device, so the TV's connection indexes shrink from 1 and 2
                // to just 2.
                native.ApproveDenyReceiverConnection(tv.Connections[0], false);
                Assert.Equal("list updated", recorder.Next());
                tv.RefreshConnections();
                Assert.Equal(new[] { 2 }, tv.Connections.Select(c => c.ClientIndex));

                var projector = native.GetDevices()[1];
                native.ApproveDenyReceiverConnection(projector.Connections[1], false);
                Assert.Equal("list updated", recorder.Next());
                projector.RefreshConnections();
                Assert.Equal(new[] { 3 }, projector.Connections.Select(c => c.ClientIndex));
            }
        }

        [Fact]
        public void AcceptAllLetsEveryWaitingDeviceIn()
        {
            using (var recorder = ConnectedToBoardRoom())
            {
                var native = recorder.Native;
                Assert.True(native.GetEnableApproveDeny());

                // Turning approve/deny off raises one list-updated callback. Every Prompt device
                // becomes ConnectAndShow while ConnectAndHide stays, as both receivers' lists
                // below show.
                native.SetEnableApproveDeny(false);

                Assert.Equal("list updated", recorder.Next());
                Assert.False(native.GetEnableApproveDeny());
                var receivers = native.GetDevices();
                Assert.Equal(new[] { "ConnectAndShow", "ConnectAndShow" }, receivers[0].Connections.Select(c => c.StartupVisibility.ToString()));
                Assert.Equal(new[] { "ConnectAndHide", "ConnectAndShow" }, receivers[1].Connections.Select(c => c.StartupVisibility.ToString()));
            }
        }

        [Fact]
        public void EventsThatSendTheAppBackToTheRoomCodeView()
        {
            using (var recorder = new CallbackRecorder(Rooms))
            {
                var native = recorder.Native;

                // Each of these rooms ends the connect attempt with a different callback and no
                // connected. Cafeteria has security None and gets controls disabled, Library gets
                // already has moderator, and Basement, whose only receiver is marked no, gets
                // disconnected with none connected.
                native.DTNativeGetConfigWithRoomCode("9012");
                native.DTNativeConnectToDevices();
                Assert.Equal("search Started", recorder.Next());
                Assert.Equal("search Succeeded", recorder.Next());
                Assert.Equal("controls disabled Cafeteria", recorder.Next());

                native.DTNativeGetConfigWithRoomCode("3456");
                native.DTNativeConnectToDevices();
                Assert.Equal("search Started", recorder.Next());
                Assert.Equal("search Succeeded", recorder.Next());
                Assert.Equal("already has moderator", recorder.Next());

                native.DTNativeGetConfigWithRoomCode("7890");
                native.DTNativeConnectToDevices();
                Assert.Equal("search Started", recorder.Next());
                Assert.Equal("search Succeeded", recorder.Next());
                Assert.Equal("disconnected, any connected: False", recorder.Next());

                native.DTNativeGetConfigWithRoomCode("5678");
                // The rooms file is rewritten after the room is found but before connecting, so
                // the core sees a different security type at connect time and reports security
                // changed.
                recorder.WriteRooms(Rooms.Replace("Classroom|OnScreenCode", "Classroom|OneTimeCode"));
                native.DTNativeConnectToDevices();
                Assert.Equal("search Started", recorder.Next());
                Assert.Equal("search Succeeded", recorder.Next());
                Assert.Equal("security changed", recorder.Next());
            }
        }

        [Fact]
        public void LeavingTheRoomReportsNothing()
        {
            using (var recorder = ConnectedToBoardRoom())
            {
                // A deliberate disconnect raises no disconnected callback, unlike the Basement
                // case, yet every receiver reports not connected afterwards.
                recorder.Native.DTNativeDisconnectFromDevices();

                Assert.Equal("none", recorder.NextIfAny());
                Assert.All(recorder.Native.GetDevices(), receiver => Assert.False(receiver.IsConnected));
            }
        }
    }
}
