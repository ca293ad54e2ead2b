/*
 * Reports whether an operation, configuration or web service is still referenced, mainly by
 * scanning the tool's task step entries for a stored Guid. The WithErrorMessage variants also show
 * a warning box that lists the affected task names or compound operation names. Every step-based
 * check first reads a registry switch and answers false when that switch is set. Step entries come
 * from the injected accessor; only the two operation checks use the lazily filled cache, while the
 * others call the accessor on every call. Compound (multiple) operations are searched by walking
 * their design sequences down through batch and change-set levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TIAPI.StrongTypes;
using Lanrinex;
using Dtl.Shared.Helpers;

namespace Tool.Helpers
{
    /// <summary>
    /// Keeps one accessor and caption per instance; the cached step list lives as long as the
    /// instance does.
    /// </summary>
    public class ResourceUsageChecker
    {
        private IStepEntryAccessor _stepEntryAccessor;
        /// <summary>
        /// Filled on first use by GetStepList and never reassigned afterwards, so later operation
        /// checks on the same instance reuse the first snapshot.
        /// </summary>
        private IList<StepEntryInformation> _stepList;
        /// <summary>
        /// Used as the title of every message box shown here; it is null when the single-argument
        /// constructor was used and CaptionText was never set.
        /// </summary>
        private string _captionText;

        public ResourceUsageChecker(string captionText, IStepEntryAccessor stepEntryAccessor)
        {
            this._stepEntryAccessor = stepEntryAccessor;
            this._captionText = captionText;
        }

        /// <summary>
        /// Leaves the caption null until CaptionText is assigned.
        /// </summary>
        public ResourceUsageChecker(IStepEntryAccessor stepEntryAccessor)
        {
            this._stepEntryAccessor = stepEntryAccessor;
        }

        public string CaptionText
        {
            get { return _captionText; }
            set { _captionText = value; }
        }

        /// <summary>
        /// Collects the tasks whose steps store this operation id in their Operation field; if
        /// there are any, it looks up a display name and shows a warning before returning true. It
        /// returns false when checking is disabled or no step matches, and no box is shown then.
        /// </summary>
        public bool IsOperationUsedWithErrorMessage<T>(Guid operationId, Collection<T> operations) where T : Operation
        {
            if (isStepsCheckingDisabled())
            {
                return false;
            }

            IList<StepEntryInformation> steps = GetStepList();
            Dictionary<int, string> tasks = new Dictionary<int, string>();

            // Tasks are keyed by ParentTaskId, so several steps in one task give one line: steps
            // in task 7, 7 and 9 produce two entries.
            foreach (StepEntryInformation stepInformation in steps)
            {
                // The cast assumes the step's Operation field holds a boxed Guid.
                if (((Guid)stepInformation.StepStoreEntry.GetField("Operation")) == operationId)
                {
                    tasks[stepInformation.ParentTaskId] = stepInformation.ParentTaskName;
                }
            }

            if (tasks.Count > 0)
            {
                string[] s = new string[tasks.Count];
                tasks.Values.CopyTo(s, 0);
                string operationName = string.Empty;
                // The leading newline puts the list on its own lines below the message text, e.g.
                // "\nTask A\nTask B".
                string taskList = "\n" + string.Join("\n", s);

                try
                {
                    // Looks for the name among the plain operations first, then falls back to the
                    // project's compound operations.
                    foreach (Operation op in operations)
                    {
                        Operation searchOperation = (Operation)op;
                        if (searchOperation.GUID == operationId)
                        {
                            operationName = searchOperation.Name;
                            break;
                        }
                    }

                    if (operationName == string.Empty)
                    {
                        // Only reached when no plain operation matched, because an empty name is
                        // the "not found" marker.
                        foreach (MultipleOperation mop in operations.Project.MultipleOperations)
                        {
                            if (mop.GUID == operationId)
                            {
                                operationName = mop.Name;
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                MessageBox.Show(Language.Text(LanguageConstants.TheOperationIsUsedInTaskSteps, operationName, taskList),
                    _captionText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same matching as IsOperationUsedWithErrorMessage but shows no box; it hands
        /// the newline-separated task list back through taskList. taskList stays empty whenever
        /// false is returned.
        /// </summary>
        public bool IsOperationUsed<T>(Guid operationId, Collection<T> operations, out string taskList) where T : Operation
        {
            // Assigned first so the out parameter is set on the early return.
            taskList = string.Empty;

            if (isStepsCheckingDisabled())
            {
                return false;
            }

            IList<StepEntryInformation> steps = GetStepList();
            Dictionary<int, string> tasks = new Dictionary<int, string>();

            // Same per-task deduplication as the message variant: one entry per ParentTaskId.
            foreach (StepEntryInformation stepInformation in steps)
            {
                if (((Guid)stepInformation.StepStoreEntry.GetField("Operation")) == operationId)
                {
                    tasks[stepInformation.ParentTaskId] = stepInformation.ParentTaskName;
                }
            }

            if (tasks.Count > 0)
            {
                string[] s = new string[tasks.Count];
                tasks.Values.CopyTo(s, 0);
                string operationName = string.Empty;
                taskList = "\n" + string.Join("\n", s);

                try
                {
                    foreach (Operation op in operations)
                    {
                        Operation searchOperation = (Operation)op;
                        if (searchOperation.GUID == operationId)
                        {
                            operationName = searchOperation.Name;
                            break;
                        }
                    }

                    if (operationName == string.Empty)
                    {
                        foreach (MultipleOperation mop in operations.Project.MultipleOperations)
                        {
                            if (mop.GUID == operationId)
                            {
                                operationName = mop.Name;
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches the step entries on the first call only; if the accessor returned null, the next
        /// call tries again.
        /// </summary>
        private IList<StepEntryInformation> GetStepList()
        {
            if (_stepList == null)
            {
                _stepList = _stepEntryAccessor.GetToolStepEntries();
            }

            return _stepList;
        }

        /// <summary>
        /// Matches steps whose WebServiceID field equals configurationId and warns with the list of
        /// tasks that contain them.
        /// </summary>
        public bool IsConfigurationUsedWithErrorMessage(Guid configurationId)
        {
            if (isStepsCheckingDisabled())
            {
                return false;
            }

            // Calls the accessor directly instead of GetStepList, so the cached list is neither
            // used nor filled here.
            IList<StepEntryInformation> steps = _stepEntryAccessor.GetToolStepEntries();
            Dictionary<int, string> tasks = new Dictionary<int, string>();

            foreach (StepEntryInformation stepInformation in steps)
            {
                if (((Guid)stepInformation.StepStoreEntry.GetField("WebServiceID")) == configurationId)
                {
                    tasks[stepInformation.ParentTaskId] = stepInformation.ParentTaskName;
                }
            }

            if (tasks.Count > 0)
            {
                string[] s = new string[tasks.Count];
                tasks.Values.CopyTo(s, 0);
                string taskList = "\n" + string.Join("\n", s);
                // The progress form is hidden before the modal box so that it does not sit over
                // the warning.
                ProgressFormHelper.HideProgressForm();
                MessageBox.Show(Language.Text(LanguageConstants.TheWebServiceIsUsedInTaskSteps, taskList),
                    _captionText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as any operation placed inside the compound operation with this id
        /// belongs to the given web service. The walk covers three shapes: top-level operation
        /// items, operation items directly inside a batch, and operation items inside a change set
        /// that sits in a batch. Any other item type or deeper nesting is not inspected. Designs
        /// with a null Operation are skipped.
        /// </summary>
        public bool CheckMultiOpForOperationPartOfWebService(Lanrinex.Lanrinex lanrinex, Lanrinex.WebService webService, Guid multiOperationId)
        {
            foreach (Lanrinex.MultipleOperation mop in lanrinex.MultipleOperations)
            {
                // Every compound operation is scanned, so more than one entry with the same id
                // would each be searched until one matches.
                if (mop.GUID == multiOperationId)
                {
                    foreach (var item in mop.DesignRoot.Sequence)
                    {
                        if (item is Lanrinex.OperationDesign)
                        {
                            Lanrinex.OperationDesign opDesign = (Lanrinex.OperationDesign)item;

                            if (opDesign.Operation != null && isOperationPartOfWebService(webService, opDesign.Operation.GUID))
                            {
                                return true;
                            }
                        }
                        else if (item is Lanrinex.BatchDesign)
                        {
                            Lanrinex.BatchDesign batchDesign = (Lanrinex.BatchDesign)item;
                            foreach (var batchDesignChildItem in batchDesign.Sequence)
                            {
                                if (batchDesignChildItem is Lanrinex.ChangeSetDesign)
                                {
                                    Lanrinex.ChangeSetDesign changeSetDesign = (Lanrinex.ChangeSetDesign)batchDesignChildItem;
                                    foreach (var changeSetDesignChildItem in changeSetDesign.Sequence)
                                    {
                                        if (changeSetDesignChildItem is Lanrinex.OperationDesign)
                                        {
                                            // The preceding type test guarantees that the as-cast
                                            // here is not null.
                                            Lanrinex.OperationDesign opDesign = changeSetDesignChildItem as Lanrinex.OperationDesign;
                                            if (opDesign.Operation != null && isOperationPartOfWebService(webService, opDesign.Operation.GUID))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                                else if (batchDesignChildItem is Lanrinex.OperationDesign)
                                {
                                    Lanrinex.OperationDesign opDesign = (Lanrinex.OperationDesign)batchDesignChildItem;

                                    if (opDesign.Operation != null && isOperationPartOfWebService(webService, opDesign.Operation.GUID))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Two passes: first task steps on this lanrinex whose operation is one of the web service's
        /// own operations or a compound operation using them; then, only if no step matched,
        /// compound operations that use any of the service's operations. Only the first message
        /// raised is shown.
        /// </summary>
        public bool IsWebServiceUsedWithErrorMessage(Lanrinex.Lanrinex lanrinex, Guid webServiceGuid)
        {
            if (isStepsCheckingDisabled())
            {
                return false;
            }

            // Fresh entries from the accessor, not the cache shared by the operation checks.
            IList<StepEntryInformation> steps = _stepEntryAccessor.GetToolStepEntries();
            Dictionary<int, string> tasks = new Dictionary<int, string>();
            bool found = false;

            foreach (StepEntryInformation stepInformation in steps)
            {
                // Reset for each step so that a match on one step does not skip the compound check
                // on the next.
                found = false;

                // Steps are matched by the lanrinex's GUID, not by webServiceGuid; the web service is
                // narrowed afterwards by operation membership.
                if (((Guid)stepInformation.StepStoreEntry.GetField("WebServiceID")) == lanrinex.GUID)
                {
                    Guid operationId = (Guid)stepInformation.StepStoreEntry.GetField("Operation");
                    // A null result when webServiceGuid is not in lanrinex is tolerated:
                    // isOperationPartOfWebService then returns false.
                    Lanrinex.WebService webService = getWebServiceFromGuid(lanrinex, webServiceGuid);
                    if (isOperationPartOfWebService(webService, operationId))
                    {
                        tasks[stepInformation.ParentTaskId] = stepInformation.ParentTaskName;
                        found = true;
                    }

                    // Multi operation check
                    if (!found && IsOperationMultiOp(lanrinex, operationId) && CheckMultiOpForOperationPartOfWebService(lanrinex, webService, operationId))
                    {
                        tasks[stepInformation.ParentTaskId] = stepInformation.ParentTaskName;
                        found = true;
                    }
                }
            }

            // When this first pass matched, the second pass is skipped entirely.
            if (tasks.Count > 0)
            {
                string[] s = new string[tasks.Count];
                tasks.Values.CopyTo(s, 0);
                string taskList = "\n" + string.Join("\n", s);

                MessageBox.Show(Language.Text(LanguageConstants.TheWebServiceIsUsedSomeInTaskSteps, taskList),
                    _captionText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return true;
            }

            // Multiple operation check
            Lanrinex.WebService webServiceOfMultiOp = getWebServiceFromGuid(lanrinex, webServiceGuid);
            if (webServiceOfMultiOp is Lanrinex.HttpWebService)
            {
                foreach (HttpOperation op in (webServiceOfMultiOp as Lanrinex.HttpWebService).Operations)
                {
                    // Returns after the first operation that produced a warning, so at most one
                    // compound-operation box is shown even if several operations are used.
                    if (IsOperationUsedInMultiOpWithErrorMessage(lanrinex, op.GUID, op.Name))
                    {
                        return true;
                    }
                }
            }
            else if (webServiceOfMultiOp is Lanrinex.WsdlWebService)
            {
                foreach (WsdlOperation op in (webServiceOfMultiOp as Lanrinex.WsdlWebService).Operations)
                {
                    if (IsOperationUsedInMultiOpWithErrorMessage(lanrinex, op.GUID, op.Name))
                    {
                        return true;
                    }
                }
            }

            // Also reached when the web service id is not found in lanrinex or is of a type other
            // than HTTP or WSDL.
            return false;
        }

        /// <summary>
        /// True only when the id belongs to one of the lanrinex's compound operations.
        /// </summary>
        public bool IsOperationMultiOp(Lanrinex.Lanrinex lanrinex, Guid operationid)
        {
            foreach (Lanrinex.MultipleOperation mop in lanrinex.MultipleOperations)
            {
                if (mop.GUID == operationid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same three-shape traversal as CheckMultiOpForOperationPartOfWebService, but it
        /// collects every compound operation that contains operationid instead of stopping at the
        /// first match. Each compound operation is listed once, keyed by its Guid, even if it
        /// contains the operation several times. It shows a warning naming operationname together
        /// with that list. Unlike the step checks, this method does not consult the registry
        /// switch.
        /// </summary>
        public bool IsOperationUsedInMultiOpWithErrorMessage(Lanrinex.Lanrinex lanrinex, Guid operationid, string operationname)
        {
            Dictionary<Guid, string> multiOpList = new Dictionary<Guid, string>();

            foreach (Lanrinex.MultipleOperation mop in lanrinex.MultipleOperations)
            {
                foreach (var item in mop.DesignRoot.Sequence)
                {
                    if (item is Lanrinex.OperationDesign)
                    {
                        Lanrinex.OperationDesign opDesign = (Lanrinex.OperationDesign)item;

                        // Null Operation references are skipped instead of compared.
                        if (opDesign.Operation != null && opDesign.Operation.GUID == operationid)
                        {
                            multiOpList[mop.GUID] = mop.Name;
                        }
                    }
                    else if (item is Lanrinex.BatchDesign)
                    {
                        Lanrinex.BatchDesign batchDesign = (Lanrinex.BatchDesign)item;
                        foreach (var batchDesignChildItem in batchDesign.Sequence)
                        {
                            if (batchDesignChildItem is Lanrinex.ChangeSetDesign)
                            {
                                Lanrinex.ChangeSetDesign changeSetDesign = (Lanrinex.ChangeSetDesign)batchDesignChildItem;
                                foreach (var changeSetDesignChildItem in changeSetDesign.Sequence)
                                {
                                    if (changeSetDesignChildItem is Lanrinex.OperationDesign)
                                    {
                                        Lanrinex.OperationDesign opDesign = changeSetDesignChildItem as Lanrinex.OperationDesign;

                                        if (opDesign.Operation != null && opDesign.Operation.GUID == operationid)
                                        {
                                            multiOpList[mop.GUID] = mop.Name;
                                        }
                                    }
                                }
                            }
                            else if (batchDesignChildItem is Lanrinex.OperationDesign)
                            {
                                Lanrinex.OperationDesign opDesign = (Lanrinex.OperationDesign)batchDesignChildItem;

                                if (opDesign.Operation != null && opDesign.Operation.GUID == operationid)
                                {
                                    multiOpList[mop.GUID] = mop.Name;
                                }
                            }
                        }
                    }
                }
            }

            if (multiOpList.Count > 0)
            {
                string[] s = new string[multiOpList.Count];
                multiOpList.Values.CopyTo(s, 0);
                // The newline-prefixed list has the same layout as the task lists in the step
                // checks.
                string taskList = "\n" + string.Join("\n", s);

                MessageBox.Show(Language.Text(LanguageConstants.TheOperationIsUsedInMultiOpListSteps, operationname, taskList),
                    _captionText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads a provider parameter from the local machine registry on every call. A missing key
        /// gives null, which counts as enabled. A missing value under an existing key yields the
        /// default 0, which also counts as enabled.
        /// </summary>
        private bool isStepsCheckingDisabled()
        {
            int value;

            object regValue = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters",
                "DisableStepsChecking", 0);

            if (regValue == null)
            {
                return false;
            }

            // A value that does not parse as an int leaves value at 0, so "abc" keeps checking on
            // while "1" or "-1" turns it off.
            int.TryParse(regValue.ToString(), out value);

            return value != 0;
        }

        /// <summary>
        /// Returns null when no web service in lanrinex has this id.
        /// </summary>
        private Lanrinex.WebService getWebServiceFromGuid(Lanrinex.Lanrinex lanrinex, Guid webServiceId)
        {
            foreach (Lanrinex.WebService ws in lanrinex.WebServices)
            {
                if (ws.GUID == webServiceId)
                {
                    return ws;
                }
            }

            return null;
        }

        /// <summary>
        /// Only WSDL and HTTP services are searched; a null service or any other type yields false.
        /// </summary>
        private bool isOperationPartOfWebService(Lanrinex.WebService webService, Guid operationId)
        {
            if (webService is Lanrinex.WsdlWebService)
            {
                foreach (Lanrinex.WsdlOperation op in ((Lanrinex.WsdlWebService)webService).Operations)
                {
                    if (op.GUID == operationId)
                    {
                        return true;
                    }
                }
            }
            else if (webService is Lanrinex.HttpWebService)
            {
                foreach (Lanrinex.HttpOperation op in ((Lanrinex.HttpWebService)webService).Operations)
                {
                    if (op.GUID == operationId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
