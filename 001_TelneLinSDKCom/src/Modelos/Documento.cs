/*
 * Plain data holder with settable properties and no logic.
 */
using System;

namespace TelneLin.SDKCom.Modelos
{
    /// <summary>
    /// A relation is held three ways, by id, by code and as an optional object (concept, customer,
    /// agent); nothing here keeps the three in step.
    /// </summary>
    public class Documento
    {
        public int Id { get; set; }
        public int IdConceptoDocumento { get; set; }
        public string CodigoConcepto { get; set; }
        public ConceptoDocumento ConceptoDocumento { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// Folio is a double, so the example prints it with the default double formatting next to
        /// Serie.
        /// </summary>
        public double Folio { get; set; }
        public DateTime Fecha { get; set; }
        public int IdClienteProveedor { get; set; }
        public string CodigoClienteProveedor { get; set; }
        public ClienteProveedor ClienteProveedor { get; set; }
        public string RazonSocial { get; set; }
        public int IdAgente { get; set; }
        /// <summary>
        /// May be null; the example prints "-" for it.
        /// </summary>
        public string CodigoAgente { get; set; }
        public Agente Agente { get; set; }
        public int NumeroMoneda { get; set; }
        public double TipoDeCambio { get; set; }
        public double Importe { get; set; }
        public int SistemaDeOrigen { get; set; }
        public string Referencia { get; set; }
        public double Gasto1 { get; set; }
        public double Gasto2 { get; set; }
        public double Gasto3 { get; set; }
        public double Total { get; set; }
        public string Observaciones { get; set; }
        public string TextoExtra1 { get; set; }
        public string TextoExtra2 { get; set; }
        public string TextoExtra3 { get; set; }
        /// <summary>
        /// Fecha and FechaExtra are non-nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime FechaExtra { get; set; }
    }
}
