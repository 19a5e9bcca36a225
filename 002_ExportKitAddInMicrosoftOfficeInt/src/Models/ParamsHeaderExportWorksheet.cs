using System;
using Microsoft.Office.Interop.Excel;

namespace ExportKitAddInMicrosoftOfficeInteropExcel.Models
{
    /// <summary>
    /// Coleção dos parâmetros para geração de cabeçalho padrão para exportar para o Excel
    /// </summary>
    public class ParamsHeaderExportWorksheet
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
        /// Referência do inicio da coluna na planilha para as informações iniciais do cabeçalho como a primeira coluna
        /// </summary>
        public uint FirstColumn { get; set; }

        /// <summary>
        /// Referência da última coluna na planilha para as informações iniciais do cabeçalho como a ultima coluna
        /// </summary>
        public uint LastColumn { get; set; }

        /// <summary>
        /// Nome do sitema para identificar na planilha do excel enquanto informação sobre a exportação
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// Versão do sistema que será representada na planilha do excel enquanto informação sobre a exportação
        /// </summary>
        public string SystemVersion { get; set; }

        /// <summary>
        /// Data da geração da exportação
        /// </summary>
        public DateTime DTGeneration { get; set; }

        /// <summary>
        /// Nome da Empresa para identificar na planilha do excel enquanto informação sobre a exportação
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Título do relatório que será apresentado no cabeçalho da exportação
        /// </summary>
        public string ExportTitle { get; set; }


        /// <summary>
        /// Uma descrição sobre os dados que a planilha relativa a exportação irá representar de importante com base nos filtros
        /// que foram aplicados em tela exportada, esse caso está em primeira coluna.
        /// </summary>
        public string DescriptionLabel1 { get; set; }


        /// <summary>
        /// Vide <see cref="DescriptionLabel1"/>
        /// </summary>
        public string DescriptionLabel2 { get; set; }
    }
}
