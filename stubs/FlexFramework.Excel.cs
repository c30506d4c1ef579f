// Stand-in for FlexFramework's Excel reader (FlexFramework.Excel): a workbook read from .xlsx
// bytes, its sheets by name, rows and cell text. The reading is handed on to MiniExcel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MiniExcelLibs;

namespace FlexFramework.Excel
{
	/// <summary>The row index of the sheet's header row; data rows follow it.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : Attribute
	{
		public int Index;
		public TableAttribute(int index) { Index = index; }
	}

	/// <summary>The 0-based column a field is read from.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ColumnAttribute : Attribute
	{
		public int Index;
		public ColumnAttribute(int index) { Index = index; }
	}

	public class Row
	{
		readonly List<string> _cells;
		internal Row(List<string> cells) { _cells = cells; }
		public int Count => _cells.Count;
		public string this[int column] => column < _cells.Count ? _cells[column] : "";
	}

	public class WorkSheet
	{
		public string Name;
		public List<Row> Rows = new List<Row>();
	}

	public class WorkBook
	{
		readonly Dictionary<string, WorkSheet> _sheets = new Dictionary<string, WorkSheet>();

		public WorkBook(byte[] data)
		{
			using var stream = new MemoryStream(data);
			foreach (var name in MiniExcel.GetSheetNames(stream))
			{
				stream.Position = 0;
				var sheet = new WorkSheet { Name = name };
				foreach (IDictionary<string, object> row in MiniExcel.Query(stream, false, name, ExcelType.XLSX))
				{
					var cells = new List<string>();
					foreach (var pair in row)
					{
						int column = pair.Key.Aggregate(0, (n, c) => n * 26 + (c - 'A' + 1)) - 1;
						while (cells.Count <= column)
							cells.Add("");
						cells[column] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture) ?? "";
					}
					sheet.Rows.Add(new Row(cells));
				}
				_sheets[name] = sheet;
			}
		}

		public WorkSheet this[string name] => _sheets.TryGetValue(name, out var sheet) ? sheet : null;
	}
}
