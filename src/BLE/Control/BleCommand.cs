namespace Zalrorex.BLE.Control
{
    /// <summary>
    /// Placeholder for the BLE command frames, which the BLE screens still keep as their own
    /// bufCmd fields.
    /// </summary>
    public class BleCommand
    {
    }
}
