using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Diagnostics;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Static holder for the link layer's buffer sizes, timer periods, shared timers and byte-level
    /// buffer helpers; every member works on the global queues in xnl_device, so there is only one
    /// link per process.
    /// </summary>
    public class xnl_config
    {
        /* XNL Rx buffer size */
        public const byte XNL_RX_BUFFER_SIZE = 255;

        /* XNL Tx buffer size */
        public const byte XNL_TX_BUFFER_SIZE = 255;

        /* XNL retry buffer size */
        public const byte XNL_RETRY_BUFFER_SIZE = 50;

        /* Default preferred address */
        public const UInt16 XNL_DEVICE_CONN_REQUEST_PREFERRED_XNL_ADDRESS = 0x0000;

        /* Accessory device type */
        public const byte XNL_DEVICE_CONN_REQUEST_DEVICE_TYPE_ACCY = 0x09;

        /* Default timer values */
        /* Time between device status query messages */
        public const UInt16 XNL_DEVICE_MASTER_STATUS_QUERY_TIMER_VALUE = 500;

        /* Time between an XNL Data message being transmitted and an Ack/Nack being received */
        public const UInt16 XNL_MSG_ACK_TIMER_VALUE = 500;

        /* Time for XCMP/XNL enumeration to complete */
        public const UInt16 XNL_ENUM_COMPLETE_TIMER_VALUE = 7000;

        /* Time for the module to complete parsing the received message */
        public const UInt16 XNL_MSG_PARSE_COMPLETE_TIMER_VALUE = 250;

        /* XNL Timers */
        public static System.Timers.Timer XNL_DEVICE_MASTER_STATUS_QUERY_TIMER = new System.Timers.Timer();
        /// <summary>
        /// Each timer is a single shared instance, so scheduling one while it is running resets its
        /// interval and restarts it rather than adding a second timeout.
        /// </summary>
        public static System.Timers.Timer XNL_MSG_ACK_TIMER = new System.Timers.Timer();
        public static System.Timers.Timer XNL_ENUM_COMPLETE_TIMER = new System.Timers.Timer();
        public static System.Timers.Timer XNL_MSG_PARSE_COMPLETE_TIMER = new System.Timers.Timer();

        // Timers that already have the elapsed handler attached.
        private static readonly HashSet<System.Timers.Timer> subscribed_timers = new HashSet<System.Timers.Timer>();

        // Starts the specified timer with the given delay.
        public static void xnl_schedule_timer(System.Timers.Timer timer, int delay)
        {
            // Interval is in milliseconds, so passing XNL_MSG_ACK_TIMER_VALUE gives a 500 ms wait
            // for the Ack or Nack.
            timer.Interval = delay;
            lock (subscribed_timers)
            {
                // The handler is attached only the first time a timer is seen, so rescheduling the
                // same timer never fires the callback twice per expiry.
                if (subscribed_timers.Add(timer))
                {
                    // The lambda captures the timer itself so the shared handler can tell which of
                    // the four timers expired.
                    timer.Elapsed += (sender, args) => xnlTimer_Elapsed(timer);
                }
            }
            timer.Start();
        }

        // Cancels ongoing xnl timer event.
        public static void xnl_cancel_timer(System.Timers.Timer timer)
        {
            timer.Stop();
        }

        // timer elapsed event handler
        private static void xnlTimer_Elapsed(System.Timers.Timer timer)
        {
            // The timer is stopped before dispatch, so each schedule acts as a one-shot; a handler
            // that wants another period has to schedule the timer again.
            timer.Stop();

            // look for which timer elapsed event and take action accordingly.
            xnl_timers.xnl_handle_timers(timer);
        }

        /// xnl tx buffer API
        /// 
        public static void xnl_tx_buffer(byte[] xnl_msg_ptr, byte xnl_msg_size, byte[] payload_ptr, UInt16 payload_size)
        {
            // Bytes are appended in order, first the header and then the payload; the sizes must
            // not go past the array lengths, because an out-of-range index is caught and logged,
            // leaving a partly queued message behind.
            try
            {
                // One lock is held for the header and its payload, so no other writer's bytes can
                // come between them.
                lock (xnl_device.xnl_transmit_array_glb)
                {
                    for (int i = 0; i < xnl_msg_size; i++)
                    {
                        xnl_device.xnl_transmit_array_glb.Enqueue(xnl_msg_ptr[i]);
                    }

                    for (int i = 0; i < payload_size; i++)
                    {
                        xnl_device.xnl_transmit_array_glb.Enqueue(payload_ptr[i]);
                    }
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Queues a snapshot of the message for the hardware side and then empties the caller's
        /// queue, so the same buffer can be refilled straight away; data_tx_length is not used.
        /// </summary>
        public static success_failure_t xnl_send_msg(xnl_device_struct_t hw_device, System.Collections.Generic.Queue<byte> data_tx_ptr, ushort data_tx_length)
        {
            try
            {
                // The source stays locked from the copy to the clear, as xnl_tx_buffer locks it,
                // so a message queued meanwhile is neither sent twice nor cleared unsent.
                lock (data_tx_ptr)
                {
                    lock (hw_device.hw_tx_buffer)
                    {
                        // A copy is stored so that clearing or refilling the source afterwards does
                        // not change what is sent.
                        hw_device.hw_tx_buffer.Add(new Queue<byte>(data_tx_ptr));
                    }

                    // The retry buffer is left intact so that an unacknowledged message can be sent
                    // again from it.
                    if (data_tx_ptr != hw_device.retry_buffer_ptr)
                    {
                        data_tx_ptr.Clear();
                    }
                }

                return success_failure_t.SUCCESS;
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                return success_failure_t.FAILURE;
            }
        }

        /// XCMP receive API
        /// 

        // Read a byte from the rx buffer. This API shall be called by the Accesory Device to 
        // read the received byte from the rx buffer.
        public static byte xnl_rx_read_1byte()
        {
            try
            {
                lock (xnl_device.xnl_receive_array_glb)
                {
                    // Dequeue on an empty queue throws; the catch turns this into a return of 0,
                    // so callers cannot tell a real zero byte from an underrun.
                    return xnl_device.xnl_receive_array_glb.Dequeue();
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                return 0;
            }
        }

        // Get 2 bytes from receive buffer
        public static UInt16 xnl_rx_get_2bytes()
        {
            // The first byte read is the high byte, so the bytes 0x12 then 0x34 give 0x1234.
            byte my_byte = 0x00;
            UInt16 received_value = 0x0000;
            try
            {
                my_byte = xnl_rx_read_1byte();
                received_value = my_byte;
                received_value <<= 8;

                my_byte = xnl_rx_read_1byte();
                received_value |= my_byte;
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
            return received_value;

        }

        // Discard specified number of bytes from the Rx buffer
        public static void xnl_buffer_discard_bytes(UInt16 count)
        {
            try
            {
                // The count is clamped to what is buffered, so asking for more than is held
                // empties the queue without throwing.
                if (count > xnl_device.xnl_receive_array_glb.Count)
                {
                    count = (ushort)xnl_device.xnl_receive_array_glb.Count;
                }

                // No lock is taken here, unlike the single-byte read, so the caller must keep
                // receive-side access on one thread.
                for (int i = 0; i < count; i++)
                {
                    xnl_device.xnl_receive_array_glb.Dequeue();
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        // Drop all bytes from the buffer. This API shall be called un unexpected events
        public static void xnl_drop_parser_bytes()
        {
            try
            {
                xnl_device.xnl_receive_array_glb.Clear();
            }

            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        // Get 2 bytes from the buffer and verify it matches the expected value
        private byte xnl_rx_check2bytes(UInt16 value)
        {
            UInt16 data = 0x0000;

            try
            {
                // This consumes two bytes even when they do not match, so the parser position
                // moves on either way.
                data = xnl_rx_get_2bytes();
                if (data == value)
                    return 1;
                else
                    return 0;
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
                return 0;
            }
        }

        // The XCMP message type is the first payload byte, the high byte of the XCMP opcode, still
        // at the front of the receive buffer while the data message is decoded.
        public static byte xnl_get_xcmp_msg_type()
        {
            byte value = 0;
            try
            {
                lock (xnl_device.xnl_receive_array_glb)
                {
                    value = xnl_device.xnl_receive_array_glb.Peek();
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
            return value;
        }

        /// XNL tx buffer APIs
        /// 
        // Initialize transmit buffer
        public static void xnl_buffer_init()
        {
            try
            {
                // Drops all received, pending transmit and retry bytes; it is meant for startup or
                // reset, because any message waiting for an Ack loses its retry copy.
                xnl_device.xnl_receive_array_glb.Clear();
                xnl_device.xnl_transmit_array_glb.Clear();
                xnl_device.xnl_retry_array_glb.Clear();
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        // Clear all the entries of the retry buffer.
        public static void xnl_tx_clr_msg_retry_buffer()
        {
            try
            {
                xnl_device.xnl_retry_array_glb.Clear();
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        // call this API to copy the tx message to retry buffer.
        public static void xnl_tx_copy_to_retry_buffer(byte[] xnl_msg_retry_ptr, ushort length)
        {
            try
            {
                // The retry buffer holds only the latest message, so a new copy always replaces
                // the previous one.
                xnl_tx_clr_msg_retry_buffer();
                for (int i = 0; i < length; i++)
                {
                    xnl_device.xnl_retry_array_glb.Enqueue(xnl_msg_retry_ptr[i]);
                }
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        // call this API to send the data from retry buffer
        public static void xnl_tx_send_retry_msg()
        {
            try
            {
                // Because the retry buffer is passed, xnl_send_msg keeps its contents and later
                // retries can send the same bytes again.
                xnl_send_msg(xnl_device.device, xnl_device.xnl_retry_array_glb, (ushort)xnl_device.xnl_retry_array_glb.Count);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
        }

        // Call when XCMP connection is initialized
        public static void xnl_xcmp_init_complete()
        {

        }

        // Call when XNL connection is initialized
        public static void xnl_init_complete()
        {

        }

        // Called when XNL received reset message from radio
        private void received_xnl_reset()
        {

        }

        // Called when the un-ack data message retries expires
        public static void xnl_data_msg_retries_expired()
        {

        }
        private void xnl_write_system_log(byte log)
        {

        }
    }
}
