/*
 * Extends Custumer with eight amounts kept as separate named properties, so every reader and
 * writer addresses each segment by name rather than by index.
 */
namespace Tablero_Comercial.Entities.Domain
{
    internal class CollectionAnalysi : Custumer
    {
        public double Segment1 { get; set; }
        public double Segment2 { get; set; }
        public double Segment3 { get; set; }
        public double Segment4 { get; set; }
        public double Segment5 { get; set; }
        public double Segment6 { get; set; }
        public double Segment7 { get; set; }
        public double Segment8 { get; set; }
    }
}
