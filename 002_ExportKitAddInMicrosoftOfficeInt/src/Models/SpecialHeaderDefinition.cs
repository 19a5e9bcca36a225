using System.Drawing;

namespace ExportKitAddInMicrosoftOfficeInteropExcel.Models 
{
    /// <summary>
    /// Informações adicionais de cabeçalho especial que será importado além do que já está no cabeçalho.
    /// São tratados como colunas definidas porém de maneira dinâmica de acordo com as propriedades a seguir.
    /// </summary>
    public class SpecialHeaderDefinition
    {
        /// <summary>
        /// Valor de referência para apresentar na célula do cabeçalho do excel
        /// </summary>
        public object Value
        {
            get;set;
        }

        /// <summary>
        /// Índice inicial da coluna a omitir a célula especial que será exportada, incluindo na célula também a informação de
        /// quantidade de colunas com a propriedade <see cref="ColumnSpan"/>
        /// </summary>
        public uint LeftColumn
        {
            // Column indexes are 1-based, as passed to GetExcelColumnName; for example, LeftColumn
            // 1 is column A.
            get;set;
        }

        /// <summary>
        /// Quantidade de colunas a considerar na junção de colunas em uma mesma célula que será criada no cabeçalho do Excel
        /// </summary>
        public uint ColumnSpan
        {
            // The merged range covers LeftColumn through LeftColumn + ColumnSpan - 1. The value is
            // unsigned, so a span of 0 with LeftColumn 0 would wrap around.
            get;set;
        }

        /// <summary>
        /// Cor do preenchimento dessa localização, também todas as colunas concatenadas
        /// </summary>
        public Color InteriorCellColor
        {
            get;set;
        }
        
        /// <summary>
        /// Cor da fonte dessa localização, também todas as colunas concatenadas
        /// </summary>
        public Color FontColor
        {
            get;set;
        }
    }
}
