using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    /// <summary>
    /// Product and warehouse with its opening stock, the last purchase document that entered it,
    /// its inputs and outputs in the period and its last historical cost.
    /// </summary>
    class AdmproductoLentoMovimiento
    {
        public int CIDPRODUCTO { get; set; }
        public string CCODIGOPRODUCTO { get; set; }
        public string CNOMBREPRODUCTO { get; set; }
        public int CIDALMACEN { get; set; }
        public string CCODIGOALMACEN { get; set; }
        public string CNOMBREALMACEN { get; set; }
        public double ExistenciaIncial { get; set; }
        public int CIDDOCUMENTO { get; set; }
        public DateTime CFECHA { get; set; }
        public string CSERIEDOCUMENTO { get; set; }
        public double CFOLIO { get; set; }
        public double cEntradas { get; set; }
        public double cSalidas { get; set; }
        public double Ccosto { get; set; }

        /// <summary>
        /// Serie and folio of the purchase are joined into one text, "A 125" or "125" without a
        /// serie. Rotation and current stock are left for the report to work out.
        /// </summary>
        public SlowMovement ToDomain()
        {
            return new SlowMovement()
            {
                IdProduct = CIDPRODUCTO,
                CodeProduct = CCODIGOPRODUCTO,
                NameProduct = CNOMBREPRODUCTO,
                IdStore = CIDALMACEN,
                CodeStore = CCODIGOALMACEN,
                NameStore = CNOMBREALMACEN,
                InitialExistence = ExistenciaIncial,
                IdDocument = CIDDOCUMENTO,
                Date = CFECHA,
                BuySerieFolio = $"{CSERIEDOCUMENTO?.Trim()} {CFOLIO}".Trim(),
                Icome = cEntradas,
                Output = cSalidas,
                Cost = Ccosto
            };
        }
    }
}
