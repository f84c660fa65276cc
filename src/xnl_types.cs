using System.Linq;

namespace XnlXcmpDevice
{
    /// <summary>
    /// Kinds of button or switch input.
    /// </summary>
    public enum button_types_t
    {
        MOMENTARY_BUTTON = 0,
        EXTERNAL_SWITCH,
        RELATIVE_STATIC_SWITCH,
        ABSOLUTE_STATIC_SWITCH,

    }

    public enum control_button_state_id_t
    {
        CM_ORANGE_BUTTON = 0, /** Combination control Orange button flag */
        CM_PROG1,             /** Combination control Aux1/Prog1 button flag */
        CM_VOLUME_UP,         /** Combination control Volume up flag */
        CM_VOLUME_DOWN        /** Combination control Volume down flag */
    }

    /// <summary>
    /// Receive parser stages. Order follows the byte arrival order, so the opcode low stage comes
    /// before the high stage.
    /// </summary>
    public enum device_state_t
    {
        WAITING_FOR_XNL_OPCODE_LO,				// Still waiting for the 2nd byte of the opcode
	    WAITING_FOR_XNL_OPCODE_HI,				// Still waiting for the 1st byte of the opcode
	    WAITING_FOR_XNL_ADDRESSES,				// Still waiting for the address bytes to arrive
	    WAITING_FOR_XNL_PAYLOAD_SIZE_LO,		// Still waiting for the 2nd byte of the payload size
	    WAITING_FOR_XNL_PAYLOAD_SIZE_HI,		// Still waiting for the 1st byte of the payload size
	    WAITING_FOR_XNL_COMPLETE_PAYLOAD		// Waiting for the payload bytes to arrive.
    }

    /// <summary>
    /// Values are explicit because they are carried as numbers. MIC_ENABLED_SEL and MIC_INVALID are
    /// not contiguous with the others.
    /// </summary>
    public enum mic_state_t
    {
        MIC_DISABLED = 0,
        MIC_ENABLED = 1,
        MIC_UNMUTED = 2,
        MIC_MUTED = 3,
        MIC_NOISE_SUPPRESSED = 4,
        MIC_ENABLED_SEL = 0x11,		/*!< Enabled signal path is selectable between one of four microphones via the multi mic selector. See ::multi_mic_selector_t. */
        MIC_INVALID = 0xFF		/*!< State of the radio microphone is invalid */
    };

    /// <summary>
    /// Stored in a 4-bit field, so MIC_TYPE_INVALID uses the largest value 0xF.
    /// </summary>
    public enum mic_type_bitfield_t
    {
        MIC_INTERNAL = 0,		/*!< Radio internal microphone */
        MIC_EXTERNAL = 1,		/*!< Radio push to talk microphone*/
        MIC_AUX = 2,		/*!< Auxiliary Microphone */
        MIC_OPTION_BOARD = 3,		/*!< Option Board MCU */
        MIC_TYPE_INVALID = 0xF		/*!< Radio microphone type is invalid */
    }

    /** Possible mic selector values */
    public enum multi_mic_selector_t
    {
        MULTI_MIC_PRIMARY = 0x00,
        MULTI_MIC_1 = 0x01,
        MULTI_MIC_2 = 0x02,
        MULTI_MIC_3 = 0x03,
        MULTI_MIC_4 = 0x04,
        MULTI_MIC_INVALID = 0xF
    }

    /// <summary>
    /// Values 2 and 3 are the ENABLED_2 and ENABLED_3 states.
    /// </summary>
    public enum radio_mic_state_t
    {
        RADIO_MIC_CTRL_MIC_STATE_DISABLED = 0,
        RADIO_MIC_CTRL_MIC_STATE_ENABLED,
        RADIO_MIC_CTRL_MIC_STATE_ENABLED_2,
        RADIO_MIC_CTRL_MIC_STATE_ENABLED_3,
        RADIO_MIC_CTRL_MIC_STATE_NOISE_SUPPRESSED = 4,
        RADIO_MIC_CTRL_MIC_STATE_ENABLED_SEL = 0x11,
        RADIO_MIC_CTRL_MIC_STATE_UNSUPPORTED = 0xFF
    };

    public enum radio_mic_type_t
    {
        RADIO_MIC_CTRL_MIC_TYPE_INTERNAL = 0,
        RADIO_MIC_CTRL_MIC_TYPE_EXTERNAL,
        RADIO_MIC_CTRL_MIC_TYPE_UNSUPPORTED = 0xF
    }

    public enum sig_type_t
    {
        SIG_TYPE_ANALOG = 0,
        SIG_TYPE_DIGITAL,
        SIG_TYPE_INVALID = 0xFF
    }

    /// <summary>
    /// FAILURE is 0, so a default-initialised result reads as failure.
    /// </summary>
    public enum success_failure_t
    {
        FAILURE = 0,
        SUCCESS,
    }

    public enum ver_info_request_type_t
    {
        HOST_SW_VER = 0,
        ACCY_NAME = 0xC0,               /* Accy hardware name - applicable for accessories build around AccyCore module */
        ACCY_HW_VER = 0xC1              /* Accy hardware version - applicable for accessories build around AccyCore module */
    }

    /// <summary>
    /// Same numeric values as ver_info_request_type_t.
    /// </summary>
    public enum version_info_type_t
    {
        FRSM_SW_VERSION = 0x00,
        FRSM_HW_NAME = 0xC0,               /* Accy hardware name - applicable for accessories build around AccyCore module */
        FRSM_HW_VERSION = 0xC1              /* Accy hardware version - applicable for accessories build around AccyCore module */
    }

    /// <summary>
    /// Values from 0x80 are the reply forms. The 0x86 series continues by one for each following
    /// member, up to 0x89.
    /// </summary>
    public enum xcmp_msg_volume_ctrl_function_t
    {
        NO_FUNCTION = 0x00,
        INCREMENT = 0x01,
        DECREMENT,
        MAX_VOLUME,
        MIN_VOLUME,
        SPECIFIED_VALUE,
        SET_INCR_SIZE,
        SET_MIN_USER_VOL,
        SET_ALERT_TONE_OFFSET,
        SET_MAX_USER_VOL,
        REPLY_CURR_VOL_SETTING = 0x80,
        REPLY_STEPS_PER_INCR = 0x86,
        REPLY_MIN_USER_VOL,
        REPLY_ALERT_TONE_OFFSET,
        REPLY_MAX_USER_VOL
    }

    /// <summary>
    /// Value 0x04 is explicit, and values 2 and 3 are unnamed.
    /// </summary>
    public enum xcmp_reply_result_t
    {
        REPLY_SUCCESS = 0,
        REPLY_FAILURE,
        REPLY_INVALID_PARA = 0x04
    }

    public enum xcmp_return_value_t
    {
        XCMP_FAILURE = 0,
	    XCMP_SUCCESS,
	    XCMP_UNSUPPORTED_REQ
     }

    public enum xcmp_states_t
    {
        XCMP_POWERUP = 0,		// Before device has sent any messages
        WAITING_FOR_XCMP_DEVINIT,	// Waiting for the feature set request from radio
        WAITING_FOR_XCMP_DEVINIT_DONE,	// Waiting for the devinit done message from radio
        XCMP_IDLE,		// Default state. Ready to receive xcmp messages.
    }

   public enum xnl_return_value_t
    {
        XNL_FAILURE = 0,
        XNL_SUCCESS,
        XNL_UNUSUAL_REQ,
    }

    /// <summary>
    /// States follow the join sequence: broadcast, key reply, connection reply, then messaging.
    /// Data messages are sent only in XCMP_OVER_XNL_MESSAGING.
    /// </summary>
    public enum xnl_states_t
    {
        WAITING_FOR_MASTER_STATUS_BRDCST_MSG =0,
        WAITING_FOR_DEVICE_KEY_REPLY_MSG,
        WAITING_FOR_DEVICE_CONN_REPLY_MSG,
        XCMP_OVER_XNL_MESSAGING,
        FATAL_ERROR
    }
}
