// Stand-in for the host maker's Dtl.Config.Ui pane host (Dtl.Config.Ui.Controls.DtlHostControl, PaneInfo and its
// pane): a plain user control that lays out the panes added to PaneInfos one under the other, each with its title,
// and shows the tip text at the top. Members are the ones the tool calls.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dtl.Config.Ui
{
    /// <summary>A pane and the splitter that sits above it in the host.</summary>
    public class PaneInfo
    {
        public PaneInfo()
        {
            Pane = new Pane();
            Splitter = new PaneSplitter();
        }

        public Pane Pane { get; private set; }

        public PaneSplitter Splitter { get; private set; }
    }

    /// <summary>A titled panel that hosts one control, filling the space under the title.</summary>
    public class Pane : Panel
    {
        private readonly Label _title = new Label();
        private Control _hostedControl;

        public Pane()
        {
            _title.Dock = DockStyle.Top;
            _title.AutoSize = false;
            _title.Height = 18;
            _title.Font = new Font(_title.Font, FontStyle.Bold);
            Controls.Add(_title);
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public bool ShowPinButton { get; set; }

        public Control HostedControl
        {
            get { return _hostedControl; }
            set
            {
                if (_hostedControl != null)
                {
                    Controls.Remove(_hostedControl);
                }
                _hostedControl = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    Controls.Add(value);
                    value.BringToFront();
                }
            }
        }
    }

    /// <summary>The splitter between two panes; it carries the title of the pane below it.</summary>
    public class PaneSplitter : Splitter
    {
        public string Title { get; set; }
    }

    /// <summary>Adds each pane to the host panel as it is added to the list.</summary>
    public class PaneInfoCollection : Collection<PaneInfo>
    {
        private readonly Controls.DtlHostControl _owner;

        internal PaneInfoCollection(Controls.DtlHostControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, PaneInfo item)
        {
            base.InsertItem(index, item);
            _owner.LayoutPanes();
        }

        protected override void RemoveItem(int index)
        {
            Control pane = this[index].Pane;
            base.RemoveItem(index);
            _owner.hostPanel.Controls.Remove(pane);
            _owner.LayoutPanes();
        }
    }
}

namespace Dtl.Config.Ui.Controls
{
    /// <summary>
    /// The first pane fills the host; each later pane is docked below it, behind a splitter, at a
    /// third of the host's height. The tip panel sits on the right, beside the host.
    /// </summary>
    public class DtlHostControl : UserControl
    {
        protected internal Panel hostPanel;
        protected internal Panel popoutPane;
        private readonly Label _tip = new Label();
        private readonly Label _tipsText = new Label();
        private readonly PaneInfoCollection _paneInfos;

        public DtlHostControl()
        {
            hostPanel = new Panel();
            popoutPane = new Panel();
            hostPanel.Name = "hostPanel";
            popoutPane.Dock = DockStyle.Right;
            popoutPane.Width = 26;
            popoutPane.Name = "popoutPane";
            _tipsText.Dock = DockStyle.Top;
            _tipsText.Font = new Font(_tipsText.Font, FontStyle.Bold);
            _tip.Dock = DockStyle.Fill;
            popoutPane.Controls.Add(_tip);
            popoutPane.Controls.Add(_tipsText);
            Controls.Add(hostPanel);
            Controls.Add(popoutPane);
            _paneInfos = new PaneInfoCollection(this);
        }

        /// <summary>
        /// The host panel fills what the tip panel leaves, whatever order a derived control gives its
        /// children (docked, the panel placed last would lie under the tip panel with its scroll bar).
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            hostPanel.Bounds = new Rectangle(0, 0, Math.Max(ClientSize.Width - popoutPane.Width, 0), ClientSize.Height);
        }

        public PaneInfoCollection PaneInfos
        {
            get { return _paneInfos; }
        }

        /// <summary>The tip shown beside the panes.</summary>
        public string Tip
        {
            get { return _tip.Text; }
            set { _tip.Text = value; }
        }

        /// <summary>The heading of the tip.</summary>
        public string TipsText
        {
            get { return _tipsText.Text; }
            set { _tipsText.Text = value; }
        }

        internal void LayoutPanes()
        {
            hostPanel.SuspendLayout();
            hostPanel.Controls.Clear();
            for (int index = _paneInfos.Count - 1; index >= 0; index--)
            {
                PaneInfo info = _paneInfos[index];
                if (index == 0)
                {
                    info.Pane.Dock = DockStyle.Fill;
                    hostPanel.Controls.Add(info.Pane);
                    info.Pane.BringToFront();
                }
                else
                {
                    info.Pane.Dock = DockStyle.Bottom;
                    info.Pane.Height = Math.Max(hostPanel.Height / 3, 100);
                    info.Splitter.Dock = DockStyle.Bottom;
                    hostPanel.Controls.Add(info.Pane);
                    hostPanel.Controls.Add(info.Splitter);
                }
            }
            hostPanel.ResumeLayout(true);
        }
    }
}
