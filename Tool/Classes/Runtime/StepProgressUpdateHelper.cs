/*
 * Holds the current request number and the total for a step, and turns them into progress messages
 * sent to a status updater. The caller sets the updater and TotalCalls, then advances the count
 * with IncrementCallNo before each report. ResetCallNo or the ThisCallNo setter restarts the
 * count.
 */
using TIAPI.StrongTypes;

namespace Tool.Classes.Runtime
{
    public class StepProgressUpdateHelper
    {
        private int _callNo;
        private int _totalCalls;
        private IStatusUpdater _statusUpdater;

        public void SetStatusUpdater(IStatusUpdater statusUpdater)
        {
            _statusUpdater = statusUpdater;
        }
        #region Public properties

        public void IncrementCallNo()
        {
            _callNo++;
        }

        public void ResetCallNo()
        {
            _callNo = 0;
        }

        public int ThisCallNo
        {
            get { return _callNo; }
            set { _callNo = value; }
        }

        public int TotalCalls
        {
            get { return _totalCalls; }
            set { _totalCalls = value; }
        }

        #endregion

        /// <summary>
        /// Only this overload checks for a missing updater and throws; the other overloads need
        /// SetStatusUpdater to have been called first. Example: call 3 of 10 gives "Executing
        /// Request 3 of 10".
        /// </summary>
        public void UpdateStepProgress()
        {
            if (_statusUpdater == null)
            {
                throw new StepProgressUpdateHelperNotInitialisedException();
            }
            _statusUpdater.UpdateStepProgress(string.Format("Executing Request {0} of {1}", _callNo, _totalCalls));
        }

        public void UpdateStepProgress(string operationName)
        {
            _statusUpdater.UpdateStepProgress(string.Format("Executing Request {0} of {1} (Sub-Operation {2})",
                                                            _callNo, _totalCalls, operationName));
        }

        /// <summary>
        /// Also writes the message to the trace log. Example: request 2 of 5, operation Get,
        /// sub-call 4 of 7 gives "Executing Request 2 of 5 (Sub-Operation: Get, 4 of 7)".
        /// </summary>
        public void UpdateStepProgress(string operationName, int subCallNumber, int subCallCount)
        {
            string msg = string.Format("Executing Request {0} of {1} (Sub-Operation: {2}, {3} of {4})",
                                       _callNo, _totalCalls, operationName, subCallNumber, subCallCount);
            _statusUpdater.UpdateStepProgress(msg);
            WebServiceRuntimeTracer.Tracer.InfoTrace(msg);
        }

        /// <summary>
        /// Same as the overload above, except that "(Batched)" follows the operation name in the
        /// message.
        /// </summary>
        public void UpdateStepProgressBatch(string operationName, int subCallNumber, int subCallCount)
        {
            string msg = string.Format("Executing Request {0} of {1} (Sub-Operation: {2} (Batched), {3} of {4})",
                                       _callNo, _totalCalls, operationName, subCallNumber, subCallCount);
            _statusUpdater.UpdateStepProgress(msg);
            WebServiceRuntimeTracer.Tracer.InfoTrace(msg);
        }              
    }
}
