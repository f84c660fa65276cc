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
    }
}
