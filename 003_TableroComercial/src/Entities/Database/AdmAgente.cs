/*
 * Holds one agent row read from the database and maps it to a search entry or to a top-ranking
 * item. The single CNETO value goes to SalesAmount or to Units, depending on which ranking method
 * the caller uses.
 */
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class AdmAgente
    {
        public int CIDAGENTE { get; set; }
        public string CCODIGOAGENTE { get; set; }
        public string CNOMBREAGENTE { get; set; }

        public double CNETO
        {
            get;
            set;
        }

        public Search ToDomain()
        {
            return new Search()
            {
                Id =CIDAGENTE,
                Code = CCODIGOAGENTE,
                Name =CNOMBREAGENTE
            };
        }

        public AgentOrCustumer ToItemTop()
        {
            return new AgentOrCustumer()
            {
                Id = CIDAGENTE,
                Code = CCODIGOAGENTE,
                Name = CNOMBREAGENTE,
                SalesAmount=CNETO
            };
        }



        /// <summary>
        /// Same mapping as ToItemTop, except CNETO goes into Units and SalesAmount keeps its
        /// default.
        /// </summary>
        public AgentOrCustumer ToItemTopUnits()
        {
            return new AgentOrCustumer()
            {
                Id = CIDAGENTE,
                Code = CCODIGOAGENTE,
                Name = CNOMBREAGENTE,
                Units = CNETO
            };
        }
    }
}
