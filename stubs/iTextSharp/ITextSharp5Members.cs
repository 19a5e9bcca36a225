// Stand-in for the iTextSharp 5 members that Tablero Comercial calls and that the served port
// iTextSharp.LGPLv2.Core (iTextSharp 4.1.6 lineage, same namespaces) names otherwise or lacks.
// C# 14 extension members over the port's own members; compiled into Tablero Comercial itself
// (global namespace, so every file sees them).
using iTextSharp.text;
using iTextSharp.text.pdf;

internal static class ITextSharp5Members
{
    extension(BaseColor)
    {
        public static BaseColor WHITE => BaseColor.White;
        public static BaseColor BLACK => BaseColor.Black;
        public static BaseColor BLUE => BaseColor.Blue;
        public static BaseColor DARK_GRAY => BaseColor.DarkGray;
    }

    extension(PageSize)
    {
        public static Rectangle LETTER => PageSize.Letter;
    }

    extension(Chunk)
    {
        public static Chunk NEWLINE => Chunk.Newline;
    }

    extension(Font)
    {
        /// <summary>iTextSharp 5's Font.FontFamily.X: the port's int constant Font.X.</summary>
        public static FontFamilies FontFamily => default;
    }

    internal readonly struct FontFamilies
    {
        public int HELVETICA => Font.HELVETICA;
        public int COURIER => Font.COURIER;
    }

    extension(PdfName)
    {
        public static PdfName PICKTRAYBYPDFSIZE => PdfName.Picktraybypdfsize;
    }

    extension(PdfBoolean)
    {
        public static PdfBoolean PDFTRUE => PdfBoolean.Pdftrue;
    }

    extension(PdfWriter writer)
    {
        /// <summary>Leading of the first line; set before the document is opened.</summary>
        public float InitialLeading { set => new PdfContentByte(writer).PdfDocument.Leading = value; }
    }

    extension(Document document)
    {
        /// <summary>The port has no language entry: the language goes to the document information as "Language".</summary>
        public bool AddLanguage(string language) => document.AddHeader("Language", language);
    }

    extension(Image image)
    {
        /// <summary>Space above the image: the port's SpacingBefore.</summary>
        public float PaddingTop { set => image.SpacingBefore = value; }
    }
}
