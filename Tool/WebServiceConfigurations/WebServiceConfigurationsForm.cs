/*
 * Builds the editor window in code and passes each user action to the controller: selection
 * change, double-click, and the four buttons. RefreshUI reloads the list from the binding object's
 * Current collection and restores the selected index kept there. Edit, Remove and Export are
 * enabled only while a row is selected; New stays enabled.
 */
using System;
using System.Windows.Forms;

namespace Tool.WebServiceConfigurations
{
    /// <summary>
    /// The global settings editor's window: the configurations by name, and the New, Edit,
    /// Remove and Export buttons.
    /// </summary>
    public class WebServiceConfigurationsForm : BaseForm
    {
        private WebServiceConfigurationsController _controller;
        private WebServiceConfigurationsBindingObject _bo;
        internal ListBox configurations;
        internal Button newButton;
        internal Button editButton;
        internal Button removeButton;
        internal Button exportButton;

        public WebServiceConfigurationsForm(WebServiceConfigurationsController controller, WebServiceConfigurationsBindingObject bo)
            : base(controller)
        {
            _controller = controller;
            _bo = bo;
            InitializeComponent();
        }

        /// <summary>
        /// The list holds the wrapper objects themselves and shows their Name property. The list is
        /// first filled on Load, through RefreshUI, not in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            configurations = new ListBox();
            newButton = new Button();
            editButton = new Button();
            removeButton = new Button();
            exportButton = new Button();
            SuspendLayout();

            configurations.Name = "configurations";
            configurations.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            configurations.Location = new System.Drawing.Point(12, 12);
            configurations.Size = new System.Drawing.Size(360, 230);
            configurations.IntegralHeight = false;
            configurations.DisplayMember = "Name";
            configurations.SelectedIndexChanged += delegate { _controller.OnSelectionChanged(configurations.SelectedIndex); };
            configurations.DoubleClick += delegate { _controller.OnEdit(); };

            setButton(newButton, "newButton", Language.Text(LanguageConstants.BUTTON_ADD), 12, delegate { _controller.OnNew(); });
            setButton(editButton, "editButton", Language.Text(LanguageConstants.BUTTON_EDIT), 41, delegate { _controller.OnEdit(); });
            setButton(removeButton, "removeButton", Language.Text(LanguageConstants.BUTTON_REMOVE), 70, delegate { _controller.OnRemove(); });
            setButton(exportButton, "exportButton", Language.Text(LanguageConstants.BUTTON_EXPORT), 99, delegate { _controller.OnExport(); });

            ClientSize = new System.Drawing.Size(480, 290);
            MinimumSize = new System.Drawing.Size(400, 250);
            Controls.AddRange(new Control[] { configurations, newButton, editButton, removeButton, exportButton });
            Name = "WebServiceConfigurationsForm";
            Text = "WebServiceConfigurationsForm";
            Load += delegate { RefreshUI(); };
            ResumeLayout(false);
        }

        /// <summary>
        /// Stacks the buttons at x 384, 29 pixels apart (12, 41, 70, 99). They are anchored
        /// top-right, so they follow the right edge when the window is resized.
        /// </summary>
        private void setButton(Button button, string name, string text, int top, EventHandler onClick)
        {
            button.Name = name;
            button.Text = text;
            button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button.Location = new System.Drawing.Point(384, top);
            button.Size = new System.Drawing.Size(84, 23);
            button.Click += onClick;
        }

        /// <summary>
        /// The index of the selected configuration; -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get { return configurations.SelectedIndex; }
        }

        /// <summary>
        /// New is left out, because adding a configuration needs no selection.
        /// </summary>
        internal void EnableButtons(bool selected)
        {
            editButton.Enabled = selected;
            removeButton.Enabled = selected;
            exportButton.Enabled = selected;
        }

        /// <summary>
        /// Lists the configurations again, keeping the selection where it can.
        /// </summary>
        public override void RefreshUI()
        {
            base.RefreshUI();
            // The index is read before the items are cleared, because clearing can raise
            // SelectedIndexChanged, whose handler writes the new index back to the binding object.
            int index = _bo.SelectedConfigurationIndex;
            // BeginUpdate stops the list from redrawing until EndUpdate, so it is drawn once after
            // all items are added.
            configurations.BeginUpdate();
            configurations.Items.Clear();
            foreach (LanrinexDeferrableLoadWrapper wrapper in _bo.Configurations.Current)
            {
                configurations.Items.Add(wrapper);
            }
            configurations.EndUpdate();
            // Out-of-range indexes are clamped to the last item. For example, index 3 with 3 items
            // left after a removal selects item 2; with no items, it becomes -1.
            configurations.SelectedIndex = index < configurations.Items.Count ? index : configurations.Items.Count - 1;
            // Buttons are set here as well, since setting SelectedIndex to a value it already has
            // raises no event.
            EnableButtons(configurations.SelectedIndex >= 0);
        }
    }
}
