namespace NGScannerCommunication
{
    /// <summary>
    /// Result of an operation on a scanner. NoError and Success are STATUS_SUCCESS;
    /// NoFirmwareSent is STATUS_FWRESIDENT.
    /// </summary>
    public enum RSMStatus
    {
        STATUS_SUCCESS = 0,
        NoError = STATUS_SUCCESS,
        Success = STATUS_SUCCESS,
        STATUS_CONN_ERROR = 1,
        STATUS_HW_ERROR = 2,
        STATUS_OFFLINE = 3,
        STATUS_TOO_SLOW = 4,
        STATUS_FWCORRUPT = 5,
        STATUS_FILENOTFOUND = 6,
        STATUS_FWRESIDENT = 7,
        NoFirmwareSent = STATUS_FWRESIDENT,
        STATUS_BUSY = 8,
        STATUS_FWUNKNOWN = 9,
        STATUS_BAD_ADDR = 10,
        STATUS_BAD_PARM = 11,
        STATUS_NOTSUPP = 12,
        STATUS_BOOT_FAIL = 13,
        STATUS_FW_DISCONNECT = 14,
        Cancelled = 15
    }

    /// <summary>
    /// Bluetooth state of a scanner. Disabled = not a Bluetooth scanner; a state above Lost means
    /// the scanner can still be reached.
    /// </summary>
    public enum eBluetoothState
    {
        Disabled = 0,
        Lost = 1,
        Paired = 2,
        Enabled = 3
    }

    /// <summary>
    /// Constants of the scanner communication layer.
    /// </summary>
    public class RSMConstants
    {
        public const eBluetoothState BT_SCANNER_LOST = eBluetoothState.Lost;
        public const eBluetoothState BT_SCANNER_PAIRED = eBluetoothState.Paired;
    }
}
