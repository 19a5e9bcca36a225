/*
 * Starts Excel through interop, adds a workbook and writes on its first sheet, top to bottom: the
 * company and title block over columns 1 to N, the merged group headings on row 7 and the column
 * headings on row 8. It then fits the heading row, widens each column, and saves the workbook
 * before Excel quits. Arguments after the third are split by whether they contain '='.
 */
namespace ExportKitExample;

using System;
using System.Drawing;
using System.Linq;

using Microsoft.Office.Interop.Excel;

using ExportKitAddInMicrosoftOfficeInteropExcel;
using ExportKitAddInMicrosoftOfficeInteropExcel.Models;

/// <summary>
/// Writes a report sheet with the export kit and saves it:
/// ExportKitExample.exe OUT.xlsx COMPANY TITLE COLUMN... [GROUP=SPAN...]
/// Each COLUMN becomes a column heading; each GROUP=SPAN a merged heading above the next SPAN columns.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		// Headings keep their command-line order; group arguments are left out here.
		var columns = args.Skip(3).Where(arg => !arg.Contains('=')).ToArray<object>();
		if (args.Length < 4 || columns.Length == 0)
		{
			Console.Error.WriteLine("usage: ExportKitExample.exe OUT.xlsx COMPANY TITLE COLUMN... [GROUP=SPAN...]");
			return 2;
		}

		var application = new Application();
		var workbook = application.Workbooks.Add();
		var worksheet = (Worksheet)workbook.Worksheets[1];
		// The group headings go on the row directly above the column headings.
		const uint specialRow = 7, headerRow = 8;

		Headers.HeaderExportWorksheetBy(new ParamsHeaderExportWorksheet
		{
			Workbook = workbook,
			Worksheet = worksheet,
			FirstColumn = 1,
			LastColumn = (uint)columns.Length,
			SystemName = "ExportKitExample",
			SystemVersion = "1.0",
			DTGeneration = DateTime.Now,
			Company = args[1],
			ExportTitle = args[2],
			DescriptionLabel1 = $"{columns.Length} columnas",
			DescriptionLabel2 = args[0],
		});

		uint leftColumn = 1;
		// leftColumn grows by each span in argument order, so A=2 B=3 places A over columns 1–2
		// and B over 3–5; ToArray runs this only once.
		var groups = args.Skip(3).Where(arg => arg.Contains('=')).Select(arg =>
		{
			// LastIndexOf lets a group name contain '='; a span that is not a number makes
			// uint.Parse throw.
			var span = uint.Parse(arg.Substring(arg.LastIndexOf('=') + 1));
			var group = new SpecialHeaderDefinition
			{
				Value = arg.Substring(0, arg.LastIndexOf('=')),
				LeftColumn = leftColumn,
				ColumnSpan = span,
				InteriorCellColor = Color.DarkBlue,
				FontColor = Color.White,
			};
			leftColumn += span;
			return group;
		}).ToArray();
		Headers.SpecialExtraColumnsHeadersBy(workbook, worksheet, specialRow, groups);

		Headers.HeaderColumnsWorksheetBy(new ParamsHeaderColumnsWorksheet
		{
			Workbook = workbook,
			Worksheet = worksheet,
			ColumnHeaders = columns,
			Row = headerRow,
			InteriorCellColor = Color.SteelBlue,
			FontColor = Color.White,
		});

		WorksheetHelper.WorksheetAutoFitNoLineSplitRow(worksheet, headerRow);
		// Columns 1 to N are widened after the autofit on the heading row.
		ColumnsHelper.IncrementColumnWidthByRange(worksheet, 1, (uint)columns.Length, 2f);

		InstanceHelper.SaveWorkbookAndQuitApplication(application, workbook, args[0]);
		Console.WriteLine($"Saved {args[0]}: {columns.Length} columns, {groups.Length} group headings, header frozen at row {headerRow}.");
		return 0;
	}
}
