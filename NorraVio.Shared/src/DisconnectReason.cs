namespace NorraVio.Shared
{
    /// <summary>
    /// Definitions for device status
    /// </summary>
    public enum DisconnectReason
    {
        /// <summary>
        /// The br dceo local
        /// </summary>
        /// <remarks> - User commands l (BR08, M11, M12) or x or w (BR09M) or received +++ sequence
        ///--------    and CMD_TMO time expires
        ///           - User commands M13
        /// </remarks>
        BR_DCEVT_LOCAL = 0x00,

        /// <summary>
        /// The br dcero remote
        /// </summary>
        /// <remarks>
        ///   - User commands k
        ///   - Remote device disconnects link
        /// </remarks>
        BR_DCEVT_REMOTE = 0x02,

        /// <summary>
        /// The br dceai inactive
        /// </summary>
        ///   - ADL expires.  Disconnects ACL and deletes authorization
        BR_DCEVT_INACTIVE = 0x04,

        //Disconnect occurred due to a serial port or other UART issue.
        //System must be reconfigured

        /// <summary>
        /// The br dcenao bad parameter
        /// </summary>
        BR_DCEVT_BAD_PARAM = 0x06,

        /// <summary>
        /// The br ceerd integrity
        /// </summary>
        BR_DCEVT_INTEGRITY = 0x08,

        //Connection attempt failed, discovery failure

        /// <summary>
        /// The br dceefu connection failure
        /// </summary>
        BR_DCEVT_CNNCT_FAILURE = 0x0A,

        /// <summary>
        /// The br dceami connection timing
        /// </summary>
        BR_DCEVT_CNNCT_TIMING = 0x0C,

        /// <summary>
        /// The br dceau other
        /// </summary>
        BR_DCEVT_OTHER = 0x12,

        /// <summary>
        /// The maximum
        /// </summary>
        BR_DCEVT_MAX = 0x12,
    }

}
