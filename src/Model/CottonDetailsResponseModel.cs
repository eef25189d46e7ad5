/*
 * A plain data holder with an integer Id and four string fields, and no logic.
 */
namespace TrashAnalyzer.Model
{
    public class CottonDetailsResponseModel
    {
        public int Id { get; set; }
        public string Fornitore { get; set; }
        public string Paese { get; set; }
        public string TipoDiCotone { get; set; }
        public string UserId { get; set; }
    }
}
