/*
 * Covers how the interfaces find the board, which commands they let through before and after the
 * handshake, and what Disconnect and a detach do to their state. Commands are observed through
 * board.Written, where byte 1 of each report is the opcode.
 */
using System.Linq;
using HidLibrary;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class UsbConnectionTests
    {
        [Fact]
        public void AsyncInterfaceSendsCommandsOnlyAfterTheHandshake()
        {
            // A second device with other ids is attached, so the lookup has to pick out the
            // board's device alone.
            HidDevice other = new HidDevice(0x04D8, 0x0040);
            other.Attach();
            using (Board board = new Board())
            {
                HidDevice device = Assert.Single(UsbHelper.GetListOfConnectedRotimatics());
                Assert.Same(board.Device, device);
                FwInterfaceAsync fw = new FwInterfaceAsync();
                bool removed = false;
                fw.DeviceRemoved += () => removed = true;
                fw.ConnectToRotimatic(device);

                fw.MoveMotor(ItorMotor.EVTMotor, TMotorDirection.ETowardsEnd);
                // Before the handshake the async interface writes nothing for this command.
                Assert.Empty(board.Written);
                fw.InitiateHandshake(7);
                Board.WaitFor(fw.IsHandshakeDone);
                fw.MoveMotor(ItorMotor.EVTMotor, TMotorDirection.ETowardsEnd);

                Assert.Equal(new[] { (byte)TItorMessageOpCode.EConnectHandshakeInit, (byte)TItorMessageOpCode.EmotorMove },
                    board.Written.Select(f => f[1]));
                // Detaching raises DeviceRemoved and resets both the handshake and the connection
                // state.
                board.Device.Detach();
                Assert.True(removed);
                Assert.False(fw.IsHandshakeDone());
                Assert.False(fw.IsConnected());
            }
            other.Detach();
        }

        [Fact]
        public void FwInterfaceLetsTheQaftRequestThroughBeforeTheHandshake()
        {
            using (Board board = new Board())
            {
                FwInterface fw = new FwInterface();
                fw.ConnectToRotimatic(board.Device);

                fw.MoveMotor(ItorMotor.EVTMotor, TMotorDirection.ETowardsEnd);
                // MoveMotor is dropped before the handshake, but ResetItor's immediate stop is
                // written.
                fw.ResetItor();
                fw.InitiateHandshake(7);
                Board.WaitFor(fw.IsHandshakeDone);
                fw.StopKneader();

                Assert.Equal(new[] { (byte)TItorMessageOpCode.ESystemImmediateStop, (byte)TItorMessageOpCode.EConnectHandshakeInit,
                    (byte)TItorMessageOpCode.EKneaderStop }, board.Written.Select(f => f[1]));
            }
        }

        [Fact]
        public void DetachRaisesDeviceRemovedAndDisconnectClosesTheDevice()
        {
            using (Board board = new Board())
            {
                FwInterface fw = new FwInterface();
                bool removed = false;
                fw.DeviceRemoved += () => removed = true;
                board.Connect(fw);

                // Disconnect clears both flags and also closes the device itself.
                fw.Disconnect();

                Assert.False(fw.IsConnected());
                Assert.False(fw.IsHandshakeDone());
                Assert.False(board.Device.IsOpen);

                // The same interface can connect again after Disconnect, and a later detach still
                // raises DeviceRemoved.
                board.Connect(fw);
                board.Device.Detach();

                Assert.True(removed);
                Assert.False(fw.IsHandshakeDone());
            }
        }
    }
}
