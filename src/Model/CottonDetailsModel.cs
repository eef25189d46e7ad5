namespace TrashAnalyzer.Model
{
    /// <summary>
    /// The cotton details entered for a new analysis, already lowercase and without spaces.
    /// </summary>
    public class CottonDetailsModel
    {
        public string Supplier { get; set; }
        public string Country { get; set; }
        public string CottonType { get; set; }
        public string Year { get; set; }
        public string Lot { get; set; }

        public bool AreAllFieldsFilled()
        {
            return !string.IsNullOrWhiteSpace(Supplier) && !string.IsNullOrWhiteSpace(Country)
                && !string.IsNullOrWhiteSpace(CottonType) && !string.IsNullOrWhiteSpace(Year)
                && !string.IsNullOrWhiteSpace(Lot);
        }

        /// <summary>
        /// The sample's container name on the server; each photo's name starts with it.
        /// </summary>
        public string CreateImageName()
        {
            return string.Join("-", Supplier, Country, CottonType, Year, Lot);
        }
    }
}
