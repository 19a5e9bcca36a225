// Stand-in for Microsoft Excel's interop assembly (Microsoft.Office.Interop.Excel): the Excel
// constants that Tablero Comercial and the export kit name, with Excel's own values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }

    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }

    /// <summary>
    /// Only xlNoChange is defined here; Excel's own enum also has xlShared and xlExclusive.
    /// </summary>
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public enum XlAutoFilterOperator { xlAnd = 1 }

    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }

    public enum XlPasteType { xlPasteFormats = -4122 }

    public enum XlColorIndex { xlColorIndexAutomatic = -4105 }

    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }

    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }

    public enum XlBorderWeight { xlThin = 2 }

    public enum XlDirection { xlUp = -4162, xlDown = -4121, xlToLeft = -4159, xlToRight = -4161 }

    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }

    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }

    public enum XlRgbColor
    {
        rgbBlack = 0,
        rgbMaroon = 128,
        rgbDarkGreen = 25600,
        rgbGreen = 32768,
        rgbYellow = 65535,
        rgbDarkSlateGray = 5197615,
        rgbMistyRose = 14804223,
        rgbLightBlue = 15128749,
        rgbSkyBlue = 15453831,
        rgbAliceBlue = 16775408,
        rgbLightCyan = 16777184,
        rgbWhite = 16777215,
    }
}
