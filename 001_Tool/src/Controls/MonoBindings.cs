using System;
using System.Windows.Forms;

namespace Tool.Controls
{
    /// <summary>
    /// Mono's Binding listens only to &lt;Property&gt;Changed events, not to a control's PropertyChanged. Under
    /// Mono a control that raises PropertyChanged writes its bindings of that property here, as .NET's
    /// binding does by itself.
    /// </summary>
    internal static class MonoBindings
    {
        internal static void Write(Control control, string propertyName)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }
            foreach (Binding binding in control.DataBindings)
            {
                if (binding.PropertyName == propertyName && binding.DataSourceUpdateMode == DataSourceUpdateMode.OnPropertyChanged) binding.WriteValue();
            }
        }
    }
}
