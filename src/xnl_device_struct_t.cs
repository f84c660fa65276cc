using System;
using System.Collections.Generic;
using System.Linq;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Per-device connection state for one XNL link: receive reassembly, transmit queue,
    /// addressing, transaction ids, Ack and retry tracking, protocol states, and data learned
    /// during enumeration.
    /// </summary>
    public class xnl_device_struct_t
    {

        /// <summary>
        /// Holds the XNL HW interface receive bytes. Max received bytes is 5. 
        /// </summary>
        public Queue<byte> hw_rx_buffer;
        /// <summary>
        /// Holds upto 5 messages in bytes, used by software TX buffer pointer
        /// </summary>
        public List<Queue<byte>> hw_tx_buffer;
        /// <summary>
        /// has the complete message received all the fragments received.
        /// </summary>
        public Queue<byte> hw_complete_msg;

        /// <summary>
        /// Error descriptions gathered for this device; nothing in this class fills or reads this
        /// list.
        /// </summary>
        public List<string> hw_error_msgs;

        ///<summary>
        ///holds the parsed bytes from the XNL HW interface receive buffer.
        ///24+4 => xnl hdr + xcmp_hdr.
        /// </summary>
        public ushort hw_payload_counter;

        /// <summary>
        /// Stores received message size, one entry for each frame that the byte counter of a chunk
        /// can count, so a chunk of more than MAX_EXPECTED_NUMBER_OF_MESSAGES frames is only logged.
        /// The first element holds the combined message size
        /// </summary>
        public ushort[] received_message_size = new ushort[byte.MaxValue + 1];

        /// <summary>
        /// Holds upto 5 bytes, used by hardware RX pointer
        /// </summary>
        public Queue<Queue<byte>> received_messages = null;

        /// <summary>
        /// Holds the message size of each fragment in the hw_rx_buffer.
        /// </summary>
        public ushort hw_payload_size;

        /// <summary>
        /// Holds the fragment of the total message in the hw_rx_buffer.
        /// </summary>
        public ushort hw_message_size;

        /// <summary>
        /// Fragment received flag. If this flag is false => wait for more fragments.
        /// If all the received fragments combines to the complete packet, then move it to received_message_buffer.
        /// </summary>
        public bool hw_more_msg_remaining;

        /// <summary>
        /// Receiveed messages count 
        /// </summary>
        public byte received_message_count;

        /// <summary>
        /// holds the hw connection states
        /// </summary>
        public device_state_t hw_state;

        /// <summary>
        /// Holds combined address. (master address << 8) + terminal address
        /// </summary>
        public UInt16 address;

        /// <summary>
        /// Holds the master address
        /// </summary>
        public UInt16 master_address;

        /// <summary>
        /// used by the software TX send bytes 
        /// </summary>
        public byte tx_transaction_id_base;

        /// <summary>
        /// used by the software TX send bytes 
        /// </summary>
        public byte transaction_id_counter;

        /// <summary>
        /// Received message XNL header transaction id
        /// </summary>
        public ushort rx_transaction_id;
        /// <summary>
        /// Received message XNL flag.
        /// </summary>
        public byte rx_flag;
        /// <summary>
        /// transmit message XNL flag.
        /// </summary>
        public byte tx_flag;
        /// <summary>
        /// Received message XNL source address
        /// </summary>
        public ushort src_address;
        /// <summary>
        /// Retry message buffer size
        /// </summary>
        public ushort retry_message_size;
        /// <summary>
        /// Retry buffer pointer
        /// </summary>
        public Queue<byte> retry_buffer_ptr = null;
        /// <summary>
        /// Received message Xnl Ack features supported flag.
        /// </summary>
        public bool is_ack_feature_enabled;
        /// <summary>
        /// XNL authentication status flag.
        /// </summary>
        public bool is_xnl_authentication_complete;
        /// <summary>
        /// XCMP authentication status flag.
        /// </summary>
        public bool is_xcmp_authentication_complete;
        /// <summary>
        /// Is any Data messages pending for Ack from radio. If pending then wait to send next data message
        /// </summary>
        public bool is_ack_pending;

        /// <summary>
        /// Counter for number of retries for Un-Ack messages.
        /// Number of retries is configurable.
        /// </summary>
        public byte retry_counter;

        /// <summary>
        /// In storage state, payload shall be stored in the buffer.In this variable, it saves the total number of bytes stored.
        /// If device is master and if master has pipe, update this with payload length received. 
        /// If data is messages, then data is stored in the buffer else discarded.
        /// When this variable value is equal to payload size, module transitions into stored state from the store state.
        /// </summary>
        public ushort payload_counter;

        /// <summary>
        /// Received message payload size
        /// </summary>
        public ushort payload_size;

        /// <summary>
        /// XNL module state
        /// </summary>
        public xnl_states_t state;
        /// <summary>
        /// XCMP module state
        /// </summary>
        public xcmp_states_t xcmp_state;
        /// <summary>
        /// Sysmap informations
        /// </summary>
        public List<sysmap_t> sysmap_info;
        /// <summary>
        /// Status information
        /// </summary>
        public List<device_status_info_t> device_status_info;
    }

    /// <summary>
    /// One entry of the system map: a logical identifier paired with its XNL address and
    /// authentication level.
    /// </summary>
    public class sysmap_t
    {
        /// <summary>
        /// Logical Identifier
        /// </summary>
        public UInt16 logical_identifier;
        /// <summary>
        /// XNL Address (host_addr, terminal_id). Host addr will be combined by (master_addr << 8). 
        /// </summary>
        public UInt16 xnl_address;
        /// <summary>
        /// authentication level
        /// </summary>
        public byte authentication_level;
    }

    /// <summary>
    /// Status record for one device. dev_descr_size is expected to give the number of meaningful
    /// bytes in device_descriptor, which can hold up to 255 bytes.
    /// </summary>
    public class device_status_info_t
    {
        /// <summary>
        /// Type of the device
        /// </summary>
        public byte device_type;
        /// <summary>
        /// device status
        /// </summary>
        public UInt16 device_status;
        /// <summary>
        /// total descriptor length
        /// </summary>
        public byte dev_descr_size;
        /// <summary>
        /// descriptor
        /// </summary>
        public byte[] device_descriptor;
    }



    /// <summary>
    /// XNL header fields in wire order; ToByteArray serialises them into 12 bytes, with the payload
    /// following the header on the wire.
    /// </summary>
    public class xnl_header_t
    {
        /// <summary>
        /// Bytes 0 and 1 carry the opcode; the field widths 2+1+1+2+2+2+2 add up to the 12-byte
        /// header.
        /// </summary>
        public ushort opcode;
        public byte protocol_id;
        public byte xnl_flags;
        /// <summary>
        /// Bytes 4 and 5 hold the destination address, where the master address sits in the high
        /// byte, as described for the address field above.
        /// </summary>
        public ushort destination_address;
        public ushort source_address;
        public ushort transaction_id;
        /// <summary>
        /// Bytes 10 and 11 hold the payload length, which counts only the bytes after this header.
        /// </summary>
        public ushort payload_length;

        public byte[] ToByteArray()
        {
            // The array size must match the sum of the field widths; adding a field means changing
            // both the size and the offsets that follow it.
            byte[] arr = new byte[12];
            accyUtils.AccyUtils.writeUInt16(arr, 0, this.opcode);
            accyUtils.AccyUtils.writeByte(arr, 2, this.protocol_id);
            accyUtils.AccyUtils.writeByte(arr, 3, this.xnl_flags);
            accyUtils.AccyUtils.writeUInt16(arr, 4, this.destination_address);
            accyUtils.AccyUtils.writeUInt16(arr, 6, this.source_address);
            accyUtils.AccyUtils.writeUInt16(arr, 8, this.transaction_id);
            accyUtils.AccyUtils.writeUInt16(arr, 10, this.payload_length);
            return arr;
        }
    }
}
