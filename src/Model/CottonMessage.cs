namespace TrashAnalyzer.Model
{
    using Helpers;
    using Xamarin.Forms;

    /// <summary>
    /// For sending this details where we need it
    /// </summary>
    public static class CottonMessage
    {

        /// <summary>
        /// Static shared state: one set of cotton details for the whole app, overwritten by each
        /// InsertCottonDetails call and not persisted.
        /// </summary>
        public static string Email { get; set; }
        public static string Supplier { get; set; }
        public static string Country { get; set; }
        public static string CottonType { get; set; }
        public static int YearOfHarvest { get; set; }
        public static string Lot { get; set; }
        public static string TimeStamp { get; set; }
        /// <summary>
        /// Method that stores these cotton details
        /// </summary>
        /// <param name="email">Email</param>
        /// <param name="supplier">Supplier</param>
        /// <param name="country">Country</param>
        /// <param name="cottonType">CottonType</param>
        /// <param name="year">YearOfHarvest</param>
        /// <param name="lot">Lot</param>
        /// <param name="timeStamp">timestamp</param>
        public static void InsertCottonDetails(string email, string supplier, string country, string cottonType, int year, string lot, string timeStamp)
        {
            Email = email;
            Supplier = supplier;
            Country = country;
            CottonType = cottonType;
            YearOfHarvest = year;
            Lot = lot;
            TimeStamp = timeStamp;
        }
    }
}
