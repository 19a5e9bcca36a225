using System.Collections.Generic;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    /// <summary>
    /// Cursor of one warehouse block of the kardex being written: the next row, the row where the
    /// titles of the block start, the rows held for the sheet and the coordinates (first and last
    /// row) that the styles are applied to afterwards. RowIteration and ListOfArraysRows are fields
    /// so the row builders can move them by reference.
    /// </summary>
    internal class SKGRPTRPT6
    {
        public int RowIteration;
        public int RowInitialTitles;
        public List<object[]> ListOfArraysRows = new List<object[]>();
        public List<(int, int)> CoordinatesTitleEntityOrWareH = new List<(int, int)>();
        public List<int> CoordinatesRowInitialInv = new List<int>();
        public List<(int, int)> CoordinatesCharact = new List<(int, int)>();
        public List<(int, int)> CoordinatesImportsTotEntityOrWareH = new List<(int, int)>();
        public List<(int, int)> CoordinatesDataWareH = new List<(int, int)>();
    }
}
