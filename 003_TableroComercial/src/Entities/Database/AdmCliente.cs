/*
 * Holds one customer row and maps it to a full Custumer with credit terms, to a search entry or to
 * a top-ranking item. CNETO is used only by the two ranking mappings: as SalesAmount in ToItemTop
 * and as Units in ToItemTopUnits.
 */
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database
{
    class AdmCliente
    {
        public int CIDCLIENTEPROVEEDOR { get; set; }
        public string CCODIGOCLIENTE { get; set; }
        public string CRAZONSOCIAL { get; set; }
        public int CDIASCREDITOCLIENTE { get; set; }
        public double CLIMITECREDITOCLIENTE { get; set; }

        public double CNETO
        {
            get;
            set;
        }
        /// <summary>
        /// The only mapping that carries the credit days and credit limit; CNETO is not copied.
        /// </summary>
        public Custumer ToDomain()
        {
            return new Custumer()
            {
                Id = CIDCLIENTEPROVEEDOR,
                Code = CCODIGOCLIENTE,
                Name = CRAZONSOCIAL,
                CreditDays = CDIASCREDITOCLIENTE,
                CreditLimit = CLIMITECREDITOCLIENTE
            };
        }

        /// <summary>
        /// Leaves out the credit terms and CNETO and keeps only id, code and name.
        /// </summary>
        public Search ToSearch()
        {
            return new Search()
            {
                Id = CIDCLIENTEPROVEEDOR,
                Code= CCODIGOCLIENTE,
                Name = CRAZONSOCIAL
            };
        }

        public AgentOrCustumer ToItemTop()
        {
            return new AgentOrCustumer()
            {
                Id = CIDCLIENTEPROVEEDOR,
                Code = CCODIGOCLIENTE,
                Name = CRAZONSOCIAL,
                SalesAmount=CNETO
            };
        }
        /// <summary>
        /// Mirrors ToItemTop, but CNETO goes into Units and SalesAmount keeps its default.
        /// </summary>
        public AgentOrCustumer ToItemTopUnits()
        {
            return new AgentOrCustumer()
            {
                Id = CIDCLIENTEPROVEEDOR,
                Code = CCODIGOCLIENTE,
                Name = CRAZONSOCIAL,
                Units = CNETO
            };
        }
    }
}
