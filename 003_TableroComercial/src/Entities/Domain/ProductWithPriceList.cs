using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Collections.Generic;
using Tablero_Comercial.Domain;
using Tablero_Comercial.Domain.Utilities;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Esta clase representa la entidad de un producto, con su respectiva
    /// lista de precios.
    /// Code_Product  : El codigo del producto.
    /// Name_Product  : El nombre del producto.
    /// ArrayOf_Prices: Un array de tamaño 10, donde se guardan los precios correspondientes al producto.
    /// ValuePrice1   : Por conveniencia, para tener acceso directo al primer precio.
    /// ValuePrice2   : Por conveniencia, para tener acceso directo al segundo precio.
    /// ValuePrice3   : Por conveniencia, para tener acceso directo al tercer precio.
    /// ValuePrice4   : Por conveniencia, para tener acceso directo al cuarto precio.
    /// ValuePrice5   : Por conveniencia, para tener acceso directo al quinto precio.
    /// ValuePrice6   : Por conveniencia, para tener acceso directo al sexto precio.
    /// ValuePrice7   : Por conveniencia, para tener acceso directo al séptimo precio.
    /// ValuePrice8   : Por conveniencia, para tener acceso directo al octavo precio.
    /// ValuePrice9   : Por conveniencia, para tener acceso directo al noveno precio.
    /// ValuePrice10  : Por conveniencia, para tener acceso directo al décimo precio.
    /// </summary>
    internal class ProductWithPriceList
    {
        // Representa el código del producto.
        public string Code_Product { get; set; }
        // Representa el nombre del producto.
        public string Name_Product { get; set; }
        // Corresponde al impuesto 1 del producto.
        public double Tax1 { get; set; }
        // Corresponde al impuesto 2 del producto.
        public double Tax2 { get; set; }
        // Este array contiene todos los precios del 1 al 10, aquí se guarda el precio de cada producto.
        public double[] ArrayOf_Prices
        {
            // The getter hands out the stored array itself, so writing to an element here also
            // changes the matching ValuePriceN property.
            get { return _ArrayOf_Prices; }
            // Replacing the array also changes what ValuePrice1 to ValuePrice10 and both row
            // builders read. Its length is not checked here, but the row builders need it to match
            // the length of the applicable-flags array.
            set { _ArrayOf_Prices = value; }
        }
        // Representa el precio 1, pero se guarda en la posición 0 (ya que la base del array es 0).
        public double ValuePrice1
        {
            get { return _ArrayOf_Prices[0]; }
            set { _ArrayOf_Prices[0] = value; }
        }
        // Representa el precio 2, pero se guarda en la posición 1 (ya que la base del array es 0).
        public double ValuePrice2
        {
            get { return _ArrayOf_Prices[1]; }
            set { _ArrayOf_Prices[1] = value; }
        }
        // Representa el precio 3, pero se guarda en la posición 2 (ya que la base del array es 0).
        public double ValuePrice3
        {
            get { return _ArrayOf_Prices[2]; }
            set { _ArrayOf_Prices[2] = value; }
        }
        // Representa el precio 4, pero se guarda en la posición 3 (ya que la base del array es 0).
        public double ValuePrice4
        {
            get { return _ArrayOf_Prices[3]; }
            set { _ArrayOf_Prices[3] = value; }
        }
        // Representa el precio 5, pero se guarda en la posición 4 (ya que la base del array es 0).
        public double ValuePrice5
        {
            get { return _ArrayOf_Prices[4]; }
            set { _ArrayOf_Prices[4] = value; }
        }
        // Representa el precio 6, pero se guarda en la posición 5 (ya que la base del array es 0).
        public double ValuePrice6
        {
            get { return _ArrayOf_Prices[5]; }
            set { _ArrayOf_Prices[5] = value; }
        }
        // Representa el precio 7, pero se guarda en la posición 6 (ya que la base del array es 0).
        public double ValuePrice7
        {
            get { return _ArrayOf_Prices[6]; }
            set { _ArrayOf_Prices[6] = value; }
        }
        // Representa el precio 8, pero se guarda en la posición 7 (ya que la base del array es 0).
        public double ValuePrice8
        {
            get { return _ArrayOf_Prices[7]; }
            set { _ArrayOf_Prices[7] = value; }
        }
        // Representa el precio 9, pero se guarda en la posición 8 (ya que la base del array es 0).
        public double ValuePrice9
        {
            get { return _ArrayOf_Prices[8]; }
            set { _ArrayOf_Prices[8] = value; }
        }
        // Representa el precio 10, pero se guarda en la posición 9 (ya que la base del array es 0).
        public double ValuePrice10
        {
            get { return _ArrayOf_Prices[9]; }
            set { _ArrayOf_Prices[9] = value; }
        }

        // Metodo que regresa los datos de un producto en una tupla. El item 1 es el código del producto,
        // el ítem 2 es una lista con los datos del producto, listos para ser usados.
        // Su funcion es exclusivamente para los reportes de Lista de precios. El método normaliza el código del producto
        // para Excel, tambien filtrará los precios que no estan aplicados, y agregará el campo del código
        // y nombre del producto.
        // ArrayOf_Applicable: Un array del mismo tamaño que el array de precios, en donde, sus
        // indices seran true o false. Significa que si en la posición 1 del array está en true,
        // el precio 1 será tomado en cuenta, sino no será tomado en cuenta.
        public (string Code_Product, List<object> ValuesPriceListProduct) RowForReportPriceList_Excel(bool[] ArrayOf_Applicable)
        {
            // A length mismatch returns a pair of nulls instead of throwing, so callers must check
            // both items before using the row.
            if (ArrayOf_Applicable.Length != _ArrayOf_Prices.Length)
                return (null, null);

            // Code and name always come first, so prices start at position 2. For example, if only
            // prices 1 and 3 are marked applicable, the row is [code, name, price1, price3].
            List<object> ListOfValues = new List<object>
            {
                UtilitiesForExcel.NormaliceTextCodesForExcel(Code_Product), Name_Product
            };
            for (int i = 0; i < _ArrayOf_Prices.Length; i++)
            {
                if (ArrayOf_Applicable[i])
                    ListOfValues.Add(_ArrayOf_Prices[i]);
            }
            // The key returned is the raw Code_Product, not the text normalised for Excel that was
            // put into the row.
            return (Code_Product, ListOfValues);
        }

        /// <summary>
        /// Builds the PDF cells for one product. ColumnsSpan gives a colspan to each cell in the
        /// order the cells are added: position 0 for the code, 1 for the name, then one entry per
        /// applicable price.
        /// </summary>
        public (string Code_Product, List<PdfPCell> ColumnCells) RowForReportPriceList_PDF(int[] ColumnsSpan, bool[] ArrayOf_Applicable, iTextSharp.text.Font Font)
        {
            if (ArrayOf_Applicable.Length != _ArrayOf_Prices.Length)
                return (null, null);

            // IncrementArray moves through ColumnsSpan only when a cell is added. ColumnsSpan
            // therefore needs at least 2 entries plus one for each true flag.
            int IncrementArray = 0;
            List<PdfPCell> ListOfValues = new List<PdfPCell>();
            // Establecer el código del producto.
            ListOfValues.Add(
                new PdfPCell(new Phrase(Code_Product ?? "", Font))
                {
                    Colspan = ColumnsSpan[IncrementArray],
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    VerticalAlignment = Element.ALIGN_MIDDLE,
                    BorderWidth = 0,
                    BorderColorBottom = BaseColor.DARK_GRAY,
                    BorderWidthBottom = 1
                });
            IncrementArray++;
            // Establecer el nombre del producto.
            ListOfValues.Add(
                new PdfPCell(new Phrase(Name_Product ?? "", Font))
                {

                    Colspan = ColumnsSpan[IncrementArray],
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    VerticalAlignment = Element.ALIGN_MIDDLE,
                    BorderWidth = 0,
                    BorderColorBottom = BaseColor.DARK_GRAY,
                    BorderWidthBottom = 1
                });
            IncrementArray++;
            for (int i = 0; i < _ArrayOf_Prices.Length; i++)
            {
                if (ArrayOf_Applicable[i])
                {
                    // Establecer el precio.
                    ListOfValues.Add(
                        new PdfPCell(new Phrase(_ArrayOf_Prices[i].ToString($"C{RuntimeEnvironment.PriceDecimals}") ?? "", Font))
                        {
                            // The colspan comes from the cell's position in the row, not from the
                            // price index i. For example, if only prices 2 and 5 apply, they use
                            // ColumnsSpan[2] and ColumnsSpan[3].
                            Colspan = ColumnsSpan[IncrementArray],
                            HorizontalAlignment = Element.ALIGN_RIGHT,
                            VerticalAlignment = Element.ALIGN_MIDDLE,
                            BorderWidth = 0,
                            BorderColorBottom = BaseColor.DARK_GRAY,
                            BorderWidthBottom = 1
                        });
                    IncrementArray++;
                }
            }
            return (Code_Product, ListOfValues);
        }

        /// <summary>
        /// The array starts with 10 entries so that ValuePrice1 to ValuePrice10 (indexes 0 to 9)
        /// can be used. An array shorter than 10 makes those properties throw.
        /// </summary>
        private double[] _ArrayOf_Prices = new double[10];
    }
}
