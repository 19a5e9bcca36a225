using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class MovimientoDetalle
    {
        public int CIDCLIENTEPROVEEDOR { get; set; }

        public String CCODIGOCLIENTE { get; set; }

        public String CRAZONSOCIAL { get; set; }

        public int CIDPRODUCTO { get; set; }

        public String CCODIGOPRODUCTO { get; set; }

        public String CNOMBREPRODUCTO { get; set; }

        public int CCONTROLEXISTENCIA { get; set; }

        public int CTIPOPRODUCTO { get; set; }

        public String CABREVIATURA { get; set; }

        public int CIDAGENTE { get; set; }

        public String CCODIGOAGENTE { get; set; }

        public String CNOMBREAGENTE { get; set; }

        public String CSERIEDOCUMENTO { get; set; }

        /// <summary>
        /// CFOLIO is a double, not an integer, and is copied to Folio with no rounding here.
        /// </summary>
        public double CFOLIO { get; set; }

        public DateTime CFECHA { get; set; }


        /// <summary>
        /// CIDDOCUMENTODE is passed on as DocumentmModel, the name used on the domain side.
        /// </summary>
        public int CIDDOCUMENTODE { get; set; }

        public int CIDMOVIMIENTO { get; set; }

        public int CIDMOVTOOWNER { get; set; }


        public int CIDALMACEN { get; set; }

        public double CUNIDADES { get; set; }
        public double CUNIDADESOCULTAS { get; set; }
        public double CUNIDADESPENDIENTES { get; set; }
        public double UnidadesDestino { get; set; }

        public int DocDestino { get; set; }

        public int CSISTORIG { get; set; }

        /// <summary>
        /// Price, net, discount, tax and total are copied independently. None of them is recomputed
        /// from the others here, so whatever figures the row holds are what the domain object
        /// shows.
        /// </summary>
        public double CPRECIO { get; set; }
        public double CNETO { get; set; }
        public double Descuento { get; set; }

        public double Impuesto { get; set; }
        public double CTOTAL { get; set; }

        public String CNUMEROLOTE { get; set; }

        /// <summary>
        /// DateTime cannot be null, so an unassigned date stays DateTime.MinValue. The same holds
        /// for CFECHAPEDIMENTO and CFECHA.
        /// </summary>
        public DateTime CFECHACADUCIDAD { get; set; }
        public String CPEDIMENTO { get; set; }
        public int CNUMADUANA { get; set; }

        public String CADUANA { get; set; }

        public DateTime CFECHAPEDIMENTO { get; set; }

        public String CCLAVESAT { get; set; }

        public String CNUMEROSERIE { get; set; }

        public int CESTADO { get; set; }

        /// <summary>
        /// The numeric characteristic ids and the text Caracteristica columns are separate values.
        /// Both sets are copied, and nothing here links an id to its text.
        /// </summary>
        public int CIDVALORCARACTERISTICA1 { get; set; }

        public int CIDVALORCARACTERISTICA2 { get; set; }

        public int CIDVALORCARACTERISTICA3 { get; set; }

        public String Caracteristica1 { get; set; }

        public String Caracteristica2 { get; set; }

        public String Caracteristica3 { get; set; }


        /// <summary>
        /// CTIPOCAMBIO is copied next to CIDMONEDA but is never multiplied into the amounts above,
        /// which are passed on exactly as they come.
        /// </summary>
        public int CIDMONEDA { get; set; }

        public double CTIPOCAMBIO { get; set; }

        /// <summary>
        /// Document-level and movement-level texts are kept apart. RefeDoc, ObseDoc and TextDoc1 to
        /// 3 go to the ReferenceDoc, ObservationsDoc and ExtraTextDoc properties, and RefeMov,
        /// ObseMov and TextMov1 to 3 go to their Mov counterparts.
        /// </summary>
        public String RefeDoc { get; set; }

        public String ObseDoc { get; set; }
        public String TextDoc1 { get; set; }
        public String TextDoc2 { get; set; }

        public String TextDoc3 { get; set; }

        public String RefeMov { get; set; }

        public String ObseMov { get; set; }

        public String TextMov1 { get; set; }
        public String TextMov2 { get; set; }

        public String TextMov3 { get; set; }

        /// <summary>
        /// The warehouse name is passed on as WarehouseMov, while the numeric CIDALMACEN goes to
        /// IdWarehouse.
        /// </summary>
        public String CNOMBREALMACEN { get; set; }

        public int IdClassPro1 { get; set; }
        public int IdClassPro2 { get; set; }
        public int IdClassPro3 { get; set; }

        public int IdClassPro4 { get; set; }
        public int IdClassPro5 { get; set; }
        public int IdClassPro6 { get; set; }

        /// <summary>
        /// The IdClassCost properties fill IdClassCust1 to IdClassCust6 on the domain object. The
        /// IdClassPro and IdClassAgent groups keep the same names on both sides.
        /// </summary>
        public int IdClassCost1 { get; set; }
        public int IdClassCost2 { get; set; }

        public int IdClassCost3 { get; set; }
        public int IdClassCost4 { get; set; }
        public int IdClassCost5 { get; set; }

        public int IdClassCost6 { get; set; }

        public int IdClassAgent1 { get; set; }
        public int IdClassAgent2 { get; set; }
        public int IdClassAgent3 { get; set; }
        public int IdClassAgent4 { get; set; }
        public int IdClassAgent5 { get; set; }
        public int IdClassAgent6 { get; set; }

      

        /// <summary>
        /// Every row property is assigned exactly one domain property, so a new column needs both a
        /// property here and a line in this initializer. Besides the renames above, CIDMOVTOOWNER
        /// becomes IdMoventOnwe and CSISTORIG becomes SourceSystem.
        /// </summary>
        public MovementDetail ToDomian()
        {
            return new MovementDetail()
            {

                IdProducto = CIDPRODUCTO,
                ProductCode= CCODIGOPRODUCTO,
                ProductName = CNOMBREPRODUCTO,
                ExistenceControl = CCONTROLEXISTENCIA,
                TypeProducto = CTIPOPRODUCTO,
                Abbreviation= CABREVIATURA,
                IdCustumerProvider = CIDCLIENTEPROVEEDOR,
                CodeCustumerProvider = CCODIGOCLIENTE,
                NameCustumerProvider = CRAZONSOCIAL,
                IdAgent = CIDAGENTE,
                CodeAgent = CCODIGOAGENTE,
               NameAgent = CNOMBREAGENTE,
                Serie = CSERIEDOCUMENTO,
                Folio= CFOLIO,
                Date = CFECHA,
                DocumentmModel = CIDDOCUMENTODE,
                IdMovent = CIDMOVIMIENTO,
                IdMoventOnwe = CIDMOVTOOWNER,
                IdWarehouse = CIDALMACEN,
               Units = CUNIDADES,
                HiddenUnits = CUNIDADESOCULTAS,
               UnitsPending = CUNIDADESPENDIENTES,
              UnitsDestination = UnidadesDestino,
              DocumentDestination = DocDestino,
                SourceSystem =CSISTORIG,
           
                Price = CPRECIO,
                Net = CNETO,
                Discounts = Descuento,
               Taxe = Impuesto,
               Total = CTOTAL,
                LotNumber = CNUMEROLOTE,
                ExpirationDate = CFECHACADUCIDAD,
                Petition = CPEDIMENTO,
                CustumsNumber = CNUMADUANA,
                Customs = CADUANA,
              PetitionDate = CFECHAPEDIMENTO,
                KeySat = CCLAVESAT,
               NumberSerie = CNUMEROSERIE,
                Status = CESTADO,
                IdCharacteristicValue1 = CIDVALORCARACTERISTICA1,
              IdCharacteristicValue2 = CIDVALORCARACTERISTICA2,
                IdCharacteristicValue3 = CIDVALORCARACTERISTICA3,
                Characteristic1 = Caracteristica1,
              Characteristic2 = Caracteristica2,
                Characteristic3 = Caracteristica3,
                IdCurrency = CIDMONEDA,
                ExchangeRate = CTIPOCAMBIO,
                ReferenceDoc = RefeDoc,
                ReferenceMov = RefeMov,
                ExtraTextDoc1 = TextDoc1,
                ExtraTextDoc2 = TextDoc2,
                ExtraTextDoc3 = TextDoc3,
                ObservationsDoc = ObseDoc,
                ObservationsMov = ObseMov,
                ExtraTextMov1 = TextMov1,
                ExtraTextMov2 = TextMov2,
                ExtraTextMov3 = TextMov3,
                WarehouseMov = CNOMBREALMACEN,
                IdClassPro1 =IdClassPro1,
                IdClassPro2 = IdClassPro2,
                IdClassPro3 = IdClassPro3,
                IdClassPro4 = IdClassPro4,
                IdClassPro5 = IdClassPro5,
                IdClassPro6 = IdClassPro6,
                IdClassCust1 = IdClassCost1,
                IdClassCust2 = IdClassCost2,
                IdClassCust3 = IdClassCost3,
                IdClassCust4 = IdClassCost4,
                IdClassCust5 = IdClassCost5,
                IdClassCust6 = IdClassCost6,
                IdClassAgent1 = IdClassAgent1,
                IdClassAgent2 = IdClassAgent2,
                IdClassAgent3 = IdClassAgent3,
                IdClassAgent4 = IdClassAgent4,
                IdClassAgent5 = IdClassAgent5,
                IdClassAgent6 = IdClassAgent6
          


             };
        }
        
    }
       
}
