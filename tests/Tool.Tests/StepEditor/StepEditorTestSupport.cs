/*
 * Supplies the objects a step editor asks its host for, plus helpers that drive the editor's form.
 * RecordsetInput is a recordset with named, typed columns, and Mappables offers a fixed list of
 * such objects, filtered by kind. ToolUtilities and ToolMemoryConfig implement their interfaces
 * and hold nothing. EditorDriver picks combo items by their shown text. It also clicks buttons
 * while it closes any message box the click opens, so a modal box can't block the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TIAPI.StrongTypes;

namespace Tool.Tests.StepEditor
{
    /// <summary>A recordset of an earlier step, with its columns.</summary>
    internal class RecordsetInput : IMappableObject, IRecordsetInformation
    {
        /// <summary>
        /// The parameter name and the shown name are both the name given, so the input can be
        /// chosen by that text.
        /// </summary>
        public RecordsetInput(string name, params ColumnDescriptor[] columns)
        {
            ParameterName = name;
            ParameterSourceDisplayName = name;
            ColumnSchema = columns;
        }

        public ObjectType Type { get { return ObjectType.Recordset; } }
        public string ParameterName { get; private set; }
        public string ParameterSourceDisplayName { get; private set; }
        /// <summary>
        /// The object is its own configuration, so the configuration read back is this same
        /// instance.
        /// </summary>
        public object ObjectConfig { get { return this; } }
        public IList<ColumnDescriptor> ColumnSchema { get; private set; }
    }

    /// <summary>The objects of earlier steps that the host offers the step as its input.</summary>
    internal class Mappables : ICustomMappableObjects
    {
        private readonly List<IMappableObject> _objects;

        /// <summary>
        /// The arguments are copied into a new list, so later changes to the passed array don't
        /// reach it.
        /// </summary>
        public Mappables(params IMappableObject[] objects) { _objects = objects.ToList(); }

        public IList<IMappableObject> GetObjects(ObjectType objectType)
        {
            // Filters by kind; each call makes a new list.
            return _objects.Where(o => o.Type == objectType).ToList();
        }

        public IList<IMappableObject> GetObjects(ObjectType objectType, Guid customObjectType)
        {
            // The custom object type is ignored, and only the kind filters.
            return GetObjects(objectType);
        }
    }

    internal class ToolUtilities : IToolUtilities { }

    internal class ToolMemoryConfig : IToolMemoryConfig
    {
        /// <summary>
        /// The setter discards the value.
        /// </summary>
        public bool MemorySupport { set { } }
    }

    internal static class EditorDriver
    {
        /// <summary>Picks the item shown with that text, as the user does.</summary>
        internal static void Choose(Control parent, string comboName, string itemText)
        {
            // Finds the combo box by control name within the parent.
            ComboBox combo = Dialogs.FormDriver.Find<ComboBox>(parent, comboName);
            // Compares each item's ToString with the text; the first match wins.
            object item = combo.Items.Cast<object>().FirstOrDefault(i => i.ToString() == itemText);
            if (item == null)
            {
                // Throws instead of leaving the selection unchanged, so a missing item fails the
                // test at the spot.
                throw new InvalidOperationException(itemText + " not offered in " + comboName);
            }
            // Setting SelectedItem raises the combo's selection events, as a user's choice would.
            combo.SelectedItem = item;
        }

        /// <summary>
        /// Clicks the button while a timer on the UI thread closes each message box that comes up,
        /// noting its caption.
        /// </summary>
        internal static List<string> ClickAnsweringMessageBoxes(Control parent, string buttonName, DialogResult answer)
        {
            var seen = new List<string>();
            // A Windows Forms timer ticks on the UI thread through the message loop. A modal
            // message box keeps that loop running, so Tick can fire while PerformClick is still
            // waiting for the box.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // Message boxes are found by their type name. ToList copies the matches first,
                    // because closing a form changes Application.OpenForms during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().FullName.Contains("MessageBox")).ToList())
                    {
                        seen.Add(box.Text);
                        // Setting DialogResult before closing makes the box hand that answer back
                        // to the code that showed it.
                        box.DialogResult = answer;
                        box.Close();
                    }
                };
                timer.Start();
                // PerformClick returns once the click handler returns. Disposing the timer at the
                // end of the using block then stops it.
                Dialogs.FormDriver.Find<Button>(parent, buttonName).PerformClick();
            }
            // The captions of the closed boxes, in the order they were seen; an empty list means
            // none came up.
            return seen;
        }
    }
}
