using System.Collections.Generic;
using System.Drawing;
using Lanrinex;

namespace talridor.OperationDesigner
{
    /// <summary>
    /// A frame of operations sent together to one batch URL of one kind of web service; it may
    /// hold change sets.
    /// </summary>
    public class Batch : SurfaceContainerObject
    {
        public Batch(string name)
            : base(name)
        {
            ChangeSets = new List<ChangeSet>();
        }

        public string BatchURL { get; set; }

        public WebServiceTypeEnum WebServiceType { get; set; }

        public List<ChangeSet> ChangeSets { get; set; }

        /// <summary>The design the batch was read from or first written to; it is written again in place.</summary>
        private BatchDesign _design;

        protected override int Margin
        {
            get { return 12; }
        }

        protected override Color FrameColor
        {
            get { return Color.DarkBlue; }
        }

        public override SurfaceContainerObject Clone()
        {
            Batch copy = (Batch)base.Clone();
            copy.ChangeSets = new List<ChangeSet>(ChangeSets);
            return copy;
        }

        public static Batch FromBatchDesign(BatchDesign batchDesign, string name)
        {
            return new Batch(name) { _design = batchDesign };
        }

        /// <summary>
        /// The batch's design: its operations in order, each change set once, at the place of its
        /// first operation.
        /// </summary>
        public BatchDesign ToBatchDesign(global::Lanrinex.Lanrinex lanrinex)
        {
            BatchDesign batchDesign = _design ?? (_design = lanrinex.CreateBatchDesign(lanrinex.GUID));
            batchDesign.Sequence.Clear();
            List<Operation> operations = new List<Operation>(Operations);
            operations.Sort(new OperationDesignerController.OperationComparer());
            List<ChangeSet> written = new List<ChangeSet>();

            foreach (Operation operation in operations)
            {
                ChangeSet changeSet = operation.Parent as ChangeSet;
                if (changeSet != null && ChangeSets.Contains(changeSet))
                {
                    if (!written.Contains(changeSet))
                    {
                        batchDesign.Sequence.Add(changeSet.ToChangeSetDesign(lanrinex));
                        written.Add(changeSet);
                    }
                }
                else
                {
                    batchDesign.Sequence.Add(operation.ToOperationDesign(lanrinex));
                }
            }

            return batchDesign;
        }
    }

    /// <summary>
    /// A frame inside a batch whose operations succeed or fail together.
    /// </summary>
    public class ChangeSet : SurfaceContainerObject
    {
        public ChangeSet(string name)
            : base(name)
        {
        }

        private ChangeSetDesign _design;

        protected override int Margin
        {
            get { return 6; }
        }

        protected override Color FrameColor
        {
            get { return Color.DarkGreen; }
        }

        public static ChangeSet FromChangeSetDesign(ChangeSetDesign changeSetDesign, string name)
        {
            return new ChangeSet(name) { _design = changeSetDesign };
        }

        public ChangeSetDesign ToChangeSetDesign(global::Lanrinex.Lanrinex lanrinex)
        {
            ChangeSetDesign changeSetDesign = _design ?? (_design = lanrinex.CreateChangeSetDesign(lanrinex.GUID));
            changeSetDesign.Sequence.Clear();
            List<Operation> operations = new List<Operation>(Operations);
            operations.Sort(new OperationDesignerController.OperationComparer());

            foreach (Operation operation in operations)
            {
                changeSetDesign.Sequence.Add(operation.ToOperationDesign(lanrinex));
            }

            return changeSetDesign;
        }
    }
}
