using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tablero_Comercial.Entities.Domain
{
    /// <summary>
    /// Layout and cursor state for writing one Excel worksheet through Office Interop.
    /// </summary>
    class WorksheetProperties
    {
        /// <summary>
        /// Public field backing Worksheet, so callers can reach the same COM object directly or
        /// through the property.
        /// </summary>
        public Excel.Worksheet WorksheetAsVariable;
        public Excel.Worksheet Worksheet { get => WorksheetAsVariable;

            set => WorksheetAsVariable = value;
        }


        public int RowInitialValues { get; set; }


        /// <summary>
        /// Current row being written, as distinct from RowInitialValues where data starts.
        /// </summary>
        public int RowIteration { get; set; }

        public int Columns { get; set; }

        public int ColumnExchangeRate { get; set; }

        public int ColumnPetition { get; set; }

        public int ColumnSeries { get; set; }

        public int ColumnLote { get; set; }

        public bool RequireSeries { get; set; }

        public bool RequirePedimentos { get; set; }

        public bool RequireLotes { get; set; }

        /// <summary>
        /// Rows buffered as object arrays; starts empty, never null.
        /// </summary>
        public List<object[]> ListOfArraysRows { get; set; } = new List<object[]>();

        /// <summary>
        /// Cell coordinates collected while writing, kept so those cells can be handled as a group
        /// afterwards; all lists start empty.
        /// </summary>
        public List<(int Row, int Column)> CoordinatesCharact { get; set; } = new List<(int Row, int Column)>();
        public List<(int Row, int Column)> CoordinatesLote { get; set; } = new List<(int Row, int Column)>();

        public List<(int Row, int Column)> CoordinatesTitleEntity { get; set; } =
            new List<(int Row, int Column)>();

        public List<(int Row, int Column)> CoordinatesDataEntity { get; set; } =
            new List<(int Row, int Column)>();

        public List<(int Row, int Column)> CoordinatesImportsTotEntity { get; set; } =
            new List<(int Row, int Column)>();


        public List<int> CoordinatesRowInitialInv { get; set; } = new List<int>();
    }
}
