using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using FlexFramework.Excel;

namespace Zensator
{
	[Serializable]
	public class JDataInfo
	{
		public virtual void OnDeserialized() {}
	}

	public class JNetData
	{
	}

	/// <summary>
	/// Reads the game's data tables from an Excel workbook into typed rows.
	/// </summary>
	[Serializable]
	public class JDataInfoManager
	{
		#region Fields
		protected static JDataInfoManager	_instance;
		#endregion

		#region Virtual Methods
		public virtual void Clear() {}
		public virtual void ImportExcelDatas(WorkBook workBook) {}
		public virtual void OnLoad() {}
		public virtual void CloneDataInfos(JDataInfoManager src) {}
		#endregion

		#region Methods
		/// <summary>
		/// The bytes are an .xlsx workbook: its sheets are imported, then OnLoad runs.
		/// </summary>
		public void ReadAllBinaryDataInfos(byte[] bytes)
		{
			ImportExcelDatas(new WorkBook(bytes));
			OnLoad();
		}

		/// <summary>
		/// Maps each data row below the [Table] header row onto a new T by its [Column] fields. A row
		/// whose cell can't be converted is dropped.
		/// </summary>
		public List<T> LoadExcelSheet<T>(WorkBook workBook, string sheetName) where T : new()
		{
			var list	= new List<T>();
			var sheet	= workBook[sheetName];
			if (sheet == null)
			{
				JLogger.WriteError("No sheet " + sheetName);
				return list;
			}

			int header	= typeof(T).GetCustomAttribute<TableAttribute>()?.Index ?? 0;
			var fields	= typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public);
			for (int r = header + 1; r < sheet.Rows.Count; r++)
			{
				var row		= sheet.Rows[r];
				var item	= new T();
				bool valid	= row.Count > 0;
				foreach (var field in fields)
				{
					var column = field.GetCustomAttribute<ColumnAttribute>();
					if (column != null && valid)
						valid = set_field(item, field, row[column.Index]);
				}

				if (valid)
					list.Add(item);
				else if (row.Count > 0)
					Debug.LogWarning(string.Format("JDataInfoManager::LoadExcelSheet - [{0}] row {1} dropped", sheetName, r));
			}
			return list;
		}

		static bool set_field(object item, FieldInfo field, string text)
		{
			var type = field.FieldType;
			if (type == typeof(string))
				field.SetValue(item, text);
			else if (string.IsNullOrEmpty(text))
				return true;
			else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
				field.SetValue(item, number);
			else if (type.IsEnum && Enum.IsDefined(type, text))
				field.SetValue(item, Enum.Parse(type, text));
			else
				return false;
			return true;
		}
		#endregion
	}
}
