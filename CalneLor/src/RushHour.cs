    /// <summary>
    /// Holds two description strings, DescriptionL and DescriptionF, with no behaviour.
    /// </summary>
    public class RushHour
    {
        public string DescriptionL { get; set; }
        public string DescriptionF { get; set; }
    }
