using System.Collections.Generic;
using TrashAnalyzer.Helpers;

namespace TrashAnalyzer.Model
{
    /// <summary>
    /// Api returns this type of model when we catch supplier and cotton type model
    /// </summary>
    public class CottonFieldsGetModel
    {
        /// <summary>
        /// Lists used to fill the supplier and cotton type choices.
        /// </summary>
        public List<string> Suppliers { get; set; }
        public List<string> CottonTypes { get; set; }
    }

    /// <summary>
    /// we add suppliers and cotton type fields so, for that purpose i created this model
    /// </summary>
    class CottonFieldsInsertModel
    {
        /// <summary>
        /// Names the user the new supplier and cotton type entries belong to.
        /// </summary>
        public string User { get; set; }
        public string Supplier { get; set; }
        public string CottonType { get; set; }
    }
}
