using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Pending balance of a customer split into eight due-date segments, segmento1 the most
    /// overdue and segmento8 the latest due.
    /// </summary>
    class AnalisisCobranza
    {
        /// <summary>
        /// The customer id becomes Id, and the code and name become Code and Name.
        /// </summary>
        public int CIDCLIENTEPROVEEDOR { get; set; }
        public string CCODIGOCLIENTE { get; set; }
        public string CRAZONSOCIAL { get; set; }
        /// <summary>
        /// The segments are kept apart and no total is computed here, so a customer's whole balance
        /// is the sum of all eight.
        /// </summary>
        public double segmento1 { get; set; }
        public double segmento2 { get; set; }
        public double segmento3 { get; set; }
        public double segmento4 { get; set; }
        public double segmento5 { get; set; }
        public double segmento6 { get; set; }
        public double segmento7 { get; set; }
        public double segmento8 { get; set; }

        public CollectionAnalysi ToDomain()
        {
            // Each call builds a new object; segments the query did not fill arrive as 0.
            return new CollectionAnalysi()
            {
                Id = CIDCLIENTEPROVEEDOR,
                Code = CCODIGOCLIENTE,
                Name = CRAZONSOCIAL,
                Segment1 = segmento1,
                Segment2 = segmento2,
                Segment3 = segmento3,
                Segment4 = segmento4,
                Segment5 = segmento5,
                Segment6 = segmento6,
                Segment7 = segmento7,
                Segment8 = segmento8
            };
        }
    }
}
