namespace RenvoFen.Model
{
    /// <summary>
    /// Where a drive's backup stands, as DevicesPage shows it.
    /// </summary>
    public enum DeviceBackupState
    {
        Idle,
        BackingUp,
        Cancelling,
        Completed,
        Cancelled,
        Failed
    }
}
