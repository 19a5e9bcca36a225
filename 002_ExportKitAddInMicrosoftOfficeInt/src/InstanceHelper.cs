using System;

using Office = Microsoft.Office.Interop.Excel;

namespace ExportKitAddInMicrosoftOfficeInteropExcel;

public static class InstanceHelper
{
	public static void SaveWorkbookAndQuitApplication(this Office.Application application, Office.Workbook workbook, string filepath)
	{
		// Restores settings usually disabled for bulk writes, so the saved file and the
		// application behave normally.
		workbook.Application.ScreenUpdating = true;
		workbook.Application.EnableEvents = true;
		workbook.Application.Calculation = Office.XlCalculation.xlCalculationAutomatic;

		application.DisplayAlerts = false;

		workbook.SaveAs(
				filepath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing
				, AccessMode: Office.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing
				, Type.Missing
			);
		// Close after SaveAs saves again to the same path before Quit ends the application.
		workbook.Close(true, filepath, Type.Missing);
		// Alerts were off for SaveAs and Close, so no overwrite prompt blocked the hidden
		// instance; they are restored with the other settings before Quit.
		application.DisplayAlerts = true;
		application.Quit();
	}
}
