namespace ExportKitAddInMicrosoftOfficeInteropExcel.Models
{
    /// <summary>
    /// Informações de distribuição do espaço do título para realizar um agrupamento das colunas para organizar a
    /// exibição na planilha do Excel.
    /// </summary>
    public class TitleSpaceDistribution {
        /// <summary>
        /// Construtor com os seguintes parâmetros:
        /// </summary>
        /// <param name="indexColumnLeft">index da coluna para agrupamento, informação precisa ser positiva.</param>
        /// <param name="indexColumnRight">index da coluna para desagruparamento, informação precisa ser positiva e maior que o <paramref name="indexColumnLeft"/>.</param>
        /// <param name="widthSegment">Espessura de largura do agrupamento de colunas para exibir na planilha.</param>
        public TitleSpaceDistribution(int indexColumnLeft, int indexColumnRight, float widthSegment) 
        {
            // The constructor does not check the documented rules (positive indexes, right index
            // greater than left), so callers must respect them.
            IndexColumnLeft = indexColumnLeft;
            IndexColumnRight = indexColumnRight;
            WidthSegment = widthSegment;
        }
        /// <summary>
        /// index da coluna para agrupamento, informação precisa ser positiva.
        /// </summary>
        public int IndexColumnLeft { get; }

        /// <summary>
        /// index da coluna para desagruparamento, informação precisa ser positiva e maior que o <see cref="IndexColumnLeft"/>.
        /// </summary>
        public int IndexColumnRight { get; }


        /// <summary>
        /// Espessura de largura do agrupamento de colunas para exibir na planilha.
        /// </summary>
        public float WidthSegment { get; }
    }
}
