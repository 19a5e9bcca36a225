/*
 * Holds one daily sales figure by document model, concept and payment method. It rescales Net and
 * balance into system currency when IdCurrency differs from RuntimeEnvironment.IdCurrencySystem,
 * and it derives a chart category from the document model, source system and balance.
 */
using Tablero_Comercial.Domain;

namespace Tablero_Comercial.Entities.Domain
{

    class SalesDay
    {
        public int DocumentmModel { get; set; }
        public int IdConceptDocument { get; set; }
        public int SourceSystem { get; set; }
        public double Net { get; set; }
        public string PaymentMethod { get; set; }
        public string NameConcept { get; set; }
        public double balance { get; set; }
        public int IdCurrency { get; set; }
        public double ExchangeRate { get; set; }

        public void AjustInCurrencyIfRequire()
        {
            if (RuntimeEnvironment.IdCurrencySystem != IdCurrency)
            {
                //if current is different currency to system total multiply

                if (!double.IsNaN(Net) && Net != 0)
                    Net *= ExchangeRate;

                if (!double.IsNaN(balance) && balance != 0)
                    balance *= ExchangeRate;
            }
        }

        public int CategoryDeductedInDocSalesDay//mapeo por propiedadesenel docSalesDay en el plano de LiveChart 
        {
            get
            {
                // Model 4 from system 101 gives 1 whatever the balance. Model 4 from another
                // system gives 1 when balance is 0 and 2 for any other balance, NaN included.
                // Model 5 gives 3, and anything else gives 0. An ExchangeRate of 0 in
                // AjustInCurrencyIfRequire zeroes a non-zero balance and moves the row from 2 to
                // 1.
                if (DocumentmModel == 4 && SourceSystem != 101 && balance == 0)//Cash    DIFERENT system
                    return 1;
                else if (DocumentmModel == 4 && SourceSystem == 101)//Cash      AND system
                    return 1;
                else if (DocumentmModel == 4 && SourceSystem != 101 && balance != 0)//credit    
                    return 2;
                else if (DocumentmModel == 5)//return document model
                    return 3;
                else
                    return 0;//invalid
            }
        }
    }
}
