using System.Collections.Generic;
using System.Linq;
using Xunit;
using XnlXcmpDevice;

namespace XnlXcmpDevice.Tests
{
    public class xcmp_init_tests
    {
        [Fact]
        public void device_init_stores_the_radio_status_answers_with_its_own_and_ends_idle()
        {
            using (radio r = new radio())
            {
                r.join(false);
                r.feed(radio.data(0, 0x0101, radio.dev_init(xcmp_msg_dev_init_status.XCMP_MSG_DEVICE_INIT_STATUS_TYPE_STATUS)));
                device_status_info_t info = xnl_device.device.device_status_info.Single();
                Assert.Equal(0x0A, info.device_type);
                Assert.Equal(new byte[] { 0x03, 0x01 }, info.device_descriptor);
                Assert.Equal(radio.frame(0x000B, 1, 0, radio.MASTER, radio.ASSIGNED_ADDRESS, 0x1200,
                    0xB4, 0x00, 0, 0, 0, 1, 0, 9, 0, 0, 6, 3, 0, 16, 0, 18, 1), r.take_tx().Single());
                Assert.Equal(xcmp_states_t.WAITING_FOR_XCMP_DEVINIT_DONE, xnl_device.device.xcmp_state);

                r.feed(radio.data(1, 0x0102, radio.dev_init(xcmp_msg_dev_init_status.XCMP_MSG_DEVICE_INIT_STATUS_TYPE_UPDATE)));
                Assert.Equal(2, xnl_device.device.device_status_info.Count);
                Assert.Equal(xcmp_states_t.WAITING_FOR_XCMP_DEVINIT_DONE, xnl_device.device.xcmp_state);

                r.feed(radio.data(2, 0x0103, radio.dev_init(xcmp_msg_dev_init_status.XCMP_MSG_DEVICE_INIT_STATUS_TYPE_COMPLETE)));
                Assert.Equal(xcmp_states_t.XCMP_IDLE, xnl_device.device.xcmp_state);
                Assert.True(xnl_device.device.is_xcmp_authentication_complete);
            }
        }

        [Fact]
        public void a_failed_device_init_restarts_the_link()
        {
            // A B400 of the wrong type while waiting for the status, then one too short while
            // waiting for the end.
            foreach (bool status_first in new[] { false, true })
            {
                using (radio r = new radio())
                {
                    r.join(false);
                    if (status_first)
                    {
                        r.feed(radio.data(0, 0x0101, radio.dev_init(0)));
                        r.feed(radio.data(1, 0x0102, 0xB4, 0x00, 0));
                    }
                    else
                    {
                        r.feed(radio.data(0, 0x0101, radio.dev_init(xcmp_msg_dev_init_status.XCMP_MSG_DEVICE_INIT_STATUS_TYPE_COMPLETE)));
                    }
                    Assert.Equal(xnl_states_t.WAITING_FOR_MASTER_STATUS_BRDCST_MSG, xnl_device.device.state);
                    Assert.Equal(xcmp_states_t.WAITING_FOR_XCMP_DEVINIT, xnl_device.device.xcmp_state);
                    Assert.Equal(0, xnl_device.device.address);
                }
            }
        }
    }
}
