using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Line of a document from admMovimientos joined to its product and unit; CDESCUENTO is the
    /// sum of the three discounts the query adds up.
    /// </summary>
    class AdmMovimiento
    {
        public int CIDMOVIMIENTO { get; set; }
        public int CIDPRODUCTO { get; set; }
        public string CCODIGOPRODUCTO { get; set; }
        public string CNOMBREPRODUCTO { get; set; }
        public double CUNIDADES { get; set; }
        public double CNETO { get; set; }
        public double CDESCUENTO { get; set; }
        public double CCOSTOESPECIFICO { get; set; }
        public int CIDDOCUMENTODE { get; set; }
        public int CAFECTAEXISTENCIA { get; set; }
        public int CMOVTOOCULTO { get; set; }
        public double CUNIDADESPENDIENTES { get; set; }
        public string CABREVIATURA { get; set; }

        /// <summary>
        /// Net, discount and cost land in the Amount fields; Utility and Margin stay at zero until
        /// the caller runs Movement.CalculateProps.
        /// </summary>
        public Movement ToDocumentDetail()
        {
            return new Movement()
            {
                Id = CIDMOVIMIENTO,
                IdProduct = CIDPRODUCTO,
                Code = CCODIGOPRODUCTO,
                Name = CNOMBREPRODUCTO,
                Units = CUNIDADES,
                SalesAmount = CNETO,
                Discount = CDESCUENTO,
                AmountCost = CCOSTOESPECIFICO,
                ModelDocument = CIDDOCUMENTODE,
                AffectsStocks = CAFECTAEXISTENCIA,
                HiddenMovement = CMOVTOOCULTO,
                PendingUnits = CUNIDADESPENDIENTES,
                UnitOfMeasurement = CABREVIATURA
            };
        }
    }
}
