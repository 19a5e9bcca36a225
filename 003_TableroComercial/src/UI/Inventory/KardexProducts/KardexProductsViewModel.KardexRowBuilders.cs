using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tablero_Comercial.Domain.Utilities;
using Tablero_Comercial.Domain.ViewModelsBase;
using Tablero_Comercial.Entities.Domain;
using MessageBox = System.Windows.MessageBox;

namespace Tablero_Comercial.UI.Inventory.KardexProducts
{
    partial class KardexProductsViewModel : ProductViewModelBase
    {
        #region Auxiliars

        /// <summary>
        /// Writes a full document row, including traceability columns. ExistenceControl sets three
        /// flags that decide which of lot, series and customs data the row carries, and the series
        /// flag plus control 17 decide the units and costs put in F–K.
        /// </summary>
        internal static void AddKardexRowWithTraceability(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRows, ref int RowIteration)
        {
            bool HasLote = false;
            bool HasSerie = false;
            bool HasPedimento = false;

            // The cases follow summed values: 4 sets series, 8 sets customs and 16 sets lot, while
            // 12, 20, 24 and 28 combine them. 9, 17 and 25 get the same flags as 8, 16 and 24. Any
            // other value leaves all three flags false, which gives empty lot and series cells and
            // no customs cells.
            switch (item.ExistenceControl)
            {
                case 4:
                        HasSerie = true;
                    break;
                case 8:
                case 9:
                        HasPedimento = true;
                    break;
                case 12:
                        HasPedimento = true;
                        HasSerie = true;
                    break;
                case 16:
                case 17:
                        HasLote = true;
                    break;
                case 20:
                        HasLote = true;
                        HasSerie = true;
                    break;
                case 24:
                case 25:
                        HasLote = true;
                        HasPedimento = true;
                    break;
                case 28:
                        HasLote = true;
                        HasPedimento = true;
                        HasSerie = true;
                    break;
            }
            // Columns A–E. The date is written as a DATE(year,month,day) formula, so Excel builds
            // the date from numbers rather than parsing a date string. The invoice goes through
            // the shared Excel text normalizer.
            List<object> row = new List<object>
                            {
                                string.Format("=DATE({0:yyyy,MM,dd})", item.Date),

                                item.Serie,

                                UtilitiesForExcel.NormaliceTextCodesForExcel(item.Invoice.ToString()),

                                item.NameConcept,

                                item.WareHouseName
                            };
            System.Console.WriteLine(item.Invoice);
            switch (item.AffectsStocks)
            {
                // Under series control the row counts one unit when NumberSerie is set and zero
                // when it is empty. J then holds the per-unit cost: SpecificCost 300 over Units 3
                // writes "100", and Units 0 writes "0".
                case 1:
                    //Si es afectación de almacen son entradas sino son salidas
                    if (HasSerie)
                    {
                        //Si tiene serie solo imprime las unidades como 1 y el costo promedio aparte
                         row.AddRange(new object[] {
                                                    $"{ (string.IsNullOrEmpty(item.NumberSerie) ? 0 : 1 )}",

                                                    "",

                                                     $"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}",

                                                    item.SpecificCost == 0.000000 ? "0" : $"=J{RowIteration}/F{RowIteration}",

                                                    item.Units != 0.000000 ? $"{item.SpecificCost/item.Units}" : "0",

                                                    ""
                                                   });
                    }
                    else
                    {
                        // Control 17 writes LayerUnits and that layer's share of the cost. For
                        // example, SpecificCost 300, Units 3 and LayerUnits 2 gives 300/3*2 = 200.
                        // Other controls write the whole Units and SpecificCost.
                        if (item.ExistenceControl == 17)
                        {
                            row.AddRange(new object[] {
                                                        
                                                        $"{item.LayerUnits}",

                                                        "",

                                                        $"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}",

                                                        item.SpecificCost == 0.000000 ? "0" : $"=J{RowIteration}/F{RowIteration}",

                                                         item.Units != 0.000000 ? $"{(item.SpecificCost / item.Units) * item.LayerUnits}" : "0",

                                                         ""
                            });
                        }
                        else
                        {
                            //Si no tiene serie puede tener o no pedimento y lote
                            row.AddRange(new object[] {
                                                        
                                                        $"{item.Units}",

                                                        "",

                                                        $"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}",

                                                        item.SpecificCost == 0.000000 ? "0": $"=J{RowIteration}/F{RowIteration}",

                                                        $"{item.SpecificCost}",

                                                        ""
                                                       });
                        }
                    }
                    break;
                // Exit mirror of the entry branch: the same unit and cost choices, placed in G and
                // K, with unit cost K/G.
                case 2:
                    //Si tiene serie solo imprime las unidades como 1 y el costo promedio aparte
                    if (HasSerie)
                    {
                        row.AddRange(new object[] {
                                                    "",

                                                    $"{ (string.IsNullOrEmpty(item.NumberSerie) ? 0 : 1 )}",

                                                    $"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}",

                                                     item.SpecificCost == 0.000000 ? "0" : $"=K{RowIteration}/G{RowIteration}",

                                                     "",

                                                    item.Units != 0.000000 ? $"{item.SpecificCost/item.Units}" : "0"
                                                   });
                    }
                    else
                    {
                        // Layer case as for entries, written on the exit side.
                        if (item.ExistenceControl == 17)
                        {
                            row.AddRange(new object[] {
                                                        "",

                                                        $"{item.LayerUnits}",

                                                        $"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}",

                                                        item.SpecificCost == 0.000000 ? "0" : $"=K{RowIteration}/G{RowIteration}",

                                                        "",

                                                         item.Units != 0.000000 ? $"{(item.SpecificCost / item.Units) * item.LayerUnits}" : "0"
                            });
                        }
                        else
                        {
                            //Si no tiene serie puede tener o no pedimento y lote
                            row.AddRange(new object[] {
                                                        "",

                                                        $"{item.Units}",

                                                        $"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}",

                                                        item.SpecificCost == 0.000000 ? "0": $"=K{RowIteration}/G{RowIteration}",

                                                        "",

                                                        $"{item.SpecificCost}"
                                                       });
                        }
                    }
                    break;
                default:
                    break;
            }

            // Column L: previous balance from row RowReferenceFormula plus entry cost minus exit
            // cost. It only lands in L when one of the two AffectsStocks branches above added the
            // six F–K cells.
            row.Add($"=L{RowReferenceFormula}+J{RowIteration}-K{RowIteration}");

            //Vemos si se imprimen los datos de lotes.
            if (HasLote)
            {
                // A lot of "0" or empty is treated as absent and leaves M and N blank. Otherwise M
                // gets the lot and N its expiration as a DATE formula. Every lot branch adds
                // exactly two cells, so the series number lands in O.
                if (item.LotNumber.Equals("0") ||
                    item.LotNumber.Equals(""))
                {
                    row.Add("");

                    row.Add("");
                }
                else
                {
                    row.Add(item.LotNumber);

                    row.Add(string.Format("=DATE({0:yyyy,MM,dd})", item.ExpirationDate));
                }
            }
            else
            {
                row.Add("");

                row.Add("");
            }

            // Column O. The series number is written only under series control, and it goes
            // through the same normalizer as the invoice.
            if (HasSerie)
            {
                row.Add(string.IsNullOrEmpty(item.NumberSerie) ? "" : UtilitiesForExcel.NormaliceTextCodesForExcel(item.NumberSerie.ToString()));
            }
            else
            {
                row.Add("");
            }

            //Vemos si se imprimen los datos de pedimentos.
            if (HasPedimento)
            {
                // Customs columns P–U are added only when the control includes customs. A petition
                // of "0" or empty gives six blanks. Otherwise the columns get the petition, its
                // date as a formula, CustumsNumber, Customs, KeySat and ExchangeRate. Without
                // customs control nothing is added and the array ends at O.
                if (item.Petition.Equals("0") ||
                   item.Petition.Equals(""))
                {
                    row.Add("");

                    row.Add("");

                    row.Add("");

                    row.Add("");

                    row.Add("");

                    row.Add("");
                }
                else
                {
                    row.Add(item.Petition);

                    row.Add(string.Format("=DATE({0:yyyy,MM,dd})", item.PetitionDate));

                    row.Add(item.CustumsNumber);

                    row.Add(item.Customs);

                    row.Add(item.KeySat);

                    row.Add(item.ExchangeRate);
                }
            }

            // RowIteration advances only after the array is stored, so every formula above points
            // at the row this array occupies.
            ListOfArraysRows.Add(row.ToArray());

            RowIteration++;
        }

        /// <summary>
        /// Writes a document row without traceability: A–E, then F–K and the L balance, following
        /// the same placement rules as the traceability builder. Units and SpecificCost go in raw
        /// as numbers, not strings, with no series or layer adjustment, and the array ends at L.
        /// </summary>
        internal static void AddKardexRowSimple(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRowsC_Or_L, ref int RowIteration)
        {
            List<object> row1 = new List<object>
                            {
                                string.Format("=DATE({0:yyyy,MM,dd})", item.Date),

                                item.Serie,

                                UtilitiesForExcel.NormaliceTextCodesForExcel(item.Invoice.ToString()),

                                item.NameConcept,

                                item.WareHouseName
                            };
            // 1 puts the movement on the entry side (F, J) and 2 on the exit side (G, K). Other
            // values add nothing between E and the balance formula.
            switch (item.AffectsStocks)
            {
                case 1:
                    //Si es afectación de almacen son entradas sino son salidas
                    row1.Add(item.Units);
                    
                    row1.Add("");
                    
                    row1.Add($"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}");

                    // A zero cost writes "0" instead of the J/F unit-cost formula.
                    if (item.SpecificCost == 0.000000)
                    {
                        row1.Add("0");
                    }
                    else
                    {
                        row1.Add($"=J{RowIteration}/F{RowIteration}");
                    }
                    
                    row1.Add(item.SpecificCost);
                    
                    row1.Add("");
                    
                    break;
                case 2:
                    
                    row1.Add("");
                    
                    row1.Add(item.Units);
                    
                    row1.Add($"=H{RowReferenceFormula}+F{RowIteration}-G{RowIteration}");

                    // Same zero-cost rule on the exit side, using K/G.
                    if (item.SpecificCost == 0.000000)
                    {
                        row1.Add("0");
                    }
                    else
                    {
                        row1.Add($"=K{RowIteration}/G{RowIteration}");
                    }

                    row1.Add("");

                    row1.Add(item.SpecificCost);
                                        
                    break;
                default:
                    break;
            }

            // Previous balance plus entry cost minus exit cost, as in the traceability row.
            row1.Add($"=L{RowReferenceFormula}+J{RowIteration}-K{RowIteration}");

            // Advancing after the add keeps the next row's formulas on its own sheet row.
            ListOfArraysRowsC_Or_L.Add(row1.ToArray());

            RowIteration++;
        }

        /// <summary>
        /// Document row of a movement whose lines follow below it (characteristics, series or
        /// customs entries): the movement with its units, its running stock from the row
        /// RowReferenceFormula and its costs, without traceability columns.
        /// </summary>
        internal static void OneRowPreparationOfDocumentKardex(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRows, ref int RowIteration) => AddKardexRowSimple(item, RowReferenceFormula, ref ListOfArraysRows, ref RowIteration);

        /// <summary>
        /// Opening row for a warehouse, built with the simple layout. H and L continue from row
        /// RowReferenceFormula.
        /// </summary>
        internal static void ArmInitWareHouse(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRows, ref int RowIteration) => AddKardexRowSimple(item, RowReferenceFormula, ref ListOfArraysRows, ref RowIteration);

        /// <summary>
        /// Complete row of a movement that has no lines below it, with its lot, series and customs
        /// columns; RowReferenceFormula is the row holding the previous balance.
        /// </summary>
        internal static void OneRowDocumentKardex(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRows, ref int RowIteration) => AddKardexRowWithTraceability(item, RowReferenceFormula, ref ListOfArraysRows, ref RowIteration);

        /// <summary>
        /// Same builder as OneRowDocumentKardex, so lot, series and customs columns follow
        /// ExistenceControl.
        /// </summary>
        internal static void ArmComplete(Kardex item, int RowReferenceFormula, ref List<object[]> ListOfArraysRows, ref int RowIteration) => AddKardexRowWithTraceability(item, RowReferenceFormula, ref ListOfArraysRows, ref RowIteration);

        /// <summary>
        /// Line of a characteristics movement under its document row: the characteristics and the
        /// units of that combination on the entry or exit side.
        /// </summary>
        internal static void ArmEntrada(Kardex item, ref List<object[]> ListOfArraysRows, ref int RowIteration) => AddCharacteristicsRowLocal(item, ref ListOfArraysRows, ref RowIteration);

        /// <summary>
        /// Line of a series or customs movement under its document row: the units of this series
        /// (one) or of this layer on the entry or exit side, and its lot, series and customs data in
        /// the traceability columns. It takes no part in the running stock, which the document row
        /// carries.
        /// </summary>
        internal static void OneRowKardex(Kardex item, ref List<object[]> ListOfArraysRows, ref int RowIteration)
        {
            // A set series number counts as one unit. Without one, the line counts its layer's
            // LayerUnits.
            object units = string.IsNullOrEmpty(item.NumberSerie) ? item.LayerUnits : 1;
            // Null, empty and "0" all count as absent here, for both lot and petition.
            bool hasLot = !string.IsNullOrEmpty(item.LotNumber) && item.LotNumber != "0";
            bool hasPetition = !string.IsNullOrEmpty(item.Petition) && item.Petition != "0";

            // Twenty-one cells: A–E blank, units in F for an entry or in G for an exit, and blank
            // for any other AffectsStocks. H–L stay blank, so the line adds no stock, cost or
            // balance. M–U hold lot, expiration, series and customs data, each blank when its
            // value is absent.
            ListOfArraysRows.Add(new object[] { "", "", "", "", "",
                item.AffectsStocks == 1 ? units : "", item.AffectsStocks == 2 ? units : "", "", "", "", "", "",
                hasLot ? item.LotNumber : "", hasLot ? string.Format("=DATE({0:yyyy,MM,dd})", item.ExpirationDate) : "",
                UtilitiesForExcel.NormaliceTextCodesForExcel(item.NumberSerie),
                hasPetition ? item.Petition : "", hasPetition ? string.Format("=DATE({0:yyyy,MM,dd})", item.PetitionDate) : "",
                hasPetition ? item.CustumsNumber : (object)"", hasPetition ? item.Customs : "", hasPetition ? item.KeySat : "", hasPetition ? item.ExchangeRate : (object)"" });
            // Advanced per line like the document builders, so the following document row's
            // formulas point at the correct sheet row.
            RowIteration++;
        }
        #endregion
    }
}
