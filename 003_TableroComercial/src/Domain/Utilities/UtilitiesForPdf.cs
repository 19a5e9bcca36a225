/*
 * Supplies the pieces for writing PDF reports with iTextSharp: a Document sized and margined in
 * millimetres, a file stream, and a save dialog that picks the path. DialogBy returns a path only
 * after any existing file there has passed the lock check and been deleted; a cancelled dialog or
 * a locked file gives an empty path with false.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Tablero_Comercial.Domain.Enums;
using Tablero_Comercial.Properties;
using System.IO;
using System.Windows;

namespace Tablero_Comercial.Domain.Utilities
{
    internal static class UtilitiesForPdf
    {
        internal static Document GetNewDocument(Rectangle rectanglePageSize = null, int marginLeft = 25, int marginRight = 25, int marginTop = 25, int marginBottom = 25, Orientation orientation = Orientation.Vertical)
        {
            // Margins are in millimetres; 25 mm converts to about 70.9 points (25 / 25.4 × 72).
            float left = iTextSharp.text.Utilities.MillimetersToPoints(marginLeft);
            float right = iTextSharp.text.Utilities.MillimetersToPoints(marginRight);
            float top = iTextSharp.text.Utilities.MillimetersToPoints(marginTop);
            float bottom = iTextSharp.text.Utilities.MillimetersToPoints(marginBottom);

            // Horizontal rotates the given size, or Letter when none is given; any other
            // orientation keeps the given size or falls back to upright Letter.
            if (orientation.Equals(Orientation.Horizontal))
            {
                if (rectanglePageSize != null)
                    rectanglePageSize = rectanglePageSize.Rotate();
                else
                    rectanglePageSize = PageSize.LETTER.Rotate();
            }
            else
            if (rectanglePageSize == null)
                rectanglePageSize = PageSize.LETTER;

            return new Document(rectanglePageSize, left, right, top, bottom);
        }

        internal static FileStream GetFileStreamCreateBy(string Path)
        {
            // FileMode.Create truncates an existing file; the caller owns the stream and must
            // close it.
            return new FileStream(Path, FileMode.Create);
        }

        internal static (string passPath, bool accept) DialogBy(string fileNameInitial, Window Owner = null)
        {
            string initialDir = Settings.Default.CompanyRoute + @"\Reportes Tablero";

            // The reports folder is created on first use so the dialog can open inside it.
            if (!Directory.Exists(initialDir))
                Directory.CreateDirectory(initialDir);

            FileDialog saveFiledialog = new SaveFileDialog()
            {
                InitialDirectory = initialDir,
                DefaultExt = ".pdf",
                Filter = "PDF (.pdf)|*.pdf",
                FileName = fileNameInitial,
            };

            if (saveFiledialog.ShowDialog(Owner).Value)
            {
                if (File.Exists(saveFiledialog.FileName))
                {
                    if (UtilitiesForFiles.ArchivoAbierto(new FileInfo(saveFiledialog.FileName)))
                    {
                        MessageBox.Show(
                            "No se puede generar documento PDF de exportación, el archivo se encuentra abierto y no puede ser remplazado",
                            "Advertencias PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return ("", false);
                    }

                    // The old file is removed as soon as the path is accepted, before any PDF is
                    // written.
                    File.Delete(saveFiledialog.FileName);
                }

                return (saveFiledialog.FileName, true);
            }

            return ("", false);
        }
    }
}
