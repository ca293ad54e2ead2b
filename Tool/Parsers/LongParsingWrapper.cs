/*
 * Runs a WSDL reader or parser on a worker thread while a separate UI thread shows a modal
 * progress dialog once the work lasts longer than a couple of seconds. Run creates one shared
 * instance and Stop tears it down; the other static calls throw until Run has been called. The
 * caller blocks in process until the worker ends, and then any exception the worker caught is
 * rethrown. Fields touched by several threads are guarded with lock(this). Stop waits on
 * _closedEvent until the UI thread has left its dialog loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using solvelio.Interfaces.Parsers;
using Dtl.Config.Ui.Controls.Forms;

namespace Tool.Parsers
{
    public class LongParsingWrapper : IDisposable
    {
        /// <summary>
        /// The dialog appears only after more than this many seconds. For example, if Stop runs 1.5
        /// seconds after Run, the UI thread sees _closed and returns without ever showing the
        /// dialog.
        /// </summary>
        private const int WAIT_SEC_BEFORE_SHOW_UI = 2;

		private Thread _processingThread;
		private Thread _uiThread;
		private bool _showForm = false;
        private IParser _parser = null;
        private IWSDLReader _reader = null;

		private ProcessingForm _processingForm = new ProcessingForm();
		private ManualResetEvent _closedEvent = new ManualResetEvent(false);

		private bool _closed = false;
        private bool _suspended = false;
        /// <summary>
        /// Set once process has joined its worker, which lets stop end its wait loop.
        /// </summary>
        private bool _jointProcessingThread = false;
		private Exception _exception = null;

		private string _lastStatus = "";

		private static LongParsingWrapper _longParsingWrapper;
		private LongParsingWrapper() 
		{
            _processingForm.InitialStatus = Language.Text(LanguageConstants.IDS_WST_PF_PROCESSING);
            _processingForm.FormTitle = Language.Text(LanguageConstants.IDS_WST_SHARED_WEB_SERVICE);
            _processingForm.MainLabel = Language.Text(LanguageConstants.IDS_WST_PF_DOCUMENT_IS_BEING_PROCESSED);
            _processingForm.UpdateStatus(Language.Text(LanguageConstants.IDS_WST_PF_PROCESSING));
        }

        public IWSDLReader ReaderObject
        {
            set
            {
                // Setting the reader clears the parser, and setting the parser clears the reader,
                // so process starts only one kind of worker.
                _parser = null;
                _reader = value;
            }
        }

        public IParser ParserObject
        {
            set
            {
                _parser = value;
                _reader = null;
            }
        }

		public void Dispose()
		{
			if(_closedEvent != null)
			{
				_closedEvent.Dispose();
				_closedEvent = null;
			}

			if(_processingForm != null)
			{
				_processingForm.Dispose();
				_processingForm = null;
			}
		}

        public static void InvokeParse(IParser parser)
        {
            checkIfRunCalled();
            _longParsingWrapper.ParserObject = parser;
            _longParsingWrapper.process();
        }

        public static void InvokeReader(IWSDLReader reader)
        {
            checkIfRunCalled();
            _longParsingWrapper.ReaderObject = reader;
            _longParsingWrapper.process();
        }

        public static void UpdateStatus(string status)
		{
			checkIfRunCalled();
			_longParsingWrapper.updateStatus(status);
		}

		public static void Run()
		{
			// The type lock makes creation one-time: a second Run while an instance exists does
			// nothing.
			lock(typeof(LongParsingWrapper))
			{
				if(_longParsingWrapper == null)
				{
					_longParsingWrapper = new LongParsingWrapper();
					_longParsingWrapper.run();
				}
			}
		}

		public static void Stop()
		{
			if(_longParsingWrapper != null)
			{
				// stop runs before the type lock is taken; only disposing and clearing the shared
				// instance happen under the lock.
				_longParsingWrapper.stop();
				lock(typeof(LongParsingWrapper))
				{
					_longParsingWrapper.Dispose();
					_longParsingWrapper = null;
				}
			}
		}

        public static void Suspend()
        {
            checkIfRunCalled();
            _longParsingWrapper.suspend();
        }

        public static void Resume()
        {
            checkIfRunCalled();
            _longParsingWrapper.resume();
        }

        private void suspend()
        {
            if (_processingForm == null)
            {
                throw new ApplicationException("Run not called(suspend)");
            }

            _suspended = true;

            if (_processingForm.InvokeRequired)
            {
                // Hide is marshalled to the UI thread that owns the dialog; the screen loop shows
                // the dialog again once resume clears _suspended.
                _processingForm.BeginInvoke(
                    new InvokeDelegate(_processingForm.Hide));
            }
        }

        private void resume()
        {
            if (_processingForm == null)
            {
                throw new ApplicationException("Run not called(resume)");
            }

            _suspended = false;
        }

		private void updateStatus(string status)
		{
			if(_processingForm == null)
			{
				throw new ApplicationException("Run not called");
			}

			lock(this) //We want to avoid race condition between this function and screenSubroutine
			{
				// The status is stored even before the dialog exists, so screenSubroutine can use
				// the latest one as the dialog's initial text.
				_lastStatus = status;
				if(_showForm)
				{
					while(!_processingForm.Created)
					{
						Thread.Sleep(100);
						break; //processingForm.UpdateStatus will sore the message, skip forever loop
					}

					if(_processingForm.InvokeRequired)
					{
						_processingForm.BeginInvoke(
							new InvokeDelegateStringArg(_processingForm.UpdateStatus),
							new object[] {status});
					}
				}
			}
		}

		private static void checkIfRunCalled()
		{
			lock(typeof(LongParsingWrapper))
			{
				if(_longParsingWrapper == null)
				{
					throw new ApplicationException("Run not called (Run)");
				}
			}
		}

		private void run()
		{
			//mta
			_uiThread = new Thread(new ThreadStart(screenSubroutine));
			_uiThread.Start();
		}

		private void stop()
		{
		    // Waits, pumping the caller's message queue every 200 ms, while a worker thread exists
		    // and process has not yet joined it.
		    while (_processingThread != null && !_jointProcessingThread)
		    {
		        Application.DoEvents();
                Thread.Sleep(200);
		    }
            
            if (_processingForm == null)
			{
				throw new ApplicationException("Run not called (stop)");
			}

			lock(this)
			{
				// screenSubroutine's loops test _closed, so setting it makes that thread leave its
				// waits and its dialog loop.
				_closed = true;
				if(_showForm)
				{
					while(!_processingForm.Created)
					{
						Thread.Sleep(100);
						break; //form.close will send the message, skip forever loop
					}

					if(_processingForm.InvokeRequired)
					{
						// Under Mono a dialog hidden by suspend has no handle left; its thread then
						// ends on _closed without being told.
						if(_processingForm.IsHandleCreated)
						_processingForm.BeginInvoke(
							new InvokeDelegate(_processingForm.Close));
						// screenSubroutine sets this event as its last step, so stop returns only
						// after the UI thread has left the dialog loop.
						_closedEvent.WaitOne();
					}
				}
			}
		}

        //called between Run and Stop, default UIThread calls parser subroutine
        //different UI can interleave ManualResetEvents to syncronize events,
        //or have a dedicated run function in the existing thread
        private void process()
        {
            lock(this)
			{
                // Clears the previous run's exception under the same lock the worker uses to store
                // a new one.
                _exception = null;
			}

            if (_reader != null)
            {
                _processingThread = new Thread(processingReaderSubroutine);
            }
            else if (_parser != null)
            {
                _processingThread = new Thread(processingParserSubroutine);
            }

            _processingThread.SetApartmentState(ApartmentState.STA);
            _processingThread.Start();

            // Blocks the caller until the worker ends. Clearing the reference and setting the
            // joined flag then release the wait loop in stop.
            _processingThread.Join();
            _processingThread = null;
            _jointProcessingThread = true;

            if (_exception != null)
            {
                // The worker's exception is rethrown on the calling thread, which resets its stack
                // trace.
                throw _exception;
            }
        }

        private void processingParserSubroutine()
		{
			try
			{
				_parser.Parse();
			}
			catch(Exception ex)
			{
				lock(this) //Need because exception is read from other thread
				{
					_exception = ex;
				}
			}
		}

        private void processingReaderSubroutine()
        {
            try
            {
                _reader.Read();
            }
            catch (Exception ex)
            {
                lock (this)
                {
                    _exception = ex;
                }
            }
        }

		private void screenSubroutine()
		{
			DateTime startTime = DateTime.Now;
			// Polls every 200 ms until the delay has passed, Stop sets _closed, or Suspend sets
			// _suspended.
			while(!_closed && !_suspended)
			{
				lock(this)
				{
					if((DateTime.Now - startTime).TotalSeconds > WAIT_SEC_BEFORE_SHOW_UI)
					{
						_showForm = true;
						break;
					}
				}
				Thread.Sleep(200);
			}

			lock(this)
			{
				if(_closed)
				{
					return;
				}

			    _processingForm.InitialStatus = _lastStatus;
            }

            // If Suspend came before the dialog first appeared, this waits for Resume or Stop.
            while (_suspended && !_closed)
            {
                Thread.Sleep(200);
            }

            while (!_closed)
			{
                // ShowDialog blocks this thread until the dialog is closed or hidden. The loop
                // then shows it again unless the work is suspended, has failed, or is closed.
                if (!_suspended && _exception==null)
                {
                    _showForm = true;
                    _processingForm.ShowDialog();
                }
                if (!_closed)
                {
                    Thread.Sleep(200);
                }
            }
		
			if(_closedEvent != null)
			{
				// Signals stop, which may be waiting on this event after asking the dialog to
				// close.
				_closedEvent.Set();
			}
		}

		public delegate void InvokeDelegate();
		public delegate void InvokeDelegateStringArg(string text);
	}
}
