namespace ExportKitAddInMicrosoftOfficeInteropExcel
{
    /// <summary>
    /// Constantes para referência para exportação, apenas as que estão em <c>ExportKitAddInMicrosoftOfficeInteropExcel</c>
    /// e que podem ser muito reutilizáveis e de grande utilidade.
    /// </summary>
    public class ReferenceConstants
    {
        /// <summary>
        /// Palavra reservada em um trecho do texto para substituir a quebra de linha comum <c>\r\n</c>
        /// </summary>
        /// <remarks>Normalmente, já é um processo realizado em referencia para redefinição dos textos que quebram a linha original.
        /// Essa situação pode acontecer porque não é possível ter uma quebra de linha comum ao inserir em trecho de códigos VBA.</remarks>
        public const string LineBreakReplacementCharacter = "\" & Chr(10) & \"";

        /// <summary>
        /// Quebra de linha comum e que será alterada para se enquadrar como <see cref="LineBreakReplacementCharacter"/> quando for necessário.
        /// </summary>
        public const string LineBreakRegular = "\r\n";

        /// <summary>
        /// Código característico em forma de número para identificar falha confiável de que o <c>VBProject.VBComponents.Add</c>
        /// não proporcionou um resultado convencional no Visual Basic for Application no Excel.
        /// </summary>
        /// <remarks>Esse problema acontece porque deve estar facilitado o uso da opção "Trust access to the VBA"
        /// em <b>Trust Center</b> dentro de <c>File > Options</c></remarks>
        public const int VBACodeErrorConfidence = -2146827284;


        /// <summary>
        /// Constante de referência para a quantidade máxima de linhas aceitas no Excel, nesse caso, o formato de arquivo XLSX.
        /// </summary>
        public const int ROWS_IN_WS_XLSX = 1000000;
    }
}
