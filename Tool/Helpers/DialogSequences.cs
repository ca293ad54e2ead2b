/*
 * Runs the chain of configuration dialogs that adds a web service to a Lanrinex, and the test
 * dialogs for a single service. The new-service path first lets NewConfigurationController record
 * the chosen source on a shared binding object, unless WSDL parser data is passed in. It then
 * either builds an HTTP or WSDL service and edits it, or imports a Lanrinex file and edits what it
 * holds. Every edit runs against a backup XML dump so that a rejected dialog can be rolled back.
 * The test methods attach the service, and for raw tests the operation, to its project only for
 * the length of the test.
 */
using System;
using System.Windows.Forms;
using Lanrinex;
using Tool.HTTPConfiguration;
using Tool.ImportWebServiceConfiguration;
using Tool.MultipleWebServiceConfiguration;
using Tool.NewConfiguration;
using Tool.TestAuthentication;
using Tool.TestWebServiceConfiguration;
using Tool.WSDLConfiguration;
using solvelio.Interfaces.Parsers;
using TIAPI.StrongTypes;

namespace Tool.Helpers
{
    public static class DialogSequences
    {
        /// <summary>
        /// Passes no preset WSDL URL, name or parser data, so the new-configuration dialog decides
        /// where the service comes from.
        /// </summary>
        public static void NewWebServiceConfiguration(bool editLanrinexAfterImport, ref Lanrinex.Lanrinex returnLanrinex, out WebService returnWebService, IStepEntryAccessor stepEntryAccessor, ConfigurationCollection configurations)
        {
            NewWebServiceConfiguration(editLanrinexAfterImport, ref returnLanrinex, out returnWebService, null,null,null, stepEntryAccessor, configurations);
        }

        /// <summary>
        /// Non-null wsdlParserData skips the source dialog and goes straight to the remote-WSDL
        /// path, with wsdlUrl and wsdlName taking precedence over the binding object's values. On
        /// exit returnWebService holds the created service, or null if it was discarded or none was
        /// made.
        /// </summary>
        public static void NewWebServiceConfiguration(bool editLanrinexAfterImport, ref Lanrinex.Lanrinex returnLanrinex, out WebService returnWebService, string wsdlUrl, string wsdlName, IWSDLParserOutputData  wsdlParserData, IStepEntryAccessor stepEntryAccessor, ConfigurationCollection configurations)
        {
            // The out parameter has to be set before the early returns in the import branch, which
            // leave it null.
            returnWebService = null;
            // A null returnLanrinex makes this work on a fresh Lanrinex; the ref parameter itself is only
            // reassigned in the saved-file branch.
            var lanrinex = returnLanrinex != null ? returnLanrinex : new Lanrinex.Lanrinex();
            // This binding object carries the user's choices (source kind, name, WSDL path or URL,
            // parser data) from one controller to the next.
            var bindingObject = new NewConfigurationBindingObject(lanrinex);
            // Stays true when parser data is preset, because no source dialog runs in that case.
            bool ok = true;

            if (wsdlParserData == null)
            {
                var newConfigController =  new NewConfigurationController(bindingObject, editLanrinexAfterImport);

                // When this returns false, nothing further happens, not even the name fallback at
                // the end.
                ok = newConfigController.Process();
            }
            else
            {
                // Preset parser data always means a remote WSDL, so the loop below builds a
                // WsdlWebService from it.
                bindingObject.IsRemoteWsdl = true;
            }

            if (ok)
            {
                if (bindingObject.IsLocalWsdl || bindingObject.IsRemoteWsdl || bindingObject.IsNoDefinition)
                {
                    // The loop runs again only while exit is true. That is set only when the HTTP
                    // dialog returns WSDL parser data, and the second pass then takes the WSDL
                    // branch.
                    bool exit = false;
                    do
                    {
                        // Reset on every pass so that a pass through the WSDL branch ends the
                        // loop.
                        exit = false;
                        HTTPWebServiceConfigurationBindingObject httpToUrl = null;

                        Controller controller;
                        //saving dump of the current state
                        var tmpLanrinex = new Lanrinex.Lanrinex();
                        HttpWebService httpWebService = null;
                        WsdlWebService wsdlWebService = null;
                        // The snapshot is taken before the new service is created and added, so
                        // writing it back removes the service again. tmpLanrinex gets a separate
                        // copy of the same state for the controller.
                        string backupDump = lanrinex.XMLDump;
                        tmpLanrinex.XMLDump = backupDump;
                        if (bindingObject.IsNoDefinition)
                        {
                            // The new service is created with the Lanrinex's own GUID, and TLS 1.2
                            // is switched on by default.
                            httpWebService = bindingObject.Lanrinex.CreateHttpWebService(bindingObject.Lanrinex.GUID);
                            httpWebService.Name = bindingObject.Name;
                            httpWebService.UseTLS12 = true;
                            var httpWsConfigController = new HTTPWebServiceConfigurationBindingObject(httpWebService,
                                                                    lanrinex.CoreVersion);
                            controller = new HTTPWebServiceConfigurationController(httpWsConfigController, bindingObject,
                                                                    tmpLanrinex,
                                                                    stepEntryAccessor);
                            returnWebService = httpWebService;
                            httpToUrl = httpWsConfigController;

                        }
                        else {
                            wsdlWebService = bindingObject.Lanrinex.CreateWsdlWebService(bindingObject.Lanrinex.GUID);
                            // For example, the recursive call from the import branch passes the
                            // HTTP dialog's URL and name, and those override the binding object's
                            // values. Without them, IsLocalWsdl picks the file path over the URL.
                            wsdlWebService.Name = wsdlName != null ? wsdlName : bindingObject.Name;
                            wsdlWebService.Url.Value = wsdlUrl != null ? wsdlUrl : (bindingObject.IsLocalWsdl ? bindingObject.WsdlFilePath : bindingObject.WsdlUrl);
                            wsdlWebService.UseTLS12 = true;

                            var wsdlData = bindingObject.WsdlParserData;
                            // Parser data passed in by the caller replaces whatever the source
                            // dialog stored on the binding object.
                            if (wsdlParserData != null)
                            {
                                wsdlData = wsdlParserData;
                            }
                            controller = new WSDLWebServiceConfigurationController(
                                new WSDLWebServiceConfigurationBindingObject(ref wsdlWebService, wsdlData),
                                bindingObject,
                                tmpLanrinex,
                                stepEntryAccessor);

                            returnWebService = wsdlWebService;
                        }
                        // A service added to an existing configuration leaves its name alone.
                        if (returnLanrinex == null)
                        {
                            bindingObject.Lanrinex.Project.Name = bindingObject.Name;
                        }
                        // The service joins the project before its dialog runs, so the controller
                        // works on it in place. Any rollback happens through the dump.
                        bindingObject.Lanrinex.WebServices.Add(returnWebService);

                        var result = controller.Process();
                        // Changes are rolled back only when Process returns false and the
                        // controller reports that no changes were applied. Applied changes are
                        // kept even when the result is false.
                        if (!result && !controller.ChangesApplied)
                        {
                            // discard changes                        
                            lanrinex.XMLDump = backupDump;
                            returnWebService = null;

                        }

                        // When the HTTP dialog has produced WSDL parser data, the HTTP service is
                        // thrown away. The binding object is rewritten as a remote WSDL that
                        // carries the HTTP service's name and URL, and the loop runs again.
                        if (httpToUrl != null && httpToUrl.WsdlParserData != null)
                        {
                            //Discard changes
                            lanrinex.XMLDump = backupDump;
                            returnWebService = null;

                            bindingObject.IsRemoteWsdl = true;
                            bindingObject.IsNoDefinition = false;
                            bindingObject.IsLocalWsdl = false;
                            bindingObject.IsLanrinex = false;
                            bindingObject.Name = httpWebService.Name;
                            bindingObject.WsdlUrl = httpWebService.Url.Value;
                            bindingObject.WsdlParserData = httpToUrl.WsdlParserData;
                            exit = true;
                        }

                        tmpLanrinex = null;
                    } while (exit);
                }
                else if (bindingObject.IsLanrinex)
                {
                    

                    // Lanrinex-file import. The result is written to the store only when the
                    // imported services are to be edited afterwards.
                    var importConfigController = new ImportWebServiceConfigurationController(
                        new ImportWebServiceConfigurationBindingObject(bindingObject.Lanrinex, configurations)
                        {
                            SkipSavingLanrinexToStore = !editLanrinexAfterImport
                        });
                    if (editLanrinexAfterImport)
                    {
                        // The name is set before the import dialog runs, and only in edit mode.
                        bindingObject.Lanrinex.Name = bindingObject.Name;
                    }

                    WebService webService = null;

                    if (importConfigController.Process())
                    {
                        if (!editLanrinexAfterImport)
                        {
                            // Import-only mode merges the imported services into the caller's
                            // Lanrinex. It assumes returnLanrinex is not null.
                            returnLanrinex.IncorporateLanrinex(bindingObject.Lanrinex);
                            return;
                        }


                        // With zero or several imported services, the multi-service dialog handles
                        // them. webService then stays null, so neither per-service branch below
                        // runs and only the name fallback applies.
                        if (bindingObject.Lanrinex.WebServices.Count > 1 || bindingObject.Lanrinex.WebServices.Count == 0)
                        {
                            var multipleWsController =
                                new MultipleWebServiceConfigurationController(
                                    new MultipleWebServiceConfigurationBindingObject(bindingObject.Lanrinex),
                                    stepEntryAccessor);
                            bool multipleWsResult = multipleWsController.Process();

                            if (!multipleWsResult)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Exactly one service, so it goes straight to its own configuration
                            // dialog.
                            webService = bindingObject.Lanrinex.WebServices[0];
                        }

                        if (webService is HttpWebService)
                        {
                            // The core version comes from the caller's (or a new) Lanrinex, not
                            // from the imported project.
                            var obj = new HTTPWebServiceConfigurationBindingObject((HttpWebService)webService, lanrinex.CoreVersion);
                            // No temporary Lanrinex is passed here, unlike the new-service path.
                            var individualController = new HTTPWebServiceConfigurationController(obj, bindingObject, null,
                                stepEntryAccessor);

                            var result = individualController.Process();

                            if (result)
                            {
                                // On success the caller receives the project that owns the edited
                                // service.
                                returnLanrinex = webService.Project;
                            }
                            // The HTTP dialog returned WSDL parser data, so the method calls
                            // itself on the service's project with that data, URL and name. That
                            // call takes the remote-WSDL path directly and leaves the project name
                            // alone because the Lanrinex passed in is not null.
                            if (obj.WsdlParserData != null)
                            {
                                Lanrinex.Lanrinex newLanrinex = webService.Project;
                                WebService wsResult = null;
                                NewWebServiceConfiguration(false, ref newLanrinex, out wsResult, obj.URL, obj.Name,
                                    obj.WsdlParserData, stepEntryAccessor, configurations);
                                // If the recursive call kept a service, the caller receives that
                                // service's project instead.
                                if (wsResult != null)
                                {
                                    returnLanrinex = wsResult.Project;
                                }
                            }
                        }
                        else if (webService is WsdlWebService)
                        {
                            var individualController = new WSDLWebServiceConfigurationController(
                                new WSDLWebServiceConfigurationBindingObject((WsdlWebService)webService),
                                bindingObject, null, stepEntryAccessor);
                            var result = individualController.Process();

                            if (result)
                            {
                                // As in the HTTP case, returnLanrinex changes only when the dialog
                                // succeeds.
                                returnLanrinex = webService.Project;
                            }
                        }
                    }
                }

                // Applies to every branch that reaches this point without an early return, and
                // fills in the name only if it is still unset.
                if (lanrinex.Name == null)
                {
                    lanrinex.Name = bindingObject.Name;
                }
            }

        }

        /// <summary>
        /// A service still being configured may not be in its project's collection yet. It is added
        /// so the test dialog can see it, and removed afterwards only if it was added here.
        /// </summary>
        public static void OnTestAuthentication(WebService webService, global::Lanrinex.Operation opearation)
        {
            var testController = new TestAuthenticationController(new TestAuthenticationBindingObject(webService.Project));

            bool detachWebService = false;

            if (webService.Project.WebServices.Contains(webService) == false)
            {
                webService.Project.WebServices.Add(webService);
                detachWebService = true;
            }

            // The result is not used. Only the attach and detach around the call matter.
            var result = testController.Process();

            if (detachWebService)
            {
                webService.Project.WebServices.Remove(webService);
            }
        }

        /// <summary>
        /// Works like OnTestAuthentication, but the given operation is preselected and the results
        /// the controller stores on the binding object are returned.
        /// </summary>
        public static RuntimeInvokeResult OnTest(WebService webService, global::Lanrinex.Operation opearation)
        {
            var testBindingObject = new TestWebServiceConfigurationBindingObject(webService.Project) { DefaultOperation = opearation };
            var testController = new TestWebServiceConfigurationController(testBindingObject);

            bool detachWebService = false;

            if (webService.Project.WebServices.Contains(webService) == false)
            {
                webService.Project.WebServices.Add(webService);
                detachWebService = true;
            }


            var result = testController.Process();

            if (detachWebService)
            {
                webService.Project.WebServices.Remove(webService);
            }

            return testBindingObject.Results;
        }

        /// <summary>
        /// Also attaches the operation, but only for an HTTP service. The cast then requires an
        /// HttpOperation, and any other operation type throws InvalidCastException.
        /// </summary>
        public static RuntimeInvokeResult OnTestRaw(WebService webService, global::Lanrinex.Operation opearation)
        {
            var testBindingObject = new TestWebServiceConfigurationBindingObject(webService.Project) { DefaultOperation = opearation };
            var testController = new TestWebServiceConfigurationController(testBindingObject);

            bool detachOperation = false;
            HttpWebService httpWebService = webService as HttpWebService;
            if (httpWebService != null && httpWebService.Operations.Contains((HttpOperation)opearation) == false)
            {
                httpWebService.Operations.Add((HttpOperation)opearation);
                detachOperation = true;
            }
            bool detachWebService = false;
            if (webService.Project.WebServices.Contains(webService) == false)
            {
                webService.Project.WebServices.Add(webService);
                detachWebService = true;
            }

            // Runs the raw variant of the test instead of Process.
            var result = testController.ProcessRaw();

            // Detaches in reverse order: the service first, then the operation.
            if (detachWebService)
            {
                webService.Project.WebServices.Remove(webService);
            }

            if (detachOperation)
            {
                httpWebService.Operations.Remove((HttpOperation)opearation);
            }


            return testBindingObject.Results;
        }

    }
}
