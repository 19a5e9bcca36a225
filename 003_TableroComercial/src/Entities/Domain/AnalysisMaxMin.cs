/*
 * Flat record that pairs one product movement in a warehouse with fields of its document, split
 * into the Movement and Document regions. Movement fields carry unit counts, pending units and the
 * units and ids of a destination document. All members are unchecked auto-properties, so an unset
 * Date reads as DateTime.MinValue and an unset number reads as zero.
 */
using System;

namespace Tablero_Comercial.Entities.Domain
{
    internal class AnalysisMaxMin
    {
        #region Movement
        // Identificador del producto
        public int IdProduct { get; set; }
        // Identificador de la bodega del movimiento.
        public int IDWarehouse { get; set; }
        // Número de unidades del movimiento, en las unidades del producto.
        public double Units { get; set; } 
        // Número de unidades pendientes del movimiento, en las unidades del producto.
        public double PendingUnits { get; set; } 
        public int DestinationMovement { get; set; } 
        // Documento que cancela o que esta cancelado el documento
        public int DestinationDocument { get; set; } 
        // Número de unidades cancelando, en las unidades del producto
        public double UnitsDestination { get; set; } 
        // Documento global de factura
        public int GlobalInvoiceMovement { get; set; }
        public int GlobalInvoiceVerifier { get; set; }
        #endregion

        #region Document

        // Fecha de registro del movimiento.
        public DateTime Date { get; set; } 
        // Identificador del documento
        public int IdDocument { get; set; } 
        // Modelo del documento
        public int ModelDocument { get; set; } 
        public int Returned { get; set; } 
        #endregion
    }
}
