using System.Collections.Generic;

namespace TrashAnalyzer.Model
{
    /// <summary>
    /// Get cotton results
    /// </summary>
    public class CottonCategoryModel
    {
    
        /// <summary>
        /// One analysed container: who ran it, the overall category, date and trash level, with a
        /// category for each image.
        /// </summary>
        public string user { get; set; }
        public string wholeCategory { get; set; }
        public string ContainerName { get; set; }
        public string Date { get; set; }
        public string TrashLevel { get; set; }
        public List<ImageCategoryModel> imageCategories { get; set; }
    }

    /// <summary>
    /// Describe image categorie of the cloths of cotton
    /// </summary>
    public class ImageCategoryModel
    {
        /// <summary>
        /// One image and the cotton category found for it.
        /// </summary>
        public string image { get; set; }
        public string cottonCategory { get; set; }
    }
}
