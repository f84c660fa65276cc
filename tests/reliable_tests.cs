using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using XnlXcmpDevice;

namespace XnlXcmpDevice.Tests
{
    public class reliable_tests
    {
        static int tx_count()
        {
            lock (xnl_device.device.hw_tx_buffer)
            {
                return xnl_device.device.hw_tx_buffer.Count;
            }
        }

        [Fact]
        public void a_data_request_is_acknowledged_and_passed_on_once()
        {
            using (radio r = new radio())
            {
                r.join(true);
                byte[] status = radio.data(4, 0x0101, radio.dev_init(0));
                r.feed(status);
                List<byte[]> tx = r.take_tx();
                Assert.Equal(radio.frame(0x000C, 1, 4, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x0101), tx[0]);
                Assert.Equal(0xB400, radio.opcode(radio.payload(tx[1])));

                // The same flag again: acknowledged, not passed on.
                r.feed(status);
                Assert.Equal(radio.frame(0x000C, 1, 4, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x0101), r.take_tx().Single());
                Assert.Single(xnl_device.device.device_status_info);
            }
        }

        [Fact]
        public void an_unacknowledged_message_is_resent_five_times()
        {
            using (radio r = new radio())
            {
                r.join(true);
                xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0);
                Assert.True(radio.wait_for(() => !xnl_device.device.is_ack_pending));
                List<byte[]> tx = r.take_tx();
                Assert.Equal(6, tx.Count);
                Assert.All(tx, f => Assert.Equal(tx[0], f));
                Thread.Sleep(1200);
                Assert.Empty(r.take_tx());
            }
        }

        [Fact]
        public void only_the_matching_ack_stops_the_resends()
        {
            using (radio r = new radio())
            {
                r.join(true);
                xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0);
                r.feed(radio.ack(0x1299));
                Assert.True(radio.wait_for(() => tx_count() >= 2));
                Assert.True(xnl_device.device.is_ack_pending);

                r.feed(radio.ack(0x1200));
                Assert.False(xnl_device.device.is_ack_pending);
                r.take_tx();
                Thread.Sleep(1200);
                Assert.Empty(r.take_tx());
                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0));
            }
        }

        [Fact]
        public void a_master_status_during_messaging_resets_the_link()
        {
            using (radio r = new radio())
            {
                r.join_and_init();
                r.feed(radio.master_status());
                Assert.Equal(new ushort[] { 0x0004 }, r.take_tx().Select(radio.opcode));
                Assert.Equal(xnl_states_t.WAITING_FOR_DEVICE_KEY_REPLY_MSG, xnl_device.device.state);
                Assert.Equal(xcmp_states_t.WAITING_FOR_XCMP_DEVINIT, xnl_device.device.xcmp_state);
                Assert.False(xnl_device.device.is_xnl_authentication_complete);
                Assert.Equal(success_failure_t.FAILURE, xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0));
            }
        }
    }
}
