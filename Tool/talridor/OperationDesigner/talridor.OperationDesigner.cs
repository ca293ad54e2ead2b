/*
 * Runs a WinForms design surface where web service operations are dropped from a tree, stacked top
 * to bottom, and grouped into batches and change sets. Everything on the surface lives in one list
 * of SurfaceObjects. The mouse, drag-and-drop and keyboard handlers change that list, and the
 * paint handler draws it in list order. Operation Ids fix the order: RepositionOperations stacks
 * boxes 55 pixels apart by Id, and the next/previous lookups and connectors rely on that exact
 * spacing. The MultipleOperationDesignRoot property converts the surface to and from a saved
 * sequence of operation and batch designs, and its setter rebuilds the surface from scratch.
 * Listeners learn of changes through the added, removed, loaded and click events.
 */
namespace talridor.OperationDesigner
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Allador.Utils;
    using Lanrinex;

    /// <summary>
    /// Every position calculation reads DesignPanel's size, so DesignPanel must be assigned before
    /// InitializeDesignerSurface, the MultipleOperationDesignRoot setter, or any layout or mouse
    /// method runs. The constructor does not set it.
    /// </summary>
    public class OperationDesignerController
    {
        /// <summary>
        /// Vertical gap between stacked boxes. Added to the 30-pixel box height, it gives the
        /// 55-pixel step used both by the layout and by the neighbour lookups.
        /// </summary>
        private const int MARGIN_BETWEEN_OPERATIONS = 25;
        /// <summary>
        /// Half-width of the band around a container edge in which a press or hover counts as
        /// grabbing that edge.
        /// </summary>
        private const int BOUNDARY_MARGIN = 10;
        /// <summary>
        /// Serves two purposes: it is the width of every operation and data box, and it is the step
        /// by which the panel height grows or shrinks.
        /// </summary>
        private const int DEFAULT_DESIGNER_ADJUSTMENT = 150;
        /// <summary>
        /// Subtracted from the host panel's size when sizing the design panel, and used as the
        /// floor when the panel shrinks.
        /// </summary>
        private const int DIFFERENCE_BETWEEN_HOST_AND_DESIGNER_HEIGHT = 10;
        /// <summary>
        /// Smallest width or height a manual resize may produce. A move that would go below it is
        /// dropped.
        /// </summary>
        private const int MINIMUM_CONTAINER_SIZE = 5;
        private const int PEN_WIDTH = 2;
        /// <summary>
        /// Extra height repainted above a container's top edge when the top moves, so its caption
        /// is redrawn.
        /// </summary>
        private const int CAPTION_HEIGHT = 14;
        /// <summary>
        /// Width added to the repaint strip when a container's right edge moves, so the caption
        /// area near that edge is covered.
        /// </summary>
        private const int MAXIMUM_CAPTION_WIDTH = 100;

        /// <summary>
        /// Internal names that identify the three fixed data parts in the switches below. The
        /// display names shown on the surface are separate.
        /// </summary>
        private const string INPUT_DATA = "INPUT_DATA";
        private const string OUTPUT_DATA = "OUTPUT_DATA";
        private const string ERROR_DATA = "ERROR_DATA";

        /// <summary>
        /// Set on every mouse move and cleared by OnMouseUp. A mouse up that follows no move is
        /// ignored.
        /// </summary>
        private bool _isMouseMoveExecuted;
        /// <summary>
        /// Vertical scroll position of the host. CalculateHitPoint subtracts it, and
        /// IsUpperBoundResize adds it back.
        /// </summary>
        private int _scrolledDeltaY = 0;
        /// <summary>
        /// Operations taken off the surface for a move. EnsureState puts them back if the move does
        /// not complete.
        /// </summary>
        private List<SurfaceObject> _movedOperations = new List<SurfaceObject>();
        /// <summary>
        /// Links each tree node to the service or operation definition it shows.
        /// CreateOperationsTreeNodes fills it, and the drag and Enter handlers read it.
        /// </summary>
        private Dictionary<TreeNode, LanrinexObject> _nodeToLANRINEXMapper = new Dictionary<TreeNode, LanrinexObject>();

        /// <summary>
        /// Width of the designer control at construction time.
        /// </summary>
        private int _currentDesignPanelWidth = 0;
        /// <summary>
        /// True from a press on an operation until its drop is accepted or EnsureState restores it.
        /// </summary>
        private bool _isOperationMoved = false;
        /// <summary>
        /// Decided at the start of a container resize. When true, Resize moves the top edge to the
        /// pointer.
        /// </summary>
        private bool _isUpperBoundaryResizing = false;

        /// <summary>
        /// Which edge of the container is being dragged during a resize.
        /// </summary>
        private BoundaryType _boudaryType;
        /// <summary>
        /// Last container that RemoveFromParentContainers took a moved operation out of.
        /// </summary>
        private SurfaceContainerObject _containerForMovedObject;

        /// <summary>
        /// Object under the last click or double click. The context menu's delete acts on it.
        /// </summary>
        private SurfaceObject _selectedObject;

        /// <summary>
        /// Snapshot of a container taken before it is resized. OnMouseUp restores it when the new
        /// shape is rejected.
        /// </summary>
        SurfaceContainerObject _originalContainer;
        /// <summary>
        /// Created lazily by the LanguageProvider property.
        /// </summary>
        private LanguageProvider _languageProvider;
        /// <summary>
        /// Localized captions given to batches, change sets and freshly drawn containers.
        /// </summary>
        private string _translatedBatchName;
        private string _translatedChangeSetName;
        private string _translatedContainerName;

        /// <summary>
        /// Last pointer position, used to place the hover tip.
        /// </summary>
        Point _currentMousePosition;
        /// <summary>
        /// The single hover tip on the surface. It is removed and rebuilt on each mouse move.
        /// </summary>
        Tip _tip;

        /// <summary>
        /// Operation that keyboard commands act on. Clicks, arrow keys, and Shift moves into or out
        /// of a group update it.
        /// </summary>
        Operation _selectedOperation;
        /// <summary>
        /// Batch that a change set was detached from at mouse down. OnMouseUp uses it to re-list a
        /// restored change set.
        /// </summary>
        Batch _parentBatch;
        /// <summary>
        /// True while DoDragDrop runs for an operation dragged from the surface.
        /// </summary>
        bool _isDragDropping;

        /// <summary>
        /// Holds everything on the surface: operations, the three data parts, batches, change sets,
        /// connectors and the hover tip. Order matters, because Draw paints in list order and
        /// several hit tests keep the first or last match.
        /// </summary>
        List<SurfaceObject> _surfaceObjects = new List<SurfaceObject>();
        /// <summary>
        /// Design converted from the operation at the moment it was selected.
        /// </summary>
        OperationDesign _selectedOperationDesign;

        public event OperationClickedEventHandler InputDataClicked;
        public event OperationClickedEventHandler OutputDataClicked;
        public event OperationClickedEventHandler ErrorDataClicked;
        public event OperationClickedEventHandler OperationClicked;
        public event OperationAddedEventHandler OperationAdded;
        public event OperationRemovedEventHandler OperationRemoved;
        public event DesignLoadedEventHandler DesignLoaded;
        /// <summary>
        /// The provider is created on first use from the folder that holds the running assembly.
        /// </summary>
        LanguageProvider LanguageProvider
        {
            get
            {
                if (_languageProvider == null)
                {
                    String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    _languageProvider = new LanguageProvider(path, "iwwct");
                }

                return _languageProvider;
            }
        }
        #region Logic

        /// <summary>
        /// True from a press on free space until mouse up. While it is true, mouse moves size the
        /// new container.
        /// </summary>
        private Boolean IsDrawing
        {
            get;
            set;
        }

        /// <summary>
        /// True from a press on a container edge until mouse up. While it is true, mouse moves call
        /// Resize.
        /// </summary>
        private Boolean IsResizing
        {
            get;
            set;
        }

        /// <summary>
        /// Object the current mouse gesture acts on: a change set being drawn, a container being
        /// resized, or an operation being moved.
        /// </summary>
        private SurfaceObject EditingObject
        {
            get;
            set;
        }

        internal Panel DesignPanel
        {
            get;
            set;
        }

        private Panel TipsPane
        {
            get;
            set;
        }

        /// <summary>
        /// Point where the current draw or resize began. Drawing stores raw mouse coordinates here,
        /// and resizing stores the scroll-corrected hit point.
        /// </summary>
        private Point DrawingStartPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Every collection property below filters this list, so adding to or removing from it is
        /// how the surface changes.
        /// </summary>
        private List<SurfaceObject> PositionToObjectMapper
        {
            get
            {
                return _surfaceObjects;
            }

            set
            {
                _surfaceObjects = value;
            }
        }

        private OperationDesigner OperationDesigner
        {
            get;
            set;
        }

        /// <summary>
        /// Just batches from surfaceobjects collection.
        /// </summary>
        public List<Batch> BatchCollection
        {
            // ToList builds a new list on each call, so callers may add to or remove from the
            // surface while looping over the result.
            get
            {
                return PositionToObjectMapper.OfType<Batch>().ToList();
            }
        }

        /// <summary>
        /// Just changeSets from surfaceobjects collection.
        /// </summary>
        public List<ChangeSet> ChangeSetCollection
        {
            get
            {
                return PositionToObjectMapper.OfType<ChangeSet>().ToList();
            }
        }

        /// <summary>
        /// Just operations from surfaceobjects collection.
        /// </summary>
        public List<Operation> OperationCollection
        {
            get
            {
                // DrawableDataPart objects are Operations too, so this list includes the three
                // data parts. Most callers skip them by type.
                return PositionToObjectMapper.OfType<Operation>().ToList();
            }
        }

        /// <summary>
        /// Just connectors from surfaceobjects collection.
        /// </summary>
        public List<Connector> ConnectorCollection
        {
            get
            {
                // Includes end connectors that are Connectors, since OfType also matches derived
                // types.
                return PositionToObjectMapper.OfType<Connector>().ToList();
            }
        }

        /// <summary>
        /// These properties keep references to the exact data part objects that
        /// InitializeDesignerSurface adds. End connector geometry and the Ctrl+I, Ctrl+O and Ctrl+E
        /// shortcuts read them.
        /// </summary>
        public DrawableDataPart InputData
        {
            get;
            set;
        }

        public DrawableDataPart OutputData
        {
            get;
            set;
        }

        public DrawableDataPart ErrorData
        {
            get;
            set;
        }
        /// <summary>
        /// Converts two-dimensional surface object position relationship in a one-dimensional collection of OperationDesign objects.
        /// </summary>
        public MultipleOperationDesignRoot MultipleOperationDesignRoot
        {
            get
            {
                // With no model loaded there is nothing to convert, and null is returned.
                Lanrinex lanrinex = OperationDesigner.LANRINEX;

                if (lanrinex == null)
                    return null;

                // The new root takes the model's GUID.
                MultipleOperationDesignRoot multipleOperationDesignRoot = lanrinex.CreateMultipleOperationDesignRoot(lanrinex.GUID);

                List<SurfaceObject> sortedSurfaceObject = new List<SurfaceObject>();

                // Data parts and connectors are dropped first. Change sets and the hover tip pass
                // this filter but match neither branch of the loop below, so they add nothing to
                // the sequence.
                foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
                {
                    if (surfaceObject is DrawableDataPart)
                        continue;

                    if (surfaceObject is Connector)
                        continue;

                    sortedSurfaceObject.Add(surfaceObject);
                }

                // Objects are ordered by their top edge only, so the saved sequence follows the
                // vertical order on the surface. Ties compare as equal, and List.Sort does not
                // keep their relative order.
                sortedSurfaceObject.Sort(new SurfaceObjectComparer());

                foreach (SurfaceObject obj in sortedSurfaceObject)
                {
                    Operation operation = obj as Operation;

                    if (operation != null)
                    {
                        // Operations that have a Parent are skipped here because they are written
                        // out through their batch's design. Data parts never go into the sequence.
                        if (operation.Parent == null && (!(operation is DrawableDataPart)))
                        {
                            OperationDesign operationDesign = null;
                            // The selected operation contributes the design object captured when
                            // it was clicked, rather than a freshly converted one.
                            if (obj == _selectedObject)
                            {
                                operationDesign = _selectedOperationDesign; 
                            }
                            else
                            {
                                operationDesign = operation.ToOperationDesign(lanrinex);                                
                            }

                            multipleOperationDesignRoot.Sequence.Add(operationDesign);
                        }
                    }
                    else
                    {
                        Batch batch = obj as Batch;

                        if (batch != null)
                        {
                            BatchDesign batchDesign = batch.ToBatchDesign(lanrinex);

                            multipleOperationDesignRoot.Sequence.Add(batchDesign);
                        }
                    }
                }

                // Duplicate operation names are made unique in the returned root before it is
                // handed out.
                SetupMultipleNames(multipleOperationDesignRoot);

                return multipleOperationDesignRoot;
            }
            set
            {
                // A null value is ignored and leaves the current surface unchanged.
                if (value == null)
                    return;

                // InitializeDesignerSurface clears the list again and adds back the data parts and
                // their end connectors. A loaded design therefore starts from the same state as a
                // new one.
                PositionToObjectMapper.Clear();

                this.InitializeDesignerSurface();

                MultipleOperationDesignRoot mutipleOperationDesignRoot = value;

                // Ids are given in sequence order, including operations nested in batches and
                // change sets. AddItem repositions by Id, so the loaded vertical order matches the
                // saved order.
                Int32 operationId = 0;
                // Only top-level operation designs and batch designs are read. Entries of any
                // other kind are skipped.
                foreach (LanrinexObject childItem in mutipleOperationDesignRoot.Sequence)
                {
                    if (childItem is OperationDesign)
                    {
                        // Each operation is rebuilt from its design, then numbered in reading
                        // order.
                        Operation operation = Operation.FromOperationDesign(childItem as OperationDesign);
                        operation.Id = operationId;
                        // The alternative name depends on operations with a lower Id, so the Id
                        // must be set first.
                        operation.AlternativeOutputSchemaRootNodeName = GetAlternativeName(operation);

                        AddItem(operation);

                        operationId++;
                    }
                    else if (childItem is BatchDesign)
                    {
                        Batch batch = Batch.FromBatchDesign(childItem as BatchDesign, _translatedBatchName);

                        // A batch design's children are either operations placed directly in the
                        // batch or change set designs holding further operations.
                        foreach (LanrinexObject batchChild in (childItem as BatchDesign).Sequence)
                        {
                            if (batchChild is OperationDesign)
                            {
                                Operation operation = Operation.FromOperationDesign(batchChild as OperationDesign);
                                operation.Id = operationId;
                                operation.AlternativeOutputSchemaRootNodeName = GetAlternativeName(operation);
                                // Nested operations get a Parent and are listed in the batch, so
                                // the getter later skips them at the top level and writes them
                                // through the batch.
                                operation.Parent = batch;
                                batch.Operations.Add(operation);

                                // The batch URL and service type are overwritten by each nested
                                // operation, so the last operation read decides them.
                                batch.BatchURL = operation.BatchUrl; 
                                batch.WebServiceType = operation.WebServiceType;

                                AddItem(operation);

                                operationId++;
                            }
                            else if (batchChild is ChangeSetDesign)
                            {
                                // A change set is rebuilt with the translated change set caption
                                // and linked both ways with its batch.
                                ChangeSet changeSet = ChangeSet.FromChangeSetDesign(batchChild as ChangeSetDesign,_translatedChangeSetName);

                                changeSet.Parent = batch;
                                batch.ChangeSets.Add(changeSet);

                                foreach (LanrinexObject changeSetChild in (batchChild as ChangeSetDesign).Sequence)
                                {
                                    // Every child of a change set design is read as an operation
                                    // design.
                                    Operation operation = Operation.FromOperationDesign(changeSetChild as OperationDesign);
                                    operation.Id = operationId;
                                    operation.AlternativeOutputSchemaRootNodeName = GetAlternativeName(operation);

                                    operation.Parent = changeSet;
                                    // As in the drop path, a change set operation is listed in
                                    // both the batch and the change set, while its Parent is the
                                    // change set.
                                    batch.Operations.Add(operation);
                                    batch.BatchURL = operation.BatchUrl;
                                    batch.WebServiceType = operation.WebServiceType;

                                    changeSet.Operations.Add(operation);

                                    AddItem(operation);

                                    operationId++;
                                }
                                // The change set is added after its operations, so it follows them
                                // in the surface list and is drawn after them.
                                PositionToObjectMapper.Add(changeSet);
                            }
                        }
                        // Frames go on the surface once they hold all their operations: a resize while
                        // operations are added (AddItem) aligns what is on the surface and fixes its rectangle.
                        PositionToObjectMapper.Add(batch);
                    }
                }

                // Connectors are rebuilt only once every operation has its final position.
                ReconnectOperations();

                // Listeners are told only after the connectors exist, so the surface is complete
                // when they run.
                if (DesignLoaded != null)
                {
                    DesignLoadedEventArgs eventArgs = new DesignLoadedEventArgs();

                    // The data parts have no operation design, so only the steps are handed over.
                    foreach (Operation o in this.OperationCollection.Where(o => !(o is DrawableDataPart)))
                    {
                        eventArgs.Operations.Add(o);
                    }

                    this.DesignLoaded(eventArgs);
                }
            }
        }
        #endregion Logic
        #region Init

        /// <summary>
        /// Constructor.
        /// </summary>
        public OperationDesignerController(OperationDesigner operationDesigner)
        {
            // The list field is replaced with a fresh one before anything else touches it.
            PositionToObjectMapper = new List<SurfaceObject>();

            this.OperationDesigner = operationDesigner;
            // Records the width of the designer control at construction time.
            _currentDesignPanelWidth = OperationDesigner.Width;

            // Reading LanguageProvider here creates the provider field, and UpdateCaptions reads
            // that field directly. Each lookup falls back to the bracketed default text.
            _translatedBatchName = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_BATCH, "<Batch>");
            _translatedChangeSetName = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_CHANGESET, "<ChangeSet>");
            _translatedContainerName = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_CONTAINER, "<Container>");
        }

        public void InitializeOperationsTree()
        {
            // Rebuilds the tree from the current model. Image 0 marks services and image 1 marks
            // operations, following the order of imageNames.
            this.OperationDesigner.treeView.Nodes.Clear();

            ImageList imgList = new ImageList();
            String[] imageNames = { "talridor.images.Icons.OperationDesignerWebService.ico", "talridor.images.Icons.OperationDesignerOperation.ico" };

            foreach (string imageName in imageNames)
            {
                // Each icon is read from an embedded resource of this assembly by its manifest
                // name. A name with no matching resource yields a null stream, and the image load
                // fails.
                Image im = Image.FromStream(GetType().Assembly.GetManifestResourceStream(imageName));
                imgList.Images.Add(im);
            }

            this.OperationDesigner.treeView.ImageList = imgList;

            // The nodes come from OperationDesigner.LANRINEX, which must already be loaded.
            TreeNode[] lanrinexOperations = this.CreateOperationsTreeNodes(OperationDesigner.LANRINEX.WebServices);

            this.OperationDesigner.treeView.Nodes.AddRange(lanrinexOperations);

            this.OperationDesigner.treeView.ExpandAll();
            this.OperationDesigner.treeView.Select();
        }
        #endregion
        private Point CalculateInputDataLocation()
        {
            // Centres a 150-wide box. For example, a 600-wide panel gives x = 225.
            return new Point((DesignPanel.Width - DEFAULT_DESIGNER_ADJUSTMENT) / 2, MARGIN_BETWEEN_OPERATIONS);
        }

        /// <summary>
        /// Renumbers every non-data operation by vertical position, with the new operation included
        /// at its drop point. Ids therefore always run from 0 to n-1 in top-to-bottom order. The
        /// initial value applies only if the new operation is never found in the list.
        /// </summary>
        private Int32 GetOperationId(Point dropPoint, Operation operationToSet)
        {
            Int32 InsertedOperationId = OperationCollection.Count - 1;

            List<SurfaceObject> surfaceOperations = new List<SurfaceObject>();
            foreach (Operation op in OperationCollection)
            {
                if (op is DrawableDataPart)
                    continue;

                surfaceOperations.Add(op);
            }

            // The new operation is not on the surface yet, so it is added to the list explicitly.
            // Its rectangle must already hold the drop point. Example: with boxes at tops 80, 135
            // and 190 (Ids 0 to 2), a drop at y=150 sorts between 135 and 190. The new operation
            // gets Id 2, and the box at 190 becomes Id 3.
            surfaceOperations.Add(operationToSet);

            // Equal tops compare as equal, so a drop exactly on an existing box's top has no fixed
            // order against it.
            surfaceOperations.Sort(new SurfaceObjectComparer());

            // Ids are rewritten for all operations, not only the new one, so existing operations
            // below the drop point move down by one.
            for (int index = 0; index < surfaceOperations.Count; index++)
            {
                (surfaceOperations[index] as Operation).Id = index;

                if (operationToSet == (surfaceOperations[index] as Operation))
                {
                    InsertedOperationId = index;
                }
            }

            return InsertedOperationId;
        }

        private Point CalculateOperationLocation(Point dropPoint)
        {
            Int32 calculatedPositionY = 55;

            foreach (Operation op in OperationCollection)
            {
                if (op.Rectangle.Top < dropPoint.Y)
                {
                    calculatedPositionY += op.Rectangle.Height + MARGIN_BETWEEN_OPERATIONS;
                }
            }

            return new Point(DesignPanel.Width + 75, calculatedPositionY);
        }

        private Point CalculateOutputDataLocation()
        {
            return new Point(DesignPanel.Left + MARGIN_BETWEEN_OPERATIONS, DesignPanel.Height - 30 - MARGIN_BETWEEN_OPERATIONS);
        }

        private Point CalculateErrorDataLocation()
        {
            // Output and error sit 30 + 25 pixels above the panel bottom, on the left and right
            // edges.
            return new Point(DesignPanel.Width - DEFAULT_DESIGNER_ADJUSTMENT - MARGIN_BETWEEN_OPERATIONS, DesignPanel.Height - 30 - MARGIN_BETWEEN_OPERATIONS);
        }
        /// <summary>
        /// Sets up unique names of operations
        /// </summary>

        private void SetupMultipleNames(MultipleOperationDesignRoot multipleOperationDesignRoot)
        {
            // Counts, per original operation name, how often that name has been seen so far. The
            // first sighting stores 1, so the first duplicate gets the suffix _1.
            Dictionary<String, Int32> operationNameCounter = new Dictionary<String, Int32>();
            // Passing null as the current design means no operation matches the stop condition, so
            // every operation in the root is returned in sequence order.
            List<OperationDesign> preceedingOperations = GetPreceedingOperations(null, multipleOperationDesignRoot);
            foreach (OperationDesign operationDesign in preceedingOperations)
            {
                String name = String.Empty;

                // The first occurrence of a name keeps it unchanged. Later ones get a counter
                // suffix. For example, Get, Get, Get become Get, Get_1, Get_2. Only the duplicates
                // have AlternativeOutputSchemaRootNodeName set here.
                if (!operationNameCounter.ContainsKey(operationDesign.Operation.Name))
                {
                    name = operationDesign.Operation.Name;
                    operationNameCounter.Add(operationDesign.Operation.Name, 1);
                }
                else
                {

                    name = operationDesign.Operation.Name + "_" + operationNameCounter[operationDesign.Operation.Name];
                    operationDesign.AlternativeOutputSchemaRootNodeName = name;
                    operationNameCounter[operationDesign.Operation.Name]++;                    
                }
            }
        }

        /// <summary>
        /// Flattens the root into operation designs in sequence order, descending into batches and
        /// their change sets, and stops before the given design. Each break only leaves the
        /// innermost loop, so later items in the enclosing sequences are still collected.
        /// </summary>
        private List<OperationDesign> GetPreceedingOperations(OperationDesign currenOperationDesign, MultipleOperationDesignRoot designRoot)
        {
            List<OperationDesign> preceedingOperations = new List<OperationDesign>();

            foreach (LanrinexObject lanrinexObject in designRoot.Sequence)
            {
                if (lanrinexObject is OperationDesign)
                {
                    OperationDesign lOperationDesign = lanrinexObject as OperationDesign;
                    global::Lanrinex.Operation lOperation = lOperationDesign.Operation;
                    if (lanrinexObject == currenOperationDesign)
                    {
                        break;
                    }
                    else
                    {
                        preceedingOperations.Add(lanrinexObject as OperationDesign);
                    }

                }
                else if (lanrinexObject is BatchDesign)
                {
                    foreach (LanrinexObject foo in (lanrinexObject as BatchDesign).Sequence)
                    {
                        if (foo is OperationDesign)
                        {
                            OperationDesign lOperationDesign = foo as OperationDesign;
                            global::Lanrinex.Operation lOperation = lOperationDesign.Operation;
                            if (foo == currenOperationDesign)
                            {
                                break;
                            }
                            else
                            {
                                preceedingOperations.Add(foo as OperationDesign);
                            }

                        }
                        else if (foo is ChangeSetDesign)
                        {
                            foreach (LanrinexObject bar in (foo as ChangeSetDesign).Sequence)
                            {
                                if (bar is OperationDesign)
                                {
                                    OperationDesign lOperationDesign = bar as OperationDesign;
                                    global::Lanrinex.Operation lOperation = lOperationDesign.Operation;
                                    if (bar == currenOperationDesign)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        preceedingOperations.Add(bar as OperationDesign);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return preceedingOperations;
        }

        /// <summary>
        /// Clears the surface and recreates the three fixed data parts with Id -1, which keeps them
        /// out of the operation numbering. Input is wired straight to output and error until
        /// operations are added.
        /// </summary>
        public void InitializeDesignerSurface()
        {
            // Everything is cleared, including containers, connectors and the tip. The surface
            // ends up holding only the data parts and their end connectors.
            PositionToObjectMapper.Clear();

            // INPUT DATA

            DrawableDataPart inputData = new DrawableDataPart();
            inputData.Name = "Input Data";
            inputData.ForeColor = Color.DarkGreen;
            inputData.InternalName = INPUT_DATA;
            inputData.Id = -1;
            Rectangle inputRectangle = new Rectangle();
            // Positions come from DesignPanel's current size. Align recomputes them after every
            // resize.
            inputRectangle.Location = CalculateInputDataLocation();
            inputRectangle.Width = DEFAULT_DESIGNER_ADJUSTMENT;
            inputRectangle.Height = 30;
            inputData.Rectangle = inputRectangle;
            PositionToObjectMapper.Add(inputData);

            // The public properties point at these same objects, which end connector geometry
            // reads.
            InputData = inputData;

            // OUTPUT DATA

            DrawableDataPart outputData = new DrawableDataPart();
            outputData.Name = "Output Data";
            outputData.ForeColor = Color.DarkGreen;
            outputData.InternalName = OUTPUT_DATA;
            outputData.Id = -1;
            Rectangle outputRectangle = new Rectangle();
            outputRectangle.Location = CalculateOutputDataLocation();
            outputRectangle.Width = DEFAULT_DESIGNER_ADJUSTMENT;
            outputRectangle.Height = 30;
            outputData.Rectangle = outputRectangle;
            PositionToObjectMapper.Add(outputData);
            OutputData = outputData;

            // ERROR DATA

            DrawableDataPart errorData = new DrawableDataPart();
            errorData.Name = "Error Data";
            errorData.ForeColor = Color.Red;
            errorData.InternalName = ERROR_DATA;
            errorData.Id = -1;
            Rectangle errorRectangle = new Rectangle();
            errorRectangle.Location = CalculateErrorDataLocation();
            errorRectangle.Width = DEFAULT_DESIGNER_ADJUSTMENT;
            errorRectangle.Height = 30;
            errorData.Rectangle = errorRectangle;
            PositionToObjectMapper.Add(errorData);
            ErrorData = errorData;

            // With no operations, the input part acts as the last step, so both end connectors
            // start at its bottom centre. ReconnectOperations replaces them once operations exist.
            AddEndConnectors(inputData);

            DesignPanel.Invalidate();
        }

        /// <summary>
        /// Returns one node per web service. Operations get child nodes only for HttpWebService and
        /// WsdlWebService, so a service of any other type yields a node with no children.
        /// Dictionary.Add throws on a repeated key, and each node here is a new object.
        /// </summary>
        public TreeNode[] CreateOperationsTreeNodes(Collection<WebService> webServices)
        {
            List<TreeNode> webServiceNodes = new List<TreeNode>();

            foreach (WebService webService in webServices)
            {
                TreeNode webServiceNode = new TreeNode();
                webServiceNode.ImageIndex = 0;
                webServiceNode.SelectedImageIndex = 0;
                webServiceNode.Text = webService.Name;

                TreeNode operationNode = null;
                if (webService is HttpWebService)
                {
                    HttpWebService httpWebService = webService as HttpWebService;
                    foreach (global::Lanrinex.Operation operation in httpWebService.Operations)
                    {

                        operationNode = new TreeNode();
                        operationNode.ImageIndex = 1;
                        operationNode.SelectedImageIndex = 1;
                        operationNode.Text = operation.Name;

                        webServiceNode.Nodes.Add(operationNode);

                        // Each node is mapped to its service or operation so that drag and Enter
                        // can find the definition again.
                        _nodeToLANRINEXMapper.Add(operationNode, operation);
                    }
                }
                else if (webService is WsdlWebService)
                {
                    WsdlWebService wsdlWebService = webService as WsdlWebService;

                    foreach (global::Lanrinex.Operation operation in wsdlWebService.Operations)
                    {
                        operationNode = new TreeNode();
                        operationNode.ImageIndex = 1;
                        operationNode.SelectedImageIndex = 1;
                        operationNode.Text = operation.Name;

                        webServiceNode.Nodes.Add(operationNode);

                        _nodeToLANRINEXMapper.Add(operationNode, operation);
                    }
                }

                webServiceNodes.Add(webServiceNode);

                // The service node is mapped as well, so CreateDraggedOperation can read the
                // service type from an operation node's parent.
                _nodeToLANRINEXMapper.Add(webServiceNode, webService);
            }

            return webServiceNodes.ToArray();
        }

        /// <summary>
        /// For a change set, the check is delegated to its parent batch for every operation inside
        /// it. A GDATA operation in the change set rejects it at once. A change set with no
        /// operations inside, or with no parent batch, returns false.
        /// </summary>
        private Boolean ValidateIfProperOperations(SurfaceContainerObject surfaceContainerObject)
        {
            String batchURL = String.Empty;
            Boolean flagIsCorrectParenting = false;

            // A batch is checked against its stored BatchURL. When that URL is empty,
            // ValidateBatchOperation takes it from the first operation inside.
            if (surfaceContainerObject is Batch)
            {
                flagIsCorrectParenting = ValidateBatchOperation(surfaceContainerObject, (surfaceContainerObject as Batch).BatchURL);
            }
            else if (surfaceContainerObject is ChangeSet)
            {
                // Each operation inside the change set re-runs the batch check. The result of the
                // last one stands, unless a GDATA operation stops the loop first.
                foreach (Operation op in OperationCollection)
                {
                    if (IsInsideContainer(surfaceContainerObject, op))
                    {
                        if (op.WebServiceType == WebServiceTypeEnum.GDATA)
                        {
                            flagIsCorrectParenting = false;
                            break;                           
                        }

                        Batch batchForChangeSet = (surfaceContainerObject as ChangeSet).Parent as Batch;

                        if (batchForChangeSet != null)
                        {
                            batchURL = batchForChangeSet.BatchURL;
                            flagIsCorrectParenting = ValidateBatchOperation(batchForChangeSet, batchURL);
                        }
                    }
                }
            }

            return flagIsCorrectParenting;
        }

        private Boolean IsInsideContainer(SurfaceContainerObject container, SurfaceObject obj)
        {
            return IsInsideRectangle(container.Rectangle, obj);
        }

        private Boolean IsInsideRectangle(Rectangle rectangle, SurfaceObject obj)
        {
            // Containment here is vertical only and strict: the object must lie fully between the
            // top and bottom edges. Horizontal position is ignored.
            return (obj.Rectangle.Top > rectangle.Top && obj.Rectangle.Bottom < rectangle.Bottom);
        }

        /// <summary>
        /// Batch rule: every operation inside the rectangle must share one non-empty batch URL and
        /// one web service type, and none may be a data part. A WSDL operation always fails. An
        /// empty rectangle returns false.
        /// </summary>
        private Boolean ValidateBatchOperation(SurfaceContainerObject surfaceContainerObject, String batchUrl)
        {
            Boolean isCorrectParenting = false;
            // The starting type is the batch's own type, so once a URL is known the first
            // operation must already match it. Example: a batch with URL u and type ODATA holding
            // two ODATA operations with URL u passes. If the second were SDATA, the type check
            // would fail.
            WebServiceTypeEnum lastWebServiceType = WebServiceTypeEnum.OTHER;


            if (surfaceContainerObject is Batch)
                lastWebServiceType = (surfaceContainerObject as Batch).WebServiceType;

            // Containment here is vertical only, so an operation beside the container, but within
            // its top and bottom, still counts.
            var operations = GetItemsForRectangle<Operation>(surfaceContainerObject.Rectangle);
            foreach (Operation op in operations)
            {
                
                if (op is DrawableDataPart)
                {
                    isCorrectParenting = false;
                    break;
                }

                // When no URL is known yet, the first operation supplies it. On its own that
                // counts as valid only if it is the only operation.
                if (String.IsNullOrEmpty(batchUrl))
                {
                    batchUrl = op.BatchUrl;
                    
                    if (operations.Count == 1)
                    {
                        isCorrectParenting = true;
                    }
                }
                else if (op.BatchUrl != batchUrl)
                {
                    isCorrectParenting = false;
                    break;
                }
                else if (lastWebServiceType != op.WebServiceType)
                {
                    isCorrectParenting = false;
                    break;
                }
                else
                {
                    isCorrectParenting = true;
                }

                // Each following operation is compared with the type of the one checked before it.
                lastWebServiceType = op.WebServiceType;

                // The WSDL check runs after the other checks, so even a single WSDL operation ends
                // as invalid.
                if (lastWebServiceType == WebServiceTypeEnum.WSDL)
                {
                    isCorrectParenting = false;
                    break;
                }
            }

            return isCorrectParenting;
        }

        private Batch GetBatchAtPosition(int x, int y)
        {
            Point currentMousePosition = new Point(x, y);

            foreach (Batch batch in BatchCollection)
            {
                if (batch.Rectangle.Contains(currentMousePosition))
                    return batch;
            }

            return null;
        }

        /// <summary>
        /// When several containers have an edge near the point, the last one in the surface list
        /// wins. Horizontal edges are tested before vertical ones for each container.
        /// </summary>
        private BoundaryData CheckBoundary(Point point)
        {
            // The loop does not stop at the first hit, so each matching container overwrites the
            // result.
            BoundaryData boundaryData = new BoundaryData();

            // When no edge is near, IsBoundary stays false and no container is recorded.
            // OnMouseDown treats that as a press on free space or on an operation.
            boundaryData.IsBoundary = false;
            BoundaryType boundaryType = BoundaryType.BottomVertical;

            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                if (surfaceObject is SurfaceContainerObject)
                {
                    // A hit on a left or right edge skips the top and bottom test for that
                    // container.
                    if (IsHorizontalBoundary(point, surfaceObject.Rectangle, BOUNDARY_MARGIN, out boundaryType))
                    {
                        boundaryData.BoundaryType = boundaryType;
                        boundaryData.IsBoundary = true;
                        boundaryData.SurfaceObject = surfaceObject;
                    }
                    else if (IsVerticalBoundary(point, surfaceObject.Rectangle, BOUNDARY_MARGIN, out boundaryType))
                    {
                        boundaryData.BoundaryType = boundaryType;
                        boundaryData.IsBoundary = true;
                        boundaryData.SurfaceObject = surfaceObject;
                    }
                }
            }

            return boundaryData;
        }

        /// <summary>
        /// A horizontal boundary here is a left or right edge, an edge that is dragged sideways.
        /// The left band is tested first. Because of the else if, a point in the left band but
        /// outside the vertical range is never tested against the right band.
        /// </summary>
        private Boolean IsHorizontalBoundary(Point point, Rectangle rectangle, int margin, out BoundaryType boudaryType)
        {
            Int32 leftBoudnary = rectangle.Left;
            Int32 rightBoundary = rectangle.Left + rectangle.Width;

            // The hit band is exclusive on both sides. With BOUNDARY_MARGIN 10 and a left edge at
            // 100, x from 91 to 109 counts. The point must also lie strictly between the top and
            // bottom.
            if (point.X > leftBoudnary - margin && point.X < leftBoudnary + margin)
            {
                if (point.Y > rectangle.Top && point.Y < rectangle.Bottom)
                {
                    boudaryType = BoundaryType.LeftHorizontal;
                    return true;
                }
            }
            else if (point.X > rightBoundary - margin && point.X < rightBoundary + margin)
            {
                if (point.Y > rectangle.Top && point.Y < rectangle.Bottom)
                {
                    boudaryType = BoundaryType.RightHorizontal;
                    return true;
                }
            }

            // On false, the out value only satisfies the out parameter, and callers ignore it.
            boudaryType = BoundaryType.LeftHorizontal;
            return false;
        }

        /// <summary>
        /// Only the first changed edge is considered, in the order top, bottom, right. The region
        /// covers just the strip that changed, padded for the pen and, for tops, the caption. The
        /// right-edge cases also widen by MAXIMUM_CAPTION_WIDTH so the caption area near the right
        /// edge is repainted. An unchanged rectangle yields an empty region, so nothing is
        /// repainted.
        /// </summary>
        private Region CreateInvalidationRegion(Rectangle oldRectangle, Rectangle newRectangle)
        {
            // Padding around each repaint strip, wide enough to cover the container's border.
            Int32 margin = 4;

            // Example: a container at x=50 with width 200 whose top moves up from 100 to 80
            // repaints from (48, 96), with width 204 and height 20 + 4 + 14 = 38.
            if (newRectangle.Top < oldRectangle.Top)
            {
                return new Region(new Rectangle() { Location = new Point(oldRectangle.Location.X - 2, oldRectangle.Location.Y - margin), Width = oldRectangle.Width + margin, Height = oldRectangle.Top - newRectangle.Top + margin + CAPTION_HEIGHT });
            }
            else if (newRectangle.Top > oldRectangle.Top)
            {
                return new Region(new Rectangle() { Location = new Point(oldRectangle.Location.X - 2, oldRectangle.Location.Y - margin), Width = oldRectangle.Width + margin, Height = newRectangle.Top - oldRectangle.Top + margin + CAPTION_HEIGHT });
            }
            else if (newRectangle.Bottom < oldRectangle.Bottom)
            {
                // Example: a bottom moving up from 300 to 280 repaints from y = 278 with height 20
                // + 4 = 24. This covers the strip where the old border was drawn.
                return new Region(new Rectangle() { Location = new Point(oldRectangle.X - 2, newRectangle.Bottom - 2), Width = oldRectangle.Width + margin, Height = oldRectangle.Bottom - newRectangle.Bottom + margin });
            }
            else if (newRectangle.Bottom > oldRectangle.Bottom)
            {
                return new Region(new Rectangle() { Location = new Point(oldRectangle.X - 2, oldRectangle.Bottom - 2), Width = oldRectangle.Width + margin, Height = newRectangle.Bottom - oldRectangle.Bottom + margin });
            }
            else if (newRectangle.Right > oldRectangle.Right)
            {
                // Example: a container at x=100 that widens from 200 to 220 repaints from x = 300
                // - 100 = 200, with width 20 + 100 + 2 = 122.
                return new Region(new Rectangle() { Location = new Point(oldRectangle.Right - MAXIMUM_CAPTION_WIDTH, oldRectangle.Top - 2), Width = newRectangle.Width - oldRectangle.Width + MAXIMUM_CAPTION_WIDTH + 2, Height = oldRectangle.Height + margin });
            }
            else if (newRectangle.Right < oldRectangle.Right)
            {
                return new Region(new Rectangle() { Location = new Point(newRectangle.Right - MAXIMUM_CAPTION_WIDTH, newRectangle.Top - 2), Width = oldRectangle.Width - newRectangle.Width + MAXIMUM_CAPTION_WIDTH + 2, Height = oldRectangle.Height + margin });
            }

            return new Region();
        }

        /// <summary>
        /// A vertical boundary here is a top or bottom edge. The top band is tested first, as in
        /// IsHorizontalBoundary, and the point must lie strictly between the left and right edges.
        /// </summary>
        private Boolean IsVerticalBoundary(Point point, Rectangle rectangle, int margin, out BoundaryType boudaryType)
        {
            Int32 topBoundary = rectangle.Top;
            Int32 leftBoundary = rectangle.Left;
            Int32 bottomBoundary = rectangle.Bottom;
            Int32 rightBoundary = rectangle.Right;

            if (point.Y > topBoundary - margin && point.Y < topBoundary + margin)
            {
                if (point.X > leftBoundary && point.X < rightBoundary)
                {
                    boudaryType = BoundaryType.TopVertical;
                    return true;
                }
            }
            else if (point.Y > bottomBoundary - margin && point.Y < bottomBoundary + margin)
            {
                if (point.X > leftBoundary && point.X < rightBoundary)
                {
                    boudaryType = BoundaryType.BottomVertical;
                    return true;
                }
            }

            boudaryType = BoundaryType.BottomVertical;
            return false;
        }

        /// <summary>
        /// Recentres every surface object horizontally while keeping its Y, re-anchors the three
        /// data parts to the panel's current size, and then rebuilds all connectors. It runs after
        /// panel resizes and after every drop.
        /// </summary>
        private void Align()
        {
            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                Rectangle rectangle = surfaceObject.Rectangle;
                Rectangle newRectangle = surfaceObject.Rectangle;

                if (surfaceObject is DrawableDataPart)
                {
                    switch ((surfaceObject as DrawableDataPart).InternalName)
                    {
                        case INPUT_DATA:
                            newRectangle.Location = CalculateInputDataLocation();
                            break;

                        case OUTPUT_DATA:
                            newRectangle.Location = CalculateOutputDataLocation();
                            break;

                        case ERROR_DATA:
                            newRectangle.Location = CalculateErrorDataLocation();
                            break;
                    }
                }
                else
                {
                    // Example: a 150-wide operation on a 600-wide panel gets x = (600 - 150) / 2 =
                    // 225. Containers are centred the same way, using their own width.
                    newRectangle.Location = CalculateLocation(newRectangle);
                }

                // Rectangle is a struct, so the changed copy must be written back through the
                // property for it to take effect.
                surfaceObject.Rectangle = newRectangle;
            }

            // Connector positions are updated here. ReconnectOperations then clears every
            // connector and rebuilds them from the new positions.
            foreach (Operation op in OperationCollection)
            {
                RecalculateConnectorPostion(op);
            }

            ReconnectOperations();
        }

        /// <summary>
        /// Connects/reconnects operations with connectors.
        /// </summary>
        private void ReconnectOperations()
        {
            /* 1. Clear existing connections. */
            ClearConnectors();

            // New connectors are collected first and added after the loop.
            List<Connector> connectors = new List<Connector>();
            Operation lastOperation = null;

            /* 2. Add new connectors, except for the last object: it must have special treatment. */
            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                // The input part sits at top 25 with height 30, so its neighbour is looked up at
                // 25 + 55 = 80. That is exactly where RepositionOperations puts the first step, so
                // the input always links to it.
                if (surfaceObject is Operation)
                {
                    // Of the data parts, only the input data starts a connector. The output and
                    // error parts are reached only by end connectors.
                    if (!(surfaceObject is DrawableDataPart) || (surfaceObject as DrawableDataPart).InternalName == INPUT_DATA)
                    {
                        Operation operation = surfaceObject as Operation;

                        // A step with no box exactly 55 pixels below becomes lastOperation. If
                        // several steps lack one, the last of them in list order wins. With no
                        // steps at all, the input part itself becomes the last one.
                        if (GetNextOperation(operation) != null)
                        {
                            Connector connector = new Connector();
                            connector.StartOperation = operation;
                            connector.StartPoint = CalculateConnectorStartPoint(operation.Rectangle);
                            // A plain connector runs from one box's bottom centre down the
                            // 25-pixel gap to the next box's top.
                            connector.EndPoint = CalculateConnectorEndPoint(connector.StartPoint);
                            connectors.Add(connector);
                        }
                        else
                        {
                            lastOperation = operation;
                        }
                    }
                }
            }

            /* 3. Add all new connectors. */
            foreach (Connector connector in connectors)
            {
                // Connectors are added only after the loop ends, because changing a List while a
                // foreach enumerates it throws InvalidOperationException.
                PositionToObjectMapper.Add(connector);
            }

            /* 4. Add special treatment for the last object, it must show bifurcation. */
            AddEndConnectors(lastOperation);
        }

        /// <summary>
        /// The connectors are copied out first and removed in a second pass, so the surface list is
        /// not changed while it is being read.
        /// </summary>
        private void ClearConnectors()
        {
            List<Connector> connectors = new List<Connector>();

            foreach (Connector connector in ConnectorCollection)
            {
                connectors.Add(connector);
            }

            foreach (Connector connector in connectors)
            {
                PositionToObjectMapper.Remove(connector);
            }
        }

        private Point CalculateConnectorEndPoint(Point connectorStartPoint)
        {
            return new Point(connectorStartPoint.X, connectorStartPoint.Y + MARGIN_BETWEEN_OPERATIONS);
        }

        private Point CalculateLocation(Rectangle rectanlge)
        {
            return new Point((DesignPanel.Width - rectanlge.Width) / 2, rectanlge.Y);
        }

        /// <summary>
        /// Only connectors that start at this operation move. The start follows the box's bottom
        /// centre, and the end keeps its Y but takes the new X.
        /// </summary>
        private void RecalculateConnectorPostion(Operation operation)
        {
            foreach (Connector connector in GetConnectorsForOperation(operation))
            {
                connector.StartPoint = CalculateConnectorStartPoint(operation.Rectangle);
                connector.EndPoint = new Point(connector.StartPoint.X, connector.EndPoint.Y);

                if (connector is EndConnector)
                {
                    EndConnector endConnector = connector as EndConnector;
                    endConnector.StartPoint = CalculateConnectorStartPoint(operation.Rectangle);

                    // End connectors only ever point at output or error data, so any other end
                    // part is rejected with an exception.
                    switch (endConnector.EndPart.InternalName)
                    {
                        case OUTPUT_DATA:
                            endConnector.BreakPoint = CalculateEndConnectorBreakPoint(OUTPUT_DATA);
                            endConnector.EndPoint = CalculateEndConnectorEndPoint(OUTPUT_DATA);
                            break;

                        case ERROR_DATA:
                            endConnector.BreakPoint = CalculateEndConnectorBreakPoint(ERROR_DATA);
                            endConnector.EndPoint = CalculateEndConnectorEndPoint(ERROR_DATA);
                            break;

                        default:
                            throw new ArgumentException(endConnector.EndPart.InternalName);
                    }
                }
            }
        }

        /// <summary>
        /// Matching is by reference against StartOperation.
        /// </summary>
        private Connector[] GetConnectorsForOperation(Operation operation)
        {
            List<Connector> connectors = new List<Connector>();

            foreach (Connector connector in ConnectorCollection)
            {
                if (connector.StartOperation == operation)
                {
                    connectors.Add(connector);
                }
            }

            return connectors.ToArray();
        }

        /// <summary>
        /// Uses the full two-dimensional Rectangle.Contains, unlike IsInsideRectangle, and stops at
        /// the first container found.
        /// </summary>
        private Boolean IsInContainer(int x, int y)
        {
            Boolean isInContainer = false;
            Point hitPoint = new Point(x, y);

            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                if (surfaceObject is SurfaceContainerObject)
                {
                    if (surfaceObject.Rectangle.Contains(hitPoint))
                    {
                        isInContainer = true;
                        break;
                    }
                }
            }

            return isInContainer;
        }

        /// <summary>
        /// The new box is 150 by 30 at the drop point. Its real position is set later by
        /// RepositionOperations, from the Id that GetOperationId assigns here.
        /// </summary>
        private Operation CreateOperation(Point point, DraggedOperation draggedOperation)
        {
            Operation operation = new Operation();

            operation.Name = draggedOperation.OperationDefinition.Name;
            // The design starts with an empty GUID. When a moved operation keeps its order,
            // AddDraggedOperation later copies the original's GUID onto the new object.
            operation.OperationDesign = OperationDesigner.LANRINEX.CreateOperationDesign(Guid.Empty);
            operation.OperationDesign.Operation = draggedOperation.OperationDefinition;
            operation.BatchUrl = draggedOperation.OperationDefinition.BatchUrl;
            operation.WebServiceType = draggedOperation.WebServiceType;

            // A DraggedOperation built on the surface carries the original operation, so its
            // mapping XML is carried over. One built from the tree has no operation, and the
            // mapping starts empty.
            if (draggedOperation.Operation != null)
            {
                operation.MappingXml.CopyFrom(draggedOperation.Operation.MappingXml);
            }

            Rectangle operationRectangle = new Rectangle();
            operationRectangle.Width = DEFAULT_DESIGNER_ADJUSTMENT;
            operationRectangle.Height = 30;
            operationRectangle.X = point.X;
            operationRectangle.Y = point.Y;
            operation.Rectangle = operationRectangle;
            // The rectangle must be set before this call, because GetOperationId sorts by its top
            // to decide the Id.
            operation.Id = GetOperationId(point, operation);

            return operation;
        }

        private Rectangle GetTextBoundaries(string text, Point point)
        {
            Size size = TextRenderer.MeasureText(text, DesignPanel.Font);
            return new Rectangle(point.X, point.Y, point.X + size.Width, size.Height);
        }

        /// <summary>
        /// Determines whether draggedOperation is of same web service type/url as 
        /// operations already existing in the batch.
        /// </summary>
        /// <param name="draggedOperation"></param>
        /// <param name="batch"></param>
        /// <returns></returns>
        private Boolean CanBeAdded(DraggedOperation draggedOperation, Batch batch)
        {
            // Rule for joining a batch: the operation must not be WSDL, must have a non-empty
            // batch URL, and must match the batch's URL and web service type.
            Boolean canBeAdded = true;

            // A WSDL result does not return early, but no branch below can set the flag back to
            // true, so false stands.
            if (draggedOperation.WebServiceType == WebServiceTypeEnum.WSDL)
            {
                canBeAdded = false;
            }

            global::Lanrinex.Operation operation = draggedOperation.OperationDefinition;

            // An operation without a batch URL can never join, even a batch whose own URL is
            // empty.
            if (String.IsNullOrEmpty(operation.BatchUrl))
            {
                canBeAdded = false;
            }
            else if (operation.BatchUrl != batch.BatchURL)
            {
                canBeAdded = false;
            }
            else if (draggedOperation.WebServiceType != batch.WebServiceType)
            {
                canBeAdded = false;
            }

            return canBeAdded;
        }

        /// <summary>
        /// Objects that are not operations are ignored. Each call lays out every operation again,
        /// so loading n operations repeats the layout n times.
        /// </summary>
        private void AddItem(SurfaceObject surfaceObject)
        {
            if (surfaceObject is Operation)
            {
                Operation operation = surfaceObject as Operation;
                PositionToObjectMapper.Add(operation);
                RepositionOperations(true);
            }
        }

        /// <summary>
        /// Lays operations out by Id, then resizes the panel. Decrease is applied only when
        /// canDecrease is true, and the panel never goes smaller than the host minus 10.
        /// </summary>
        private void RepositionOperations(bool canDecrease)
        {
            List<Operation> surfaceOperations = new List<Operation>();

            foreach (Operation op in OperationCollection)
            {
                if (!(op is DrawableDataPart))
                {
                    surfaceOperations.Add(op);
                }
            }

            // Order comes from Id, not from the current Y. Callers that change the order change
            // the Ids first, as GetOperationId and SwapOperations do.
            surfaceOperations.Sort(new OperationComparer());

            // The vertical slot comes from the position in the sorted list, not from the Id value,
            // so gaps in the Ids leave no gaps on screen.
            Int32 index = 0;
            foreach (Operation operation in surfaceOperations)
            {
                if (!(operation is DrawableDataPart))
                {
                    Rectangle rectangle = operation.Rectangle;
                    // Operations are stacked by Id order at 80, 135, 190, and so on: 55 pixels
                    // apart, which is one 30-pixel box plus MARGIN_BETWEEN_OPERATIONS.
                    // GetNextOperation and GetPreviousOperation look neighbours up by this exact
                    // 55-pixel step.
                    rectangle.Location = new Point((DesignPanel.Width - operation.Rectangle.Width) / 2, 80 + ((index) * 55));
                    operation.Rectangle = rectangle;
                    index++;
                }
            }

            DesignerResizeType neededResizeType = GetNeededResizeType(canDecrease);

            switch (neededResizeType)
            {
                case DesignerResizeType.Increase:
                    // Growth is applied whatever canDecrease says.
                    DesignPanel.Height += GetResizeValue(); break;

                case DesignerResizeType.Decrease:
                    // For a decrease GetResizeValue is negative, so adding it shrinks the panel.
                    DesignPanel.Height += GetResizeValue();

                    // The panel is never shrunk below the host height minus
                    // DIFFERENCE_BETWEEN_HOST_AND_DESIGNER_HEIGHT.
                    if (DesignPanel.Height < OperationDesigner.designerPanelHost.Height - DIFFERENCE_BETWEEN_HOST_AND_DESIGNER_HEIGHT)
                    {
                        DesignPanel.Height = OperationDesigner.designerPanelHost.Height - DIFFERENCE_BETWEEN_HOST_AND_DESIGNER_HEIGHT;
                    }
                    break;
            }
        }

        private Int32 GetResizeValue()
        {
            // Integer division truncates toward zero. With 4 operations the content needs 4*55+50
            // = 270 pixels. On a 200-pixel panel, (270-200)/150 = 0, so the panel grows by
            // (0+1)*150 = 150. On a 600-pixel panel, (270-600)/150 = -2, so it shrinks by 300.
            Int32 value = (OperationCollection.Count * 55 + 50 - DesignPanel.Height) / DEFAULT_DESIGNER_ADJUSTMENT;

            // A non-negative quotient always rounds up by one step, so a panel that needs to grow
            // gets at least 150 pixels even for a small shortfall.
            if(value >= 0)
            {
                return (value + 1 )* DEFAULT_DESIGNER_ADJUSTMENT;
            }
            
            return value * DEFAULT_DESIGNER_ADJUSTMENT;
        }

        private DesignerResizeType GetNeededResizeType(bool canDecrease)
        {
            // OperationCollection also holds the three data parts, so they count toward this
            // content height.
            Int32 value = OperationCollection.Count * 55 + 50;

            if (value > DesignPanel.Height)
            {
                return DesignerResizeType.Increase;
            }
            else if (value < DesignPanel.Height - DEFAULT_DESIGNER_ADJUSTMENT)
            {
                // A shrink is considered only when the content height is more than one 150-pixel
                // step below the panel height. This leaves a band of slack, so the panel does not
                // flip between growing and shrinking as operations are added and removed.
                if (DesignPanel.Height < OperationDesigner.designerPanelHost.Height - DIFFERENCE_BETWEEN_HOST_AND_DESIGNER_HEIGHT)
                {
                    return DesignerResizeType.LeaveCurrentSize;
                }

                if (canDecrease)
                {
                    return DesignerResizeType.Decrease;
                }
                else
                {
                    return DesignerResizeType.LeaveCurrentSize;
                }
            }

            return DesignerResizeType.LeaveCurrentSize;
        }

        private void RepositionAnyNextOperations(Operation operation)
        {
            Operation nextOperation = GetNextOperation(operation);

            if (nextOperation != null)
            {
                Rectangle rectangle = nextOperation.Rectangle;
                rectangle.Location = new Point(rectangle.Location.X, operation.Rectangle.Bottom + MARGIN_BETWEEN_OPERATIONS);
                nextOperation.Rectangle = rectangle;

                RepositionAnyNextOperations(nextOperation);
            }
        }

        /// <summary>
        /// Resets the gesture state shared by the mouse handlers. It does not touch
        /// _isOperationMoved or _movedOperations, which EnsureState and the drop path manage.
        /// </summary>
        private void EndSurfaceEdit()
        {
            IsDrawing = false;
            IsResizing = false;
            DrawingStartPoint = new Point();
            EditingObject = null;
        }

        /// <summary>
        /// An operation wins over a container that also contains the point, because the loop stops
        /// at the first operation. Otherwise the last matching object in list order is returned.
        /// </summary>
        private SurfaceObject GetSelectedObject(Point hitPoint)
        {
            SurfaceObject surfaceObject = null;

            foreach (SurfaceObject so in PositionToObjectMapper)
            {
                if (so.Rectangle.Contains(hitPoint))
                {
                    surfaceObject = so;

                    if (surfaceObject is Operation)
                        break;
                }
            }

            return surfaceObject;
        }

        /// <summary>
        /// Example: a box at (225, 80) sized 150 by 30 starts its connector at (300, 110).
        /// </summary>
        private Point CalculateConnectorStartPoint(Rectangle operationRectangle)
        {
            return new Point(operationRectangle.Left + operationRectangle.Width / 2, operationRectangle.Top + operationRectangle.Height);
        }

        /// <summary>
        /// An unknown name yields the origin point.
        /// </summary>
        private Point CalculateEndConnectorEndPoint(String operation)
        {
            switch (operation)
            {
                case OUTPUT_DATA:
                    // The horizontal centre uses the error data width. Both data parts are created
                    // with the same width of 150, so the result is the same.
                    return new Point(OutputData.Rectangle.Left + ErrorData.Rectangle.Width / 2, OutputData.Rectangle.Top);

                case ERROR_DATA:
                    return new Point(ErrorData.Rectangle.Left + ErrorData.Rectangle.Width / 2, ErrorData.Rectangle.Top);
            }

            return new Point();
        }

        /// <summary>
        /// The bend point sits 25 pixels above the data part's top. With the output part's top at
        /// 345, it is at y = 320.
        /// </summary>
        private Point CalculateEndConnectorBreakPoint(String elementName)
        {
            switch (elementName)
            {
                case OUTPUT_DATA:
                    return new Point(OutputData.Rectangle.Left + ErrorData.Rectangle.Width / 2, OutputData.Rectangle.Top - MARGIN_BETWEEN_OPERATIONS);

                case ERROR_DATA:
                    return new Point(ErrorData.Rectangle.Left + ErrorData.Rectangle.Width / 2, ErrorData.Rectangle.Top - MARGIN_BETWEEN_OPERATIONS);
            }

            return new Point();
        }

        /// <summary>
        /// Adds the two forked connectors from the given step to the output and error parts. Null,
        /// which ReconnectOperations passes when it found no last step, adds nothing.
        /// </summary>
        private void AddEndConnectors(Operation operation)
        {
            if (operation == null)
                return;

            // Both connectors share the step's bottom centre as their start and differ only in
            // their target part.
            EndConnector connector1 = new EndConnector();
            connector1.StartPoint = CalculateConnectorStartPoint(operation.Rectangle);
            connector1.EndPoint = CalculateEndConnectorEndPoint(OUTPUT_DATA);
            connector1.BreakPoint = CalculateEndConnectorBreakPoint(OUTPUT_DATA);
            connector1.EndPart = OutputData;
            connector1.StartOperation = operation;
            PositionToObjectMapper.Add(connector1);

            EndConnector connector2 = new EndConnector();
            connector2.StartPoint = CalculateConnectorStartPoint(operation.Rectangle);
            connector2.EndPoint = CalculateEndConnectorEndPoint(ERROR_DATA);
            connector2.BreakPoint = CalculateEndConnectorBreakPoint(ERROR_DATA);
            connector2.StartOperation = operation;
            connector2.EndPart = ErrorData;
            PositionToObjectMapper.Add(connector2);
        }

        private Operation GetNextOperation(Operation currentOperation)
        {
            Operation nextOperation = null;

            if (currentOperation != null)
            {
                // The next operation is found by exact geometry. Its top must equal the current
                // top plus 25 (margin) plus 30 (operation height), that is 55. This matches the
                // spacing laid out in RepositionOperations, so changing either number there breaks
                // next and previous navigation and the connector chain. For example, a top of 80
                // finds the operation at 135.
                nextOperation = OperationCollection.FirstOrDefault(op => op.Rectangle.Top == currentOperation.Rectangle.Top + MARGIN_BETWEEN_OPERATIONS + 30);

                // Data parts are excluded because, at some panel heights, the output and error
                // parts can sit exactly 55 pixels below a step.
                if (nextOperation is DrawableDataPart)
                {
                    nextOperation = null;
                }
            }

            return nextOperation;
        }
        private Operation GetPreviousOperation(Operation currentOperation)
        {
            // For a data part, the previous operation is the one with the highest Id. The output
            // and error events use this to get the final step.
            if (currentOperation is DrawableDataPart)
                return GetLastOperation();

            Operation prevOperation = null;

            if (currentOperation != null)
            {
                // Same 55-pixel rule upward. For the first step at 80, this finds the input part
                // at 25, which the next check turns into null.
                prevOperation = OperationCollection.FirstOrDefault(op => op.Rectangle.Top == currentOperation.Rectangle.Top - MARGIN_BETWEEN_OPERATIONS - 30);

                if (prevOperation is DrawableDataPart)
                {
                    prevOperation = null;
                }
            }

            return prevOperation;
        }

        /// <summary>
        /// Returns the non-data operation with the highest Id, or null when there are none.
        /// </summary>
        private Operation GetLastOperation()
        {
            // Starting from the smallest Int32 means any Id, including 0, replaces the initial
            // null.
            Int32 lastOperationId = Int32.MinValue;
            Operation lastOperation = null;

            foreach (Operation op in OperationCollection)
            {
                if (op is DrawableDataPart)
                    continue;

                if (op.Id > lastOperationId)
                {
                    lastOperation = op;
                    lastOperationId = op.Id;
                }
            }

            return lastOperation;
        }

        /// <summary>
        /// Returns the last container in list order that contains the point. For nested containers,
        /// the result depends on which one was added later.
        /// </summary>
        private SurfaceContainerObject GetSurfaceContainer(Point hitPoint)
        {
            SurfaceContainerObject surfaceContainer = null;

            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                if (surfaceObject is SurfaceContainerObject)
                {
                    if (surfaceObject.Rectangle.Contains(hitPoint))
                    {
                        surfaceContainer = surfaceObject as SurfaceContainerObject;
                    }
                }
            }

            return surfaceContainer;
        }

        /// <summary>
        /// The rectangle being drawn always extends at least 4 pixels right of and below the start
        /// point, so dragging up or left never produces a negative size.
        /// </summary>
        private void Draw(Point point)
        {
            Rectangle calculatedRectangle = EditingObject.Rectangle;
            calculatedRectangle.Width += 10;
            calculatedRectangle.Height += 10;

            Int32 margin = 4;

            // Example: a drag started at (100, 100) that moves to (90, 150) clamps x to 104,
            // giving a rectangle 4 wide and 50 high.
            if (point.X < DrawingStartPoint.X + margin)
                point.X = DrawingStartPoint.X + margin;

            if (point.Y < DrawingStartPoint.Y + margin)
                point.Y = DrawingStartPoint.Y + margin;

            Rectangle invalidationRectangle = new Rectangle();
            invalidationRectangle.Location = DrawingStartPoint;
            invalidationRectangle.Width = point.X - invalidationRectangle.Location.X;
            invalidationRectangle.Height = point.Y - invalidationRectangle.Location.Y;

            // The rectangle is stored in raw mouse coordinates, because OnMouseDown saves e.X and
            // e.Y as the start point when drawing begins.
            EditingObject.Rectangle = invalidationRectangle;

            DesignPanel.Invalidate();
        }
        /// <summary>
        /// Method deals with resizing items manually.
        /// </summary>

        private void Resize(Point point)
        {
            // All changes go to a copy. EditingObject is updated only after the size checks pass.
            Rectangle currenctEditingObjectRectangle = EditingObject.Rectangle;
            Rectangle originalObjectRectangle = currenctEditingObjectRectangle;

            // A press near the top edge moves the top to the pointer's Y before the edge-specific
            // rules below run.
            if (_isUpperBoundaryResizing)
            {
                currenctEditingObjectRectangle.Location = new Point(EditingObject.Rectangle.Location.X, point.Y);
            }
            else
            {
                currenctEditingObjectRectangle.Location = EditingObject.Rectangle.Location;
            }

            if (_boudaryType == BoundaryType.LeftHorizontal)
            {
                // Example: a container at x=100 with width 200 whose left edge is dragged to 120
                // becomes x=120 with width 180, so the right edge stays at 300.
                currenctEditingObjectRectangle.Width = EditingObject.Rectangle.Width - (point.X - EditingObject.Rectangle.X);
                currenctEditingObjectRectangle.Location = new Point(point.X, EditingObject.Rectangle.Location.Y);

            }
            else if (_boudaryType == BoundaryType.RightHorizontal)
            {
                // Dragging the right edge past the left edge is ignored rather than flipping the
                // rectangle.
                Int32 difference = point.X - EditingObject.Rectangle.X;

                if (difference < 0)
                    return;

                currenctEditingObjectRectangle.Width = difference;
            }
            else if (_boudaryType == BoundaryType.TopVertical)
            {
                currenctEditingObjectRectangle.Location = new Point(EditingObject.Rectangle.X, point.Y);
                // The height shrinks by as much as the top moves down, so the bottom stays fixed.
                // A height of zero or less is dropped here only if the pointer reached or passed
                // the bottom.
                currenctEditingObjectRectangle.Height = EditingObject.Rectangle.Height - (point.Y - EditingObject.Rectangle.Top);

                if (currenctEditingObjectRectangle.Height <= 0)
                {
                    if (point.Y >= EditingObject.Rectangle.Bottom)
                        return;
                }
            }
            else if (_boudaryType == BoundaryType.BottomVertical)
            {
                // Example: a container from 100 to 300 dragged to y=350 gets height 200 - (300 -
                // 350) = 250.
                currenctEditingObjectRectangle.Height = EditingObject.Rectangle.Height - (EditingObject.Rectangle.Bottom - point.Y);
            }

            // A result below the minimum drops this mouse move, so the container keeps its last
            // accepted size.
            if (currenctEditingObjectRectangle.Height < MINIMUM_CONTAINER_SIZE)
            {
                currenctEditingObjectRectangle.Height = MINIMUM_CONTAINER_SIZE;
                return;
            }

            if (currenctEditingObjectRectangle.Width < MINIMUM_CONTAINER_SIZE)
            {
                currenctEditingObjectRectangle.Width = MINIMUM_CONTAINER_SIZE;
                return;
            }

            EditingObject.Rectangle = currenctEditingObjectRectangle;
            // Only the strip that changed is repainted, using the old and new rectangles.
            DesignPanel.Invalidate(CreateInvalidationRegion(originalObjectRectangle, currenctEditingObjectRectangle));
        }

        /// <summary>
        /// True when the press was within BOUNDARY_MARGIN of the container's top, exclusive on both
        /// sides.
        /// </summary>
        private Boolean IsUpperBoundResize()
        {
            Boolean isUpperResize = false;
            // DrawingStartPoint is already corrected for scrolling, so the scroll offset is added
            // back here to compare against the rectangle's own coordinates.
            Point realEditingObjectStartPoint = new Point(DrawingStartPoint.X, DrawingStartPoint.Y + _scrolledDeltaY);

            if (EditingObject.Rectangle.Top > realEditingObjectStartPoint.Y - BOUNDARY_MARGIN)
            {
                if (EditingObject.Rectangle.Top < realEditingObjectStartPoint.Y + BOUNDARY_MARGIN)
                {
                    isUpperResize = true;
                }
            }

            return isUpperResize;
        }

        #region Draw

        /// <summary>
        /// Objects are painted in list order, so later entries, such as containers re-added at
        /// mouse up and the tip, appear over earlier ones.
        /// </summary>
        private void Draw(Graphics graphics)
        {
            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                Pen pen = new Pen(new SolidBrush(Color.Black));
                surfaceObject.Draw(pen, graphics);
            }
        }
        #endregion
        #region Mouse / drag and drop

        /// <summary>
        /// Accept DraggedOperation objects on drag enter.
        /// </summary>
        /// <param name="e"></param>
        public void OnDragEnter(DragEventArgs e)
        {                       
            // Only a DraggedOperation payload is accepted, and only as a copy.
            if (e.Data.GetData(typeof(DraggedOperation)) is DraggedOperation)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        public void OnDragDrop(DragEventArgs e)
        {
            // The drop point is shifted by the scroll offset here and is then converted from
            // screen to panel coordinates in AddDraggedOperation.
            Point hitPoint = CalculateHitPoint(e.X, e.Y);

            // For any other payload, as yields null. AddDraggedOperation then creates nothing but
            // still realigns and repaints.
            DraggedOperation draggedOperation = e.Data.GetData(typeof(DraggedOperation)) as DraggedOperation;

            AddDraggedOperation(hitPoint, draggedOperation);
        }
        /// <summary>
        /// Adds dragged operation to operation surface.
        /// </summary>
        /// <param name="hitPoint"></param>
        /// <param name="draggedOperation"></param>

        private void AddDraggedOperation(Point hitPoint, DraggedOperation draggedOperation)
        {
            // Drop coordinates arrive in screen space and are converted to panel coordinates. The
            // keyboard path passes (0,0), which converts to the panel point under the screen
            // origin.
            Point convertedPoint = DesignPanel.PointToClient(hitPoint);
            // Stays null when the drop is rejected, which keeps the listener notification below
            // from running.
            Operation operation = null;

            if (draggedOperation != null)
            {
                // The drop counts as inside a container only when the point lies within a
                // container's full rectangle.
                if (IsInContainer(convertedPoint.X, convertedPoint.Y))
                {
                    SurfaceContainerObject surfaceContainerObject = GetSurfaceContainer(convertedPoint);

                    // When an existing operation is being moved, its old entry is taken out of its
                    // containers and the surface before the new copy is created. Containers left
                    // empty by this are removed.
                    RemoveFromParentContainers(EditingObject);
                    // For a drop from the tree with no gesture pending, EditingObject is null and
                    // these calls remove nothing.
                    PositionToObjectMapper.Remove(EditingObject);

                    if (surfaceContainerObject is ChangeSet)
                    {
                        if (draggedOperation.WebServiceType == WebServiceTypeEnum.WSDL || draggedOperation.WebServiceType == WebServiceTypeEnum.GDATA)
                        {
                            string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_CANNOT_ADD_TO_CONTAINER, "<This operation cannot be added to this container>");
                            string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_OPERATION_DESIGNER, "<Operation Designer>");
                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            // On rejection, the moved operation is queued so that EnsureState puts
                            // the original back where it was.
                            _movedOperations.Add(EditingObject);

                            EnsureState();
                        }
                        else if (ValidateIfProperOperations(surfaceContainerObject))
                        {
                            if (_isOperationMoved)
                            {
                                _movedOperations.Clear();
                                _isOperationMoved = false;
                            }

                            // The change set was checked on its contents before the new operation
                            // joins. If that check fails, nothing is created and no message is
                            // shown.
                            operation = CreateOperation(convertedPoint, draggedOperation);

                            operation.Parent = surfaceContainerObject;
                            AddItem(operation);

                            surfaceContainerObject.Operations.Add(operation);
                            (surfaceContainerObject.Parent as Batch).Operations.Add(operation);
                        }
                    }
                    else if (surfaceContainerObject is Batch)
                    {
                        // A batch accepts the drop only under CanBeAdded's rule of matching URL
                        // and type.
                        if (CanBeAdded(draggedOperation, surfaceContainerObject as Batch))
                        {
                            if (_isOperationMoved)
                            {
                                _movedOperations.Clear();
                                _isOperationMoved = false;
                            }

                            operation = CreateOperation(convertedPoint, draggedOperation);
                            operation.Parent = surfaceContainerObject;
                            AddItem(operation);

                            surfaceContainerObject.Operations.Add(operation);
                        }
                        else
                        {
                            string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_CANNOT_ADD_TO_CONTAINER, "<This operation cannot be added to this container>");
                            string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_OPERATION_DESIGNER, "<Operation Designer>");
                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            _movedOperations.Add(EditingObject);

                            EnsureState();
                        }
                    }
                }
                else
                {
                    // For a drop outside every container, a pending move finishes by removing the
                    // original, and the new operation becomes top-level.
                    if (_isOperationMoved)
                    {
                        _isOperationMoved = false;
                        _movedOperations.Clear();

                        RemoveFromParentContainers(EditingObject);
                        PositionToObjectMapper.Remove(EditingObject);
                    }

                    operation = CreateOperation(convertedPoint, draggedOperation);
                    AddItem(operation);
                }
            }

            // Align recentres everything and rebuilds connectors before the mapping logic reads
            // Ids and neighbours.
            Align();

            // Mappings need refreshing unless an existing operation was moved and kept its Id.
            // This is always true for a new operation from the tree.
            Boolean mappingsMustBeDeleted = MappingsMustBeActualised(operation);

            if (draggedOperation != null && operation != null && !_isOperationMoved)
            {
                // For a move, the earlier of the new Id and the original's Id marks where the
                // order changed. The original was off the surface when GetOperationId renumbered,
                // so it keeps its old Id. Example: moving Id 3 up to Id 1 picks the new operation,
                // and Ids 2 and up follow it.
                Operation lowestIdOperation;
                if (draggedOperation.Operation == null)
                    lowestIdOperation = operation;
                else
                    lowestIdOperation = operation.Id <= draggedOperation.Operation.Id ? operation : draggedOperation.Operation;

                // Operations after the earliest affected position, handed to listeners as
                // FollowingOperations.
                List<Operation> followingOperations = GetFollowingOperations(lowestIdOperation);
                Boolean clearMappings = false;
                Boolean operationsWereReordered = mappingsMustBeDeleted;

                if (mappingsMustBeDeleted)
                {
                    string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_MAPPING_REFRESH, "<You are about to change mapping schemas. Would you like to clear configured mappings as well?>");
                    string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_OPERATION_DESIGNER, "<Operation Designer>");

                    // If nothing follows, mappings are cleared without asking the user.
                    clearMappings = followingOperations.Count > 0 ? MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes : true;
                }
                else if (EditingObject is Operation)
                {
                    // An operation moved without changing order keeps the GUID of the original, so
                    // it stays the same operation to listeners.
                    operation.GUID = (EditingObject as Operation).GUID;
                }

                // Computed after Align and the renumbering, so the suffix counts the same-named
                // operations that are really above the new one.
                operation.AlternativeOutputSchemaRootNodeName = GetAlternativeName(operation);

                if (OperationAdded != null)
                {
                    OperationAdded(
                        new OperationEventArgs() 
                        { 
                            Operation = operation,
                            AllOperations = OperationCollection,
                            ClearMappings = clearMappings,
                            PreviousOperation = lowestIdOperation.Id > 0 ? OperationCollection.Find(e => e.Id == lowestIdOperation.Id - 1) : null,
                            FollowingOperations = followingOperations,
                            IsOperationStructureChanged = operationsWereReordered
                        });
                }
            }

            DesignPanel.Invalidate();
            // Clearing EditingObject ends the move gesture, so a later mouse up finds nothing to
            // finish.
            EditingObject = null;
        }

        private bool MappingsMustBeActualised(Operation operation)
        {
            // True for a new operation, since EditingObject is then not an operation, for a drop
            // that created nothing, or when a moved operation ends at a different Id. Example:
            // moving Id 2 to a spot that still yields Id 2 returns false, so no mapping prompt
            // appears and the GUID is kept.
            return !(EditingObject is Operation) || operation == null || (EditingObject as Operation).Id != operation.Id;
        }

        private string GetAlternativeName(Operation operation)
        {
            Int32 numberOfPreceeding = 0;

            foreach (Operation op in GetPreviousOperations(operation))
            {
                if (op.Name == operation.Name)
                {
                    numberOfPreceeding++;
                }
            }

            // The suffix is the count of same-named operations with a lower Id. For example, a
            // third Get gets Get_2, and a first Get keeps its plain name.
            return numberOfPreceeding > 0 ? operation.Name + "_" + numberOfPreceeding : operation.Name;
        }

        /// <summary>
        /// Uses the current Ids, so it must run after renumbering.
        /// </summary>
        private List<Operation> GetPreviousOperations(Operation operation)
        {
            List<Operation> previousOperations = new List<Operation>();

            foreach (Operation op in OperationCollection)
            {
                if (op is DrawableDataPart)
                    continue;

                if (op.Id < operation.Id)
                {
                    previousOperations.Add(op);
                }
            }

            return previousOperations;
        }

        internal void OnMouseDown(MouseEventArgs e)
        {
            // Right presses are left to OnMouseClick, which shows the context menu.
            if (e.Button == MouseButtons.Right)
            {
                return;
            }

            // The scroll-corrected point is only stored as a resize start. The edge and object
            // tests below use the raw event coordinates.
            Point hitPoint = CalculateHitPoint(e.X, e.Y);
            BoundaryData boundaryData = CheckBoundary(new Point(e.X, e.Y));
            SurfaceObject surfaceObject = boundaryData.SurfaceObject;
            SurfaceObject selectedObject = GetSelectedObject(new Point(e.X, e.Y));

            // Pressing on a real operation queues a move at once. The drag itself starts only if
            // OnMouseMove sees the left button held.
            if (selectedObject is Operation)
            {
                if (!(selectedObject is DrawableDataPart))
                {
                    PrepareToMove(selectedObject);
                }
            }

            // BEGIN No Container Selected and No Boundary and No Operation
            if (surfaceObject == null && !boundaryData.IsBoundary)
            {
                // A press on free space, or inside a container but not on an operation or an edge,
                // starts drawing a new container.
                if (selectedObject == null || !(selectedObject is Operation))
                {
                    /* 1. Initiate drawing. */
                    IsDrawing = true;
                    DrawingStartPoint = new Point(e.X, e.Y);
                    // A drawn container starts as a ChangeSet. OnMouseUp turns it into a Batch
                    // when it is not inside one.
                    EditingObject = new ChangeSet(_translatedContainerName);
                    PositionToObjectMapper.Add(EditingObject);
                } // END No Container Selected and No Boundary and No Operation
            }
            // BEGIN Container Selected
            else if (surfaceObject != null && surfaceObject is SurfaceContainerObject)
            {
                if (surfaceObject is ChangeSet)
                {
                    // The change set is detached from its batch while it is edited. OnMouseUp adds
                    // the original back if the edit is rejected.
                    _parentBatch = (surfaceObject as ChangeSet).Parent as Batch;
                    _parentBatch.ChangeSets.Remove(surfaceObject as ChangeSet);
                }

                SurfaceContainerObject surfaceContainerObject = surfaceObject as SurfaceContainerObject;
                // An edge press starts a resize of that container.
                IsResizing = true;
                DrawingStartPoint = hitPoint;
                EditingObject = surfaceObject;
                // EditingObject and DrawingStartPoint must be set first, because
                // IsUpperBoundResize reads both.
                _isUpperBoundaryResizing = IsUpperBoundResize();
                _boudaryType = boundaryData.BoundaryType;
                // This snapshot is what OnMouseUp restores when the resized container is rejected.
                // The live container's operations are then cleared, and SetObjectsChildren refills
                // them from the new rectangle.
                _originalContainer = surfaceContainerObject.Clone() as SurfaceContainerObject;

                surfaceContainerObject.Operations.Clear();
            }
            // END Container Selected
        }

        /// <summary>
        /// Marks a move as pending. The operation is queued so EnsureState can restore it, and it
        /// becomes EditingObject so OnMouseMove can start a drag with it.
        /// </summary>
        private void PrepareToMove(SurfaceObject selectedObject)
        {
            _isOperationMoved = true;
            _movedOperations.Add(selectedObject);
            EditingObject = selectedObject;
        }

        /// <summary>
        /// Takes the operation out of every container that lists it. A change set member is also
        /// removed from the batch that owns the change set. Null or a non-operation does nothing.
        /// </summary>
        private void RemoveFromParentContainers(SurfaceObject selectedObject)
        {
            List<SurfaceContainerObject> containersToRemove = new List<SurfaceContainerObject>();

            if (selectedObject is Operation)
            {
                Operation operationToMove = selectedObject as Operation;

                foreach (SurfaceObject so in PositionToObjectMapper)
                {
                    if (so is SurfaceContainerObject)
                    {
                        SurfaceContainerObject container = so as SurfaceContainerObject;

                        if (container.Operations.Contains(operationToMove))
                        {
                            _containerForMovedObject = container;
                            container.Operations.Remove(operationToMove);

                            if (container is ChangeSet)
                            {
                                (container.Parent as Batch).Operations.Remove(operationToMove);
                            }

                            // A container left with no operations is marked for removal from the
                            // surface.
                            if (container.Operations.Count == 0)
                            {
                                containersToRemove.Add(container);
                            }
                        }
                    }
                }

                // Removal waits until the loop ends, because the surface list is being enumerated.
                foreach (SurfaceContainerObject container in containersToRemove)
                {
                    PositionToObjectMapper.Remove(container);
                }
            }
        }

        internal void OnMouseMove(MouseEventArgs e)
        {
            _isMouseMoveExecuted = true;
            _currentMousePosition = new Point(e.X, e.Y);

            CalculateHitPoint(e.X, e.Y);

            // While drawing or resizing, each move only updates the edited container and returns,
            // skipping the cursor, drag and tip steps.
            if (IsDrawing)
            {
                Draw(new Point(e.X,e.Y));
                return;
            }
            else if (IsResizing)
            {
                Resize(new Point(e.X, e.Y));
                return;
            }
            else
            {
                // When idle, the cursor shows whether the pointer is over a container edge that
                // can be dragged.
                BoundaryData boundaryData = CheckBoundary(new Point(e.X, e.Y));

                if (boundaryData.IsBoundary)
                {
                    if (boundaryData.BoundaryType == BoundaryType.TopVertical || boundaryData.BoundaryType == BoundaryType.BottomVertical)
                    {
                        DesignPanel.Cursor = Cursors.SizeNS;
                    }
                    else if (boundaryData.BoundaryType == BoundaryType.LeftHorizontal || boundaryData.BoundaryType == BoundaryType.RightHorizontal)
                    {
                        DesignPanel.Cursor = Cursors.SizeWE;
                    }
                }
                else if (!boundaryData.IsBoundary)
                {
                    DesignPanel.Cursor = Cursors.Arrow;
                }
            }

            // A held left button with a pending operation move turns the motion into drag and
            // drop, and the drop arrives as a DraggedOperation.
            if (e.Button == MouseButtons.Left)
            {
                if (EditingObject != null)
                {
                    Operation operation = EditingObject as Operation;

                    if (operation != null)
                    {
                        // The operation is taken off the surface while it is dragged, and the drop
                        // adds a fresh copy. If the drag ends outside the panel, OnMouseLeave,
                        // through EnsureState, puts it back. DoDragDrop blocks until the drop
                        // finishes, and _isDragDropping stops that restore during the drag.
                        PositionToObjectMapper.Remove(operation);

                        // The original operation travels with the payload, so the drop can copy
                        // its mapping XML, compare Ids and keep its GUID.
                        DraggedOperation draggedObject = new DraggedOperation(operation, operation.OperationDefinition, operation.WebServiceType);

                        _isDragDropping = true;

                        DesignPanel.DoDragDrop(draggedObject, DragDropEffects.Copy);

                        _isDragDropping = false;
                    }
                }
            }

            // The hover tip is rebuilt on every move. The old one is removed and its area
            // repainted, then a new one is added if the pointer is over an operation or a data
            // part.
            SurfaceObject surfaceObject = GetSelectedObject(_currentMousePosition);

            RemoveTip();

            if (surfaceObject is Operation)
            {
                if (!(surfaceObject is DrawableDataPart))
                {
                    _tip = new Tip( LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_OPERATION_TIP, "<Double click to define the message mapping>"), _currentMousePosition);
                }
                else if (surfaceObject is DrawableDataPart)
                {
                    switch ((surfaceObject as DrawableDataPart).InternalName)
                    {
                        case INPUT_DATA:
                            _tip = new Tip(LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_INPUT_DATA_TIP, "<Double click to define the Input data>"), _currentMousePosition);
                            break;

                        case OUTPUT_DATA:
                            _tip = new Tip(LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_OUTPUT_DATA_TIP, "<Double click to define the message mapping and output data structure>"), _currentMousePosition);
                            break;

                        case ERROR_DATA:
                            _tip = new Tip(LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_ERROR_DATA_TIP, "<Double click to define the message mapping and error data structure>"), _currentMousePosition);
                            break;
                    }
                }

                RecalcuateTipPoistion(_tip);

                PositionToObjectMapper.Add(_tip);
                DesignPanel.Invalidate(_tip.Rectangle);
            }
        }

        /// <summary>
        /// Example: a tip whose right edge is at 620 over a panel ending at 600 moves left by 20 +
        /// 10 = 30 pixels.
        /// </summary>
        private void RecalcuateTipPoistion(Tip tip)
        {
            // Tips that would run past the panel's right edge are shifted left, with a 10-pixel
            // gap.
            Int32 difference = tip.Rectangle.Right - DesignPanel.Right;

            if (difference > 0)
            {
                tip.Position = new Point(tip.Position.X - difference - 10, tip.Position.Y);
            }
        }

        /// <summary>
        /// _tip keeps its reference after removal. A later call finds nothing to remove and only
        /// repaints the old area.
        /// </summary>
        private void RemoveTip()
        {
            if (_tip != null)
            {
                PositionToObjectMapper.Remove(_tip);
                Rectangle rectToInvalidate = _tip.Rectangle;
                // Grown by 2 pixels so the tip's border is erased along with its body.
                rectToInvalidate.Width += 2;
                rectToInvalidate.Height += 2;
                DesignPanel.Invalidate(rectToInvalidate);
            }
        }

        /// <summary>
        /// Finishes drawing or resizing a container. The edit is rejected if the container overlaps
        /// another container, if a non-batch contains another container, if it lies inside a change
        /// set, or if its operations fail validation. A rejected edit is removed, and any original
        /// snapshot is restored.
        /// </summary>
        internal void OnMouseUp(MouseEventArgs e)
        {
            Boolean isDeleted = false;

            // The right button ends nothing, matching OnMouseDown.
            if (e.Button == MouseButtons.Right)
                return;

            // A click without any movement is ignored, so a plain click never creates a container.
            if (!_isMouseMoveExecuted)
                return;

            _isMouseMoveExecuted = false;
            SurfaceContainerObject ParentBatch = null;
            SurfaceContainerObject ParentChangeSet = null;

            // A mouse up ends a gesture only when OnMouseDown set EditingObject: a new change set,
            // a container being resized, or a pending operation move.
            if (EditingObject != null)
            {
                SurfaceContainerObject currentSurfaceContainerObject = EditingObject as SurfaceContainerObject;

                // Moving operations is finished through drag and drop, not here, so only
                // containers are handled.
                if (currentSurfaceContainerObject == null)
                {
                    return;
                }

                // Each lookup finds the first container of that type, in list order, that fully
                // contains the edited one and is not the edited one.
                Boolean isInBatch = IsInContainer<Batch>(currentSurfaceContainerObject, out ParentBatch);
                Boolean isInChangeSet = IsInContainer<ChangeSet>(currentSurfaceContainerObject, out ParentChangeSet);

                if (currentSurfaceContainerObject is Batch)
                {
                    List<ChangeSet> changeSets = (currentSurfaceContainerObject as Batch).ChangeSets;
                    List<ChangeSet> changeSetsInRectangle = GetItemsForRectangle<ChangeSet>(currentSurfaceContainerObject.Rectangle);

                    // A batch that no longer fully encloses one of its non-empty change sets is
                    // rejected.
                    foreach (ChangeSet changeSet in changeSets)
                    {
                        // Change sets without operations do not tie the batch to their shape.
                        if (changeSet.Operations.Count == 0)
                        {
                            continue;
                        }

                        if (!currentSurfaceContainerObject.Rectangle.Contains(changeSet.Rectangle))
                        {
                            isDeleted = true;
                        }
                    }
                }

                // BEGIN Batch and ChangeSet already intersect
                if (Intersects(currentSurfaceContainerObject))
                {
                    isDeleted = true;
                } // END Batch and ChangeSet already intersect

                // BEGIN Contains Batch or ChangeSet
                else if (ContainsContainer(currentSurfaceContainerObject) && !(currentSurfaceContainerObject is Batch))
                {
                    isDeleted = true;
                } // END Contains Batch or ChangeSet

                // BEGIN !isInBatch and !isInChangeSet
                else if (!isInBatch && !isInChangeSet)
                {
                    // This branch also runs for a resized top-level batch. That batch is replaced
                    // by a new Batch with the same rectangle, and SetObjectsChildren refills its
                    // operations and change sets.
                    PositionToObjectMapper.Remove(EditingObject);

                    // The new Batch takes over the drawn rectangle. It is added to the surface
                    // later, in the accepted branch, after validation.
                    Batch batch = new Batch(_translatedBatchName);
                    batch.Rectangle = EditingObject.Rectangle;
                    EditingObject = batch;
                } // END !isInBatch and !isInChangeSet

                // BEGIN isInBatch and !isInChangeSet
                else if (isInBatch && !isInChangeSet)
                {
                    (EditingObject as ChangeSet).Parent = ParentBatch;
                    (ParentBatch as Batch).ChangeSets.Add(EditingObject as ChangeSet);

                    // Only a freshly drawn container is renamed. A resized change set keeps its
                    // caption.
                    if (IsDrawing)
                    {
                        (EditingObject as ChangeSet).Name = _translatedChangeSetName;
                    }

                    // This only removes the object from the list for now. The accepted branch adds
                    // it back after its children are set, so it ends up last in the list.
                    PositionToObjectMapper.Remove(EditingObject);
                } // END isInBatch and !isInChangeSet

                // BEGIN isInChangeSet
                else if (isInChangeSet)
                {
                    // Anything inside a change set is rejected, because change sets do not nest.
                    isDeleted = true;
                } // END isInChangeSet
                // Validation runs on the new rectangle. ValidateBatchOperation returns false when
                // nothing is inside, so a container drawn over empty space is removed.
                if (!ValidateIfProperOperations(EditingObject as SurfaceContainerObject) && !isDeleted)
                {
                    PositionToObjectMapper.Remove(EditingObject);

                    if (EditingObject is ChangeSet)
                    {
                        (EditingObject.Parent as Batch).ChangeSets.Remove(EditingObject as ChangeSet);
                    }

                    isDeleted = true;
                }
                else if (!isDeleted)
                {
                    // The old container's operations lose their parent first, so operations that
                    // fall outside the new rectangle become top-level.
                    RemoveParentFromOldContainerOperations();

                    // Children are read from the surface by vertical containment.
                    SetObjectsChildren(EditingObject as SurfaceContainerObject);

                    // Added last, so the container is drawn over the operations it holds.
                    PositionToObjectMapper.Add(EditingObject as SurfaceContainerObject);

                    // Clearing the snapshot keeps the restore step below from running for an
                    // accepted edit.
                    _originalContainer = null;
                }
            }

            // A rejected container is taken off the surface whatever branch rejected it.
            if (isDeleted)
            {
                PositionToObjectMapper.Remove(EditingObject);
            }

            if (isDeleted && _originalContainer != null)
            {
                SurfaceContainerObject container = _originalContainer.Clone() as SurfaceContainerObject;

                PositionToObjectMapper.Add(container);

                // A restored change set is listed again in the batch it was detached from at mouse
                // down.
                if (EditingObject is ChangeSet)
                {
                    if (_parentBatch != null)
                    {
                        _parentBatch.ChangeSets.Add(container as ChangeSet);
                    }
                }

                _originalContainer = null;
            }

            // The gesture state is cleared before the connectors are rebuilt for the new layout.
            EndSurfaceEdit();
            ReconnectOperations();

            DesignPanel.Invalidate();
        }

        /// <summary>
        /// Works from the snapshot taken at mouse down, so it sees the container's operations
        /// before the resize.
        /// </summary>
        private void RemoveParentFromOldContainerOperations()
        {
            if (_originalContainer != null)
            {
                // For a batch, only its direct members lose their parent. Change set members keep
                // theirs, and ParentShouldBeChanged later decides whether they move to the batch.
                if (_originalContainer is Batch)
                {
                    foreach (Operation op in _originalContainer.Operations)
                    {
                        if ((op.Parent is Batch))
                        {
                            op.Parent = null;
                        }
                    }
                }
                else
                {
                    // For a change set, every member loses its parent. SetObjectsChildren then
                    // gives parents back to those still inside a container.
                    foreach (Operation op in _originalContainer.Operations)
                    {
                        op.Parent = null;
                    }
                }
            }
        }

        private void SetObjectsChildren(SurfaceContainerObject container)
        {
            if (container is ChangeSet)
            {
                ChangeSet changeSet = container as ChangeSet;
                // The member list is replaced with the operations now inside the rectangle, in
                // surface list order.
                changeSet.Operations = GetItemsForRectangle<Operation>(changeSet.Rectangle);

                foreach (Operation op in changeSet.Operations)
                {
                    op.Parent = changeSet;
                }


                // Operations in the batch but outside this change set, that now have no parent,
                // are given back to the batch.
                var operationsForBatch = GetItemsForRectangle<Operation>(changeSet.Parent.Rectangle);

                // Operations left without a parent, but still inside the batch, return to it.
                // changeSet.Parent was set in OnMouseUp.
                foreach (Operation op in operationsForBatch)
                {
                    if (op.Parent == null)
                        op.Parent = changeSet.Parent;
                }
            }
            else if (container is Batch)
            {
                Batch batch = container as Batch;
                // Both lists are rebuilt by vertical containment, replacing whatever the batch
                // held before.
                batch.Operations = GetItemsForRectangle<Operation>(batch.Rectangle);
                batch.ChangeSets = GetItemsForRectangle<ChangeSet>(batch.Rectangle);

                foreach (Operation op in batch.Operations)
                {
                    // Operations still inside their change set keep it as parent. Only top-level
                    // operations and ones that left their change set move to the batch.
                    if (ParentShouldBeChanged(op))
                    {
                        op.Parent = batch;
                    }
                }

                // The batch takes its URL and type from its first operation inside the rectangle,
                // so the batch must contain at least one operation.
                batch.BatchURL = batch.Operations[0].BatchUrl;
                batch.WebServiceType = batch.Operations[0].WebServiceType;

            }
        }

        /// <summary>
        /// True for a top-level operation or for one that is no longer inside its change set. An
        /// operation whose parent is already a batch keeps it.
        /// </summary>
        private bool ParentShouldBeChanged(Operation operation)
        {
            Boolean isParentChanged = false;

            if (operation.Parent == null)
            {
                isParentChanged = true;
            }
            else if (operation.Parent is ChangeSet)
            {
                ChangeSet changeset = operation.Parent as ChangeSet;

                var operationsForChangeSet = GetItemsForRectangle<Operation>(changeset.Rectangle);

                if (!operationsForChangeSet.Contains(operation))
                {
                    isParentChanged = true;
                }
            }

            return isParentChanged;
        }

        /// <summary>
        /// Items come back in surface list order and are filtered by vertical containment only.
        /// </summary>
        private List<T> GetItemsForRectangle<T>(Rectangle rectangle) where T : SurfaceObject
        {
            List<T> items = new List<T>();
            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                if (IsInsideRectangle(rectangle, surfaceObject))
                {
                    if (surfaceObject is T)
                        items.Add(surfaceObject as T);
                }
            }

            return items;
        }

        /// <summary>
        /// Uses the full Rectangle.Contains. A rectangle contains itself, so the container is
        /// excluded explicitly.
        /// </summary>
        private Boolean ContainsContainer(SurfaceContainerObject container)
        {
            Boolean responseValue = false;
            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                if (surfaceObject is SurfaceContainerObject)
                {
                    SurfaceContainerObject otherContainer = surfaceObject as SurfaceContainerObject;

                    if (container.Rectangle.Contains(otherContainer.Rectangle))
                    {
                        if (container != otherContainer)
                        {
                            responseValue = true;
                            break;
                        }
                    }
                }
            }

            return responseValue;
        }

        /// <summary>
        /// The first container of type T, in list order, that fully contains containerToCheck wins.
        /// The out value is null when none does.
        /// </summary>
        private Boolean IsInContainer<T>(SurfaceContainerObject containerToCheck, out SurfaceContainerObject parentContainer) where T : SurfaceContainerObject
        {
            Boolean searchResult = false;
            SurfaceContainerObject foundContainer = null;

            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                if (surfaceObject is SurfaceContainerObject)
                {
                    SurfaceContainerObject container = surfaceObject as SurfaceContainerObject;

                    if (container is T)
                    {
                        if (container.Rectangle.Contains(containerToCheck.Rectangle))
                        {
                            if (container != containerToCheck)
                            {
                                foundContainer = container;
                                searchResult = true;
                                break;
                            }
                        }
                    }
                }
            }

            parentContainer = foundContainer;

            return searchResult;
        }

        /// <summary>
        /// True when this container partly overlaps another one. A batch that fully contains
        /// another batch also counts. A container fully inside another, or a change set containing
        /// a container, does not count here.
        /// </summary>
        private Boolean Intersects(SurfaceContainerObject container)
        {
            Boolean searchResult = false;

            foreach (SurfaceObject surfaceObject in PositionToObjectMapper)
            {
                if (surfaceObject is SurfaceContainerObject)
                {
                    SurfaceContainerObject otherContainer = surfaceObject as SurfaceContainerObject;

                    if (container.Rectangle.IntersectsWith(otherContainer.Rectangle))
                    {
                        // Partial overlap means that neither container contains the other.
                        if (!otherContainer.Rectangle.Contains(container.Rectangle) && container != otherContainer)
                        {
                            if (!container.Rectangle.Contains(otherContainer.Rectangle))
                            {
                                searchResult = true;
                                break;
                            }
                            else
                            {
                                // A batch drawn around another batch also counts, because batches
                                // do not nest.
                                if ((container is Batch && otherContainer is Batch))
                                {
                                    if (container.Rectangle.Contains(otherContainer.Rectangle))
                                    {
                                        searchResult = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return searchResult;
        }

        internal void OnMouseClick(MouseEventArgs e)
        {
            Point hitPoint = CalculateHitPoint(e.X, e.Y);
            SurfaceObject selectedObject = GetSelectedObject(new Point(e.X, e.Y));
            // Set before the type checks, so a clicked container also becomes the target of the
            // context menu's delete.
            setSelectedObject(selectedObject);
            if (selectedObject != null)
            {
                Operation operation = selectedObject as Operation;

                if (operation != null)
                {
                    // Only one operation shows as selected at a time.
                    DeselectAll();

                    operation.IsSelected = true;
                    OperationDesigner.Refresh();

                    // Data parts cannot be deleted, so they get no context menu.
                    if (e.Button == MouseButtons.Right && !(operation is DrawableDataPart))
                    {
                        Point screenPoint = DesignPanel.PointToScreen(new Point(e.X, e.Y));
                        OperationDesigner.contextMenu.Show(screenPoint);
                    }
                }
                else if (_selectedObject is SurfaceContainerObject)
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        // The container menu is placed from the scroll-corrected point, converted
                        // through the designer control rather than the panel.
                        Point screenPoint = OperationDesigner.PointToScreen(hitPoint);
                        OperationDesigner.contextMenu.Show(screenPoint);
                    }
                }
            }
        }

        private void setSelectedObject(SurfaceObject selectedObject)
        {
            _selectedObject = selectedObject;

            if (selectedObject != null)
            {
                Operation operation = selectedObject as Operation;

                if (operation != null)
                {
                    // The design is converted once, at selection time. The
                    // MultipleOperationDesignRoot getter and the OperationClicked event both reuse
                    // this snapshot.
                    _selectedOperationDesign = operation.ToOperationDesign(OperationDesigner.LANRINEX);
                    _selectedOperation = operation;
                }
            }
        }

        private void DeselectAll()
        {
            foreach (Operation op in OperationCollection)
            {
                op.IsSelected = false;
            }
        }

        internal void OnMouseDoubleClick(MouseEventArgs e)
        {
            Point hitPoint = CalculateHitPoint(e.X, e.Y);
            SurfaceObject selectedObject = GetSelectedObject(new Point(e.X, e.Y));
            setSelectedObject(selectedObject);

            if (selectedObject != null)
            {
                Operation operation = selectedObject as Operation;

                if (operation != null)
                {
                    if (!(operation is DrawableDataPart))
                    {
                        if (OperationClicked != null)
                        {
                            // A double click on a step hands listeners its design snapshot and its
                            // neighbours by position and Id.
                            OperationClicked(new OperationEventArgs() { Operation = operation, OperationDesign = _selectedOperationDesign, PreviousOperation = GetPreviousOperation(operation), FollowingOperations = GetFollowingOperations(operation) });
                        }
                    }
                    else
                    {
                        switch ((operation as DrawableDataPart).InternalName)
                        {
                            case INPUT_DATA:
                                if (InputDataClicked != null)
                                {
                                    // Data parts have Id -1, so every real operation, Id 0 and up,
                                    // follows the input part.
                                    InputDataClicked(new OperationEventArgs() { Operation = operation, FollowingOperations = GetFollowingOperations(operation) });
                                }
                                break;

                            case OUTPUT_DATA:
                                if (OutputDataClicked != null)
                                {
                                    // For a data part, GetPreviousOperation returns the step with
                                    // the highest Id.
                                    OutputDataClicked(new OperationEventArgs() { Operation = operation, PreviousOperation = GetPreviousOperation(operation) });
                                }
                                break;

                            case ERROR_DATA:
                                if (ErrorDataClicked != null)
                                {
                                    ErrorDataClicked(new OperationEventArgs() { Operation = operation, PreviousOperation = GetPreviousOperation(operation) });
                                }
                                break;
                        }
                    }
                }
            }
        }

        private Point CalculateHitPoint(int x, int y)
        {
            // Mouse coordinates are shifted by the host's vertical scroll offset. For example, a
            // click at y=300 with the view scrolled by 120 gives 180.
            Point hitPoint = new Point(x, y - _scrolledDeltaY);
            return hitPoint;
        }

        internal void OnResize(EventArgs e)
        {
            // A panel resize recentres everything before repainting.
            Align();
            DesignPanel.Invalidate();
        }

        internal void OnPaint(PaintEventArgs e)
        {            
            Draw(e.Graphics);
        }

        /// <summary>
        /// Puts back any operation removed for a move that did not complete, then ends the move.
        /// </summary>
        private void EnsureState()
        {
            if (_isOperationMoved)
            {
                foreach (SurfaceObject surfaceObject in _movedOperations)
                {
                    // Objects already back on the surface are skipped, so none is listed twice.
                    if (!PositionToObjectMapper.Contains(surfaceObject))
                    {
                        PositionToObjectMapper.Add(surfaceObject);
                    }
                }

                _movedOperations.Clear();
                _isOperationMoved = false;
            }
        }

        #endregion

        #region TreeView

        /// <summary>
        /// Method handles drag and drop of non drawed operations in designed panel.
        /// </summary>
        /// <param name="e"></param>
        internal void OnTreeViewItemDrag(ItemDragEventArgs e)
        {
            TreeNode selectedTreeNode = (e.Item as TreeNode);
            this.OperationDesigner.treeView.SelectedNode = selectedTreeNode;
            // Every node in the tree was registered in CreateOperationsTreeNodes, so the lookup is
            // expected to succeed.
            LanrinexObject mappedLanrinexObject = _nodeToLANRINEXMapper[selectedTreeNode];

            // Service nodes map to a WebService and are not dragged. Only operation nodes start a
            // drag.
            if (mappedLanrinexObject != null && mappedLanrinexObject is global::Lanrinex.Operation)
            {
                DraggedOperation draggedOperation = CreateDraggedOperation(selectedTreeNode, mappedLanrinexObject);
                // DoDragDrop blocks until the drop completes, and the drop reaches OnDragDrop as a
                // DraggedOperation.
                this.OperationDesigner.treeView.DoDragDrop(draggedOperation, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Returns null for service nodes, which have no parent. Only operation nodes under a
        /// service produce a dragged operation, typed from the service kind.
        /// </summary>
        private DraggedOperation CreateDraggedOperation(TreeNode treeNode, LanrinexObject lanrinexObject)
        {
            TreeNode webServiceTreeNode = treeNode.Parent;

            if (webServiceTreeNode != null)
            {
                WebServiceTypeEnum wsTypeToCreate = WebServiceTypeEnum.OTHER;
                LanrinexObject webService = _nodeToLANRINEXMapper[webServiceTreeNode];

                // Only HTTP services carry a subtype. Each known value maps to the matching
                // WebServiceTypeEnum, and anything else becomes OTHER.
                if (webService is HttpWebService)
                {
                    switch ((webService as HttpWebService).Type)
                    {
                        case WebServiceType.GDATA:
                            wsTypeToCreate = WebServiceTypeEnum.GDATA;
                            break;
                        case WebServiceType.ODATA:
                            wsTypeToCreate = WebServiceTypeEnum.ODATA;
                            break;
                        case WebServiceType.SDATA:
                            wsTypeToCreate = WebServiceTypeEnum.SDATA;
                            break;
                        case WebServiceType.Other:
                            wsTypeToCreate = WebServiceTypeEnum.OTHER;
                            break;
                        default:
                            wsTypeToCreate = WebServiceTypeEnum.OTHER;
                            break;
                    }
                }
                else if (webService is WsdlWebService)
                {
                    wsTypeToCreate = WebServiceTypeEnum.WSDL;
                }

                // A null original operation marks the payload as new from the tree, so no mapping
                // is copied and the move logic treats it as an addition.
                return new DraggedOperation(null, lanrinexObject as global::Lanrinex.Operation, wsTypeToCreate);
            }

            return null;
        }

        /// <summary>
        /// Deleting a batch also removes its change sets, and their operations become top-level.
        /// Deleting a change set hands its operations back to the batch. Deleting an operation
        /// marks every later operation as undefined.
        /// </summary>
        internal void OnContextMenuItemClicked()
        {
            if (_selectedObject != null)
            {
                // The selected object is taken off the surface first, so the collections read
                // below no longer include it.
                PositionToObjectMapper.Remove(_selectedObject);

                if (_selectedObject is Operation)
                {
                    RemoveFromContainers(_selectedObject as Operation);

                    // setSelectedObject set _selectedOperation in the same click that set
                    // _selectedObject, so both refer to the removed operation.
                    foreach (Operation o in GetFollowingOperations(_selectedOperation))
                    {
                        o.IsDefined = false;
                    }

                    if (OperationRemoved != null)
                    {
                        OperationRemoved(new OperationEventArgs() { Operation = _selectedOperation, FollowingOperations = GetFollowingOperations(_selectedOperation) });
                    }
                }
                else if (_selectedObject is Batch)
                {
                    Batch batch = _selectedObject as Batch;

                    // Each change set of the deleted batch is removed from the surface, and its
                    // operations become top-level.
                    foreach (ChangeSet changeSet in batch.ChangeSets)
                    {
                        PositionToObjectMapper.Remove(changeSet);

                        foreach (Operation op in changeSet.Operations)
                        {
                            op.Parent = null;
                        }
                    }

                    // Direct batch members become top-level. Members of a change set were already
                    // handled above.
                    foreach (Operation op in batch.Operations)
                    {
                        if (op.Parent == batch)
                            op.Parent = null;
                    }
                }
                else if (_selectedObject is ChangeSet)
                {
                    ChangeSet changeSet = _selectedObject as ChangeSet;
                    Batch batch = changeSet.Parent as Batch;

                    // Deleting a change set keeps its operations and makes the batch their parent.
                    foreach (Operation op in changeSet.Operations)
                    {
                        op.Parent = batch;
                    }

                    batch.ChangeSets.Remove(changeSet);
                }

                // Layout runs before the connectors are rebuilt, so the connectors follow the
                // closed gap.
                RepositionOperations(true);
                ReconnectOperations();

                DesignPanel.Invalidate();
            }

            // If the menu target is also the object of an unfinished gesture, it is removed again
            // and the gesture is ended.
            if (EditingObject == _selectedObject)
            {
                PositionToObjectMapper.Remove(EditingObject);
            }

            EndSurfaceEdit();
        }

        /// <summary>
        /// Includes every operation with a higher Id. Data parts have Id -1, so they are never
        /// included unless the given operation's Id is lower still.
        /// </summary>
        private List<Operation> GetFollowingOperations(Operation selectedOperation)
        {
            List<Operation> followingOperations = new List<Operation>();

            foreach (Operation op in OperationCollection)
            {
                // Data parts have Id -1, so they are never included for a real operation.
                if (op.Id > selectedOperation.Id)
                {
                    followingOperations.Add(op);
                }
            }

            return followingOperations;
        }

        /// <summary>
        /// A change set emptied by the removal is also taken off the batch that lists it.
        /// </summary>
        private void RemoveFromContainers(Operation operation)
        {
            List<SurfaceContainerObject> containersToRemove = new List<SurfaceContainerObject>();

            // Collects containers emptied by the removal during the loop and removes them
            // afterwards, because the surface list is being enumerated.
            foreach (SurfaceObject so in PositionToObjectMapper)
            {
                if (so is SurfaceContainerObject)
                {
                    SurfaceContainerObject container = so as SurfaceContainerObject;

                    if (container.Operations.Contains(operation))
                    {
                        container.Operations.Remove(operation);

                        if (container.Operations.Count == 0)
                        {
                            containersToRemove.Add(container);
                        }
                    }
                }
            }

            foreach (SurfaceContainerObject container in containersToRemove)
            {
                PositionToObjectMapper.Remove(container);

                if (container is ChangeSet)
                {
                    ChangeSet changeSet = container as ChangeSet;

                    foreach (Batch batch in BatchCollection)
                    {
                        if (batch.ChangeSets.Contains(changeSet))
                        {
                            batch.ChangeSets.Remove(changeSet);
                        }
                    }
                }
            }
        }

        internal void OnResizeDesigenerPanelHost()
        {
            Panel host = OperationDesigner.designerPanelHost;

            Int32 height = DesignPanel.Size.Height;

            height = host.Size.Height - DIFFERENCE_BETWEEN_HOST_AND_DESIGNER_HEIGHT;

            // Both panel dimensions follow the host minus 10. RepositionOperations(false) then
            // grows the height if the content needs more, but never shrinks it here.
            DesignPanel.Size = new System.Drawing.Size(host.Size.Width - DIFFERENCE_BETWEEN_HOST_AND_DESIGNER_HEIGHT, height);

            // Host resizing never shrinks the content area below its new size.
            RepositionOperations(false);
        }

        internal void OnHostPanelScroll(ScrollEventArgs e)
        {
            // The stored value serves as the vertical offset in CalculateHitPoint and
            // IsUpperBoundResize.
            _scrolledDeltaY = e.NewValue;
        }

        internal void OnMouseLeave()
        {
            if (!_isDragDropping)
            {
                EnsureState();
            }
        }

        internal class OperationComparer : IComparer<Operation>
        {
            /// <summary>
            /// Orders by Id, ascending. Equal Ids compare as equal.
            /// </summary>
            public int Compare(Operation op1, Operation op2)
            {
                if (op1.Id < op2.Id)
                    return -1;

                if (op1.Id == op2.Id)
                    return 0;

                return 1;
            }
        }

        class SurfaceObjectComparer : IComparer<SurfaceObject>
        {
            /// <summary>
            /// Orders by top edge, ascending. Horizontal position plays no part.
            /// </summary>
            public int Compare(SurfaceObject so1, SurfaceObject so2)
            {
                if (so1.Rectangle.Top < so2.Rectangle.Top)
                    return -1;

                if (so1.Rectangle.Top == so2.Rectangle.Top)
                    return 0;

                return 1;
            }
        }
        #endregion
        #region Keyboard events

        internal void OnKeyUp(KeyEventArgs e)
        {
            // Enter adds the selected tree operation as if it were dropped, and Left moves the
            // selection to the first step on the surface.
            if (e.KeyCode == Keys.Return)
            {
                TreeNode selectedTreeNode = this.OperationDesigner.treeView.SelectedNode;

                if (selectedTreeNode != null)
                {
                    // The indexer throws KeyNotFoundException for a node that was never mapped.
                    LanrinexObject mappedLanrinexObject = _nodeToLANRINEXMapper[selectedTreeNode];

                    if (mappedLanrinexObject != null)
                    {
                        DraggedOperation draggedOperation = CreateDraggedOperation(selectedTreeNode, mappedLanrinexObject);

                        // Service nodes yield null, so Enter on a service adds nothing.
                        if (draggedOperation != null)
                        {
                            // The point is treated as a screen position, like a real drop.
                            Point hit_point = new Point(0, 0);
                            AddDraggedOperation(hit_point, draggedOperation);
                        }
                    }
                }
            }
            else if (e.KeyCode == Keys.Left)
            {
                SelectFirstOperation();
                DesignPanel.Focus();
            }           
        }

        private void SelectFirstOperation()
        {
            // The count includes the data parts, so this passes even with no real steps. The loop
            // then finds none, and only the deselection happens.
            if (OperationCollection.Count == 0)
                return;

            Operation currentOperation = null;

            foreach (Operation op in OperationCollection)
            {
                if (op is DrawableDataPart)
                    continue;

                // Picks the non-data operation with the lowest Id, which is the topmost step.
                if (currentOperation == null || op.Id < currentOperation.Id)
                    currentOperation = op;
            }

            DeselectAll();

            if (currentOperation != null)
            {
                currentOperation.IsSelected = true;

                _selectedOperation = currentOperation;
                
                OperationDesigner.Refresh();
            }
        }

        internal void OnDesignPanelKeyDown(PreviewKeyDownEventArgs e)
        {
            // Marking every key as an input key lets the arrow keys reach this handler instead of
            // moving focus.
            e.IsInputKey = true;

            // Right also falls through to the checks below, none of which match it.
            if (e.KeyCode == Keys.Right)
            {
                OperationDesigner.treeView.Focus();
            }

            // Modifiers are compared exactly, so Ctrl+Shift+Down matches none of the modified
            // branches and is handled as a plain Down.
            if(e.Modifiers == Keys.Control && e.KeyCode == Keys.Down)
            {
                // Ctrl+Down swaps the selection with the box 55 pixels below. With no selection,
                // GetNextOperation returns null and nothing happens.
                Operation nextOperation = GetNextOperation(_selectedOperation);

                if (nextOperation != null)
                {
                    // For an operation in a container, the neighbour must pass CanBeAdded against
                    // the selection's batch. For a change set member, that is the change set's
                    // batch.
                    if (_selectedOperation.Parent != null)
                    {
                        if (_selectedOperation.Parent is Batch)
                        {
                            Batch batch = _selectedOperation.Parent as Batch;

                            // Reordering within a container is allowed only if the neighbour could
                            // also join the same batch. A top-level operation swaps freely.
                            if (CanBeAdded(new DraggedOperation(_selectedOperation, nextOperation.OperationDefinition, nextOperation.WebServiceType), batch))
                            {
                                SwapOperations(_selectedOperation, nextOperation);
                            }
                        }
                        else if (_selectedOperation.Parent is ChangeSet)
                        {
                            Batch batch = (_selectedOperation.Parent as ChangeSet).Parent as Batch;

                            if (CanBeAdded(new DraggedOperation(_selectedOperation, nextOperation.OperationDefinition, nextOperation.WebServiceType), batch))
                            {
                                SwapOperations(_selectedOperation, nextOperation);
                            }
                        }
                    }
                    else
                    {
                        SwapOperations(_selectedOperation, nextOperation);
                    }
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Up)
            {
                // Ctrl+Up checks the previous operation's container instead, testing whether the
                // selected operation could join it.
                Operation previousOperation = GetPreviousOperation(_selectedOperation);

                if (previousOperation != null)
                {
                    if (previousOperation.Parent != null)
                    {
                        if (previousOperation.Parent is Batch)
                        {
                            Batch batch = previousOperation.Parent as Batch;

                            if (CanBeAdded(new DraggedOperation(_selectedOperation, _selectedOperation.OperationDefinition, _selectedOperation.WebServiceType), batch))
                            {
                                SwapOperations(_selectedOperation, previousOperation);
                            }
                        }
                        else if (previousOperation.Parent is ChangeSet)
                        {
                            Batch batch = (previousOperation.Parent as ChangeSet).Parent as Batch;

                            if (CanBeAdded(new DraggedOperation(_selectedOperation, _selectedOperation.OperationDefinition, _selectedOperation.WebServiceType), batch))
                            {
                                SwapOperations(_selectedOperation, previousOperation);
                            }
                        }
                    }
                    else
                    {
                        SwapOperations(_selectedOperation, previousOperation);
                    }
                }
            }
            else if (e.KeyCode == Keys.Down && e.Modifiers == Keys.Shift)
            {
                if (_selectedOperation != null)
                {
                    // Only a top-level operation of type GDATA or ODATA can start a new batch this
                    // way. Other types are left as they are.
                    if (_selectedOperation.Parent == null)
                    {
                        // Shift+Down on a top-level GDATA or ODATA operation wraps it in a new
                        // batch of its own.
                        if (_selectedOperation.WebServiceType == WebServiceTypeEnum.GDATA || _selectedOperation.WebServiceType == WebServiceTypeEnum.ODATA)
                        {
                            Batch batch = new Batch(LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_BATCH, "<Batch>"));
                            batch.BatchURL = _selectedOperation.BatchUrl;
                            batch.WebServiceType = _selectedOperation.WebServiceType;

                            // The batch and the operation are linked both ways before the batch is
                            // added to the surface.
                            batch.Operations.Add(_selectedOperation);
                            _selectedOperation.Parent = batch;

                            PositionToObjectMapper.Add(batch);

                            DesignPanel.Refresh();
                        }
                    }
                    else if (_selectedOperation.Parent is Batch)
                    {
                        Batch batch = _selectedOperation.Parent as Batch;

                        // For a batch member, Shift+Down looks at the box directly below.
                        Operation nextOperation = GetNextOperation(_selectedOperation);

                        if (nextOperation != null)
                        {
                            DraggedOperation dOp = new DraggedOperation(nextOperation, nextOperation.OperationDefinition, nextOperation.WebServiceType);

                            if (CanBeAdded(dOp, batch))
                            {
                                // If the next operation is already in the batch, the selected one
                                // is put into a new change set. Otherwise the next operation joins
                                // the batch. The selection moves down, so repeating the key
                                // extends the group.
                                if (batch.Operations.Contains(nextOperation))
                                {
                                    // GDATA and WSDL neighbours cannot be grouped into a change
                                    // set.
                                    if (nextOperation.WebServiceType == WebServiceTypeEnum.GDATA || nextOperation.WebServiceType == WebServiceTypeEnum.WSDL)
                                    {
                                        return;
                                    }

                                    ChangeSet changeSet = new ChangeSet(LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_CHANGESET, "<ChangeSet>"));
                                    changeSet.Operations.Add(_selectedOperation);

                                    changeSet.Parent = batch;
                                    batch.ChangeSets.Add(changeSet);
                                    _selectedOperation.Parent = changeSet;
                                    PositionToObjectMapper.Add(changeSet);
                                }
                                else
                                {
                                    // The next operation joins the batch, and the selection moves
                                    // to it.
                                    batch.Operations.Add(nextOperation);
                                    nextOperation.Parent = batch;
                                    _selectedOperation = nextOperation;
                                }

                                DeselectAll();
                                _selectedOperation.IsSelected = true;

                                DesignPanel.Refresh();
                            }
                        }
                    }
                    else if (_selectedOperation.Parent is ChangeSet)
                    {
                        ChangeSet changeSet = _selectedOperation.Parent as ChangeSet;

                        Operation nextOperation = GetNextOperation(_selectedOperation);

                        if (nextOperation != null)
                        {
                            if (nextOperation.WebServiceType == WebServiceTypeEnum.GDATA || nextOperation.WebServiceType == WebServiceTypeEnum.WSDL)
                            {
                                return;
                            }

                            // The change set's current contents must still pass the batch rule
                            // before the change set can grow.
                            if (ValidateIfProperOperations(changeSet))
                            {
                                if (changeSet.Operations.Contains(nextOperation))
                                {
                                    return;
                                }
                                else
                                {
                                    // The neighbour joins the change set, and the selection moves
                                    // down so the group can keep growing.
                                    changeSet.Operations.Add(nextOperation);
                                    nextOperation.Parent = changeSet;

                                    _selectedOperation = nextOperation;
                                    DeselectAll();
                                    _selectedOperation.IsSelected = true;
                                    OperationDesigner.Refresh();
                                }
                            }
                        }
                    }
                }
            }
            else if (e.KeyCode == Keys.Up && e.Modifiers == Keys.Shift)
            {
                // Shift+Up takes the selected operation out of its container one level: a batch
                // member becomes top-level, and a change set member returns to the batch. An
                // emptied container is removed.
                if (_selectedOperation != null && _selectedOperation.Parent != null)
                {
                    if (_selectedOperation.Parent is Batch)
                    {
                        Batch batch = _selectedOperation.Parent as Batch;
                        batch.Operations.Remove(_selectedOperation);
                        _selectedOperation.Parent = null;

                        // An emptied batch is taken off the surface.
                        if (batch.Operations.Count == 0)
                        {
                            PositionToObjectMapper.Remove(batch);
                            DesignPanel.Refresh();
                        }

                        // After leaving the group, the selection moves up to the box above, if
                        // there is one.
                        Operation previousOperation = GetPreviousOperation(_selectedOperation);

                        if (previousOperation != null)
                        {
                            DeselectAll();

                            previousOperation.IsSelected = true;
                            _selectedOperation = previousOperation;

                            DesignPanel.Refresh();
                        }
                    }
                    else if (_selectedOperation.Parent is ChangeSet)
                    {
                        ChangeSet changeSet = _selectedOperation.Parent as ChangeSet;
                        changeSet.Operations.Remove(_selectedOperation);
                        // Parent becomes the change set's batch.
                        _selectedOperation.Parent = changeSet.Parent;

                        // An emptied change set is taken off the surface.
                        if (changeSet.Operations.Count == 0)
                        {
                            PositionToObjectMapper.Remove(changeSet);
                            DesignPanel.Refresh();
                        }

                        Operation previousOperation = GetPreviousOperation(_selectedOperation);

                        if (previousOperation != null)
                        {
                            _selectedOperation = previousOperation;
                            DeselectAll();

                            previousOperation.IsSelected = true;
                            DesignPanel.Refresh();
                        }
                    }
                }
            }
            else if (e.KeyCode == Keys.Down)
            {
                // Plain Down moves the selection to the box 55 pixels below. At the last step, or
                // with no selection, nothing happens.
                Operation operation = GetNextOperation(_selectedOperation);

                if (operation == null)
                    return;

                if (operation != null && !(operation is DrawableDataPart))
                {
                    DeselectAll();
                    operation.IsSelected = true;

                    OperationDesigner.Refresh();
                    DesignPanel.Focus();
                    _selectedOperation = operation;
                }
            }
            else if (e.KeyCode == Keys.Up)
            {
                // Plain Up moves the selection to the box above. The first step has none, because
                // its upper neighbour is the input part.
                Operation operation = GetPreviousOperation(_selectedOperation);

                if (operation == null)
                    return;

                if (!(operation is DrawableDataPart))
                {
                    DeselectAll();
                    operation.IsSelected = true;

                    OperationDesigner.Refresh();
                    DesignPanel.Focus();
                    _selectedOperation = operation;
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // With no selection, these calls find nothing to remove, and the event below is
                // skipped.
                PositionToObjectMapper.Remove(_selectedOperation);
                RemoveFromContainers(_selectedOperation);

                // RepositionOperations stacks by sort position, not by Id value, so the gap closes
                // even though the remaining Ids are not renumbered.
                RepositionOperations(true);
                ReconnectOperations();
                DesignPanel.Refresh();

                if (OperationRemoved != null && _selectedOperation != null)
                {
                    OperationRemoved(new OperationEventArgs() { Operation = _selectedOperation, FollowingOperations = GetFollowingOperations(_selectedOperation) });
                }
            }
            else if (e.KeyCode == Keys.Return)
            {
                if (_selectedOperation != null && OperationClicked != null)
                {
                    // The design snapshot is refreshed before the event, so listeners get the
                    // current state of the selection.
                    setSelectedObject(_selectedOperation);
                    OperationClicked(new OperationEventArgs() { Operation = _selectedOperation, OperationDesign = _selectedOperationDesign });
                }
            }
            else if (e.KeyCode == Keys.I && e.Modifiers == Keys.Control)
            {
                // Ctrl+I, Ctrl+O and Ctrl+E raise OperationClicked with a data part and no design.
                // A double click on a data part raises the part-specific events instead.
                if (OperationClicked != null)
                {
                    OperationClicked(new OperationEventArgs() { Operation = InputData });
                }
            }
            else if (e.KeyCode == Keys.O && e.Modifiers == Keys.Control)
            {
                if (OperationClicked != null)
                {
                    OperationClicked(new OperationEventArgs() { Operation = OutputData });
                }
            }
            else if (e.KeyCode == Keys.E && e.Modifiers == Keys.Control)
            {
                if (OperationClicked != null)
                {
                    OperationClicked(new OperationEventArgs() { Operation = ErrorData });
                }
            }
        }

        /// <summary>
        /// Only the Ids are swapped, and RepositionOperations then moves both boxes to match the
        /// new order.
        /// </summary>
        private void SwapOperations(Operation _selectedOperation, Operation nextOperation)
        {
            // Data parts are never swapped, since they stay fixed at the panel's top and bottom.
            if (!(nextOperation is DrawableDataPart))
            {
                Int32 id = _selectedOperation.Id;
                _selectedOperation.Id = nextOperation.Id;
                nextOperation.Id = id;

                RepositionOperations(true);
                DesignPanel.Refresh();
            }
        }

        #endregion
        /// <summary>
        /// Reads the _languageProvider field directly, so it relies on the constructor having
        /// created the provider.
        /// </summary>
        internal void UpdateCaptions()
        {
            this.OperationDesigner.designerPaneInfo.Pane.Title = _languageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_MO_TITLE, "<Multiple Message Operations:>");
            this.OperationDesigner.designerPaneInfo.Splitter.Title = _languageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_MO_SPLITTER_TITLE, "<Multiple Message Operations>");
            this.OperationDesigner.operationsTreePaneInfo.Pane.Title = _languageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_SO_TITLE, "<Single Message Operations:>");
            this.OperationDesigner.operationsTreePaneInfo.Splitter.Title = _languageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, 103, "<Single Message Operations>");
            this.OperationDesigner.Tip = _languageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_TIP, "<Build a multi-message operation by dragging the single message operations into the space between input and output data.  The order that they are processed is top to bottom, change the order by dragging them>");
            this.OperationDesigner.TipsText = _languageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_OD_TIP_TEXT, "<Tips>");
        }

        /// <summary>
        /// Result of GetNeededResizeType, which tells RepositionOperations how to change the panel
        /// height.
        /// </summary>
        private enum DesignerResizeType
        {
            Increase,
            Decrease,
            LeaveCurrentSize
        }
    }
}
