using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lanrinex;

namespace Tool.Controls
{
    /// <summary>
    /// The constants of a configuration: a grid of names and values, with Add and Remove.
    /// ConstantsDataSource is the configuration's list of ExportParameter (the designer sets the
    /// item type first, then binds the list).
    /// </summary>
    public class Constants : UserControl
    {
        private DataGridView grid;
        private Button addButton;
        private Button removeButton;
        private BindingSource bindingSource;
        private object _dataSource;

        /// <summary>
        /// Raised after a constant has been added.
        /// </summary>
        public event EventHandler Add;

        public Constants()
        {
            // The children are placed for this size; anchored, they then follow any size the form gives.
            Size = new System.Drawing.Size(490, 206);
            bindingSource = new BindingSource();
            grid = new DataGridView
            {
                Name = "constantsGrid",
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                Location = new System.Drawing.Point(3, 3),
                Size = new System.Drawing.Size(400, 200),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                DataSource = bindingSource
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "nameColumn", DataPropertyName = "Name", HeaderText = Language.Text(LanguageConstants.Constants) });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "valueColumn", DataPropertyName = "Value", HeaderText = Language.Text(LanguageConstants.ConfigurationParametersColumParameterValue) });
            addButton = new Button { Name = "addButton", Text = Language.Text(LanguageConstants.Add), Location = new System.Drawing.Point(410, 3), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            removeButton = new Button { Name = "removeButton", Text = Language.Text(LanguageConstants.Remove), Location = new System.Drawing.Point(410, 32), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            addButton.Click += delegate { AddConstant(); };
            removeButton.Click += delegate { RemoveSelected(); };
            Controls.AddRange(new Control[] { grid, addButton, removeButton });
        }

        /// <summary>
        /// The list of constants (a Type while only the item type is known).
        /// </summary>
        public object ConstantsDataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                bindingSource.DataSource = value;
            }
        }

        public int ConstantsSelectedIndex
        {
            get { return bindingSource.Position; }
            set
            {
                if (value >= 0 && value < bindingSource.Count)
                {
                    bindingSource.Position = value;
                }
            }
        }

        /// <summary>
        /// Adds a new constant, made by the project that holds the list, at the end.
        /// </summary>
        public void AddConstant()
        {
            var list = _dataSource as IList<ExportParameter>;
            var owner = _dataSource as global::Lanrinex.LanrinexObject;
            if (list == null || owner == null)
            {
                return;
            }
            ExportParameter constant = owner.Project.CreateExportParameter(owner.GUID);
            list.Add(constant);
            RefreshUI();
            ConstantsSelectedIndex = list.Count - 1;
            if (Add != null)
            {
                Add(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes the selected constant.
        /// </summary>
        public void RemoveSelected()
        {
            var list = _dataSource as IList<ExportParameter>;
            int index = ConstantsSelectedIndex;
            if (list != null && index >= 0 && index < list.Count)
            {
                grid.EndEdit();
                list.RemoveAt(index);
                RefreshUI();
            }
        }

        /// <summary>
        /// Shows again the list's constants.
        /// </summary>
        public void RefreshUI()
        {
            bindingSource.ResetBindings(false);
        }
    }
}
