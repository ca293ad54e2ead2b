using System;
using System.ComponentModel;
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

        /// <summary>
        /// Mono's Binding writes a combo box's SelectedItem back whenever the form is validated, changed or not, so a
        /// setter that rebuilds what hangs on the selection ran on every OK. .NET writes only a changed value; under
        /// Mono the binding is written when the user picks an item.
        /// </summary>
        internal static void WriteWhenPicked(ComboBox combo)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }
            Binding binding = combo.DataBindings["SelectedItem"];
            binding.DataSourceUpdateMode = DataSourceUpdateMode.Never;
            combo.SelectionChangeCommitted += delegate { binding.WriteValue(); };
        }

        /// <summary>
        /// Mono's Binding writes a control's property back whenever the form is validated, changed or not (a client
        /// certificate written back unchanged is encrypted anew, and Cancel then asked to save). .NET writes only a
        /// value the control reported changed; under Mono the binding writes on validation once the control has
        /// raised PropertyChanged for it.
        /// </summary>
        internal static void WriteWhenChanged(Control control, string propertyName)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }
            Binding binding = control.DataBindings[propertyName];
            binding.DataSourceUpdateMode = DataSourceUpdateMode.Never;
            ((INotifyPropertyChanged)control).PropertyChanged += (sender, e) => { if (e.PropertyName == propertyName) binding.DataSourceUpdateMode = DataSourceUpdateMode.OnValidation; };
        }
    }
}
