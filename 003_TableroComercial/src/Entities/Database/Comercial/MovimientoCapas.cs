using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.Comercial
{
    /// <summary>
    /// Lot or serial layer of a movement; the query already puts serial values before lot values
    /// and turns missing ones into empty values.
    /// </summary>
    class MovimientoCapas
    {
        public int CIDMOVIMIENTO { get; set; }
        public string CNUMEROLOTE { get; set; }
        public DateTime CFECHACADUCIDAD { get; set; }
        public string CNUMEROSERIE { get; set; }
        public string CPEDIMENTO { get; set; }
        public DateTime CFECHAPEDIMENTO { get; set; }
        public int CNUMADUANA { get; set; }
        public string CADUANA { get; set; }
        public string CCLAVESAT { get; set; }
        public double CTIPOCAMBIO { get; set; }

        public MovementLayer ToDomain()
        {
            return new MovementLayer()
            {
                IdMovement = CIDMOVIMIENTO,
                LotNumber = CNUMEROLOTE,
                ExpirationDate = CFECHACADUCIDAD,
                NumberSerie = CNUMEROSERIE,
                Petition = CPEDIMENTO,
                PetitionDate = CFECHAPEDIMENTO,
                CustomsNumber = CNUMADUANA,
                Customs = CADUANA,
                KeySat = CCLAVESAT,
                ExchangeRate = CTIPOCAMBIO
            };
        }
    }
}
