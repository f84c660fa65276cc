/*
 * Builds, sends and parses device-initialization status broadcasts. The transmit method fills an
 * xcmp_msg_device_init_status_broadcast_t with the fixed header and up to ten descriptor bytes. It
 * then hands the serialized bytes and a computed length to xnl_msg_data_msg.xnl_tx_data_msg. The
 * two receive methods read fields one at a time from the shared xcmp_config read cursor, so they
 * must consume bytes in wire order, and each appends its parsed record to the shared
 * xnl_device.device.device_status_info list. Every method catches exceptions, writes them to
 * xnl_device.writeLog and reports through its return value instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace XnlXcmpDevice
{
    public class xcmp_msg_dev_init_status
    {

        public const ushort XCMP_MSG_OPCODE_BROADCAST_DEVICE_INITIALIZATION_STATUS = 0xB400;


        public const uint XCMP_MSG_DEVICE_INIT_STATUS_VERSION_NUMBER = 0x00000001;

        public const byte XCMP_MSG_DEVICE_INIT_STATUS_TYPE_STATUS = 0x00;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_TYPE_COMPLETE = 0x01;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_TYPE_UPDATE = 0x02;


        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_TYPE_EXTERNAL_MIC = 0x09;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_TYPE_PC_APPLICATION = 0x0A;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_TYPE_COLLABORATIVE_DEVICE = 0x0D;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_TYPE_EXTERNAL_ACCY = 0X0B;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_TYPE_CONTROL_HEAD = 0X02;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_TYPE_VEHICULAR_ADAPTER = 0X06;




        /// <summary>
        /// Device status words. Fatal and non-fatal each set a single top bit of the 16-bit value,
        /// and zero means no errors.
        /// </summary>
        public const ushort XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_STATUS_NO_ERRORS = 0x0000;
        public const ushort XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_STATUS_FATAL_ERROR = 0x8000;
        public const ushort XCMP_MSG_DEVICE_INIT_STATUS_DEVICE_STATUS_NON_FATAL_ERROR = 0x4000;



        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_ATTRIB_SPEAKER = 0x03;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_VALUE_SPEAKER_NONE = 0x00;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_VALUE_NO_POWER = 0x02;
        public const byte XCMP_DEVICE_SPKR_WIRELESS_PWR = 4;

        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_ATTRIB_MIC = 0x10;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_VALUE_MIC_NONE = 0x00;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_VALUE_NOISE_SUP = 0x03;
        public const byte XCMP_DEVICE_MIC_WIRELESS = 2;

        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_ATTRIB_CONTROL_ID = 0x12;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_VALUE_VOLUME = 0x01;
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_DESCRIPTOR_DEVICE_VALUE_KEYPAD_TYPE = 0x09;
        public const byte XCMP_DEVICE_KEYPAD_VALUE = 0x00;

        public const byte XCMP_MSG_DEF_DEVICE_INIT_STATUS_DESCRIPTOR_NUM_OF_PROGRAMMABLE_BUTTON = 0x16;
        public const byte XCMP_DEVICE_NUM_OF_PROGRAMMABLE_BUTTON_SIX = 6;

        public const byte XCMP_DEVINIT_MSG_MIN_SIZE_CHK = 5;
        /// <summary>
        /// Fixed header length sent before any descriptor bytes: 2 opcode + 4 version + 1 init type
        /// + 1 device type + 2 device status + 1 descriptor size = 11.
        /// </summary>
        public const byte XCMP_MSG_DEVICE_INIT_STATUS_TX_MIN_MSG_SIZE = 11;
        /// <summary>
        /// Upper bound on the descriptor bytes that the transmit method accepts.
        /// </summary>
        public const byte DEVINIT_MSG_DEV_DESCRIPTOR_MAX_DATA = 10;



        /// <summary>
        /// Returns FAILURE when the descriptor arguments are rejected or an exception is caught;
        /// otherwise it returns whatever xnl_tx_data_msg reports.
        /// </summary>
        public static success_failure_t xcmp_msg_tx_devinitsts_status(uint version,byte init_status, byte dev_type, ushort dev_status, byte desc_size, byte[] attrib_values)
        {
            success_failure_t status = success_failure_t.FAILURE;
            try
            {
                xcmp_msg_device_init_status_broadcast_t tx_devinit_status = new xcmp_msg_device_init_status_broadcast_t();
                // The length starts at the fixed header and grows by one for each descriptor byte
                // copied, so desc_size 3 gives 11 + 3 = 14 bytes to send.
                byte size = XCMP_MSG_DEVICE_INIT_STATUS_TX_MIN_MSG_SIZE;

                tx_devinit_status.opcode = XCMP_MSG_OPCODE_BROADCAST_DEVICE_INITIALIZATION_STATUS;
                tx_devinit_status.version = version;
                tx_devinit_status.init_type = init_status;
                tx_devinit_status.device_type = dev_type;
                tx_devinit_status.device_status = dev_status;
                tx_devinit_status.device_descriptor_size = desc_size;
                // A null attrib_values is accepted only when desc_size is zero, because then the
                // copy loop never indexes it.
                if (desc_size != 0 && attrib_values == null)
                {
                    return success_failure_t.FAILURE;
                }
                else
                {
                    // Sizes 0 through 10 pass, and 11 or more fail before any copy. If
                    // attrib_values holds fewer than desc_size bytes, the copy throws and the
                    // catch returns FAILURE.
                    if (desc_size >  DEVINIT_MSG_DEV_DESCRIPTOR_MAX_DATA)
                    {
                        return success_failure_t.FAILURE;

                    }
                    else
                    {
                        for (int i = 0; i < desc_size; i++, size++)
                            tx_devinit_status.dev_descriptor_data[i] = attrib_values[i];
                    }
               }

                // The size argument tells the sender how many of the serialized bytes count, so
                // descriptor slots beyond desc_size are left out of the length.
                status = xnl_msg_data_msg.xnl_tx_data_msg(0, (byte[])tx_devinit_status.ToByteArray(), size);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
            return status;
        }

        /// <summary>
        /// Parses a broadcast and records it only when its init type is STATUS. It returns SUCCESS
        /// in that case, and FAILURE for any other type or a read error.
        /// </summary>
        public static success_failure_t xcmp_msg_rx_wait_device_init(ushort xcmp_payload)
        {
            
            success_failure_t status = success_failure_t.FAILURE;
            try
            {
                byte device_init_status = 0;

                // Skips the four bytes ahead of the init-type byte. In the transmit layout, that
                // position holds the 4-byte version that follows the opcode.
                xcmp_config.xcmp_discard_buffer_bytes(4);
                device_init_status = xcmp_config.xcmp_get_1byte();
                if (device_init_status == xcmp_msg_dev_init_status.XCMP_MSG_DEVICE_INIT_STATUS_TYPE_STATUS)
                {
                    device_status_info_t dev_status = new device_status_info_t();

                    dev_status.device_type = xcmp_config.xcmp_get_1byte();
                    dev_status.device_status = xcmp_config.xcmp_get_2bytes();
                    dev_status.dev_descr_size = xcmp_config.xcmp_get_1byte();
                    // The array is sized from the received count, so a count of zero yields an
                    // empty descriptor and the loop reads nothing more.
                    dev_status.device_descriptor = new byte[dev_status.dev_descr_size];
                    for (int i = 0; i < dev_status.dev_descr_size; i++)
                    {
                        dev_status.device_descriptor[i] = xcmp_config.xcmp_get_1byte();
                    }
                    // Every accepted broadcast is appended, so repeated broadcasts from the same
                    // device produce separate entries.
                    xnl_device.device.device_status_info.Add(dev_status);
                    status = success_failure_t.SUCCESS;
                }
                else
                {
                    status = success_failure_t.FAILURE;
                }
            }
        catch (Exception e)
        {
            xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
        }
                return status;
    
   }

        /// <summary>
        /// Parses the same way as xcmp_msg_rx_wait_device_init, but records the entry only for the
        /// UPDATE type. It returns the init-type byte itself so the caller can branch on STATUS,
        /// COMPLETE or UPDATE.
        /// </summary>
        public static byte xcmp_msg_rx_device_init_done(ushort xcmp_payload)
        {
           
                byte device_init_status = 0;
            try
            {
                xcmp_config.xcmp_discard_buffer_bytes(4);
                device_init_status = xcmp_config.xcmp_get_1byte();
                if (device_init_status == xcmp_msg_dev_init_status.XCMP_MSG_DEVICE_INIT_STATUS_TYPE_UPDATE)
                {
                    device_status_info_t dev_status = new device_status_info_t();

                    dev_status.device_type = xcmp_config.xcmp_get_1byte();
                    dev_status.device_status = xcmp_config.xcmp_get_2bytes();
                    dev_status.dev_descr_size = xcmp_config.xcmp_get_1byte();
                    dev_status.device_descriptor = new byte[dev_status.dev_descr_size];
                    for (int i = 0; i < dev_status.dev_descr_size; i++)
                    {
                        dev_status.device_descriptor[i] = xcmp_config.xcmp_get_1byte();
                    }
                    xnl_device.device.device_status_info.Add(dev_status);
                }

            
     }
   
    catch (Exception e)
    {
        xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
    }

               // If a read throws before the type byte is obtained, the initial 0 is returned.
               return device_init_status;
    
   }
}

}
