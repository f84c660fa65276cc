using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace XnlXcmpDevice
{

    
    /// <summary>
    /// Link-layer endpoint on the device side. Every piece of link state lives in the static device
    /// field, so all instances and the static timer callbacks share one link.
    /// </summary>
    public class xnl_device
    {
        //Radio Settings Variables
        public static uint[] unencrypted_auth_value_array_glb = new uint[2];
        /// <summary>
        /// The header is the 2-byte opcode, the 8 body bytes (XNL_BODY_BYTE_TOTAL) and the 2-byte
        /// payload size: 2 + 8 + 2 = 12. xnl_decode_message uses this to count the bytes it has
        /// already consumed.
        /// </summary>
        public const byte XNL_HEADER_SIZE = 12;
        public const ushort MESSAGE_COUNTER_LIMIT = 7;
        public const byte XNL_AUTH_LVL_INT = 0;
        public const byte XNL_PROTOCOL_VERSION_NUMBER = 1;
        public const ushort XNL_ADDRESS_NOT_ASSIGNED = 0x0000;
        /// <summary>
        /// No data-message flag equal to 0xFF is expected, so after a master status broadcast the
        /// next data message never counts as a duplicate.
        /// </summary>
        public const byte XNL_RX_FLAG_RESET = 0xFF;
        public const byte XNL_FLAGS_UNUSED = 0x00;
        /// <summary>
        /// A connection reply carrying exactly this flag value turns acknowledgements off. Any
        /// other value turns them on.
        /// </summary>
        public const byte XNL_FLAGS_ACK_NOT_REQUIRED = 0x08;
        public const ushort XNL_TRANS_ID_NOT_REQUIRED = 0x0000;
        public const ushort XNL_NO_PAYLOAD = 0x0000;
        public const byte XNL_PROTO_XNL_CTRL = 0;
        public const byte XNL_PROTO_XCMP = 1;
        public const byte XCMP_MSG_TYPE_MASK = 0xF0;
        public const byte XNL_CONN_SUCCESS = 0x01;
        public const byte XNL_CONN_FAILURE = 0x00;
        public const ushort XNL_BROADCAST_ADDRESS = 0x0000;
        public const byte XNL_MAX_FLAG_COUNT = 7;

        //Opcodes'
        public const ushort XNL_MASTER_STATUS_BRDCAST_OPCODE_0002 = 0x0002;
        public const ushort XNL_DEVICE_MASTER_QUERY_OPCODE_0003 = 0x0003;
        public const ushort XNL_DEVICE_AUTH_KEY_REQUEST_OPCODE_0004 = 0x0004;
        public const ushort XNL_DEVICE_AUTH_KEY_REPLY_OPCODE_0005 = 0x0005;
        public const ushort XNL_DEVICE_CONN_REQUEST_OPCODE_0006 = 0x0006;
        public const ushort XNL_DEVICE_CONN_REPLY_OPCODE_0007 = 0x0007;
        public const ushort XNL_DEVICE_SYSMAP_BRDCAST_OPCODE_0009 = 0x0009;
        public const ushort XNL_DATA_MSG_OPCODE_000B = 0x000B;
        public const ushort XNL_DATA_MSG_ACK_OPCODE_000C = 0x000C;
        /// <summary>
        /// The parser only logs when more messages than this arrive in one chunk. It does not cap
        /// how many are stored.
        /// </summary>
        public const byte MAX_EXPECTED_NUMBER_OF_MESSAGES = 5;
        public const byte XNL_DATA_MSG_BRDCST = 0x00;
        public const byte XNL_DATA_MSG_REQUEST = 0x01;
        public const byte XNL_DATA_MSG_REPLY = 0x02;
        public const byte XNL_UNSUPPORTED_REQ = 0x03;

        //Payload sizes
        public const ushort XNL_DEVICE_AUTH_KEY_REPLY_PAYLOAD = 10;
        /// <summary>
        /// Only 4 of these 14 bytes are read. The remaining 10 are dropped by the trailing discard
        /// in xnl_decode_message.
        /// </summary>
        public const ushort XNL_DEVICE_CONN_REPLY_PAYLOAD = 14;
        public const ushort XNL_DEVICE_CONN_REQUEST_PAYLOAD = 12;
        public const byte XNL_BODY_BYTE_TOTAL = 8;

        //Variables

        public static Queue<byte> xnl_receive_array_glb = new Queue<byte>();
        public static Queue<byte> xnl_transmit_array_glb = new Queue<byte>();
        public static Queue<byte> xnl_retry_array_glb = new Queue<byte>();
        public static bool sendMasterQueryBroadcast = false;
        public static UInt16 temp_xnl_dev_address = 0;
        /// <summary>
        /// Created in xnl_init_component. Every other member expects it to exist already.
        /// </summary>
        public static xnl_device_struct_t device;


        //xnl_device class constructor
        public xnl_device(bool sendMQB)
        {            
            // Stored statically, so the value also applies to later re-initialisations triggered
            // by timers or failures.
            sendMasterQueryBroadcast = sendMQB;
        }

        //XNL init function which can be called at the xcmp dev init
        public void xnl_init_component()
        {
            try
            {
                //allocate memrory dynamically for device
                device = new xnl_device_struct_t();

                //Set the array to zeros
                unencrypted_auth_value_array_glb[0] = 0;
                unencrypted_auth_value_array_glb[1] = 0;

                // The transfer buffers are reset before xnl_init so that no stale bytes get parsed
                // against the fresh state.
                xnl_config.xnl_buffer_init();
                xnl_init();
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //XNL protocol init
        private static void xnl_init()
        {
            // Full initialisation. Unlike xnl_reset, it also resets the byte parser, the receive
            // flag and all buffers, and replaces the sysmap list. It is static so the enumeration
            // timer can call it.
            try
            {
                // Puts the byte framer back at the start of a frame. Any partly received frame is
                // abandoned.
                device.hw_state = device_state_t.WAITING_FOR_XNL_OPCODE_HI;
                device.state = xnl_states_t.WAITING_FOR_MASTER_STATUS_BRDCST_MSG;
                device.xcmp_state = xcmp_states_t.WAITING_FOR_XCMP_DEVINIT;

                device.address = 0;
                device.tx_transaction_id_base = 0x0000;
                device.transaction_id_counter = 0;
                device.rx_transaction_id = 0;
                device.rx_flag = 0;
                device.tx_flag = 0;
                device.src_address = 0;
                device.retry_message_size = 0;
                device.retry_counter = 0;
                device.is_ack_feature_enabled = false;
                device.is_xnl_authentication_complete = false;
                device.is_xcmp_authentication_complete = false;
                device.is_ack_pending = false;
                device.payload_counter = 0;
                device.payload_size = 0;
                device.hw_message_size = 0;
                device.hw_payload_counter = 0;
                device.hw_payload_size = 0;
                device.hw_more_msg_remaining = false;
                
                // New queue objects are created rather than cleared. Locks taken on the previous
                // instances no longer guard these queues.
                device.hw_rx_buffer = new Queue<byte>();
                device.hw_tx_buffer = new List<Queue<byte>>();
                device.hw_complete_msg = new Queue<byte>();
                device.hw_error_msgs = new List<string>();
                device.received_messages = new Queue<Queue<byte>>();
                
                // Points at the shared static retry queue, so retried messages survive
                // re-initialisation.
                device.retry_buffer_ptr = xnl_retry_array_glb;

                // Allocate memory
                device.sysmap_info = new List<sysmap_t>();
                device.device_status_info = new List<device_status_info_t>();
                
                unencrypted_auth_value_array_glb[0] = 0;
                unencrypted_auth_value_array_glb[1] = 0;
                temp_xnl_dev_address = 0;


                // Only a device built with sendMQB actively queries for a master. Otherwise it
                // waits for the master's own 0002 broadcast.
                if(sendMasterQueryBroadcast)
                {
                    // schedule timer to send MQB(xnl_broadcast_status_query_opcode_0003)
                    xnl_config.xnl_schedule_timer(xnl_config.XNL_DEVICE_MASTER_STATUS_QUERY_TIMER, 500);
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //XNL protocol reset
        private void xnl_reset()
        {
            // Soft reset used when a master status broadcast arrives during data messaging. It
            // leaves the byte parser, rx_flag, buffers and sysmap untouched, so the frame in
            // progress and later frames still parse.
            try
            {
                device.state = xnl_states_t.WAITING_FOR_MASTER_STATUS_BRDCST_MSG;
                device.xcmp_state = xcmp_states_t.WAITING_FOR_XCMP_DEVINIT;
                device.address = 0;
                device.tx_transaction_id_base = 0x0000;
                device.transaction_id_counter = 0;
                device.rx_transaction_id = 0;
                device.tx_flag = 0;
                device.retry_message_size = 0;
                device.retry_counter = 0;
                device.is_ack_feature_enabled = false;
                device.is_ack_pending = false;
                device.is_xnl_authentication_complete = false;
                device.is_xcmp_authentication_complete = false;
                unencrypted_auth_value_array_glb[0] = 0;
                unencrypted_auth_value_array_glb[1] = 0;
                temp_xnl_dev_address = 0;
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This function will check the opcodes received is valid or not, if valid returns SUCCESS else FAILURE
        private success_failure_t xnl_is_valid_opcode(ushort opcode)
        {
            try
            {
                // Only opcodes the device expects to receive pass here. Device-originated opcodes
                // 0003, 0004 and 0006 are rejected, which sends the framer back to hunting for a
                // frame start.
                switch (opcode)
                {
                    case XNL_MASTER_STATUS_BRDCAST_OPCODE_0002:
                    case XNL_DEVICE_AUTH_KEY_REPLY_OPCODE_0005:
                    case XNL_DEVICE_CONN_REPLY_OPCODE_0007:
                    case XNL_DEVICE_SYSMAP_BRDCAST_OPCODE_0009:
                    case XNL_DATA_MSG_OPCODE_000B:
                    case XNL_DATA_MSG_ACK_OPCODE_000C:
                        return success_failure_t.SUCCESS;
                    default:
                        return success_failure_t.FAILURE;
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
                return success_failure_t.FAILURE;
            }
        }

        //This function will take in the buffer and the data length received, and will add it to the buffer,
        //After putting it into the buffer(By double enqueuing a whole message), it calls the XNL state machine,
        //to decode the message
        public void xnl_xcmp_data_parser(byte[] data_ptr, ushort data_length)
        {
            // The loop counters are ushort to match data_length. A data_length above ushort range
            // cannot be passed.
            ushort message_counter;

            try
            {
                //Enqueue the data received into the rx buffer
                for (message_counter = 0; message_counter < data_length; message_counter++)
                {
                    // The receive queue is locked per byte because timer callbacks touch the
                    // parser state from other threads.
                    lock(device.hw_rx_buffer){
                            device.hw_rx_buffer.Enqueue(data_ptr[message_counter]);}
                }

                //Meaning we have a complete message
                if (xnl_received_complete_message(data_length) == success_failure_t.SUCCESS)
                {
                    // The received sizes are handed to the state machine in arrival order. Each
                    // call consumes exactly that many bytes from the receive queue, so the order
                    // must not change.
                    for (message_counter = 0; message_counter < device.received_message_count; message_counter++)
                    {
                        //Call the state machine for verification
                        xnl_state_machine(device.received_message_size[message_counter]);

                    }
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This functions will take in the data received from the received buffer until it gets the complete message
        //After which the complete message is stored in the receive buffer queue,
        //Observe that we are also double enqueing the data, which would be used for verification purpose.
        private success_failure_t xnl_received_complete_message(ushort p_size)
        {
            // Feeds p_size bytes, exactly the chunk just enqueued, through the frame-recognition
            // state machine. It returns SUCCESS if at least one whole frame finished in this
            // chunk. Frames may span several calls because hw_state and the counters are kept in
            // device.
            ushort message_counter;
            byte received_message_counter = 0;
            success_failure_t returnValue = success_failure_t.FAILURE;
            byte data_received;

            try
            {
                for (message_counter = 0; message_counter < p_size; message_counter++)
                {
                    //Dequeue each and every count from the rxbuffer
                    lock(device.hw_rx_buffer)
                    { 
                        data_received = device.hw_rx_buffer.Dequeue();}

                    //Copy the data dequeued into the complete message for verification
                    lock(device.hw_complete_msg)
                        device.hw_complete_msg.Enqueue(data_received);

                    switch (device.hw_state)
                    {
                        // Frame start: the high opcode byte must be 0x00, since every accepted
                        // opcode is below 0x0100. Other bytes are skipped while hunting for a
                        // frame start.
                        case device_state_t.WAITING_FOR_XNL_OPCODE_HI:
                            //Check whether we have a LO byte in the receive buffer
                            if (data_received == 0x00)
                            {
                                device.hw_state = device_state_t.WAITING_FOR_XNL_OPCODE_LO;
                                // The size is set to 1 rather than incremented, because this byte
                                // begins a new frame.
                                device.hw_message_size = 1;

                                //Start timer for Rx byte message pasring complete.
                                xnl_config.xnl_schedule_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER, 250);
                            }
                            break;

                        case device_state_t.WAITING_FOR_XNL_OPCODE_LO:
                            //check whether the opcode is valid or not
                            if (xnl_is_valid_opcode(data_received) == success_failure_t.SUCCESS)
                            {
                                device.hw_state = device_state_t.WAITING_FOR_XNL_ADDRESSES;
                                device.hw_message_size = (ushort)(device.hw_message_size + 1);
                            }
                            else
                            {
                                //Cancel timer for Rx byte message pasring complete
                                xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);
                                
                                device.hw_state = device_state_t.WAITING_FOR_XNL_OPCODE_HI;
                                // The rejected frame start is dropped, and the next byte is tested
                                // as a new high opcode byte.
                                device.hw_message_size = 0;
                            }

                            break;

                        // Counts the 8 header bytes between the opcode and the payload size. Their
                        // contents are only interpreted later, in xnl_decode_message.
                        case device_state_t.WAITING_FOR_XNL_ADDRESSES:
                            //Increment the payload counter, which counts the additional bytes arrive after the opcodes
                            device.payload_counter = (ushort)(device.payload_counter + 1);
                            
                            //additional bytes counted for complete message, we can keep track of the message size
                            device.hw_message_size = (ushort)(device.hw_message_size + 1);

                            //We have received 8 bytes, we can move to the next state.
                            if (device.payload_counter == XNL_BODY_BYTE_TOTAL)
                            {
                                // payload_counter is reused afterwards as the countdown of
                                // remaining payload bytes, so it must start again from zero here.
                                device.payload_counter = 0;

                                //Move on to the next state
                                device.hw_state = device_state_t.WAITING_FOR_XNL_PAYLOAD_SIZE_HI;
                            }
                            break;

                        case device_state_t.WAITING_FOR_XNL_PAYLOAD_SIZE_HI:
                            //Copy the payload size into the memroy and left shift it to 8 bytes
                            device.payload_size = data_received;
                            // Big-endian size. For example, bytes 0x00 then 0x0A give payload_size
                            // 10.
                            device.payload_size = (ushort)(device.payload_size << 8);

                            //adding the message size
                            device.hw_message_size = (ushort)(device.hw_message_size + 1);

                            //Since we have received the high byte of the payload, we can move onto the next state, i.e. copy the low byte
                            device.hw_state = device_state_t.WAITING_FOR_XNL_PAYLOAD_SIZE_LO;
                            break;

                        case device_state_t.WAITING_FOR_XNL_PAYLOAD_SIZE_LO:
                            //Copy the payload size
                            device.payload_size |= data_received;

                            //The counter will now store the count of the payload
                            device.payload_counter = device.payload_size;

                            //keeping track of the message size, again
                            device.hw_message_size = (ushort)(device.hw_message_size + 1);

                            //If it contains no payload just start waiting for a new message
                            if (device.payload_counter == 0)
                            {
                                device.hw_state = device_state_t.WAITING_FOR_XNL_OPCODE_HI;
                                // This is indexed by received_message_counter, which restarts at 0
                                // on every call. Only frames completed within this chunk are
                                // listed.
                                device.received_message_size[received_message_counter] = device.hw_message_size;
                                received_message_counter++;
                                // The frame must be moved out of hw_complete_msg before the next
                                // frame's bytes are appended to it.
                                xnl_buffer_transfer_to_receive();
                                returnValue = success_failure_t.SUCCESS;
                            }
                            else
                            {
                                // Only payloads shorter than 243 bytes are collected.
                                if (device.payload_size < 243)
                                {
                                    device.hw_state = device_state_t.WAITING_FOR_XNL_COMPLETE_PAYLOAD;
                                }
                                else
                                {
                                    writeLog(MethodBase.GetCurrentMethod().Name + ": Error happened while copying data");
                                    // The oversized frame is dropped, as a rejected frame start is,
                                    // and the next byte is tested as a new high opcode byte.
                                    xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);
                                    device.hw_state = device_state_t.WAITING_FOR_XNL_OPCODE_HI;
                                    device.payload_counter = 0;
                                    device.hw_message_size = 0;
                                }
                            }
                            break;

                        case device_state_t.WAITING_FOR_XNL_COMPLETE_PAYLOAD:
                            //Decreasing the payload counter as we have copied one byte into the buffer
                            device.payload_counter = (ushort)(device.payload_counter - 1);

                            //More one byte added to the message size
                            device.hw_message_size = (ushort)(device.hw_message_size + 1);

                            //Since we have received the complete payload, we can move on to the next packet
                            if (device.payload_counter == 0)
                            {
                                device.hw_state = device_state_t.WAITING_FOR_XNL_OPCODE_HI;
                                // The total frame size is the header plus the payload. For
                                // example, a 10-byte payload gives 12 + 10 = 22.
                                device.received_message_size[received_message_counter] = device.hw_message_size;
                                received_message_counter++;
                                xnl_buffer_transfer_to_receive();
                                returnValue = success_failure_t.SUCCESS;
                            }
                            break;
                    }
                }

                // The caller loops over this count, so it must describe only the frames finished
                // in this call.
                device.received_message_count = received_message_counter;
                if (received_message_counter > MAX_EXPECTED_NUMBER_OF_MESSAGES)
                {
                    writeLog(MethodBase.GetCurrentMethod().Name + ": Max number of expected messages received"); ;
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }

            return returnValue;
        }

        //This function will take a complete message and store it in the receive buffer queue
        private void xnl_buffer_transfer_to_receive()
        {
            // Moves one finished frame into xnl_receive_array_glb. The decoder reads from that
            // queue through the xnl_config helpers.
            byte received_byte;
            int i;

            try
            {
                // enqueue the message in the received message queue
                device.received_messages.Enqueue(new Queue<byte>(device.hw_complete_msg));
                
                // Only the frame just finished, the last hw_message_size bytes, is moved. Bytes
                // skipped or dropped before it are discarded, and hw_complete_msg is then cleared.
                lock(device.hw_complete_msg)
                    while (device.hw_complete_msg.Count > device.hw_message_size)
                        device.hw_complete_msg.Dequeue();
                for (i = 0; i < device.hw_message_size; i++)
                {
                    lock(device.hw_complete_msg)
                        received_byte = device.hw_complete_msg.Dequeue();
                    lock(xnl_receive_array_glb)
                        xnl_receive_array_glb.Enqueue(received_byte);
                }
                lock(device.hw_complete_msg)
                    device.hw_complete_msg.Clear();
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This function will call one of the state machines, by checking the authentication status
        public void xnl_state_machine(ushort bytes_to_check)
        {
            try
            {
                // Dispatch is driven only by the authentication flag. A connection reply that
                // reports failure keeps the device in the init machine.
                if (device.is_xnl_authentication_complete)
                {
                    xnl_state_machine_idle(bytes_to_check);

                }
                else
                {
                    xnl_state_machine_init(bytes_to_check);
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This function is one of the state machines, which will be called if its in the init state,
        //The states will change by checking the conditions and checks the messages
        private void xnl_state_machine_init(ushort bytes_to_check)
        {
            // Handshake order is 0002 master status, then 0004 key request followed by 0005 reply,
            // then 0006 connection request followed by 0007 reply. Each state accepts only its own
            // opcode.
            xnl_return_value_t return_value;
            try
            {
                switch (device.state)
                {
                    case xnl_states_t.WAITING_FOR_MASTER_STATUS_BRDCST_MSG:

                        // A 0002 frame that is not a broadcast comes back as FAILURE here and
                        // triggers a full re-initialisation.
                        return_value = xnl_decode_message(XNL_MASTER_STATUS_BRDCAST_OPCODE_0002, bytes_to_check);

                        if (return_value == xnl_return_value_t.XNL_SUCCESS)
                        {
                            //Stop timer for opcode 0003
                            xnl_config.xnl_cancel_timer(xnl_config.XNL_DEVICE_MASTER_STATUS_QUERY_TIMER);
                            //Stop the timer for message parsing complete
                            xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);

                            // Schedule enumeration complete timer
                            xnl_config.xnl_schedule_timer(xnl_config.XNL_ENUM_COMPLETE_TIMER, 7000);

                            //Send Opcode 0004.
                            xnl_msg_device_auth_key.xnl_tx_device_auth_key_request_msg();
                            // The state is advanced only after the request has been sent, so the
                            // reply is matched against this state.
                            device.state = xnl_states_t.WAITING_FOR_DEVICE_KEY_REPLY_MSG;

                        }
                        else if (return_value == xnl_return_value_t.XNL_FAILURE)
                        {
                            //This means a mismatch in the authentication, as of now initing the variables.                            
                            radio_xnl_xcmp_manager_init();
                        }
                        else
                        {
                            //No action taken, we can just remain here instead of going to the timeout, when 0002 not received.
                        }

                        break;

                    case xnl_states_t.WAITING_FOR_DEVICE_KEY_REPLY_MSG:

                        // Results other than SUCCESS leave the state unchanged. A stray frame is
                        // discarded and the device keeps waiting, with the enumeration timer as
                        // the fallback.
                        return_value = xnl_decode_message(XNL_DEVICE_AUTH_KEY_REPLY_OPCODE_0005, bytes_to_check);
                        if (return_value == xnl_return_value_t.XNL_SUCCESS)
                        {
                            //Cancel the timer, for the response
                            xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);

                            //Call the function to transmit the message
                            xnl_msg_device_conn.xnl_tx_device_conn_request_msg();
                            device.state = xnl_states_t.WAITING_FOR_DEVICE_CONN_REPLY_MSG;
                        }
                        break;

                    case xnl_states_t.WAITING_FOR_DEVICE_CONN_REPLY_MSG:

                        return_value = xnl_decode_message(XNL_DEVICE_CONN_REPLY_OPCODE_0007, bytes_to_check);
                        if (return_value == xnl_return_value_t.XNL_SUCCESS)
                        {
                            //Cancel the timer, for the response
                            xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);

                            //Check whether the XNL has completed authentication
                            if (device.is_xnl_authentication_complete)
                            {
                                // The idle machine only processes frames in this state.
                                device.state = xnl_states_t.XCMP_OVER_XNL_MESSAGING;

                                // XNL authentication complete
                                // Notify stack     
                                xnl_config.xnl_init_complete();
                            }
                            else
                            {
                                //Transmit opcode 0004 and 0006 again
                                xnl_reauthentication();
                            }
                            
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This function is one of the state machines, which will be called if its in the idle state (Authenticated),
        //Then it checks whether we have ack feature enabled, if so, we need to check whether the status bytes are enabled or not
        //Post which we will call the function to decode message which will verify the message received.
        private void xnl_state_machine_idle(ushort bytes_to_check)
        {
            // Only runs once authenticated. Any other state leaves the frame unread in the receive
            // queue.
            try
            {
                if (device.state == xnl_states_t.XCMP_OVER_XNL_MESSAGING)
                {
                    xnl_return_value_t return_value;
                    
                    // While an acknowledgement is outstanding, only 000C is expected. Data frames
                    // still decode correctly, because xnl_decode_message switches on the opcode
                    // actually received.
                    if(device.is_ack_feature_enabled && device.is_ack_pending)
                    {
                        return_value = xnl_decode_message(XNL_DATA_MSG_ACK_OPCODE_000C, bytes_to_check);
                    }
                    else
                    {
                        return_value = xnl_decode_message(XNL_DATA_MSG_OPCODE_000B, bytes_to_check);
                    }

                    if(return_value == xnl_return_value_t.XNL_FAILURE)
                    {
                        //If not authenticated restart the XNL authentication sequence
                        if (!device.is_xnl_authentication_complete)
                        {
                            // Cancel the timer
                            xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);

                            // Schedule enumeration complete timer
                            xnl_config.xnl_schedule_timer(xnl_config.XNL_ENUM_COMPLETE_TIMER, 7000);

                            xnl_reauthentication();
                        }
                    }
                    else
                    {
                        // Cancel the timer
                        xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);
                    }
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This function will decode a complete message to check, whether authentication is correct or not
        private xnl_return_value_t xnl_decode_message(ushort expected_opcode, ushort bytes_to_check)
        {
            // Decodes one frame of bytes_to_check bytes from the front of the receive queue. On
            // return, the whole frame has been consumed, so the next frame starts at the front.
            ushort opcode = 0;
            byte data_received_and_transmitted_info = 0;
            ushort reverse_xnl_address_dest = 0;
            ushort xnl_address_src = 0;
            ushort payload_counter = 0;
            byte data_status_flag = 0;
            ushort temp_data_store = 0;
            ushort payload_size = 0;
            ushort transaction_id = 0;
            byte ack_status;
            byte received_count_for_while_loop;
            Queue<byte> xcmp_message = new Queue<byte>();
            xnl_return_value_t returnvalue = xnl_return_value_t.XNL_FAILURE;

            try
            {
                //Get the opcode first
                opcode = xnl_config.xnl_rx_get_2bytes();

                //Get the rest of the header
                data_received_and_transmitted_info = xnl_config.xnl_rx_read_1byte();
                data_status_flag = xnl_config.xnl_rx_read_1byte();
                reverse_xnl_address_dest = xnl_config.xnl_rx_get_2bytes();
                xnl_address_src = xnl_config.xnl_rx_get_2bytes();
                transaction_id = xnl_config.xnl_rx_get_2bytes();
                payload_size = xnl_config.xnl_rx_get_2bytes();
                // The 12 header bytes have now been consumed. Each branch adds whatever payload it
                // reads.
                payload_counter = XNL_HEADER_SIZE;

                switch (opcode)
                {
                    case XNL_MASTER_STATUS_BRDCAST_OPCODE_0002:
                        //See whether its broadcast
                        if (data_received_and_transmitted_info == 0)
                        {
                            xnl_config.xnl_cancel_timer(xnl_config.XNL_DEVICE_MASTER_STATUS_QUERY_TIMER);
                            device.master_address = xnl_address_src;
                            // Clears duplicate detection, so the first data message after this is
                            // always processed.
                            device.rx_flag = XNL_RX_FLAG_RESET;

                            if (expected_opcode == opcode)
                            {
                                returnvalue = xnl_return_value_t.XNL_SUCCESS;
                            }
                            else
                            {
                                //Reset the link when the master status broadcast arrives during data messaging
                                if (expected_opcode >= XNL_DATA_MSG_OPCODE_000B)
                                {
                                    xnl_reset();
                                }
                                returnvalue = xnl_return_value_t.XNL_FAILURE;
                            }

                        }
                        break;

                    case XNL_DEVICE_AUTH_KEY_REPLY_OPCODE_0005:

                        //Check whether the opcodes match, is a broadcast, src and dest match and payload size is matching
                        if ((opcode == expected_opcode) && (data_received_and_transmitted_info == 0) && (xnl_address_src == device.master_address) && (payload_size == XNL_DEVICE_AUTH_KEY_REPLY_PAYLOAD))
                        {
                            // This is kept temporarily. It is checked against the destination of
                            // the 0007 reply.
                            temp_xnl_dev_address = xnl_config.xnl_rx_get_2bytes();

                            //Calculate the authentication value

                            temp_data_store = xnl_config.xnl_rx_get_2bytes();
                            unencrypted_auth_value_array_glb[0] = temp_data_store;

                            //Left shift 16 bits 
                            unencrypted_auth_value_array_glb[0] = unencrypted_auth_value_array_glb[0] << 16;
                            temp_data_store = xnl_config.xnl_rx_get_2bytes();
                            unencrypted_auth_value_array_glb[0] = unencrypted_auth_value_array_glb[0] | temp_data_store;

                            //Second value
                            temp_data_store = xnl_config.xnl_rx_get_2bytes();

                            unencrypted_auth_value_array_glb[1] = temp_data_store;
                            unencrypted_auth_value_array_glb[1] = unencrypted_auth_value_array_glb[1] << 16; //Add to 16th bit
                            temp_data_store = xnl_config.xnl_rx_get_2bytes();
                            unencrypted_auth_value_array_glb[1] = unencrypted_auth_value_array_glb[1] | temp_data_store;

                            // All 10 payload bytes have been read, so nothing is discarded
                            // afterwards.
                            payload_counter = (ushort)(payload_counter + payload_size);
                            returnvalue = xnl_return_value_t.XNL_SUCCESS;

                        }
                        else
                        {
                            returnvalue = xnl_return_value_t.XNL_FAILURE;
                        }

                        break;

                    case XNL_DEVICE_CONN_REPLY_OPCODE_0007:

                        if (opcode == expected_opcode)
                        {
                            // The reply must be a broadcast addressed to the temporary address
                            // from 0005, sent by the master, with the exact payload length.
                            if ((data_received_and_transmitted_info == 0) && (reverse_xnl_address_dest == temp_xnl_dev_address) && (xnl_address_src == device.master_address) && (payload_size == XNL_DEVICE_CONN_REPLY_PAYLOAD))
                            {
                                if (data_status_flag == XNL_FLAGS_ACK_NOT_REQUIRED)
                                {
                                    //We dont have ack enabled
                                    device.is_ack_feature_enabled = false;
                                }
                                else
                                {
                                    //we have ack enabled
                                    device.is_ack_feature_enabled = true;
                                }
                                ack_status = xnl_config.xnl_rx_read_1byte();
                                if (ack_status == XNL_CONN_SUCCESS)
                                {
                                    device.is_xnl_authentication_complete = true;
                                }
                                else
                                {
                                    device.is_xnl_authentication_complete = false;
                                }
                                // The high byte of every transaction ID this device sends.
                                device.tx_transaction_id_base = xnl_config.xnl_rx_read_1byte();
                                device.address = xnl_config.xnl_rx_get_2bytes();
                                // Only the status byte, the ID base byte and the 2-byte address
                                // have been read. The rest of the 14-byte payload is discarded
                                // below.
                                payload_counter = (ushort)(payload_counter + 4);
                                returnvalue = xnl_return_value_t.XNL_SUCCESS;
                            }
                            else
                            {
                                returnvalue = xnl_return_value_t.XNL_FAILURE;
                            }

                        }
                        else
                        {
                            returnvalue = xnl_return_value_t.XNL_FAILURE;
                        }

                        break;

                    case XNL_DATA_MSG_OPCODE_000B:

                        //Check ith nodes authentication is complete
                        if (device.is_xnl_authentication_complete)
                        {
                            /*Check whether message is data request message, and that we are not processing
                            same data request message twice le check Drx and Rx flag not the same.
                            If dest !=my add,then check whether the dest add =0x0000(Broadcast address)*/
                            if (data_received_and_transmitted_info == XNL_DATA_MSG_REQUEST && (device.rx_flag != data_status_flag) && ((reverse_xnl_address_dest == device.address) || (reverse_xnl_address_dest == 0)))
                            {
                                xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);
                                //check whether the src add is the same as master address, 
                                if (xnl_address_src == device.master_address)
                                {
                                    // 0 stands for the master as the source.
                                    device.src_address = 0x0000; //since the source address is master
                                }
                                else
                                {
                                    device.src_address = xnl_address_src; //The source address
                                }
                                // The flag and transaction ID are remembered so a retransmission
                                // can be detected and acknowledged.
                                device.rx_flag = data_status_flag;
                                device.rx_transaction_id = transaction_id;

                                //Check whether ack is enabled=1,transmit opcode 000C
                                if (device.is_ack_feature_enabled)
                                {
                                    // The acknowledgement goes out before the payload is
                                    // processed, so a slow handler does not delay it.
                                    xnl_msg_data_msg_ack.xnl_tx_data_msg_ack();

                                }

                                //Message processing by XNL.
                                xcmp_message.Clear();
                                for (int i = 0; i < payload_size; i++)
                                {
                                    // The payload is copied from the front of the receive queue
                                    // without dequeuing. It is discarded afterwards, below.
                                    xcmp_message.Enqueue(xnl_receive_array_glb.ToArray()[i]); 
                                }

                                if (device.is_xcmp_authentication_complete)
                                {
                                    xcmp.xcmp_process_message(xcmp_message, payload_size);
                                }
                                else
                                {
                                    // During XCMP initialisation, every data message is routed to
                                    // xcmp_process_init until it sets
                                    // is_xcmp_authentication_complete.
                                    if (xcmp.xcmp_process_init(xcmp_message, payload_size) != xcmp_return_value_t.XCMP_FAILURE)
                                    {
                                        if (device.is_xcmp_authentication_complete)
                                        {
                                            xnl_config.xnl_cancel_timer(xnl_config.XNL_ENUM_COMPLETE_TIMER);
                                            xnl_config.xnl_xcmp_init_complete();
                                        }
                                    }
                                    else
                                    {
                                        // XCMP init failed, restart the authentication procedure
                                        xnl_config.xnl_cancel_timer(xnl_config.XNL_ENUM_COMPLETE_TIMER);
                                        radio_xnl_xcmp_manager_init();
                                    }
                                }
                                
                                data_received_and_transmitted_info = XnlXcmpDevice.xnl_config.xnl_get_xcmp_msg_type(); //return byte
                                // For any message type with bits set in the high nibble, the reply
                                // target becomes the broadcast address.
                                if ((data_received_and_transmitted_info & XCMP_MSG_TYPE_MASK) != 0)
                                {
                                    device.src_address = XNL_BROADCAST_ADDRESS; //0x0000
                                }
                                //Discard bytes from buffer, and increment the pointer for the discarded bytes
                                xnl_config.xnl_buffer_discard_bytes(payload_size);
                                payload_counter = (ushort)(payload_counter + payload_size);


                                returnvalue = xnl_return_value_t.XNL_SUCCESS;
                            }
                            else if ((data_received_and_transmitted_info == XNL_DATA_MSG_REQUEST) && (device.rx_flag == data_status_flag) && ((reverse_xnl_address_dest == device.address) || (reverse_xnl_address_dest == 0)))
                            {
                                // A retransmitted request is only acknowledged again and is not
                                // passed to XCMP a second time. Without acknowledgements it counts
                                // as FAILURE.
                                if (device.is_ack_feature_enabled)
                                {
                                    xnl_msg_data_msg_ack.xnl_tx_data_msg_ack();
                                    returnvalue = xnl_return_value_t.XNL_SUCCESS;
                                }
                                else
                                {
                                    returnvalue = xnl_return_value_t.XNL_FAILURE;
                                }
                            }
                            else
                            {
                                returnvalue = xnl_return_value_t.XNL_FAILURE;
                            }
                        }
                        else
                        {
                            returnvalue = xnl_return_value_t.XNL_UNUSUAL_REQ;
                        }
                        break;

                    case XNL_DATA_MSG_ACK_OPCODE_000C:
                        if (device.is_xnl_authentication_complete)
                        {
                            // The acknowledgement must come from the master, be addressed to this
                            // device and carry no payload.
                            if ((xnl_address_src == device.master_address) && (data_received_and_transmitted_info == XNL_DATA_MSG_REQUEST) && (reverse_xnl_address_dest == device.address) && (payload_size == 0))
                            {
                                if (device.is_ack_feature_enabled && device.is_ack_pending == true)
                                {
                                    // Refers to the most recently sent counter value. The byte
                                    // cast makes 0 wrap to 0xFF.
                                    received_count_for_while_loop = (byte)(device.transaction_id_counter - 1);
                                    // The expected ID is the base in the high byte and the last
                                    // counter in the low byte. For example, base 0x12 and counter
                                    // 5 give 0x1204.
                                    if ((((((device.tx_transaction_id_base & 0x00FF) << 8) | received_count_for_while_loop) == transaction_id) || (device.rx_transaction_id == transaction_id)))
                                    {
                                        xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_ACK_TIMER);
                                        device.is_ack_pending = false;
                                        device.retry_counter = 0;
                                        device.retry_message_size = 0;
                                        // Once acknowledged, the retry copy and the
                                        // acknowledgement timer are no longer needed.
                                        xnl_config.xnl_tx_clr_msg_retry_buffer();

                                    }
                                }
                                returnvalue = xnl_return_value_t.XNL_SUCCESS;
                            }
                        }
                        else
                        {
                            returnvalue = xnl_return_value_t.XNL_UNUSUAL_REQ;
                        }
                        break;

                    // Accepted in any state and never changes the state machines.
                    case XNL_DEVICE_SYSMAP_BRDCAST_OPCODE_0009:

                        save_sysmap_info();
                        payload_counter = (ushort)(payload_counter + payload_size);
                        returnvalue = xnl_return_value_t.XNL_UNUSUAL_REQ;
                        break;
                }

                //Check whether all the bytes have been read from the buffer, if not throw it away
                if (payload_counter < bytes_to_check)
                {
                    xnl_config.xnl_buffer_discard_bytes((ushort)(bytes_to_check - payload_counter));
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }

            return returnvalue;
        }

        // Save network info to XNL layer
        private void save_sysmap_info()
        {
            // Each peer entry is 5 bytes: a 2-byte logical identifier, a 2-byte address and a
            // 1-byte authentication level.
            ushort peer_count = 0;

            try
            {
                peer_count = xnl_config.xnl_rx_get_2bytes();
                // A broadcast carries the whole map, so it replaces the peers of the one before.
                device.sysmap_info.Clear();

                for (int peer_counter = 0; peer_counter < peer_count; peer_counter++)
                {
                    sysmap_t sysmap_inst = new sysmap_t();
                    sysmap_inst.logical_identifier = xnl_config.xnl_rx_get_2bytes();
                    sysmap_inst.xnl_address = xnl_config.xnl_rx_get_2bytes();
                    sysmap_inst.authentication_level = xnl_config.xnl_rx_read_1byte();
                    device.sysmap_info.Add(sysmap_inst);
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        // This function will call the function to handle retries for data message ack
        public static void xnl_timer_data_msg_ack_expiry()
        {
            try
            {
                xnl_data_msg_retry_handler();
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //If the complete message is not received in 250ms, it will cancel the parsing and reset variables
        public static void xnl_parsing_timer_expiry()
        {
            // Runs when a frame did not complete within 250 ms of its first byte.
            try
            {
                //Stop the timer
                xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_PARSE_COMPLETE_TIMER);
                //Assigning device state to initial values
                device.hw_state = device_state_t.WAITING_FOR_XNL_OPCODE_HI;
                //Chip sets to dflt values
                device.payload_counter = 0;
                device.payload_size = 0;
                //Flush the uart parser to drop the bytes of that message.
                xnl_config.xnl_drop_parser_bytes();

            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //Duration of time given for enumeration completion 7s
        public static void xnl_timer_enum_complete_expiry()
        {
            try
            {
                // Any stage of the handshake that stalls for 7 s restarts the link completely.
                xnl_init();

            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This function will transmit two messages, 0004 and 0006, omitting the sending of opcode 0003.
        private void xnl_reauthentication()
        {
            try
            {
                xnl_msg_device_auth_key.xnl_tx_device_auth_key_request_msg();
                device.state = xnl_states_t.WAITING_FOR_DEVICE_KEY_REPLY_MSG;

            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        //This function will resend data until 5 times if the ack is not recieved for the same message
        // After the max retries. It will call a function to proceed with the operation 
        private static void xnl_data_msg_retry_handler()
        {
            try
            {
                // With XNL_MAX_FLAG_COUNT at 7, this allows up to 5 resends, each 500 ms apart,
                // while an acknowledgement is still pending.
                if (device.retry_counter < XNL_MAX_FLAG_COUNT - 2 && device.is_ack_pending)
                {
                    device.retry_counter++;
                    xnl_config.xnl_tx_send_retry_msg();

                    // The timer is restarted so each resend gets its own full 500 ms wait.
                    xnl_config.xnl_cancel_timer(xnl_config.XNL_MSG_ACK_TIMER);
                    xnl_config.xnl_schedule_timer(xnl_config.XNL_MSG_ACK_TIMER, 500);
                }
                else
                {
                    // After the last resend, or once no acknowledgement is pending, the stack is
                    // notified and the retry state is cleared.
                    xnl_config.xnl_data_msg_retries_expired();
                    device.retry_counter = 0;

                    xnl_config.xnl_tx_clr_msg_retry_buffer();
                    device.is_ack_pending = false;
                    device.retry_message_size = 0;
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        // This function will be called by stack coresponding to master query timer expiry
        public static void send_xnl_master_query_msg()
        {
            try
            {
                // Queries repeat every 500 ms only until the master status broadcast arrives. In
                // any other state, the timer is simply not rescheduled.
                if (device.state == xnl_states_t.WAITING_FOR_MASTER_STATUS_BRDCST_MSG)
                {
                    // Buffers are cleared before each query so that leftover bytes are not parsed
                    // against the reply.
                    xnl_config.xnl_buffer_init();
                    // Send broadcast request
                    xnl_msg_device_master_query.xnl_tx_device_master_query_msg();
                    // Schedule master query timer
                    xnl_config.xnl_schedule_timer(xnl_config.XNL_DEVICE_MASTER_STATUS_QUERY_TIMER, 500);
                }
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }


        //This function will initiate the xnl and parameters, to default,
        //It deals with the uart processing variables
        private void radio_xnl_xcmp_manager_init()
        {
            // Full restart after a failed handshake or a failed XCMP initialisation. Buffers are
            // cleared before the state.
            try
            {
                xnl_config.xnl_buffer_init();
                xnl_init();
            }
            catch (Exception ex)
            {
                writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" +Environment.NewLine + ex.StackTrace);
            }
        }

        public static void writeLog(String message)
        {
            Debug.WriteLine(message);
        }
    }
}
