using System;
using Tablero_Comercial.Entities.Domain;

namespace Tablero_Comercial.Entities.Database.BI
{
    /// <summary>
    /// Customer joined to its saved payment analysis in BI_AnalisCliente_CSI; a customer never
    /// analysed comes with zeros and 1900-01-01 dates.
    /// </summary>
    class AnalisCliente
    {
        public int CIDCLIENTEPROVEEDOR { get; set; }
        public String CCODIGOCLIENTE { get; set; }
        public String CRAZONSOCIAL { get; set; }
        public int CDIASCREDITOCLIENTE { get; set; }
        public double CLIMITECREDITOCLIENTE { get; set; }
        public double CPCliente { get; set; }
        public DateTime UltimaActualizacion { get; set; }
        public DateTime AnalizarDesde { get; set; }
        public int VentasTotales { get; set; }
        public double PagoTiempoImport { get; set; }
        public double PagoMoratorioImport { get; set; }
        public int PagoTiempDias { get; set; }
        /// <summary>
        /// The table keeps the late-payment days as a float, so they are rounded to whole days.
        /// </summary>
        public double PagoMoratorioDias { get; set; }

        public CustomerAnalysis ToDomain()
        {
            return new CustomerAnalysis()
            {
                Id = CIDCLIENTEPROVEEDOR,
                IdCustomer = CIDCLIENTEPROVEEDOR,
                Code = CCODIGOCLIENTE,
                Name = CRAZONSOCIAL,
                CreditDays = CDIASCREDITOCLIENTE,
                CreditLimit = CLIMITECREDITOCLIENTE,
                CPCustomer = CPCliente,
                LastUpdate = UltimaActualizacion,
                AnalyzeFrom = AnalizarDesde,
                TotalSales = VentasTotales,
                PaymentTimeAmount = PagoTiempoImport,
                PaymentTimeDay = PagoTiempDias,
                DelayPaymentAmount = PagoMoratorioImport,
                DelayPaymentDay = (int)Math.Round(PagoMoratorioDias)
            };
        }
    }
}
