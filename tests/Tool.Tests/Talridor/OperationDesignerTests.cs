/*
 * Drives the multiple-operation designer as a user does. The user picks operations from its tree
 * and presses Enter, drags frames with the mouse, double-clicks items and presses OK in its
 * dialogs. The tests build a project with one HTTP service holding ListCustomers and AddOrder, and
 * show the designer in a ShownControl while message boxes are answered. They then compare the
 * drawn operations, connectors and frames with the MultipleOperationDesignRoot the designer writes
 * or loads. Design runs the whole dialog through a UserScript. Each action in that script waits on
 * a counter of earlier actions that have returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lanrinex;
using talridor.OperationDesigner;
using talridor.DataStructure;
using Tool.DefineMultipleOperation;
using Tool.MessageMapping;
using Tool.Tests.Dialogs;
using Tool.Tests.Runtime;
using Xunit;
using DesignerOperation = talridor.OperationDesigner.Operation;
using Project = Lanrinex.Lanrinex;

namespace Tool.Tests.Talridor
{
    public class OperationDesignerTests
    {
        /// <summary>
        /// The service type is set from the argument, and each operation gets the same batch URL.
        /// </summary>
        private static Project BuildProject(WebServiceType type)
        {
            var project = new Project { Name = "Shop" };
            HttpWebService http = project.CreateHttpWebService(project.GUID);
            http.Name = "Rest";
            http.Type = type;
            project.WebServices.Add(http);
            foreach (string name in new[] { "ListCustomers", "AddOrder" })
            {
                HttpOperation operation = project.CreateHttpOperation(http, http.GUID);
                operation.Name = name;
                operation.BatchUrl = "http://127.0.0.1:8123/odata/$batch";
                http.Operations.Add(operation);
            }
            return project;
        }

        /// <summary>Picks the operation in the tree and presses Enter, as the user adds one.</summary>
        private static void AddFromTree(OperationDesigner designer, string name)
        {
            // Operation nodes sit one level below the tree's top nodes. Single throws if the name
            // is missing or appears twice.
            TreeNode node = designer.treeView.Nodes.Cast<TreeNode>().SelectMany(s => s.Nodes.Cast<TreeNode>()).Single(n => n.Text == name);
            designer.treeView.SelectedNode = node;
            // Sends the key straight to the designer's controller, without a real key press.
            designer.Controller.OnKeyUp(new KeyEventArgs(Keys.Return));
        }

        private static List<DesignerOperation> Steps(OperationDesigner designer)
        {
            // Leaves out the drawable data parts and orders what is left by Id.
            return designer.Controller.OperationCollection.Where(o => !(o is DrawableDataPart)).OrderBy(o => o.Id).ToList();
        }

        [Fact]
        public void AddsTwoOperationsConnectsThemAndLoadsTheDesignBack()
        {
            Project project = BuildProject(WebServiceType.Other);
            MultipleOperationDesignRoot design;
            // Any message box shown meanwhile is answered Yes.
            using (var shown = new ShownControl<OperationDesigner>(new OperationDesigner { LANRINEX = project }))
            using (new MessageBoxes(DialogResult.Yes))
            {
                OperationDesigner designer = shown.Control;
                var added = new List<string>();
                // Records the names in the order OperationAdded fires.
                designer.OperationAdded += e => added.Add(e.Operation.Name);

                AddFromTree(designer, "ListCustomers");
                AddFromTree(designer, "AddOrder");

                Assert.Equal(new[] { "ListCustomers", "AddOrder" }, added);
                // Enter drops at the top of the surface, so the later operation comes first.
                List<DesignerOperation> steps = Steps(designer);
                Assert.Equal(new[] { "AddOrder", "ListCustomers" }, steps.Select(o => o.Name));
                // The one connector between the two steps: it is not an end connector and it
                // starts at one of them.
                Connector between = designer.Controller.ConnectorCollection.Single(c => !(c is EndConnector) && steps.Contains(c.StartOperation));
                // The connector runs from the bottom edge of the upper step to the top edge of the
                // lower one.
                Assert.Equal(steps[0].Rectangle.Bottom, between.StartPoint.Y);
                Assert.Equal(steps[1].Rectangle.Top, between.EndPoint.Y);
                // End connectors leave from the lower step.
                Assert.All(designer.Controller.ConnectorCollection.OfType<EndConnector>(), c => Assert.Same(steps[1], c.StartOperation));

                // Read while the control is still shown, before the using block disposes it.
                design = designer.MultipleOperationDesignRoot;
            }

            // The written sequence keeps the drawn order, top first.
            Assert.Equal(new[] { "AddOrder", "ListCustomers" }, design.Sequence.Cast<OperationDesign>().Select(d => d.Operation.Name));
            using (var shown = new ShownControl<OperationDesigner>(new OperationDesigner { LANRINEX = project }))
            {
                OperationDesigner designer = shown.Control;
                var loaded = new List<DesignerOperation>();
                designer.DesignLoaded += e => loaded.AddRange(e.Operations);

                // Setting the property loads and draws the design and raises DesignLoaded.
                designer.MultipleOperationDesignRoot = design;

                List<DesignerOperation> steps = Steps(designer);
                Assert.Equal(new[] { "AddOrder", "ListCustomers" }, steps.Select(o => o.Name));
                // The event hands over the same objects the controller draws.
                Assert.Equal(steps, loaded.Where(o => !(o is DrawableDataPart)));
                // Each step links back to the project's own operation object. The top step is
                // AddOrder, the service's last operation.
                Assert.Same(project.WebServices.Cast<HttpWebService>().Single().Operations.Cast<global::Lanrinex.Operation>().Last(), steps[0].OperationDefinition);
                Assert.Contains(designer.Controller.ConnectorCollection, c => c.StartOperation == steps[0] && c.EndPoint.Y == steps[1].Rectangle.Top);
            }
        }

        [Fact]
        public void BatchOfTheDesignIsLoadedAroundItsOperations()
        {
            Project project = BuildProject(WebServiceType.ODATA);
            HttpWebService http = project.WebServices.Cast<HttpWebService>().Single();
            // The design is built in code: one batch under the root, holding one operation design
            // per operation in service order.
            MultipleOperationDesignRoot design = project.CreateMultipleOperationDesignRoot(project.GUID);
            BatchDesign batchDesign = project.CreateBatchDesign(design.GUID);
            foreach (HttpOperation operation in http.Operations)
            {
                OperationDesign operationDesign = project.CreateOperationDesign(batchDesign.GUID);
                operationDesign.Operation = operation;
                batchDesign.Sequence.Add(operationDesign);
            }
            design.Sequence.Add(batchDesign);

            using (var shown = new ShownControl<OperationDesigner>(new OperationDesigner { LANRINEX = project }))
            {
                OperationDesigner designer = shown.Control;
                // A taller dialog, as the multiple operation's is: the surface is resized while the design loads.
                designer.FindForm().Height = 1000;
                Application.DoEvents();
                designer.MultipleOperationDesignRoot = design;

                // Loading the batch design draws one batch, with both steps strictly inside its
                // rectangle.
                Batch batch = designer.Controller.BatchCollection.Single();
                List<DesignerOperation> steps = Steps(designer);
                Assert.Equal(steps, batch.Operations);
                // The batch's kind follows the service type, ODATA here.
                Assert.Equal(WebServiceTypeEnum.ODATA, batch.WebServiceType);
                Assert.All(steps, o => Assert.True(batch.Rectangle.Top < o.Rectangle.Top && o.Rectangle.Bottom < batch.Rectangle.Bottom));

                // The loaded design is written back in place, so an unchanged design dumps the same (Cancel asks nothing).
                BatchDesign saved = designer.MultipleOperationDesignRoot.Sequence.Cast<BatchDesign>().Single();
                Assert.Same(batchDesign, saved);
                Assert.Equal(new[] { "ListCustomers", "AddOrder" }, saved.Sequence.Cast<OperationDesign>().Select(d => d.Operation.Name));
            }
        }

        /// <summary>Presses the left button on the surface, moves and lets go, as the user draws or resizes a frame.</summary>
        private static void Drag(OperationDesigner designer, Point from, Point to)
        {
            // A press, one move and a release, all with the left button, at the given surface
            // points.
            designer.Controller.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            designer.Controller.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            designer.Controller.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
        }

        [Fact]
        public void ChangeSetResizedInItsBatchIsSaved()
        {
            Project project = BuildProject(WebServiceType.ODATA);
            using (var shown = new ShownControl<OperationDesigner>(new OperationDesigner { LANRINEX = project }))
            using (new MessageBoxes(DialogResult.Yes))
            {
                OperationDesigner designer = shown.Control;
                AddFromTree(designer, "ListCustomers");
                AddFromTree(designer, "AddOrder");
                List<DesignerOperation> steps = Steps(designer);
                // The smallest rectangle around both steps; the frames are placed relative to it.
                Rectangle around = Rectangle.Union(steps[0].Rectangle, steps[1].Rectangle);

                // A batch around both operations, a change set inside it around them, then the change set's right
                // edge dragged a little further out, still inside the batch.
                Drag(designer, new Point(around.Left - 30, around.Top - 20), new Point(around.Right + 30, around.Bottom + 30));
                Drag(designer, new Point(around.Left - 15, around.Top - 8), new Point(around.Right + 15, around.Bottom + 15));
                // At mid height, the drag from Right + 13 to Right + 18 moves the change set's
                // right edge 5 pixels, from Right + 15 to Right + 20. That is still 10 inside the
                // batch's edge at Right + 30.
                int middle = around.Top + around.Height / 2;
                Drag(designer, new Point(around.Right + 13, middle), new Point(around.Right + 18, middle));

                // The written batch holds only the change set, which holds both operations in
                // drawn order.
                BatchDesign batch = designer.MultipleOperationDesignRoot.Sequence.Cast<BatchDesign>().Single();
                ChangeSetDesign changeSet = Assert.IsType<ChangeSetDesign>(batch.Sequence.Cast<LanrinexObject>().Single());
                Assert.Equal(new[] { "AddOrder", "ListCustomers" }, changeSet.Sequence.Cast<OperationDesign>().Select(d => d.Operation.Name));
            }
        }

        /// <summary>Double-clicks the item on the surface, as the user opens its dialog.</summary>
        private static void DoubleClick(OperationDesigner designer, DesignerOperation operation)
        {
            // The centre of the item's rectangle, using integer division.
            Point centre = new Point(operation.Rectangle.X + operation.Rectangle.Width / 2, operation.Rectangle.Y + operation.Rectangle.Height / 2);
            designer.Controller.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, centre.X, centre.Y, 0));
        }

        /// <summary>Opens the operations tab, where the designer loads.</summary>
        private static OperationDesigner ShowOperations(Form form)
        {
            // Index 1 is the operations tab. DoEvents lets the tab page create the designer before
            // it is searched for.
            FormDriver.Find<TabControl>(form, "MultiOptab").SelectedIndex = 1;
            Application.DoEvents();
            return FormDriver.Find<OperationDesigner>(form, "operationDesigner");
        }

        /// <summary>
        /// Makes the multiple operation in its dialog, as the user does: input data with the given elements, the two
        /// operations (the first on top), the mapping of each message, output data, error data, then OK.
        /// </summary>
        internal static void Design(MultipleOperation multiple, string first, string second, params string[] inputElements)
        {
            // Set by the first action and used by later actions, all of which run on the script's
            // timer.
            OperationDesigner designer = null;
            // Each action on the dialog starts once the one before it has returned: the script's timer also
            // ticks inside the message boxes and dialogs that an action opens.
            int returned = 0;
            // counted wraps an action so the counter goes up when it returns. after(n) lets an
            // action start only once n counted actions have returned. So after(2) waits for the
            // name step and the adding step.
            Func<Action<DefineMultipleOperationForm>, Action<DefineMultipleOperationForm>> counted = act => f => { act(f); returned++; };
            Func<int, Func<DefineMultipleOperationForm, bool>> after = n => f => returned == n;
            using (new MessageBoxes(DialogResult.Yes))
            using (var script = new UserScript()
                .On<DefineMultipleOperationForm>(counted(f =>
                {
                    // The name joins the two operation names, such as AddCustomerThenGetCustomer.
                    FormDriver.Type(f, "nametextBox", first + "Then" + second);
                    designer = ShowOperations(f);
                    // Opens the input data dialog from the designer's input item.
                    DoubleClick(designer, designer.Controller.InputData);
                }))
                .On<Tool.MultipleMessageInputDataForm.MultipleMessageInputDataForm>(f =>
                {
                    DataStructure view = FormDriver.Find<DataStructure>(f, "dataStructure");
                    foreach (string name in inputElements)
                    {
                        // Each new element is added under the root node, then renamed through the
                        // node that the add leaves selected.
                        view.schemaTreeView.SelectedNode = view.schemaTreeView.Nodes[0];
                        view.addElementButton.PerformClick();
                        ((Element)view.schemaTreeView.SelectedNode).Name = name;
                    }
                    FormDriver.Click(f, "ok");
                })
                .On<DefineMultipleOperationForm>(counted(f =>
                {
                    // The second operation is added before the first, so the first ends on top,
                    // since Enter drops at the top.
                    AddFromTree(designer, second);
                    AddFromTree(designer, first);
                }), after(1))
                .On<DefineMultipleOperationForm>(counted(f => DoubleClick(designer, Steps(designer)[0])), after(2))
                .On<MessageMappingDialog>(f => FormDriver.Click(f, "ok"))
                .On<DefineMultipleOperationForm>(counted(f => DoubleClick(designer, Steps(designer)[1])), after(3))
                .On<MessageMappingDialog>(f => FormDriver.Click(f, "ok"))
                .On<DefineMultipleOperationForm>(counted(f => DoubleClick(designer, designer.Controller.OutputData)), after(4))
                .On<Tool.MultipleMessageOutputDataForm.MultipleMessageOutputDataForm>(f => FormDriver.Click(f, "ok"))
                .On<DefineMultipleOperationForm>(counted(f => DoubleClick(designer, designer.Controller.ErrorData)), after(5))
                .On<Tool.MultipleMessageErrorData.MultipleMessageErrorDataForm>(f => FormDriver.Click(f, "ok"))
                .On<DefineMultipleOperationForm>(f => FormDriver.Click(f, "ok"), after(6)))
            {
                // Process returns true when the dialog closed with OK. If it fails, the message
                // lists the forms the script saw.
                Assert.True(new DefineMultipleOperationController(new DefineMultipleOperationBindingObject(multiple)).Process(), string.Join(", ", script.Seen));
                // A failure inside a scripted action is kept and checked here.
                Assert.Null(script.Failure);
                // Each step and data part mapped after the input data changed is no longer drawn as out of date.
                Assert.All(Steps(designer).Concat(new[] { designer.Controller.OutputData, designer.Controller.ErrorData }), o => Assert.True(o.IsDefined, o.Name));
            }
        }

        [Fact]
        public void SavesAMultipleOperationThroughItsDialogAndLoadsItBack()
        {
            using (var store = new RuntimeTestStore())
            {
                // The store holds a SOAP configuration named Customers, and its project gets a new
                // multiple operation.
                Project project = store.AddSoapConfiguration("Customers").Project;
                MultipleOperation multiple = project.CreateMultipleOperation(project.GUID);
                project.MultipleOperations.Add(multiple);
                // The input data gets name and city elements, and AddCustomer ends on top.
                Design(multiple, "AddCustomer", "GetCustomer", "name", "city");

                // Reopened as the operations list does it, on a copy; Cancel with no change asks nothing.
                var names = new List<string>();
                // Boxes are answered No and recorded, so the check below can show that none came
                // up.
                using (var boxes = new MessageBoxes(DialogResult.No))
                using (var script = new UserScript()
                    .On<DefineMultipleOperationForm>(f =>
                    {
                        names.AddRange(Steps(ShowOperations(f)).Select(o => o.Name));
                        FormDriver.Click(f, "cancel");
                    }))
                {
                    var copy = (DefineMultipleOperationBindingObject)new DefineMultipleOperationBindingObject(multiple).Clone();
                    // Cancel makes Process return false.
                    Assert.False(new DefineMultipleOperationController(copy).Process());
                    Assert.Null(script.Failure);
                    Assert.Empty(boxes.Shown);
                }
                // The reopened designer lists the steps in drawn order, AddCustomer first.
                Assert.Equal(new[] { "AddCustomer", "GetCustomer" }, names);
            }
        }
    }
}
