using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Tool.Controls
{
    /// <summary>
    /// A user control which represents a resource path text box into which parameters can be dropped.
    /// 
    /// The control can be configured with a root url which is displayed in a prefix on the text control but cannot be modified.
    /// (This can help with readability as it makes it clear which root url a resource path is using).
    /// 
    /// The root url can be separately set and read from the ResourcePathTextbox - this allows us to separate out the url from the resource path and store both separately,
    /// which hopefully will prove more convenient for users of this control.
    /// </summary>
    public class ResourcePath : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Root url shown as a fixed grey prefix. Its length marks the protected region: the first
        /// _currentUrl.Length characters of the box are the root, and everything after them is the
        /// resource path.
        /// </summary>
        private string _currentUrl;
        private IContainer components = null;
        private RichTextBox urlText;

        public ResourcePath()
        {
            InitializeComponent();
            // Starts empty rather than null because the drop, key and getter code read its Length
            // before any root is set.
            _currentUrl = "";
            urlText.DragDrop += urlText_DragDrop;
            urlText.DragEnter += urlText_DragEnter;
            urlText.AllowDrop = true;
        }

        private void urlText_DragEnter(object sender, DragEventArgs e)
        {
            // Only Parameter data can be dropped; any other drag shows the no-drop cursor.
            var parameter = e.Data.GetData(typeof(Lanrinex.Parameter)) as Lanrinex.Parameter;
            e.Effect = parameter != null ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void urlText_DragDrop(object sender, DragEventArgs e)
        {
            var parameter = e.Data.GetData(typeof(Lanrinex.Parameter)) as Lanrinex.Parameter;

            // Drag coordinates are in screen space, so they are converted before asking for a
            // character index.
            var mouseCoordinates = this.urlText.PointToClient(new System.Drawing.Point(e.X, e.Y));
            var dropLocation = this.urlText.GetCharIndexFromPosition(mouseCoordinates);

            // you should not be able to insert text before the root url (ie. between index 0 and currentUrl.Length,
            // if drop location is before this we will set it to be currentUrl.Length to force the insert to the end of the text box)
            // The +1 is to give a little forgiveness - if the user inserts the text 1 char after the rootUrl they're probably fine.
            var adjustedInsertionPoint = Math.Min(dropLocation + 1, urlText.Text.Length);

            if (parameter != null && adjustedInsertionPoint >= 0)
            {
                // Drops inside the root are moved to just after it. Example: with a 12-character
                // root, a drop at index 3 gives 4, which is raised to 12, so the parameter lands
                // at the start of the resource path.
                if (adjustedInsertionPoint < _currentUrl.Length)
                {
                    adjustedInsertionPoint = _currentUrl.Length;
                }
                
                // wrap parameter data in {}s
                var formattedData = "{" + parameter.Name + "}";
                // Assigning Text raises TextChanged, whose rebuild recolours the root grey and the
                // rest black.
                urlText.Text = urlText.Text.Substring(0, adjustedInsertionPoint) + formattedData + urlText.Text.Substring(adjustedInsertionPoint);
                // Set after the assignment because assigning Text moves the caret.
                urlText.SelectionStart = dropLocation + formattedData.Length + 1;
            }
            Focus();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Every edit passes the unchanged root back through updateRootUrl. Unless the text after
        /// the root equals the root, this rebuilds the whole box, re-greying the root and
        /// overwriting any change to its characters. Example: root "abc" and box "abXcd" after an
        /// edit give "abc" + "cd".
        /// </summary>
        private void url_TextChanged(object sender, EventArgs e)
        {
            updateRootUrl(_currentUrl);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ResourcePathText"));
            }
            MonoBindings.Write(this, "ResourcePathText");
        }

        /// <summary>
        /// The Min covers a box shorter than the root, which gives an empty path rather than an
        /// exception.
        /// </summary>
        public string ResourcePathText
        {
            get
            {
                //remove the root url from the start of the text box by finding where the rootUrl ends and only reading from that point.
                var rootUrlEnd = Math.Min(urlText.Text.Length, _currentUrl.Length);
                return urlText.Text.Substring(rootUrlEnd);
            }
            // TextChanged is detached so setting the path neither re-runs the root check nor
            // raises PropertyChanged.
            set
            {
                //this is a much quicker way to replace the entire text of the control - it means the undo buffer is not preserved
                urlText.TextChanged -= url_TextChanged;
                rebuildUrlText(_currentUrl, value);
                urlText.TextChanged += url_TextChanged;
            }
        }

        /// <summary>
        /// Allows the root url to be set and read externally.
        /// Caution around using undo or paste in certain circumstances when changing this url - when the root url is changed undo stack
        /// and any paste modifications to the starting characters are overridden in favour of the new rootUrl.
        /// </summary>
        public string RootUrlText
        {
            get {  return _currentUrl; }
            // Raises no PropertyChanged, since updateRootUrl detaches the TextChanged handler
            // while it rebuilds.
            set
            {
                updateRootUrl(value);
            }
        }


        private void updateRootUrl(string newRootUrl)
        {
            // Rebuilding replaces the text and moves the caret, so its position is saved and put
            // back afterwards.
            int oldSelectionPoint = urlText.SelectionStart;
            //disable null strings - some supplementary code would not see the change if newRootUrl was set to null
            newRootUrl = newRootUrl ?? "";

            // Detached so the rebuild's own text changes don't re-enter url_TextChanged, which
            // would call this method again and raise PropertyChanged.
            urlText.TextChanged -= url_TextChanged;

            //find where the current rootUrl ends in the text box
            var charsAfterRootUrlEnd = Math.Min(urlText.Text.Length, _currentUrl.Length);

            //if the text after the current rootUrl differs from the new rootUrl, or the rootUrl itself has changed,
            //then replace the text and recalculate the current rootUrl
            if (urlText.Text.Substring(charsAfterRootUrlEnd) != newRootUrl || _currentUrl != newRootUrl)
            {
                //this will overwrite all changes made to the root url characters, but preserves the text after them.
                var originalResourceText = urlText.Text.Substring(charsAfterRootUrlEnd);
                rebuildUrlText(newRootUrl, originalResourceText);
            }

            _currentUrl = newRootUrl;
            urlText.SelectionStart = oldSelectionPoint;
            urlText.TextChanged += url_TextChanged;
        }

        /// <summary>
        /// Replaces the whole text with the root in light grey followed by the path in black, and
        /// records the root. Callers detach TextChanged first. A null for either part is treated as
        /// empty.
        /// </summary>
        private void rebuildUrlText(string newRootUrl, string resourcePath)
        {
            //disable null strings - some supplementary code would not see the change if newRootUrl was set to null
            newRootUrl = newRootUrl ?? "";
            resourcePath = resourcePath ?? "";

            urlText.Text = "";

            //insert the root url in grey
            urlText.SelectionStart = 0;
            // With the box empty, the colour set here is taken by the appended root.
            urlText.SelectionColor = System.Drawing.Color.LightGray;
            urlText.AppendText(newRootUrl);

            //then insert the resourcePath
            urlText.SelectionStart = urlText.Text.Length;
            urlText.SelectionColor = System.Drawing.Color.Black;
            urlText.AppendText(resourcePath);
            _currentUrl = newRootUrl;
        }

        /// <summary>
        /// Keystrokes are blocked while the caret starts inside the root; at the index just
        /// after it they pass, except a Backspace with no selection, which would delete into the root.
        /// </summary>
        private void urlText_KeyDown(object sender, KeyEventArgs e)
        {
            // don't allow modification of the substring which represents the url with keystrokes unless the user is using navigation keys or
            // extended range format operations like cut and paste
            if ((urlText.SelectionStart < _currentUrl.Length || (e.KeyCode == Keys.Back && urlText.SelectionLength == 0 && urlText.SelectionStart == _currentUrl.Length && _currentUrl.Length > 0)) && !IsNavigationKey(e.KeyCode) && !IsAllowedFormatOperation(e))
            {
                // SuppressKeyPress also stops the character from being typed.
                e.SuppressKeyPress = true;
            }
        }

        private bool IsNavigationKey(Keys key)
        {
            return key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down || key == Keys.Control || key == Keys.Alt || key == Keys.Shift;
        }

        private bool IsAllowedFormatOperation(KeyEventArgs e)
        {
            // Lets any Ctrl combination through except Ctrl+V and Ctrl+X, so copying and selecting
            // work inside the root while paste and cut are blocked.
            return e.Control && e.KeyCode != Keys.V && !(e.Control && e.KeyCode == Keys.X);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.urlText = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // urlText
            // 
            this.urlText.DetectUrls = false;
            this.urlText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.urlText.Location = new System.Drawing.Point(0, 0);
            this.urlText.Name = "urlText";
            this.urlText.Size = new System.Drawing.Size(283, 59);
            this.urlText.TabIndex = 0;
            this.urlText.Text = "";
            this.urlText.TextChanged += new System.EventHandler(this.url_TextChanged);
            this.urlText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.urlText_KeyDown);
            // 
            // ResourcePath
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.urlText);
            this.Name = "ResourcePath";
            this.Size = new System.Drawing.Size(283, 59);
            this.ResumeLayout(false);
        }
    }
}
