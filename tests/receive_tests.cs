using System.Collections.Generic;
using System.Linq;
using Xunit;
using XnlXcmpDevice;

namespace XnlXcmpDevice.Tests
{
    public class receive_tests
    {
        [Fact]
        public void a_frame_split_across_chunks_and_frames_sharing_a_chunk_are_decoded()
        {
            using (radio r = new radio())
            {
                byte[] status = radio.master_status();
                r.feed(status.Take(1).ToArray());
                r.feed(status.Skip(1).Take(10).ToArray());
                r.feed(status.Skip(11).ToArray());
                Assert.Equal(new ushort[] { 0x0004 }, r.take_tx().Select(radio.opcode));

                r.feed(radio.key_reply().Concat(radio.conn_reply(0, xnl_device.XNL_CONN_SUCCESS)).ToArray());
                Assert.Equal(new ushort[] { 0x0006 }, r.take_tx().Select(radio.opcode));
                Assert.Equal(xnl_states_t.XCMP_OVER_XNL_MESSAGING, xnl_device.device.state);

                // Six data frames in one chunk: each is acknowledged.
                r.feed(Enumerable.Range(0, 6).SelectMany(i => radio.data((byte)i, (ushort)(0x0101 + i), 0x80, 0x0E, 0)).ToArray());
                Assert.Equal(Enumerable.Repeat((ushort)0x000C, 6), r.take_tx().Select(radio.opcode));
            }
        }

        [Fact]
        public void bytes_outside_a_frame_do_not_reach_the_next_frame()
        {
            using (radio r = new radio())
            {
                // A stray byte and a rejected frame start (0003 is the device's own opcode).
                r.feed(new byte[] { 0xFF, 0x00, 0x03 });
                r.feed(radio.master_status());
                Assert.Equal(new ushort[] { 0x0004 }, r.take_tx().Select(radio.opcode));

                // A partial frame is dropped by the parse timer; the next whole frame still decodes.
                r.feed(radio.key_reply().Take(4).ToArray());
                Assert.True(radio.wait_for(() => xnl_device.device.hw_state == device_state_t.WAITING_FOR_XNL_OPCODE_HI));
                r.feed(radio.key_reply());
                Assert.Equal(new ushort[] { 0x0006 }, r.take_tx().Select(radio.opcode));
            }
        }

        [Fact]
        public void sysmap_holds_the_peers_of_the_latest_broadcast()
        {
            using (radio r = new radio())
            {
                // During the join a 0009 is stored and the handshake goes on as before.
                r.feed(radio.master_status());
                r.take_tx();
                r.feed(radio.frame(0x0009, 0, 0, 0, radio.MASTER, 0, 0, 1, 0x00, 0x10, 0x00, 0x06, 0));
                Assert.Empty(r.take_tx());
                Assert.Single(xnl_device.device.sysmap_info);
                r.feed(radio.key_reply());
                Assert.Equal(radio.ENCRYPTED_SEED, radio.payload(r.take_tx().Single()).Skip(4));
                r.feed(radio.conn_reply(xnl_device.XNL_FLAGS_ACK_NOT_REQUIRED, xnl_device.XNL_CONN_SUCCESS));

                byte[] peers = { 0, 2, 0x00, 0x10, 0x00, 0x06, 0, 0x00, 0x11, 0x00, 0x03, 1 };
                r.feed(radio.frame(0x0009, 0, 0, 0, radio.MASTER, 0, peers));
                r.feed(radio.frame(0x0009, 0, 0, 0, radio.MASTER, 0, peers));

                Assert.Equal(2, xnl_device.device.sysmap_info.Count);
                Assert.Equal(new ushort[] { 0x0010, 0x0011 }, xnl_device.device.sysmap_info.Select(p => p.logical_identifier));
                Assert.Equal(new ushort[] { 0x0006, 0x0003 }, xnl_device.device.sysmap_info.Select(p => p.xnl_address));
                Assert.Equal(new byte[] { 0, 1 }, xnl_device.device.sysmap_info.Select(p => p.authentication_level));
            }
        }

        [Fact]
        public void a_reply_goes_to_the_requesting_peer_and_after_a_broadcast_to_the_master()
        {
            using (radio r = new radio())
            {
                const ushort PEER = 0x0004;
                r.join_and_init();

                // A version request from another device is answered to that device.
                r.feed(radio.frame(0x000B, 1, 2, radio.ASSIGNED_ADDRESS, PEER, 0x0201, 0x00, 0x0F, 0x00));
                byte[] reply = r.take_tx().Single();
                Assert.Equal(new byte[] { 0x80, 0x0F }, radio.payload(reply).Take(2));
                Assert.Equal(new byte[] { (byte)(PEER >> 8), (byte)PEER }, reply.Skip(4).Take(2));

                // After a broadcast from another device, a later reply goes to the master.
                r.feed(radio.frame(0x000B, 1, 3, 0, PEER, 0x0202, 0xB4, 0x05, 0, 0, 0, 0x01, 1, 0, 1));
                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_ver_info.xcmp_msg_tx_version_info_reply(0, null, 0));
                reply = r.take_tx().Single();
                Assert.Equal(new byte[] { (byte)(radio.MASTER >> 8), (byte)radio.MASTER }, reply.Skip(4).Take(2));
            }
        }
    }
}
