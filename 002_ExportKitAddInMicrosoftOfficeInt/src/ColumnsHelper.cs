/*
 * Widens Excel worksheet columns through Interop, converts 1-based column numbers to letter names,
 * and splits a row of column widths into consecutive segments that fit a given space. Column
 * indexes are 1-based throughout, and zero is rejected.
 */
namespace ExportKitAddInMicrosoftOfficeInteropExcel;

using System;
using System.Collections.Generic;

using Microsoft.Office.Interop.Excel;

using ExportKitAddInMicrosoftOfficeInteropExcel.Models;

public static class ColumnsHelper
{
	public const int DateColumnWidthLimit = 13;
	public const int NamesColumnWidthLimit = 25;

	public static void IncrementColumnWidthByRange(this Worksheet worksheet, uint minColumn, uint maxColumn, float increment = 1f)
	{
		if (worksheet == null)
			throw new ArgumentNullException("worksheet", "El argumento de hoja de excel es nulo");

		if (minColumn == 0)
			throw new ArgumentOutOfRangeException("minColumn", "El argumento tiene valor cero");

		// Both bounds are inclusive, and a maxColumn below minColumn runs no iterations.
		for (int i = (int)minColumn; i <= (long)maxColumn; ++i)
		{
			dynamic column = worksheet.Columns[i, Type.Missing];

			column.ColumnWidth += increment;
		}
	}

	public static void IncrementColumnWithByEnumerable(Worksheet worksheet, IEnumerable<uint> columnsToIncrement, float increment = 1f)
	{
		if (worksheet == null)
			throw new ArgumentNullException("worksheet", "El argumento de hoja de excel es nulo");
		if (columnsToIncrement == null)
			throw new ArgumentNullException("columnsToIncrement", "La colección de indices es nula");

		// Returning here skips the loop, so a zero index in the collection goes unreported when
		// the increment is zero.
		if (increment == 0f)
			return;

		foreach (uint iterationIndex in columnsToIncrement)
		{
			int indexValue = (int)iterationIndex;

			if (indexValue == 0)
				throw new ArgumentOutOfRangeException("columnsToIncrement", "Un elemento de la colección de indices de columnas es igual a cero");

			dynamic column = worksheet.Columns[indexValue, Type.Missing];

			column.ColumnWidth += increment;
		}
	}

	public static string GetExcelColumnName(uint columnNumber)
	{
		if (columnNumber <= 0)
			throw new ArgumentOutOfRangeException("columnNumber", "El argumento es cero o menor a cero");

		int dividend = (int)columnNumber;
		string columnName = string.Empty;

		// Bijective base 26, with A as 1 and Z as 26: subtracting 1 before the modulo makes 26 map
		// to Z, not a zero digit. For 28, modulo 1 gives B and dividend becomes 1, then modulo 0
		// gives A, so the result is AB.
		while (dividend > 0)
		{
			int modulo = (dividend - 1) % 26;
			columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
			dividend = (dividend - modulo) / 26;
		}

		return columnName;
	}

	/// <summary>
	/// A column joins the current segment while the running total stays strictly below
	/// SpaceSegmentTitles; otherwise the segment is yielded and the column starts a new one. The
	/// open segment is yielded at the end, so an empty array gives one segment (1, 1, 0).
	/// </summary>
	private static IEnumerable<TitleSpaceDistribution> SegmentsTitlesStrict(float[] widthColumns, uint SpaceSegmentTitles)
	{
		int startColumn = 1, endColumn = 1;
		float totalLength = 0.0f;

		for (int i = 0; i < widthColumns.Length; ++i)
		{
			if (totalLength + widthColumns[i] < SpaceSegmentTitles)
			{
				totalLength += widthColumns[i];
				endColumn = i + 1;
			}
			else
			{
				yield return new TitleSpaceDistribution(startColumn, endColumn, totalLength);

				startColumn = i + 1;
				endColumn = i + 1;
				totalLength = widthColumns[i];
			}
		}

		yield return new TitleSpaceDistribution(startColumn, endColumn, totalLength);
	}
}
