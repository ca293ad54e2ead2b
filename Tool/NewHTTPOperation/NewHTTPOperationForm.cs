/*
 * Lays out the first dialog for a new HTTP operation in code, then binds its two inputs to
 * NewHTTPOperationBindingObject. The name box feeds Name, which holds the typed text apart from
 * the operation. The method list feeds Method, which writes straight into the operation's request
 * type.
 */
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
        private Label nameLabel;
        private Label methodLabel;

        public NewHTTPOperationForm(NewHTTPOperationController controller)
            : base(controller)
        {
            nameLabel = new Label { Name = "nameLabel", Location = new System.Drawing.Point(12, 15), AutoSize = true, Text = Language.Text(LanguageConstants.FIRST_NAME_LABEL) };
            methodLabel = new Label { Name = "methodLabel", Location = new System.Drawing.Point(12, 43), AutoSize = true, Text = Language.Text(LanguageConstants.ADVANCED_HTTP_CUSTOM_MESSAGE_TYPE_CAPTION) };
            operationName = new TextBox { Name = "operationName", Location = new System.Drawing.Point(130, 12), Width = 188 };
            method = new ComboBox { Name = "method", Location = new System.Drawing.Point(130, 40), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            // The list's items are every value of HttpOperationType, in the enum's declared order,
            // so the list offers exactly the methods the model defines.
            method.DataSource = Enum.GetValues(typeof(HttpOperation.HttpOperationType));
            // OnPropertyChanged stores each keystroke in Name, so Validate checks the current text
            // even before the box loses focus.
            operationName.DataBindings.Add("Text", BindingObject, "Name", true, DataSourceUpdateMode.OnPropertyChanged);
            // This binding keeps the default update mode, OnValidation, so Operation.Request.Type
            // changes when the list is validated, not on each selection.
            method.DataBindings.Add("SelectedItem", BindingObject, "Method", true);
            BindingObject.DataSource = typeof(NewHTTPOperationBindingObject);
            Controls.AddRange(new Control[] { nameLabel, operationName, methodLabel, method });
            ClientSize = new System.Drawing.Size(330, 110);
            Name = "NewHTTPOperationForm";
            Text = Language.Text(LanguageConstants.DefineHTTPOperation);
        }
    }
}
