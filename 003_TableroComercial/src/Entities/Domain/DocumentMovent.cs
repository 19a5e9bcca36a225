/*
 * Holds one document-line record that extends Amount with document, customer, agent, product,
 * classification, currency and warehouse values, and reshapes it into the row objects the report
 * views use. AjustInCurrencyIfRequire scales the sales, discount and total figures by ExchangeRate
 * in place when the record's currency is not RuntimeEnvironment.IdCurrencySystem. The To...
 * methods copy whatever figures the instance holds when they are called, so whether the adjustment
 * ran first decides which currency their output is in. Several conversions take their quantity
 * from UnitsHidden rather than Units. ToABCEntity chooses which entity's id, code and name to
 * carry from its ByWay argument. Clone and the two detail-row builders return new instances and
 * leave this one unchanged.
 */
using System;
using Tablero_Comercial.Domain;
using ViewModelsBase = Tablero_Comercial.Domain.ViewModelsBase;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Inherits from Amount the sales, discount, cost, utility and margin figures, each with a
    /// Hidden counterpart, which the conversions below copy across.
    /// </summary>
    class  DocumentMovent : Amount,ICloneable
    {
        #region AUX PROP.
        public int IdDocument { get; set; }

        public int IdCustumer { get; set; }

        public string CodeCustumer { get; set; }

        public string NameCustumer { get; set; }

        public string Serie { get; set; }

        public double Invoice { get; set; }

        public DateTime Date { get; set; }

        public int Returned { get; set; }

        public int ModelDocument { get; set; }

        public int IdAgent { get; set; }

        public string CodeAgent { get; set; }

        public string NameAgent { get; set; }

        public int IdConceptDocument { get; set; }

        public string CodeConcept { get; set; }

        public string ConceptDocument { get; set; }

        public int DestinationDocument { get; set; }

        public int GlobalInvoiceMovement { get; set; }

        public int GlobalInvoiceVerifier { get; set; }

        public int IdMovent { get; set; }

        public int IdProduct { get; set; }

        public string CodeProduct { get; set; }

        public string NameProduct { get; set; }

        public int TypeProduct { get; set; }

        public double Units { get; set; }

        public double PriceProduct { get; set; }

        public int AffectsStocks { get; set; }

        public int HiddenMovement { get; set; }

        public double PendingUnits { get; set; }

        public int DestinationMovent { get; set; }

        public double UnitsDestination { get; set; }

        public int IdClassificationValue1 { get; set; }

        public int IdClassificationValue2 { get; set; }

        public int IdClassificationValue3 { get; set; }

        public int IdClassificationValue4 { get; set; }

        public int IdClassificationValue5 { get; set; }

        public int IdClassificationValue6 { get; set; }

        public int IdCurrency { get; set; }

        public double ExchangeRate { get; set; }

        public int IDWarehouse { get; set; }

        /// <summary>
        /// Prefers the pending quantity when it is positive: PendingUnits 3 with Units 10 gives 3,
        /// while PendingUnits 0 or any negative value falls back to Units and gives 10. It is
        /// worked out on each read, so a clone reproduces it from its copied PendingUnits and
        /// Units.
        /// </summary>
        public double UnitsRelative => PendingUnits > 0 ? PendingUnits : Units;

        /// <summary>
        /// The quantity that ToAnalysisMaxMin, ToABCEntity, ToProduct, ToDetailDocument and
        /// ToDetailProduct use in place of Units.
        /// </summary>
        public double UnitsHidden { get; set; }
        /// <summary>
        /// AjustInCurrencyIfRequire scales this together with the sales and discount figures; of
        /// the methods below, only Clone carries it into its result.
        /// </summary>
        public double TOTAL { get; set; }

        #endregion

        /// <summary>
        /// Builds the input row for max/min stock analysis, keyed by product and warehouse, with
        /// the quantity taken from UnitsHidden and IdDocument and Date kept from the record.
        /// </summary>
        public AnalysisMaxMin ToAnalysisMaxMin()
        {
            return new AnalysisMaxMin
            {
                IdProduct = IdProduct,
                IDWarehouse = IDWarehouse,
                Units = UnitsHidden,
                Date = Date,
                IdDocument=IdDocument
            };
        }

        /// <summary>
        /// The chosen ByWay decides only which id, code and name are carried; the figures always
        /// come from UnitsHidden and the Hidden amounts. Any other ByWay value leaves Id at -1 and
        /// Code and Name null.
        /// </summary>
        public ABCEntity ToABCEntity(ViewModelsBase.ByWay param)//convertino diferenciado por el param 
        {
            string codeEntity = null;
            string nameEntity = null; ;
            // Stays -1 when no case below matches, because only a matched case overwrites it.
            int numberEntity = -1;
            switch (param)
            {
                case ViewModelsBase.ByWay.Agent:
                    numberEntity = IdAgent;
                    codeEntity = CodeAgent;
                    nameEntity = NameAgent;
                    break;
                case ViewModelsBase.ByWay.Product:
                    numberEntity = IdProduct;
                    codeEntity = CodeProduct;
                    nameEntity = NameProduct;
                    break;
                case ViewModelsBase.ByWay.Customer:
                    numberEntity = IdCustumer;
                    codeEntity = CodeCustumer;
                    nameEntity = NameCustumer;
                    break;
                default:
                    break;
            }
            // Code and Name are normalized and newlines become spaces so every entity fits on one
            // line; a null code or name stays null, as it does for an unmapped ByWay.
            return new ABCEntity
            {
                Id = numberEntity,
                Code = codeEntity?.Normalize().Replace("\n", " "),
                Name = nameEntity?.Normalize().Replace("\n", " "),
                Units = UnitsHidden,
                Net = SalesAmountHidden,
                Discount = DiscountHidden,
                Cost = AmountCostHidden,
                Utility = UtilityHidden,
                Margin = MarginHidden
            };
        }

        /// <summary>
        /// Maps a product classification choice to its IdClassificationValue property, so
        /// Classification3 returns IdClassificationValue3. Any other enum value returns 0, which is
        /// also the default of an unset int property, so a caller cannot tell the two results
        /// apart.
        /// </summary>
        public int GetPropIdClassifier(Entities.Database.ClassificatioProduct classifier)
        {
            switch (classifier)
            {
                case Entities.Database.ClassificatioProduct.Classification1:
                    return IdClassificationValue1;
                case Entities.Database.ClassificatioProduct.Classification2:
                    return IdClassificationValue2;
                case Entities.Database.ClassificatioProduct.Classification3:
                    return IdClassificationValue3;
                case Entities.Database.ClassificatioProduct.Classification4:
                    return IdClassificationValue4;
                case Entities.Database.ClassificatioProduct.Classification5:
                    return IdClassificationValue5;
                case Entities.Database.ClassificatioProduct.Classification6:
                    return IdClassificationValue6;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Converts into system currency in place, for example SalesAmount 150 with ExchangeRate 20
        /// becomes 3000. A second call multiplies again and turns 3000 into 60000. Cost, utility
        /// and margin figures are not scaled here.
        /// </summary>
        public void AjustInCurrencyIfRequire()
        {
            // Only the currency ids are compared; when they match, nothing changes, whatever
            // ExchangeRate holds.
            if (RuntimeEnvironment.IdCurrencySystem != IdCurrency)
            {
                //if current is different currency to system total multiply

                if (!double.IsNaN(SalesAmount) && SalesAmount != 0)
                    SalesAmount *= ExchangeRate;

                // Zero values are skipped, so they stay 0 even when ExchangeRate is NaN or
                // infinite, where 0 times the rate would give NaN. NaN values are skipped as well
                // and stay NaN.
                if (!double.IsNaN(SalesAmountHidden) && SalesAmountHidden != 0)
                    SalesAmountHidden *= ExchangeRate;

                if (!double.IsNaN(Discount) && Discount != 0)
                    Discount *= ExchangeRate;

                if (!double.IsNaN(DiscountHidden) && DiscountHidden != 0)
                    DiscountHidden *= ExchangeRate;

                if (!double.IsNaN(TOTAL) && TOTAL != 0)
                    TOTAL *= ExchangeRate;

            }

        }

        /// <summary>
        /// Copies every settable property this class declares, plus the Amount figures it names.
        /// Strings are shared references, and because .NET strings are immutable the copy and the
        /// original cannot change each other through them. UnitsRelative follows from the copied
        /// units.
        /// </summary>
        public object Clone()
        {
            return new DocumentMovent()
            {

                IdDocument = IdDocument,
                IdCustumer = IdCustumer,
                CodeCustumer = CodeCustumer,
                NameCustumer = NameCustumer,
                Serie = Serie,
                Invoice = Invoice,
                Date = Date,
                Returned = Returned,
                ModelDocument = ModelDocument,
                IdAgent = IdAgent,
                CodeAgent = CodeAgent,
                NameAgent = NameAgent,
                IdConceptDocument = IdConceptDocument,
                CodeConcept = CodeConcept,
                ConceptDocument = ConceptDocument,
                DestinationDocument = DestinationDocument,
                GlobalInvoiceMovement = GlobalInvoiceMovement,
                GlobalInvoiceVerifier = GlobalInvoiceVerifier,
                IdMovent = IdMovent,
                IdProduct = IdProduct,
                CodeProduct = CodeProduct,
                NameProduct = NameProduct,
                TypeProduct = TypeProduct,
                Units = Units,
                PriceProduct = PriceProduct,
                AffectsStocks = AffectsStocks,
                HiddenMovement = HiddenMovement,
                PendingUnits = PendingUnits,
                DestinationMovent = DestinationMovent,
                UnitsDestination = UnitsDestination,
                IdClassificationValue1 = IdClassificationValue1,
                IdClassificationValue2 = IdClassificationValue2,
                IdClassificationValue3 = IdClassificationValue3,
                IdClassificationValue4 = IdClassificationValue4,
                IdClassificationValue5 = IdClassificationValue5,
                IdClassificationValue6 = IdClassificationValue6,
                IdCurrency = IdCurrency,
                ExchangeRate = ExchangeRate,
                UnitsHidden = UnitsHidden,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
                MarginHidden = MarginHidden,
                TOTAL = TOTAL,
                IDWarehouse=IDWarehouse
            };


        }

        /// <summary>
        /// Reduces the record to a plain Amount that holds only the sales, discount, cost, utility
        /// and margin figures and their Hidden counterparts.
        /// </summary>
        public Amount ToAmount()
        {
            return new Amount
            {
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
                MarginHidden = MarginHidden
            };
        }

       /// <summary>
       /// Turns one record into a yearly customer row. Its figures go into the slot for the
       /// record's month and are also set as the row's totals, with Number fixed at 0.
       /// </summary>
       public AnualCustomer ToAnualCustomer()
        {
            int month = Date.Month;

            Amount amountOfMonth = new Amount()
            {
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
                MarginHidden = MarginHidden
            };

            //other months stay in null
            Amount[] amounts = new Amount[12];
            // Date.Month runs from 1 to 12, so month - 1 indexes 0 to 11; a March date fills
            // amounts[2]. A default Date, which falls in January of year 1, fills amounts[0].
            amounts[month - 1] = amountOfMonth;

            return new AnualCustomer
            {
                Id = IdCustumer,
                Number = 0,
                Code = CodeCustumer,
                Name = NameCustumer,
                Amounts = amounts,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
                MarginHidden = MarginHidden
            };
        }

        /// <summary>
        /// Builds a header row for a detail view. Only document, customer, agent and concept values
        /// are set, and the product, unit and amount properties are left unassigned.
        /// </summary>
        public DocumentMovent ToDocumentMovementForDetailRowTitle()
        {
            return new DocumentMovent()
            {
                 IdDocument = IdDocument,
                IdCustumer = IdCustumer,
                CodeCustumer = CodeCustumer,
                NameCustumer = NameCustumer,
                Serie = Serie,
                Invoice = Invoice,
                Date = Date,
                ModelDocument = ModelDocument,
                IdAgent = IdAgent,
                CodeAgent = CodeAgent,
                NameAgent = NameAgent,
                IdConceptDocument = IdConceptDocument,
                ConceptDocument = ConceptDocument,
                DestinationDocument = DestinationDocument,
            };
        }

        /// <summary>
        /// Builds the content row that sits under that header. It repeats the header values and
        /// adds movement, product, unit, amount, classification and currency values; TOTAL,
        /// PriceProduct, TypeProduct, IDWarehouse and MarginHidden are not assigned.
        /// </summary>
        public DocumentMovent ToDocumentMovementForDetailRowContent()
        {
            return new DocumentMovent()
            {
                IdDocument = IdDocument,
                IdCustumer = IdCustumer,
                CodeCustumer = CodeCustumer,
                NameCustumer = NameCustumer,
                Serie = Serie,
                Invoice = Invoice,
                Date = Date,
                ModelDocument = ModelDocument,
                IdAgent = IdAgent,
                CodeAgent = CodeAgent,
                NameAgent = NameAgent,
                IdConceptDocument = IdConceptDocument,
                ConceptDocument = ConceptDocument,
                DestinationDocument = DestinationDocument,
                Returned = Returned,
                IdMovent = IdMovent,
                IdProduct = IdProduct,
                CodeProduct = CodeProduct,
                NameProduct = NameProduct,
                AffectsStocks = AffectsStocks,
                HiddenMovement = HiddenMovement,
                DestinationMovent = DestinationMovent,
                GlobalInvoiceMovement = GlobalInvoiceMovement,
                Units = Units,
                PendingUnits = PendingUnits,
                UnitsHidden = UnitsHidden,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
                IdClassificationValue1 = IdClassificationValue1,
                IdClassificationValue2 = IdClassificationValue2,
                IdClassificationValue3 = IdClassificationValue3,
                IdClassificationValue4 = IdClassificationValue4,
                IdClassificationValue5 = IdClassificationValue5,
                IdClassificationValue6 = IdClassificationValue6,
                IdCurrency = IdCurrency,
                ExchangeRate = ExchangeRate
            };
        }


        /// <summary>
        /// Builds a product row keyed by IdProduct with Number 0; Units comes from UnitsHidden, not
        /// from Units.
        /// </summary>
        public Product ToProduct()
        {
            return new Product
            {
                Id = IdProduct,
                Number = 0,
                Code = CodeProduct,
                Name = NameProduct,
                TypeProduct = TypeProduct,
                Units = UnitsHidden,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
            };
        }

        /// <summary>
        /// Builds an agent row keyed by IdAgent with Number 0, carrying the record's figures but no
        /// unit count.
        /// </summary>
        public AgentOrCustumer ToAgent()
        {
            return new AgentOrCustumer
            {
                Id = IdAgent,
                Number = 0,
                Code = CodeAgent,
                Name = NameAgent,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
            };
        }

        /// <summary>
        /// Builds a customer row that also carries the agent's code and name as the alternate
        /// entity, so the agent appears beside the customer.
        /// </summary>
        public AgentOrCustumer ToCustomer()
        {
            return new AgentOrCustumer
            {
                Id = IdCustumer,
                Number = 0,
                Code = CodeCustumer,
                Name = NameCustumer,
                CodeAltEntity = CodeAgent,
                NameAltEntity = NameAgent,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
            };
        }

        /// <summary>
        /// Builds a document row keyed by IdDocument, with customer and agent code and name and
        /// UnitsHidden as the quantity.
        /// </summary>
        public DetailDocument ToDetailDocument()
        {
            return new DetailDocument
            {
                Id = IdDocument,
                Number = 0,
                Serie = Serie,
                Invoice = Invoice,
                Date = Date,
                CodeCustumer = CodeCustumer,
                NameCustumer = NameCustumer,
                CodeAgent = CodeAgent,
                NameAgent = NameAgent,
                UnitsHidden=UnitsHidden,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
            };
        }

        /// <summary>
        /// Builds a product detail row keyed by IdProduct that keeps the customer and agent code
        /// and name next to the product's own.
        /// </summary>
        public DetailProduct ToDetailProduct()
        {
            return new DetailProduct
            {
                Id = IdProduct,
                Number = 0,
                CodeCustumer = CodeCustumer,
                NameCustumer = NameCustumer,
                CodeAgent = CodeAgent,
                NameAgent = NameAgent,
                CodeProduct = CodeProduct,
                NameProduct = NameProduct,
                TypeProduct = TypeProduct,
                UnitsHidden=UnitsHidden,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
            };
        }

        /// <summary>
        /// Builds a document utility row with document, concept and currency values and every
        /// figure including MarginHidden. IdCurrency and ExchangeRate are carried along, so the
        /// amounts are in whatever currency this instance holds at the time of the call.
        /// </summary>
        public DocumentUtility ToDocumentUtility()
        {
            return new DocumentUtility
            {
                Id = IdDocument,
                Number = 0,
                Serie = Serie,
                Invoice = Invoice,
                Date = Date,
                CodeCustumer = CodeCustumer,
                NameCustumer = NameCustumer,
                Returned = Returned,
                ModelDocument = ModelDocument,
                CodeAgent = CodeAgent,
                NameAgent = NameAgent,
                IdConceptDocument = IdConceptDocument,
                ConceptDocument = ConceptDocument,
                DestinationDocument = DestinationDocument,
                GlobalInvoiceMovement = GlobalInvoiceMovement,
                PendingUnits = PendingUnits,
                SalesAmount = SalesAmount,
                SalesAmountHidden = SalesAmountHidden,
                Discount = Discount,
                DiscountHidden = DiscountHidden,
                AmountCost = AmountCost,
                AmountCostHidden = AmountCostHidden,
                Utility = Utility,
                UtilityHidden = UtilityHidden,
                Margin = Margin,
                MarginHidden=MarginHidden,
                IdCurrency = IdCurrency,
                ExchangeRate = ExchangeRate
            };
        }
    }
}
