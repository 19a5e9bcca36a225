using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tablero_Comercial.Domain.Utilities;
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

        /// <summary>
        /// Columns of the kardex layout that the styles start from: the first styled column, the
        /// label of the totals (and the description), the characteristics, the units and the first
        /// of the import totals.
        /// </summary>
        public int ColumnInRange { get; set; }

        public int ColumnInTotal { get; set; }

        public int ColumnInCharact { get; set; }

        public int ColumnInUnits { get; set; }

        public int ColumnImportsTotal { get; set; }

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

        public WorksheetProperties()
        {
        }

        public WorksheetProperties(Excel.Worksheet worksheet)
        {
            Worksheet = worksheet;
        }

        /// <summary>
        /// Other names for the same sheet; excelSheet hands it out untyped.
        /// </summary>
        public Excel.Worksheet WorksheetRef { get => WorksheetAsVariable; set => WorksheetAsVariable = value; }
        public Excel.Worksheet NameWorksheet { get => WorksheetAsVariable; set => WorksheetAsVariable = value; }
        public object excelSheet => WorksheetAsVariable;

        /// <summary>
        /// Table of the sheet that the values are written into, when the report uses one.
        /// </summary>
        public Excel.ListObject ListObjectRef { get; set; }

        /// <summary>
        /// Formatting of the sheet's data blocks.
        /// </summary>
        public ControlFormatSheet ControlFormatSheet { get; set; } = new ControlFormatSheet();

        /// <summary>
        /// Identity of the sheet: its number, its name, the document type and the operation
        /// whose details it holds.
        /// </summary>
        public int Id { get; set; }
        public string WorksheetName { get; set; }
        public int IdDocumentType { get; set; }
        public string OperationSpecDetailProp { get; set; }

        /// <summary>
        /// Data of the sheet: its movements, the filter as text, the period and how long the
        /// query took.
        /// </summary>
        public List<MovementDetail> GroupEntity { get; set; }
        public string Filter { get; set; }
        public DateTime InitialDate { get; set; }
        public DateTime FinalDate { get; set; }
        public TimeSpan ElapsedTime { get; set; }

        /// <summary>
        /// Index of the name cell and last column of the sheet, and the loader that fills it.
        /// </summary>
        public int I_WSName { get; set; }
        public int I_WSFinalCol { get; set; }
        public Func<Task> functionCalled { get; set; }

        /// <summary>
        /// Product the sheet belongs to, the columns of its unit and import totals, and the
        /// series and lot columns: how many were chosen and whether they show.
        /// </summary>
        public string CurrentCodeProduct { get; set; }
        public int CantProductUnits { get; set; }
        public int CantProductImports { get; set; }
        public int SerieSelects { get; set; }
        public int LoteSelects { get; set; }
        public bool SerieVisible { get; set; }
        public bool LoteVisible { get; set; }

        /// <summary>
        /// The collected coordinates as arrays, for styling them in parallel: titles, opening
        /// inventory rows, data blocks, import totals and characteristics.
        /// </summary>
        public (int Row, int Column)[] GetTupleRange() => CoordinatesTitleEntity.ToArray();
        public int[] GetTupleRangeRowInitialInv() => CoordinatesRowInitialInv.ToArray();
        public (int Row, int Column)[] GetTupleRangeDataEntity() => CoordinatesDataEntity.ToArray();
        public (int Row, int Column)[] GetTupleRangeImportsTot() => CoordinatesImportsTotEntity.ToArray();
        public (int Row, int Column)[] GetTupleRangeCharact() => CoordinatesCharact.ToArray();
    }
}
