using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using Tablero_Comercial.UI.Inventory.InventoryReport;

namespace Tablero_Comercial.Entities.Domain
{

    /// <summary>
    /// Esta clase representa un filtro de reporte, y contiene los datos del filtro, para que
    /// se le aplique a un reporte.
    /// </summary>
    internal class FilterReport : ICloneable
    {
        /// <summary>
        /// This defaults to an empty string rather than null, so the filter text can be read
        /// without checking for null unless a caller sets it to null.
        /// </summary>
        public string IdConceptDocument { get; set; } = string.Empty;

        /// <summary>
        /// The same empty-string default applies to the warehouse selection.
        /// </summary>
        public string IdWarehouseSelect { get; set; } = string.Empty;

        /// <summary>
        /// El agente o cliente se usara en cuanto este filtro se este filtrando
        /// por un agente o cliente determinado.
        /// </summary>
        public int IdAgentCustumer { get; set; } = -1;

        /// <summary>
        /// El idproducto se usara en cuanto este filtro se este filtrando
        /// por un producto determinado.
        /// </summary>
        public int IdProduct { get; set; } = -1;

        /// <summary>
        /// Codigo inicial para la consula.
        /// </summary>
        public string InitialCode { get; set; } = string.Empty;

        /// <summary>
        /// Codigo final para la se consulta.
        /// </summary>
        public string FinalCode { get; set; } = string.Empty;

        /// <summary>
        /// Codigo de cliente o proveedor inicial para la se consulta.
        /// </summary>
        public string InitialCodeCustumerProvider { get; set; } = string.Empty;

        /// <summary>
        /// Codigo de cliente o proveedor final para la se consulta.
        /// </summary>
        public string FinalCodeCustumerProvider { get; set; } = string.Empty;

        /// <summary>
        /// Codigo inicial de agente para la se consulta.
        /// </summary>
        public string InitialCodeAgent { get; set; } = string.Empty;

        /// <summary>
        /// Codigo final de agente para la se consulta.
        /// </summary>
        public string FinalCodeAgent { get; set; } = string.Empty;

        /// <summary>
        /// Codigo inicial de almacen para la consulta.
        /// </summary>
        public string InitialWareHouse { get; set; } = string.Empty;

        /// <summary>
        /// Codigo final de almacen para la se consulta.
        /// </summary>
        public string FinalWareHouse { get; set; } = string.Empty;

        /// <summary>
        /// Si esta prendido o apagado el uso de este filtro por el modelo.
        /// </summary>
        public bool IsFilterRangeByAgent { get; set; }

        /// <summary>
        /// Si esta prendido o apagado el uso de este filtro por el modelo.
        /// </summary>
        public bool IsFilterRangeByCustomer { get; set; }

        /// <summary>
        /// Si esta prendido o apagado el uso de este filtro por el modelo.
        /// </summary>
        public bool IsFilterRangeByProduct { get; set; }

        /// <summary>
        /// El código del modelo usado en el filtro.
        /// </summary>
        [Required]
        public string ModelDocument { get; set; }

        /// <summary>
        /// Unlike ModelDocument, ModelName has no Required attribute, so validation accepts a
        /// filter without it.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// La fecha inicial de la consulta.
        /// </summary>
        [Required]
        public DateTime InitialDate { get; set; }

        /// <summary>
        /// La fecha final de la consulta.
        /// </summary>
        [Required]
        public DateTime FinalDate { get; set; }

        /// <summary>
        /// Valor de la consulta elegida a realizar.
        /// </summary>
        [Required]
        public TypeReport TypeReportValue { get; set; }

        /// <summary>
        /// Determina, si agrupa o desagrupa los documentos.
        /// </summary>
        public TypeGroupDocument GroupDocument { get; set; }

        /// <summary>
        /// Document models the sales query reads for this filter: remissions, invoices and their
        /// returns for a sales report, purchases otherwise (DocumentRepository.GetDocumentSells).
        /// </summary>
        public TypeDocumentShow TypeDocumentToShow => TypeReportValue == TypeReport.DocumentSell
            ? TypeDocumentShow.Remision | TypeDocumentShow.Factura | TypeDocumentShow.DevolucionFactura | TypeDocumentShow.DevolucionRemision
            : TypeDocumentShow.Compra;

        /// <summary>
        /// Warehouses the query reads: the chosen ones when IdWarehouseSelect holds any, otherwise
        /// the profile's.
        /// </summary>
        public TypeStorageShow StoragesToShow => string.IsNullOrEmpty(IdWarehouseSelect) ? TypeStorageShow.ProfileWarehouses : TypeStorageShow.SelectedWarehouses;

        public ProductStatus ProductStatus { get; set; }

        public KardexOrder Kardex { get; set; }

        /// <summary>
        /// Guarda las clasificaciones por producto, con el fin de incluir un producto en base a las mismas.
        /// </summary>
        public List<ClassificationValue>[] ClassificationProduct { get; set; } = new List<ClassificationValue>[6];

        /// <summary>
        /// Guarda las clasificaciones por agente, con el fin de incluir un producto en base a las mismas.
        /// </summary>
        public List<ClassificationValue>[] ClassificationAgent { get; set; } = new List<ClassificationValue>[6];

        /// <summary>
        /// Guarda las clasificaciones por cliente, con el fin de incluir un producto en base a las mismas.
        /// </summary>
        public List<ClassificationValue>[] ClassificationCustumer { get; set; } = new List<ClassificationValue>[6];

        /// <summary>
        /// Guarda las clasificaciones por proveedor, con el fin de incluir un producto en base a las mismas.
        /// </summary>
        public List<ClassificationValue>[] ClassificationSupplier { get; set; } = new List<ClassificationValue>[6];

        /// <summary>
        /// Guarda las clasificaciones de tipo, para un determinado producto.
        /// </summary>
        public List<int> IdTypesProductsIncludes { get; set; } = new List<int>();

        /// <summary>
        /// Guarda, si se van a incluir los descuentos.
        /// </summary>
        public bool IsItIncludeDiscounts { get; set; } = false;

        /// <summary>
        /// Guarda, si se van a incluir los productos deshabilitados.
        /// </summary>
        public bool IsItIncludeDisabledProducts { get; set; } = false;

        #region Otros nombres de los campos del filtro

        /// <summary>
        /// Nombres con que los reportes de inventario y kardex llenan las fechas, los rangos de
        /// códigos y el ejercicio; escriben y leen los campos de arriba que usan las consultas.
        /// </summary>
        public DateTime DateStart { get => InitialDate; set => InitialDate = value; }
        public DateTime DateEnd { get => FinalDate; set => FinalDate = value; }
        public string ProductCodeStart { get => InitialCode; set => InitialCode = value; }
        public string ProductCodeEnd { get => FinalCode; set => FinalCode = value; }
        public string StoreCodeStart { get => InitialWareHouse; set => InitialWareHouse = value; }
        public string StoreCodeEnd { get => FinalWareHouse; set => FinalWareHouse = value; }
        public int Ejercicio => InitialDate.Year;

        /// <summary>
        /// Casillas del estado del producto: la que se marca fija ProductStatus; desmarcar no lo
        /// cambia.
        /// </summary>
        public bool Actives { get => ProductStatus == ProductStatus.Active; set { if (value) ProductStatus = ProductStatus.Active; } }
        public bool Inactives { get => ProductStatus == ProductStatus.Inactive; set { if (value) ProductStatus = ProductStatus.Inactive; } }
        public bool AllProducts { get => ProductStatus == ProductStatus.All; set { if (value) ProductStatus = ProductStatus.All; } }

        /// <summary>
        /// Ids de los valores de clasificación de producto a incluir, un arreglo por
        /// clasificación; se guardan en ClassificationProduct, que es lo que leen las consultas.
        /// </summary>
        public int[][] ClassificationId
        {
            get => ClassificationProduct.Select(x => x?.Select(v => v.Id).ToArray()).ToArray();
            set => ClassificationProduct = value.Select(ids => ids?.Select(id => new ClassificationValue { Id = id }).ToList()).ToArray();
        }

        #endregion

        /// <summary>
        /// Qué productos imprime el reporte de inventario.
        /// </summary>
        public ModePrintProduct ModePrintProduct { get; set; }

        /// <summary>
        /// Nivel de detalle del reporte de compras; cada nivel corre dos columnas las cifras.
        /// </summary>
        public int DetailLevelId { get; set; }

        /// <summary>
        /// Rango de folios y columnas opcionales del kardex.
        /// </summary>
        public double FolioInicial { get; set; }
        public double FolioFinal { get; set; }
        public bool IsShowSucursal { get; set; }
        public bool IsShowStore { get; set; }
        public bool IsShowCostLote { get; set; }

        /// <summary>
        /// El filtro como texto JSON, para guardarlo junto a la hoja del reporte.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Clona el objeto FilterReport.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Each classification array is rebuilt with new lists, so adding or removing values on
            // the clone does not change the original. Slots that are null stay null, and each
            // array keeps its length of six. IdTypesProductsIncludes is copied into a new list as
            // well. The ClassificationValue items themselves are shared between the two objects. A
            // classification array property set to null makes Select throw ArgumentNullException.
            // Strings, dates and flags are copied by value.
            return new FilterReport
            {
                ModelDocument = this.ModelDocument,
                ModelName = this.ModelName,
                IdConceptDocument = this.IdConceptDocument,
                IdWarehouseSelect = this.IdWarehouseSelect,
                IdAgentCustumer = this.IdAgentCustumer,
                IdProduct = this.IdProduct,
                InitialCode = this.InitialCode,
                FinalCode = this.FinalCode,
                InitialCodeCustumerProvider = this.InitialCodeCustumerProvider,
                FinalCodeCustumerProvider = this.FinalCodeCustumerProvider,
                InitialCodeAgent = this.InitialCodeAgent,
                FinalCodeAgent = this.FinalCodeAgent,
                InitialWareHouse = this.InitialWareHouse,
                FinalWareHouse = this.FinalWareHouse,
                InitialDate = this.InitialDate,
                FinalDate = this.FinalDate,
                TypeReportValue = this.TypeReportValue,
                GroupDocument = this.GroupDocument,
                ProductStatus = this.ProductStatus,
                Kardex = this.Kardex,
                ClassificationProduct = this.ClassificationProduct
                    .Select(x => x == null ? null : new List<ClassificationValue>(x)).ToArray(),
                ClassificationAgent = this.ClassificationAgent
                    .Select(x => x == null ? null : new List<ClassificationValue>(x)).ToArray(),
                ClassificationCustumer = this.ClassificationCustumer
                    .Select(x => x == null ? null : new List<ClassificationValue>(x)).ToArray(),
                ClassificationSupplier = this.ClassificationSupplier
                    .Select(x => x == null ? null : new List<ClassificationValue>(x)).ToArray(),
                IdTypesProductsIncludes = new List<int>(this.IdTypesProductsIncludes),
                IsItIncludeDiscounts = IsItIncludeDiscounts,
                IsItIncludeDisabledProducts = IsItIncludeDisabledProducts,
                IsFilterRangeByAgent = this.IsFilterRangeByAgent,
                IsFilterRangeByCustomer = this.IsFilterRangeByCustomer,
                IsFilterRangeByProduct = this.IsFilterRangeByProduct
            };
        }
    }
}
