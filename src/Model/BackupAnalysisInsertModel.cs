/*
 * Pairs a username with an analysis string as one payload object.
 */
namespace TrashAnalyzer.Model
{
    public class BackupAnalysisInsertModel
    {
        public string Username { get; set; }
        public string Analysis { get; set; }
    }
}
