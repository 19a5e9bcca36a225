using System;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Header of the document a movement line belongs to: its ids, model, series, folio, date
    /// and customer or supplier.
    /// </summary>
    class DocumentHeader
    {
        public int IdDocumentoComercial { get; set; }
        public int CveDocto { get; set; }
        public int DocumentmModel { get; set; }
        public string Serie { get; set; }
        public double Folio { get; set; }
        public DateTime Date { get; set; }
        public string CodeCustumerProvider { get; set; }
        public string NameCustumerProvider { get; set; }
    }

    /// <summary>
    /// Product or service of a movement line, with its unit and its SAT keys.
    /// </summary>
    class DocumentItem
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string Abbreviation { get; set; }
        public int IdClaveProdServicioSAT { get; set; }
        public int Id4ID5ClaveUnidadSAT { get; set; }
    }

    /// <summary>
    /// Warehouse movement of a line: its id, its group in the report, where it was carried,
    /// its units and its amounts.
    /// </summary>
    class WarehouseMovement
    {
        public int IdMovent { get; set; }
        public string KeyContextGroupLine { get; set; }
        public int DocumentDestination { get; set; }
        public double Units { get; set; }
        public double UnitsPending { get; set; }
        public double UnitsDestination { get; set; }
        public double Price { get; set; }
        public double Net { get; set; }
        public double Discounts { get; set; }
        public double Taxe { get; set; }
        public double Total { get; set; }
    }
}
