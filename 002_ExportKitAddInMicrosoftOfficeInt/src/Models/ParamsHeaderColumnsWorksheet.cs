using Microsoft.Office.Interop.Excel;
using System.Drawing;

namespace ExportKitAddInMicrosoftOfficeInteropExcel.Models
{
    /// <summary>
    /// Coleção dos parâmetros para geração de cabeçalho padrão para exportar para o Excel no cabeçalho da coluna
    /// </summary>
    public class ParamsHeaderColumnsWorksheet
    {
        /// <summary>
        /// Propriedade que dever ser preenchida com a planilha que terá o cabeçalho
        /// </summary>
        public Workbook Workbook { get; set; }

        /// <summary>
        /// Propriedade que dever ser preenchida com a planilha que terá o cabeçalho
        /// </summary>
        public Worksheet Worksheet { get; set; }

        /// <summary>
        /// Considera a primeira coluna por padrão <c>1</c>, mas pode ser customizável por possíveis demandas
        /// </summary>
        public uint LeftColumn { get; set; } = 1;

        /// <summary>
        /// Considera os valores que serão criados de cabeçalhos de coluna para montar a coluna de cabeçalho
        /// </summary>
        /// <remarks>Na última coluna será criado limite para montagem de coluna em soma do valor de referência em <see cref="LeftColumn"/>
        /// com a quantidade de cabeçalhos informados, sendo assim, <c>IndexLastCollumn = LeftColumn + ColumnHeaders.Length - 1</c>
        /// </remarks>
        public object[] ColumnHeaders { get; set; }

        /// <summary>
        /// Linha que deve ser referenciada na criação das colunas
        /// </summary>
        public uint Row { get; set; }

        /// <summary>
        /// Cor do preenchimento da célula principal da coluna
        /// </summary>
        public Color InteriorCellColor { get; set; }

        /// <summary>
        /// Cor da fonte do conteúdo da célula principal da coluna
        /// </summary>
        public Color FontColor { get; set; }

        /// <summary>
        /// Informa se a criação das colunas do cabeçalho deve adicionar inicialmente o pré-filtro nas colunas como
        /// opção padrão por opção do Excel, por padrão já inicia como <c>true</c> para colocar.
        /// </summary>
        public bool IsWithAutoFilter { get; set; } = true;
    }
}
