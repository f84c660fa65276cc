using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using XnlXcmpDevice;

namespace XnlXcmpDevice.Tests
{
    public class sender_tests
    {
        [Fact]
        public void requests_broadcasts_and_replies_go_out_in_data_frames()
        {
            using (radio r = new radio())
            {
                r.join_and_init();
                // The request that the unsupported and invalid replies answer.
                r.feed(radio.data(5, 0x0777, 0x01, 0x23, 0x00));

                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0xC0));
                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_radio_status.xcmp_msg_radio_status_request(7));
                Assert.Equal(success_failure_t.SUCCESS, new xcmp_msg_vol_cntrl().xcmp_msg_tx_volume_control_request(xcmp_msg_volume_ctrl_function_t.SPECIFIED_VALUE, 0x40));
                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_dev_init_status.xcmp_msg_tx_devinitsts_status(1, 1, 9, 0, 0, null));
                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_unsupported_req.xcmp_msg_send_unsupported_xcmp_msg_reply(0x0123));
                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_unsupported_req.xcmp_msg_send_invalid_xcmp_msg_reply(0x0123));

                List<byte[]> tx = r.take_tx();
                Assert.Equal(radio.frame(0x000B, 1, 1, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x1201, 0x00, 0x0F, 0xC0), tx[0]);
                Assert.Equal(radio.frame(0x000B, 1, 2, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x1202, 0x00, 0x0E, 7), tx[1]);
                Assert.Equal(radio.frame(0x000B, 1, 3, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x1203, 0x04, 0x06, 0xFF, 0xFF, 5, 0x40), tx[2]);
                Assert.Equal(radio.frame(0x000B, 1, 4, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x1204, 0xB4, 0x00, 0, 0, 0, 1, 1, 9, 0, 0, 0), tx[3]);
                // Replies echo the request's flag and transaction id.
                Assert.Equal(radio.frame(0x000B, 1, 5, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x0777, 0x81, 0x23, 3), tx[4]);
                Assert.Equal(radio.frame(0x000B, 1, 5, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x0777, 0x81, 0x23, 4), tx[5]);
            }
        }

        [Fact]
        public void the_flag_cycles_through_zero_to_seven_and_the_counter_goes_on()
        {
            using (radio r = new radio())
            {
                r.join(false);
                for (int i = 0; i < 9; i++)
                {
                    xcmp_msg_radio_status.xcmp_msg_radio_status_request(0);
                }
                List<byte[]> tx = r.take_tx();
                Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 0 }, tx.Select(f => f[3]));
                Assert.Equal(Enumerable.Range(0x1200, 9).Select(i => (ushort)i), tx.Select(f => (ushort)((f[8] << 8) | f[9])));
            }
        }

        [Fact]
        public void a_send_is_refused_before_the_join_and_while_an_ack_is_pending()
        {
            using (radio r = new radio())
            {
                Assert.Equal(success_failure_t.FAILURE, xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0));
                Assert.Empty(r.take_tx());

                r.join(true);
                Assert.Equal(success_failure_t.SUCCESS, xcmp_msg_ver_info.xcmp_msg_tx_version_info_request(0));
                Assert.Equal(success_failure_t.FAILURE, xcmp_msg_radio_status.xcmp_msg_radio_status_request(0));
                Assert.Single(r.take_tx());
            }
        }

        [Fact]
        public void messages_sent_from_two_threads_at_once_stay_whole()
        {
            using (radio r = new radio())
            {
                r.join(false);
                // The application sends requests while the parser's thread sends acks.
                Thread app = new Thread(() => { for (int i = 0; i < 20000; i++) xcmp_msg_radio_status.xcmp_msg_radio_status_request(7); });
                app.Start();
                for (int i = 0; i < 20000; i++) xnl_msg_data_msg_ack.xnl_tx_data_msg_ack();
                app.Join();

                byte[] stream = r.take_tx().SelectMany(f => f).ToArray();
                int requests = 0, acks = 0;
                for (int at = 0; at < stream.Length; at += 12 + stream[at + 11])
                {
                    byte[] f = stream.Skip(at).Take(12 + stream[at + 11]).ToArray();
                    if (radio.opcode(f) == 0x000B && radio.payload(f).SequenceEqual(new byte[] { 0x00, 0x0E, 7 })) requests++;
                    else if (radio.opcode(f) == 0x000C && f.Length == 12) acks++;
                    else Assert.Fail("mixed frame at byte " + at);
                }
                Assert.Equal(20000, requests);
                Assert.Equal(20000, acks);
            }
        }
    }
}
