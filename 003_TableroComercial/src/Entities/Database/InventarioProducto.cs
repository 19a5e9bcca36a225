using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class InventarioProducto
    {

        public int CIDPRODUCTO { get; set; }

        public String CCODIGOPRODUCTO { get; set; }

        public String CNOMBREPRODUCTO { get; set; }

        public int CIDUNIDADBASE { get; set; }

        public String CABREVIATURA { get; set; }

        public int CIDALMACEN { get; set; }

        public String CCODIGOALMACEN { get; set; }

        public String CNOMBREALMACEN { get; set; }

        public double EInicial { get; set; }
        public double CEntradas { get; set; }
        public double CSalidas { get; set; }
        public double CCostoInicial { get; set; }
        public double CCostoEntradas { get; set; }

        public double CCostoSalidas { get; set; }

        public int CCONTROLEXISTENCIA { get; set; }

        public int Tipo { get; set; }

        public String CNUMEROLOTE { get; set; }

        /// <summary>
        /// DateTime is a value type, so if this is never assigned it holds DateTime.MinValue rather
        /// than null, and that value passes straight into ExpirationDate. The same holds for
        /// CFECHAPEDIMENTO.
        /// </summary>
        public DateTime CFECHACADUCIDAD { get; set; }
        public String CPEDIMENTO { get; set; }

        public DateTime CFECHAPEDIMENTO { get; set; }

        public int CNUMADUANA { get; set; }

        public String CADUANA { get; set; }

        public String CCLAVESAT { get; set; }

        public double CTIPOCAMBIO { get; set; }
    

        public String Caracteristica1 { get; set; }

        public String Caracteristica2 { get; set; }

        public String Caracteristica3 { get; set; }
        public int ProductoHijo { get; set; }

        public String CNUMEROSERIE { get; set; }

        public int CESTADO { get; set; }


        /// <summary>
        /// Maps field by field, only renaming: Tipo becomes TypeMovement, ProductoHijo becomes
        /// ProductSon and CCONTROLEXISTENCIA becomes ExistenceControl. Every row property is
        /// assigned once, so a new column needs both a property and a line here. A null string
        /// column stays null in the domain object.
        /// </summary>
        public ProductInventory ToDomain()
        {
            return new ProductInventory()
            {

                IdProducto = CIDPRODUCTO,
                ProductCode = CCODIGOPRODUCTO,
               ProductName = CNOMBREPRODUCTO,
                IdBaseUnit = CIDUNIDADBASE,
                Abbreviation = CABREVIATURA,
                IdWareHouse = CIDALMACEN,
               WareHouseCode = CCODIGOALMACEN,
               WareHouseName = CNOMBREALMACEN,
               InitialExistence= EInicial,
               ExistenceIncome = CEntradas,
               ExistenceOutputs = CSalidas,
               InitialCost = CCostoInicial,
               CostIncome = CCostoEntradas,
              CostOutputs = CCostoSalidas,
              ExistenceControl = CCONTROLEXISTENCIA,
                TypeMovement = Tipo,
               LotNumber = CNUMEROLOTE,
                ExpirationDate = CFECHACADUCIDAD,
                Petition = CPEDIMENTO,
                PetitionDate = CFECHAPEDIMENTO,
                CustumsNumber = CNUMADUANA,
               Customs = CADUANA,
                KeySat = CCLAVESAT,
               ExchangeRate = CTIPOCAMBIO,
               Characteristic1 = Caracteristica1,
                Characteristic2 = Caracteristica2,
                Characteristic3 = Caracteristica3,
                ProductSon = ProductoHijo,
                NumberSerie = CNUMEROSERIE,
               Status = CESTADO

            };
        }
    }
}
