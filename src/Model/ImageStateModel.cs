namespace TrashAnalyzer.Model
{
    /// <summary>
    /// When user take photo that photo is sent to api for checking if photo is good quality
    /// </summary>
    class ImageStateModel
    {
        /// <summary>
        /// CheckServices treats only "Bad" as a failed quality check.
        /// </summary>
        public string State { get; set; }
        public string Image { get; set; }
    }
}
