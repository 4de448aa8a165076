/*
 * Describes one table column by its reader index, SQL header name and FieldType, as returned by a
 * driver's GetColumnInfo.
 */
namespace WelvoVia.Centaur.PositionDatabase
{
	public class TableColumnInfo
	{
		public TableColumnInfo(int columnIndex, string header, FieldType dataType)
		{
			ColumnIndex = columnIndex;
			Header = header;
			DataType = dataType;
		}
		public string Header
		{
			get; set;
		}

		public int ColumnIndex
		{
			get; set;
		}

		public FieldType DataType
		{
			get; set;
		}
	}
}
