using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class MovimientosKardex
    {
        public int Tipo { get; set; }

        public int CIDDOCUMENTODE { get; set; }

        public int CIDALMACEN { get; set; }

        public String CCODIGOALMACEN { get; set; }

        public String CNOMBREALMACEN { get; set; }

        public int CIDPRODUCTO { get; set; }

        public String CCODIGOPRODUCTO { get; set; }

        public String CNOMBREPRODUCTO { get; set; }

        public int CMETODOCOSTEO { get; set; }

        /// <summary>
        /// UnidadM carries the unit text and becomes Abbreviation in the Kardex, the same target
        /// that the other row classes fill from CABREVIATURA.
        /// </summary>
        public String UnidadM { get; set; }

        public int CIDUNIDADBASE { get; set; }

        public int CCONTROLEXISTENCIA { get; set; }

        public int CIDMOVIMIENTO { get; set; }

        public int CIDDOCUMENTO { get; set; }
        /// <summary>
        /// CUNIDADES, CUNIDADESOCULTAS and UnidadesCapa go to Units, UnitsHiden and LayerUnits as
        /// three separate numbers. None is derived from another here, so a row with 5, 0 and 3
        /// yields exactly 5, 0 and 3.
        /// </summary>
        public double CUNIDADES { get; set; }
        public double CUNIDADESOCULTAS { get; set; }
        public double UnidadesCapa { get; set; }

        public double CCOSTOESPECIFICO { get; set; }

        public DateTime CFECHA { get; set; }

        /// <summary>
        /// CAFECTAEXISTENCIA and CMOVTOOCULTO stay plain ints in the Kardex as AffectsStocks and
        /// HiddenMovement. Neither flag is turned into a bool, so anything reading them must test
        /// the number.
        /// </summary>
        public int CAFECTAEXISTENCIA { get; set; }

        public int CIDMOVTOOWNER { get; set; }

        public int CMOVTOOCULTO { get; set; }

        public String CSERIEDOCUMENTO { get; set; }
        /// <summary>
        /// CFOLIO is a double that becomes Invoice here, while in MovementDetail the same column
        /// fills Folio.
        /// </summary>
        public double CFOLIO { get; set; }

        public String CNOMBRECONCEPTO { get; set; }
        public String CNUMEROLOTE { get; set; }

        public DateTime CFECHACADUCIDAD { get; set; }
        public String CPEDIMENTO { get; set; }

        public int CNUMADUANA { get; set; }

        public String CADUANA { get; set; }

        /// <summary>
        /// Like the other dates, this holds DateTime.MinValue if it is never assigned, because
        /// DateTime cannot be null.
        /// </summary>
        public DateTime CFECHAPEDIMENTO { get; set; }

        public String CCLAVESAT { get; set; }

        public double CTIPOCAMBIO { get; set; }

        public String CNUMEROSERIE { get; set; }

        public int CESTADO { get; set; }

        public int CIDVALORCARACTERISTICA1 { get; set; }

        public int CIDVALORCARACTERISTICA2 { get; set; }

        public int CIDVALORCARACTERISTICA3 { get; set; }

        public String Caracteristica1 { get; set; }

        public String Caracteristica2 { get; set; }

        public String Caracteristica3 { get; set; }

        public int CTIPOTRASPASO { get; set; }

        /// <summary>
        /// Every row property is assigned, so a new column needs both a property and a line here.
        /// CIDDOCUMENTODE becomes ModelDocument, CIDMOVTOOWNER becomes OwnerMovement and
        /// CTIPOTRASPASO becomes TransferType.
        /// </summary>
        public Kardex ToDomain()
        {
            return new Kardex()
            {

                Type = Tipo,
                ModelDocument = CIDDOCUMENTODE,
                IdWareHouse = CIDALMACEN,
                WareHouseCode= CCODIGOALMACEN,
                WareHouseName = CNOMBREALMACEN,
                IdProducto = CIDPRODUCTO,
                ProductCode = CCODIGOPRODUCTO,
                ProductName = CNOMBREPRODUCTO,
                CostingMethod = CMETODOCOSTEO,
                Abbreviation = UnidadM,
                IdBaseUnit = CIDUNIDADBASE,
                ExistenceControl = CCONTROLEXISTENCIA,
                IdMovent = CIDMOVIMIENTO,
                IdDocument = CIDDOCUMENTO,
                Units = CUNIDADES,
                UnitsHiden = CUNIDADESOCULTAS,
                LayerUnits = UnidadesCapa,
                SpecificCost = CCOSTOESPECIFICO,
                Date = CFECHA,
                AffectsStocks = CAFECTAEXISTENCIA,
                OwnerMovement = CIDMOVTOOWNER,
                HiddenMovement = CMOVTOOCULTO,
                Serie = CSERIEDOCUMENTO,
                Invoice = CFOLIO,
                NameConcept = CNOMBRECONCEPTO,
                LotNumber = CNUMEROLOTE,
                ExpirationDate = CFECHACADUCIDAD,
                Petition = CPEDIMENTO,
                CustumsNumber = CNUMADUANA,
                Customs = CADUANA,
                PetitionDate = CFECHAPEDIMENTO,
                KeySat = CCLAVESAT,
                ExchangeRate = CTIPOCAMBIO,
                NumberSerie = CNUMEROSERIE,
                Status = CESTADO,
                IdCharacteristic1 = CIDVALORCARACTERISTICA1,
                IdCharacteristic2 = CIDVALORCARACTERISTICA2,
                IdCharacteristic3 = CIDVALORCARACTERISTICA3,
                Characteristic1 = Caracteristica1,
                Characteristic2 = Caracteristica2,
                Characteristic3 = Caracteristica3,
                TransferType = CTIPOTRASPASO

            };

        }
    }
}
