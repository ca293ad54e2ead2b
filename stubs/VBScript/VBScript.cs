// Stand-in for Windows' Active Scripting VBScript engine (a COM coclass). It is compiled into Tool.dll beside
// the tool's Active Scripting interfaces. It evaluates the expressions the tool's markers hold, in a small part
// of VBScript: string and number literals, "&" joins, and members of the named items that the site hands out
// (e.g. ThisService.Constants("Region"), or Parameters("id") through a global-members item). Script text that
// defines functions is kept but not run; an expression it cannot evaluate raises a COMException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;
using Tool.Enums;
using Tool.Interfaces.Runtime.ActiveScript;

namespace renvono
{
    internal class VBScript : IActiveScript, IActiveScriptParse
    {
        private const int E_FAIL = unchecked((int)0x80004005);
        private IActiveScriptSite _site;
        private ScriptState _state;
        private readonly List<KeyValuePair<string, uint>> _namedItems = new List<KeyValuePair<string, uint>>();
        private readonly List<string> _scripts = new List<string>();

        public void SetScriptSite(IActiveScriptSite site) { _site = site; }
        /// <summary>
        /// GetScriptSite leaves riid unused and hands back a null pointer, whereas the real engine
        /// returns the requested interface of the site passed to SetScriptSite.
        /// </summary>
        public void GetScriptSite(ref Guid riid, out IntPtr ppvObject) { ppvObject = IntPtr.Zero; }
        public void SetScriptState(ScriptState ss) { _state = ss; }
        public void GetScriptState(out ScriptState ss) { ss = _state; }
        public void Close() { _namedItems.Clear(); _scripts.Clear(); }
        public void AddNamedItem(string name, uint flags) { _namedItems.Add(new KeyValuePair<string, uint>(name, flags)); }
        /// <summary>
        /// Type libraries are ignored in this stub; the real engine adds them to the script's
        /// namespace.
        /// </summary>
        public void AddTypeLib(ref Guid rguidTypeLib, uint major, uint minor, uint flags) { }
        /// <summary>
        /// Always gives null, unlike the real engine, which returns the dispatch object for the
        /// script's global or named-item namespace.
        /// </summary>
        public void GetScriptDispatch(string itemName, out object ppdisp) { ppdisp = null; }
        /// <summary>
        /// Thread ids and thread state are fixed values here rather than those of the thread the
        /// engine runs on.
        /// </summary>
        public void GetCurrentScriptThreadID(out uint id) { id = 0; }
        public void GetScriptThreadID(uint threadID, out uint id) { id = 0; }
        public void GetScriptThreadState(uint id, out ScriptThreadState state) { state = default(ScriptThreadState); }
        /// <summary>
        /// An interrupt request does nothing in this stub; the real engine stops the script running
        /// on that thread.
        /// </summary>
        public void InterruptScriptThread(uint id, ref EXCEPINFO info, uint flags) { }
        /// <summary>
        /// Clone gives null here, while the real VBScript engine returns a new engine in the same
        /// state.
        /// </summary>
        public void Clone(out IActiveScript item) { item = null; }

        public void InitNew() { _scripts.Clear(); }

        public void AddScriptlet(string defaultName, string code, string itemName, string subItemName, string eventName, string delimiter,
            IntPtr sourceContextCookie, uint startingLineNumber, uint flags, out string name, out EXCEPINFO info)
        {
            _scripts.Add(code);
            name = defaultName;
            info = new EXCEPINFO();
        }

        public void ParseScriptText(string code, string itemName, IntPtr context, string delimiter, uint sourceContextCookie,
            uint startingLineNumber, uint flags, ref object result, out EXCEPINFO info)
        {
            info = new EXCEPINFO();
            if ((flags & (uint)ScriptText.SCRIPTTEXT_ISEXPRESSION) == 0)
            {
                _scripts.Add(code);
                return;
            }
            result = evaluate(code);
        }

        private object evaluate(string expression)
        {
            List<string> parts = split(expression, '&');
            if (parts.Count > 1)
            {
                return string.Concat(parts.Select(p => Convert.ToString(term(p), CultureInfo.InvariantCulture)));
            }
            return term(expression);
        }

        private object term(string text)
        {
            text = text.Trim();
            if (text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            }
            int number;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            List<string> members = split(text, '.');
            object current = null;
            for (int i = 0; i < members.Count; i++)
            {
                string member = members[i].Trim();
                string name = member;
                object[] args = new object[0];
                int open = member.IndexOf('(');
                if (open > 0 && member.EndsWith(")"))
                {
                    name = member.Substring(0, open).Trim();
                    string inner = member.Substring(open + 1, member.Length - open - 2);
                    args = inner.Trim().Length == 0 ? new object[0] : split(inner, ',').Select(evaluate).ToArray();
                }
                current = i == 0 ? first(name, args, text) : invoke(current, name, args, text);
            }
            return current;
        }

        private object first(string name, object[] args, string text)
        {
            foreach (var namedItem in _namedItems)
            {
                if (args.Length == 0 && string.Equals(namedItem.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return item(namedItem.Key);
                }
            }
            foreach (var namedItem in _namedItems)
            {
                object global = (namedItem.Value & (uint)ScriptItemFlags.SCRIPTITEM_GLOBALMEMBERS) != 0 ? item(namedItem.Key) : null;
                if (global != null && find(global, name, args.Length) != null)
                {
                    return invoke(global, name, args, text);
                }
            }
            throw new COMException(string.Format("The VBScript stand-in cannot evaluate '{0}'", text), E_FAIL);
        }

        private object item(string name)
        {
            object result;
            _site.GetItemInfo(name, 1, out result, IntPtr.Zero);
            return result;
        }

        private static MemberInfo find(object target, string name, int argumentCount)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            MethodInfo method = target.GetType().GetMethods(flags)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == argumentCount);
            if (method != null)
            {
                return method;
            }
            return argumentCount == 0 ? target.GetType().GetProperty(name, flags) : null;
        }

        private static object invoke(object target, string name, object[] args, string text)
        {
            MemberInfo member = target == null ? null : find(target, name, args.Length);
            if (member is MethodInfo)
            {
                ParameterInfo[] parameters = ((MethodInfo)member).GetParameters();
                object[] converted = args.Select((a, i) => Convert.ChangeType(a, parameters[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                return ((MethodInfo)member).Invoke(target, converted);
            }
            if (member is PropertyInfo)
            {
                return ((PropertyInfo)member).GetValue(target, null);
            }
            throw new COMException(string.Format("The VBScript stand-in cannot evaluate '{0}'", text), E_FAIL);
        }

        /// <summary>
        /// Splits at the separator where it stands outside quotes and brackets.
        /// </summary>
        private static List<string> split(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }
    }
}
