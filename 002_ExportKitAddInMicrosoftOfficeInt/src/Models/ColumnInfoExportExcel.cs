using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;

namespace ExportKitAddInMicrosoftOfficeInteropExcel.Models
{
    /// <summary>
    /// Informações da coluna para exportar ao do Excel
    /// </summary>
    public class ColumnInfoExportExcel
    {
        /// <summary>
        /// Informação na <see cref="DataColumn"/> como o título na coluna
        /// </summary>
        /// <remarks>Usado para referenciar também o tipo de dado que será usado apenas o nome da propriedade
        /// gerada por <see cref="DataRow.Item(string)"/></remarks>
        public object CellTitleData
        {
            get;
            set;
        }

        /// <summary>
        /// Informação se a coluna será usada para realizar a somatória na exportação em coluna do valor
        /// como em forma de função no Excel. Ao final da geração da exportação permitirá usar a coluna da
        /// somatória em uma multiplicação com a coluna de custo unítário (geralmente com base numérica de 2 casas decimais)
        /// para finalizar a exportação com um valor de custo total (Quantidade x Valor Unitário) também com 2 casas decimais.
        /// </summary>
        /// <remarks>Deve ser usado quando a informação que será realizada a somatória é numerica</remarks>
        public bool RequireTotal
        {
            // Only meaningful for numeric data, since the total is later used in a quantity × unit
            // price product rounded to 2 decimals.
            get;
            set;
        }

        /// <summary>
        /// Gerencia a formatação de cálculo <see cref="SubtotalColumn(Worksheet, string, string, string, uint, string)">SubtotalColumn</see>
        /// </summary>
        public HashSet<Action<Range>> ActionsOnColumn
        {
            // This is a HashSet, so adding the same delegate instance twice keeps only one copy.
            // The property has no initialiser and is null until assigned.
            get;
            set;
        }

        /// <summary>
        /// Descreve a propriedade usada como referência do grupo que será somada a exportação por qualquer implementação
        /// da classe <see cref="IGroupSubtotalGeneratorBy"/>
        /// </summary>
        public string KeyContextGroup
        {
            get;
            set;
        }
    }
}
