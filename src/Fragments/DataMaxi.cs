namespace Zalrorex.Fragments
{
    /// <summary>
    /// One row of the data table: position, time, channel 0 and channel 1 readings as text.
    /// </summary>
    public class DataMaxi
    {
        public string index { get; set; }
        public string time { get; set; }
        public string ntcTemp { get; set; }
        public string rtdTemp { get; set; }
    }
}
