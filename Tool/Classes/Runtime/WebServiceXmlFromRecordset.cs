/*
 * Converts every row of a recordset into DataSet XML with a "RecordSource" root and one "Row"
 * element per record. The constructor copies the recordset's column names, typing binary and
 * large-object columns as byte[]. AllRowsXml moves from the first row until the recordset throws
 * EndOfRecordsetException, copying each row, and then writes the data as XML.
 */
using System.Data;
using System.IO;
using TIAPI.StrongTypes;

namespace Tool.Classes.Runtime
{
	internal class WebServiceXmlFromRecordset
	{
        private IRecordset _recordset;
        private DataTable _dataTable;
        private DataSet _dataSet;
 
		public WebServiceXmlFromRecordset(IRecordset recordset)
		{
			_recordset = recordset;
			_dataSet = new DataSet("RecordSource");
			_dataTable = _dataSet.Tables.Add("Row");
	
			foreach (IColumn column in recordset.Columns)
			{
				_dataTable.Columns.Add(column.Name);
				// With a byte[] column type, DataSet writes these values as base64 text in the
				// XML.
				if (column.DataType == ColumnType.DTIME_VARBINARY || column.DataType == ColumnType.DTIME_BLOB || column.DataType == ColumnType.DTIME_ENHANCED_LOB)
				{
					_dataTable.Columns[column.Name].DataType = typeof(byte[]);
				}
			}
		}

		public string AllRowsXml
		{
		
			get
			{
				// Clearing the table first keeps repeated reads from duplicating rows.
				_dataTable.Clear();
				try
				{
					MoveFirst();
				}
				catch (EndOfRecordsetException )
				{
					// A recordset with no rows gives just the empty root element.
					return "<RecordSource/>";
				}
		
				bool moreRecords = true;
				while (moreRecords)
				{
					try
					{
						MoveNext();
					}
					catch (EndOfRecordsetException )
					{
						moreRecords = false;
					}
				}

                StringWriter dataStringWriter = new StringWriter();
				_dataSet.WriteXml(dataStringWriter);
				string output = dataStringWriter.ToString();

                StringWriter schemaStringWriter = new StringWriter();
				// The schema is written only for the debug trace and is not part of the returned
				// XML.
				_dataSet.WriteXmlSchema(schemaStringWriter);
				string schema = schemaStringWriter.ToString();

				WebServiceRuntimeTracer.Tracer.DebugTrace("Xml from recordset schema:", schema);

				return output;
			}
		}

	
		public int RowCount
		{
			get
			{
				// Returns -1 when there is no recordset.
				if (_recordset != null)
					return _recordset.RowCount;
				else 
					return -1;

			}
		}

		private void MoveFirst()
		{
			_recordset.MoveFirst();
			ProcessRow();
		}

		private void MoveNext()
		{
			_recordset.MoveNext();
			ProcessRow();
		}

		private void ProcessRow()
		{
			DataRow dataRow = _dataTable.NewRow();
			foreach (IColumn column in _recordset.Columns)
			{
				dataRow[column.Name] = column.Value;
			}
            _dataTable.Rows.Add(dataRow);
		}
	}
}
