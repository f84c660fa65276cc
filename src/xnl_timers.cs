/*
 * Dispatches an elapsed System.Timers.Timer to the xnl_device handler that belongs to whichever of
 * the four known xnl_config timers it is.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace XnlXcmpDevice
{
    public class xnl_timers
    {
        /// <summary>
        /// Compares the timer with Equals against each configured timer in turn. A timer that
        /// matches none is ignored, and exceptions from a handler are logged, not rethrown.
        /// </summary>
        public static void xnl_handle_timers(Timer timer)
        {
            try
            {
                /* This timer is for if we control the xnl device timeout for
                failed NCM authentication status query. */
               if (timer.Equals(xnl_config.XNL_DEVICE_MASTER_STATUS_QUERY_TIMER))
                {
                    xnl_device.send_xnl_master_query_msg();
                }
                /* to handle our Data Msg Ack timer */
                else if (timer.Equals(xnl_config.XNL_MSG_ACK_TIMER))
                {
                    // Runs when the ack timer expires; the data-message senders schedule that
                    // timer after each tracked send.
                    xnl_device.xnl_timer_data_msg_ack_expiry();
                }
                else if (timer.Equals(xnl_config.XNL_ENUM_COMPLETE_TIMER))
                {
                    xnl_device.xnl_timer_enum_complete_expiry();
                }
                else if (timer.Equals(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER))
                {
                    xnl_device.xnl_parsing_timer_expiry();
                }
            }
            catch (Exception ex)
            {
                xnl_device.writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
