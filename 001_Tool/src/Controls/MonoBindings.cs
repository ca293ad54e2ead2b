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

        /// <summary>
        /// Mono's Binding writes a radio button's Checked back whenever the form is validated, changed or not,
        /// so of radios bound to setters that each choose their own value, the last one written won. .NET writes
        /// only a changed value; under Mono the radio's binding is written when the radio becomes checked.
        /// </summary>
        internal static void WriteWhenChecked(RadioButton radio)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }
            Binding binding = radio.DataBindings["Checked"];
            binding.DataSourceUpdateMode = DataSourceUpdateMode.Never;
            radio.CheckedChanged += delegate { if (radio.Checked) binding.WriteValue(); };
        }
    }
}
