// Stand-in for Windows' directory object picker (the DsObjectPicker COM coclass behind IDsObjectPicker). The real
// dialog browses the machine's and the domain's accounts; this plain stand-in asks for the account as DOMAIN\user in
// a small dialog and hands it back the way the real one does: as a DS_SELECTION_LIST in fixed global memory under
// the CFSTR_DSOP_DS_SELECTION_LIST format, with the account's WinNT path. It is compiled into Tool.dll because the
// picker interfaces it implements are internal there.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace talridor.UserPicker
{
    internal class DSObjectPicker : IDsObjectPicker
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        public int Initialize(ref DSOP_INIT_INFO pInitInfo)
        {
            return S_OK;
        }

        public int InvokeDialog(IntPtr HWND, out IDataObject lpDataObject)
        {
            lpDataObject = null;
            using (Form dialog = new Form())
            using (TextBox account = new TextBox())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ClientSize = new Size(300, 70);
                account.SetBounds(10, 10, 280, 20);
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(130, 40, 75, 23);
                ok.Text = "OK";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(215, 40, 75, 23);
                cancel.Text = "Cancel";
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.Controls.AddRange(new Control[] { account, ok, cancel });
                if (dialog.ShowDialog() != DialogResult.OK || account.Text.Trim().Length == 0)
                {
                    return S_FALSE;
                }
                lpDataObject = new SelectionDataObject(account.Text.Trim());
                return S_OK;
            }
        }

        /// <summary>The picked account as the data object the picker returns.</summary>
        private class SelectionDataObject : IDataObject
        {
            private const int DV_E_FORMATETC = unchecked((int)0x80040064);
            private readonly string _account;

            public SelectionDataObject(string account)
            {
                _account = account;
            }

            public int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM b)
            {
                if (pFormatEtc.cfFormat != DataFormats.GetFormat("CFSTR_DSOP_DS_SELECTION_LIST").Id)
                {
                    return DV_E_FORMATETC;
                }
                int separator = _account.IndexOf('\\');
                string domain = separator < 0 ? Environment.MachineName : _account.Substring(0, separator);
                string user = separator < 0 ? _account : _account.Substring(separator + 1);

                DS_SELECTION selection = new DS_SELECTION();
                selection.pwzName = user;
                selection.pwzADsPath = "WinNT://" + domain + "/" + user;
                selection.pwzClass = "user";
                selection.pwzUPN = string.Empty;

                int offset = Math.Max(IntPtr.Size, 2 * sizeof(uint));
                IntPtr list = Marshal.AllocHGlobal(offset + Marshal.SizeOf(typeof(DS_SELECTION)));
                Marshal.WriteInt32(list, 1);
                Marshal.WriteInt32(list, sizeof(uint), 0);
                Marshal.StructureToPtr(selection, new IntPtr(list.ToInt64() + offset), false);
                b.tymed = (uint)TYMED.TYMED_HGLOBAL;
                b.hGlobal = list;
                b.pUnkForRelease = null;
                return S_OK;
            }

            public void GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM b)
            {
                throw new NotSupportedException();
            }

            public int QueryGetData(IntPtr a) { return DV_E_FORMATETC; }
            public int GetCanonicalFormatEtc(IntPtr a, IntPtr b) { return DV_E_FORMATETC; }
            public int SetData(IntPtr a, IntPtr b, int c) { return DV_E_FORMATETC; }
            public int EnumFormatEtc(uint a, IntPtr b) { return DV_E_FORMATETC; }
            public int DAdvise(IntPtr a, uint b, IntPtr c, ref uint d) { return DV_E_FORMATETC; }
            public int DUnadvise(uint a) { return DV_E_FORMATETC; }
            public int EnumDAdvise(IntPtr a) { return DV_E_FORMATETC; }
        }
    }
}
