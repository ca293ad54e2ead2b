using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace talridor.UserPicker
{
    /// <summary>
    /// A user name box with a browse button that opens the system's directory object picker. A
    /// picked user is written as DOMAIN\user; Domain and UserName are the two parts of the text.
    /// </summary>
    public class UserPicker : UserControl
    {
        private const int S_OK = 0;
        private const string CFSTR_DSOP_DS_SELECTION_LIST = "CFSTR_DSOP_DS_SELECTION_LIST";
        private const uint DSOP_FILTER_USERS = 0x00000002;
        private const uint DSOP_DOWNLEVEL_FILTER_USERS = 0x80000001;

        internal TextBox userText;
        internal Button browseButton;

        /// <summary>
        /// Raised after the picker closed with a user picked.
        /// </summary>
        public event EventHandler BrowsingCompleted;

        public UserPicker()
        {
            userText = new TextBox();
            browseButton = new Button();
            browseButton.Dock = DockStyle.Right;
            browseButton.Width = 30;
            // The caption comes from the language provider, and "..." is the fallback when no
            // string is found.
            browseButton.Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_UP_BROWSE_DOTS, "...");
            browseButton.Click += browseButton_Click;
            userText.Dock = DockStyle.Fill;
            Controls.Add(userText);
            Controls.Add(browseButton);
            Name = "UserPicker";
            Size = new Size(250, 22);
        }

        public string Domain
        {
            get
            {
                int separator = userText.Text.IndexOf('\\');
                return separator < 0 ? string.Empty : userText.Text.Substring(0, separator);
            }
            // The current UserName is read from the text before the text is replaced, so the user
            // part is kept.
            set { userText.Text = Join(value, UserName); }
        }

        public string UserName
        {
            get
            {
                int separator = userText.Text.IndexOf('\\');
                // Everything after the first separator is the user name, so "DOM\a\b" gives "a\b".
                return separator < 0 ? userText.Text : userText.Text.Substring(separator + 1);
            }
            // The current Domain is read before the text is replaced, so setting only the user
            // keeps the domain prefix.
            set { userText.Text = Join(Domain, value); }
        }

        private static string Join(string domain, string userName)
        {
            // A null or empty domain leaves just the user name, with null turned into "". A null
            // user name with a domain gives "DOM\".
            return string.IsNullOrEmpty(domain) ? userName ?? string.Empty : domain + "\\" + userName;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            // Null covers both a failure and a dialog that closed without data. In that case the
            // text is not changed and no event is raised.
            DS_SELECTION? selection = PickUser();
            if (selection.HasValue)
            {
                SetFromPath(selection.Value);
                if (BrowsingCompleted != null)
                {
                    BrowsingCompleted(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A WinNT path (WinNT://DOMAIN/user) gives domain and user; otherwise the picked name is
        /// taken as the user name.
        /// </summary>
        private void SetFromPath(DS_SELECTION selection)
        {
            const string winNtPrefix = "WinNT://";
            string path = selection.pwzADsPath ?? string.Empty;
            if (path.StartsWith(winNtPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string[] parts = path.Substring(winNtPrefix.Length).Split('/');
                if (parts.Length >= 2)
                {
                    userText.Text = Join(parts[parts.Length - 2], parts[parts.Length - 1]);
                    return;
                }
            }
            // Other path kinds, and WinNT paths with a single segment, fall back to the picked
            // display name.
            userText.Text = selection.pwzName ?? string.Empty;
        }

        /// <summary>
        /// Opens the picker on users of the computer and its domains, one user at a time.
        /// </summary>
        private DS_SELECTION? PickUser()
        {
            IDsObjectPicker picker = (IDsObjectPicker)new DSObjectPicker();

            DSOP_SCOPE_INIT_INFO scope = new DSOP_SCOPE_INIT_INFO();
            scope.cbSize = (uint)Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
            scope.flType = DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_TARGET_COMPUTER
                | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN
                | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN;
            scope.FilterFlags.Uplevel.flBothModes = DSOP_FILTER_USERS;
            scope.FilterFlags.flDownlevel = DSOP_DOWNLEVEL_FILTER_USERS;

            // The init info refers to the scope by pointer, so the struct is copied into unmanaged
            // memory. That memory stays allocated through Initialize and the dialog, and is freed
            // in the finally block.
            IntPtr scopes = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)));
            try
            {
                Marshal.StructureToPtr(scope, scopes, false);
                DSOP_INIT_INFO initInfo = new DSOP_INIT_INFO();
                initInfo.cbSize = (uint)Marshal.SizeOf(typeof(DSOP_INIT_INFO));
                initInfo.pwzTargetComputer = null;
                // The count must match the single struct written at scopes.
                initInfo.cDsScopeInfos = 1;
                initInfo.aDsScopeInfos = scopes;
                initInfo.flOptions = 0;

                if (picker.Initialize(ref initInfo) != S_OK)
                {
                    return null;
                }

                IDataObject dataObject;
                // Handle makes this control the owner of the dialog. Any result other than S_OK,
                // or a missing data object, counts as nothing picked.
                if (picker.InvokeDialog(Handle, out dataObject) != S_OK || dataObject == null)
                {
                    return null;
                }
                return ReadFirstSelection(dataObject);
            }
            finally
            {
                Marshal.FreeHGlobal(scopes);
            }
        }

        private static DS_SELECTION? ReadFirstSelection(IDataObject dataObject)
        {
            FORMATETC format = new FORMATETC();
            // DataFormats registers the format by its name and returns the clipboard format id
            // that the picker's data object expects.
            format.cfFormat = DataFormats.GetFormat(CFSTR_DSOP_DS_SELECTION_LIST).Id;
            format.ptd = IntPtr.Zero;
            format.dwAspect = (uint)DVASPECT.DVASPECT_CONTENT;
            format.lindex = -1;
            format.tymed = (uint)TYMED.TYMED_HGLOBAL;
            STGMEDIUM medium = new STGMEDIUM();

            if (dataObject.GetData(ref format, ref medium) != S_OK)
            {
                return null;
            }

            IntPtr list = Lock(medium.hGlobal);
            try
            {
                // DS_SELECTION_LIST: the item count, the fetched-attribute count, then the items,
                // aligned to a pointer.
                uint count = (uint)Marshal.ReadInt32(list);
                // An empty selection list yields null, just like a cancel.
                if (count == 0)
                {
                    return null;
                }
                // The header is two 4-byte counts. Math.Max(IntPtr.Size, 8) gives an offset of 8
                // on both 32-bit and 64-bit processes. Only the first item is read, even when
                // count is larger.
                IntPtr first = new IntPtr(list.ToInt64() + Math.Max(IntPtr.Size, 2 * sizeof(uint)));
                return (DS_SELECTION)Marshal.PtrToStructure(first, typeof(DS_SELECTION));
            }
            finally
            {
                Unlock(medium.hGlobal);
            }
        }

        /// <summary>
        /// Where the system offers no global memory locking, the handle is the fixed memory itself.
        /// </summary>
        private static IntPtr Lock(IntPtr hGlobal)
        {
            try
            {
                return PInvoke.GlobalLock(hGlobal);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Without GlobalLock the handle is used directly as the address of the list.
                return hGlobal;
            }
        }

        private static void Unlock(IntPtr hGlobal)
        {
            try
            {
                // The same two exceptions are swallowed, so Unlock works wherever Lock fell back
                // to the raw handle.
                PInvoke.GlobalUnlock(hGlobal);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
        }
    }
}
