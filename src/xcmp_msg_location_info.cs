/*
 * Sends a location-info broadcast by placing the header fields and up to four payload bytes into
 * an xcmp_msg_loc_info_broadcast_t. The count of bytes actually filled sets the length passed to
 * xnl_tx_data_msg.
 */
using System;
using System.Collections.Generic;

namespace XnlXcmpDevice
{
    public class xcmp_msg_location_info
    {
        public const ushort XCMP_MSG_OPCODE_REQUEST_LOCATION_INFO = 0x040B;
        public const ushort XCMP_MSG_OPCODE_REPLY_LOCATION_INFO = 0x840B;
        public const ushort XCMP_MSG_OPCODE_BROADCAST_LOCATION_INFO = 0xB40B;


        /// <summary>
        /// Header length in bytes: 2 opcode + unit id + response type + payload type.
        /// </summary>
        public const byte MIN_LOC_INFO_BCAST_SIZE = 5;

        public const byte LOC_INFO_MAX_DATA = 4;

        public success_failure_t xcmp_msg_tx_location_info_broadcast(byte id, byte response_type, byte resp_payload_type,
                                                                byte[] payload, byte payload_size)
        {
            success_failure_t status = success_failure_t.FAILURE;

            try
            {
                xcmp_msg_loc_info_broadcast_t tx_loc_info_bcast = new xcmp_msg_loc_info_broadcast_t();
                // Starts at the header and grows by one for each payload byte copied. A
                // payload_size of 6 is cut to 4 and gives 9, a payload_size of 2 gives 7, and a
                // null payload leaves 5.
                byte size = MIN_LOC_INFO_BCAST_SIZE;
                byte index = 0;

                tx_loc_info_bcast.opcode = XCMP_MSG_OPCODE_BROADCAST_LOCATION_INFO;
                tx_loc_info_bcast.unit_id = id;
                tx_loc_info_bcast.loc_response_type = response_type;
                tx_loc_info_bcast.payload_type = resp_payload_type;

                if (payload != null)
                {
                    // Longer payloads are truncated to LOC_INFO_MAX_DATA bytes rather than
                    // rejected. If payload holds fewer bytes than the count being copied, indexing
                    // throws and the catch leaves the result at FAILURE.
                    if (payload_size > LOC_INFO_MAX_DATA)
                    {
                        index = 0;

                        for (; index < LOC_INFO_MAX_DATA; index++, size++)
                        {
                            tx_loc_info_bcast.payload[index] = payload[index];
                        }
                    }
                    else
                    {
                        index = 0;

                        for (; index < payload_size; index++, size++)
                        {
                            tx_loc_info_bcast.payload[index] = payload[index];
                        }
                    }
                }

                status = xnl_msg_data_msg.xnl_tx_data_msg(0, tx_loc_info_bcast.ToByteArray(), size);
            }
            catch (Exception e)
            {
                xnl_device.writeLog(e.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + e.StackTrace);
            }
            return status;
        }
    }
}
