using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Tool.Controls
{
    /// <summary>
    /// Mono's DataGridView cannot take a new row into a bound list, whatever the list: entering the
    /// new row cancels Mono's own edit, asks the BindingSource for a second item, and the next cell
    /// change throws. Under Mono the grid is therefore left unbound: its rows are filled from the
    /// BindingSource, and each edit, new row and deletion is written back to the source's list, so
    /// the dialogs keep the same model as on .NET, where the grid stays bound.
    /// </summary>
    internal static class MonoGridRows
    {
        internal static void Attach(DataGridView grid)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }
            BindingSource source = (BindingSource)grid.DataSource;
            bool filling = false;
            Func<DataGridViewRow, int, PropertyDescriptor> property = (row, column) => TypeDescriptor.GetProperties(row.Tag)[grid.Columns[column].DataPropertyName];
            Action fill = () =>
            {
                filling = true;
                grid.Rows.Clear();
                foreach (object item in source)
                {
                    DataGridViewRow row = grid.Rows[grid.Rows.Add()];
                    row.Tag = item;
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        cell.Value = property(row, cell.ColumnIndex) == null ? null : property(row, cell.ColumnIndex).GetValue(item);
                    }
                }
                filling = false;
            };
            grid.DataSource = null;
            fill();
            source.ListChanged += (sender, e) => { if (e.ListChangedType == ListChangedType.Reset) fill(); };
            // The new row's cells read empty while it is the new row, so the edited value is taken.
            grid.CellValueChanged += (sender, e) =>
            {
                if (filling || e.RowIndex < 0)
                {
                    return;
                }
                DataGridViewRow row = grid.Rows[e.RowIndex];
                if (row.Tag == null)
                {
                    row.Tag = source.AddNew();
                    source.EndEdit();
                }
                if (property(row, e.ColumnIndex) != null)
                {
                    property(row, e.ColumnIndex).SetValue(row.Tag, row.Cells[e.ColumnIndex].EditedFormattedValue);
                }
            };
            // Mono deletes a row with the Delete key without raising UserDeletingRow.
            grid.RowsRemoved += (sender, e) =>
            {
                if (!filling)
                {
                    foreach (object item in source.Cast<object>().Where(i => !grid.Rows.Cast<DataGridViewRow>().Any(r => r.Tag == i)).ToArray())
                    {
                        source.Remove(item);
                    }
                }
            };
        }
    }
}
