using System.Collections.Generic;
using System.Linq;
using Xunit;
using XnlXcmpDevice;

namespace XnlXcmpDevice.Tests
{
    public class xnl_join_tests
    {
        [Fact]
        public void join_sends_key_request_and_encrypted_seed_then_takes_the_assigned_address()
        {
            using (radio r = new radio())
            {
                r.feed(radio.master_status());
                List<byte[]> tx = r.take_tx();
                Assert.Single(tx);
                Assert.Equal(radio.frame(0x0004, 0, 0, radio.MASTER, 0, 0), tx[0]);

                r.feed(radio.key_reply());
                tx = r.take_tx();
                Assert.Single(tx);
                byte[] expected_payload = new byte[] { 0, 0, 9, 0 }.Concat(radio.ENCRYPTED_SEED).ToArray();
                Assert.Equal(radio.frame(0x0006, 0, 8, radio.MASTER, radio.TEMP_ADDRESS, 0, expected_payload), tx[0]);

                r.feed(radio.conn_reply(0, xnl_device.XNL_CONN_SUCCESS));
                Assert.Equal(radio.ASSIGNED_ADDRESS, xnl_device.device.address);
                Assert.True(xnl_device.device.is_ack_feature_enabled);
                Assert.Equal(xnl_states_t.XCMP_OVER_XNL_MESSAGING, xnl_device.device.state);
            }
        }

        static int count_tx(ushort opcode)
        {
            lock (xnl_device.device.hw_tx_buffer)
            {
                return xnl_device.device.hw_tx_buffer.Count(q => radio.opcode(q.ToArray()) == opcode);
            }
        }

        [Fact]
        public void master_query_repeats_until_the_master_status_broadcast()
        {
            using (radio r = new radio(true))
            {
                Assert.True(radio.wait_for(() => count_tx(0x0003) >= 2));
                Assert.Equal(radio.frame(0x0003, 0, 0, 0, 0, 0), r.take_tx()[0]);
                Assert.True(radio.wait_for(() => count_tx(0x0003) == 1));
                r.feed(radio.master_status());
                Assert.Equal(new ushort[] { 0x0003, 0x0004 }, r.take_tx().Select(radio.opcode));
                System.Threading.Thread.Sleep(1500);
                Assert.Empty(r.take_tx());
            }
            using (radio r = new radio(false))
            {
                System.Threading.Thread.Sleep(1500);
                Assert.Empty(r.take_tx());
            }
        }

        [Fact]
        public void a_refused_connection_asks_for_a_key_again_and_a_directed_master_status_is_ignored()
        {
            using (radio r = new radio())
            {
                r.feed(radio.master_status());
                r.feed(radio.key_reply());
                r.take_tx();
                r.feed(radio.conn_reply(0, xnl_device.XNL_CONN_FAILURE));
                Assert.Equal(new ushort[] { 0x0004 }, r.take_tx().Select(radio.opcode));
                Assert.Equal(xnl_states_t.WAITING_FOR_DEVICE_KEY_REPLY_MSG, xnl_device.device.state);
                Assert.False(xnl_device.device.is_xnl_authentication_complete);
            }
            using (radio r = new radio())
            {
                byte[] directed = radio.master_status();
                directed[2] = 1;
                r.feed(directed);
                Assert.Empty(r.take_tx());
                Assert.Equal(xnl_states_t.WAITING_FOR_MASTER_STATUS_BRDCST_MSG, xnl_device.device.state);
            }
        }

        [Fact]
        public void a_stalled_join_restarts_after_seven_seconds()
        {
            using (radio r = new radio())
            {
                r.feed(radio.master_status());
                r.take_tx();
                Assert.Equal(xnl_states_t.WAITING_FOR_DEVICE_KEY_REPLY_MSG, xnl_device.device.state);
                Assert.True(radio.wait_for(() => xnl_device.device.state == xnl_states_t.WAITING_FOR_MASTER_STATUS_BRDCST_MSG, 20000));
                r.feed(radio.master_status());
                Assert.Equal(new ushort[] { 0x0004 }, r.take_tx().Select(radio.opcode));
            }
        }
    }
}
