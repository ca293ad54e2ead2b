using System;
using System.Windows.Forms;
using Lanrinex;

namespace Tool.NewHTTPOperation
{
    /// <summary>
    /// The new HTTP operation's name box and method list.
    /// </summary>
    public class NewHTTPOperationForm : BaseForm
    {
        private TextBox operationName;
        private ComboBox method;

        public NewHTTPOperationForm(NewHTTPOperationController controller)
            : base(controller)
        {
            operationName = new TextBox { Name = "operationName", Location = new System.Drawing.Point(12, 12), Width = 300 };
            method = new ComboBox { Name = "method", Location = new System.Drawing.Point(12, 40), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            method.DataSource = Enum.GetValues(typeof(HttpOperation.HttpOperationType));
            operationName.DataBindings.Add("Text", BindingObject, "Name", true, DataSourceUpdateMode.OnPropertyChanged);
            method.DataBindings.Add("SelectedItem", BindingObject, "Method", true);
            BindingObject.DataSource = typeof(NewHTTPOperationBindingObject);
            Controls.AddRange(new Control[] { operationName, method });
            ClientSize = new System.Drawing.Size(330, 110);
            Name = "NewHTTPOperationForm";
            Text = Language.Text(LanguageConstants.DefineHTTPOperation);
        }
    }
}
