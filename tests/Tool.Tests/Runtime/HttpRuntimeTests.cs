/*
 * Runs HTTP steps through a RuntimeTestStore and checks the printed SuccessCount and FailCount
 * lines, the OutputXML and ErrorXML sections, and what the local services received or stored.
 * Calls builds the input document. Step registers a one-operation configuration named "Rest" and a
 * step named "step" on it. ValidOutput cuts the OutputXML section out of the printed text and
 * validates it against the step's output schemas. Tests that change the configuration after
 * AddHttpConfiguration call store.Save before AddStep. Some tests skip the run and drive the
 * operation through Wrapper, calling LoadCallData and then DoCall.
 */
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using Lanrinex;
using TIAPI.StrongTypes;
using Xunit;

namespace Tool.Tests.Runtime
{
    /// <summary>
    /// HTTP steps run as "Host.exe run" runs them, against the local HTTP resources.
    /// </summary>
    public class HttpRuntimeTests
    {
        /// <summary>
        /// Default namespace for the Calls root built by Calls, and for the bare operation element
        /// that is passed straight to LoadCallData.
        /// </summary>
        private const string Ns = "http://www.allador-software.com/WebSvcCon";

        /// <summary>
        /// Pastes content in unescaped, so it must be well-formed XML or empty; for example
        /// Calls("GetCustomers", "") gives &lt;Calls
        /// xmlns="…"&gt;&lt;GetCustomers&gt;&lt;/GetCustomers&gt;&lt;/Calls&gt;, and child elements
        /// inherit Ns unless they reset it with xmlns="".
        /// </summary>
        private static string Calls(string operation, string content)
        {
            return "<Calls xmlns=\"" + Ns + "\"><" + operation + ">" + content + "</" + operation + "></Calls>";
        }

        /// <summary>
        /// The input sample does two jobs: SchemaOf derives the step's input schema from it, and
        /// the caller later sends the same text as the run's data.
        /// </summary>
        private static HttpWebService Step(RuntimeTestStore store, RuntimeTestStore.HttpOperationSettings settings, string input)
        {
            // Single() on the operations of the returned service throws unless the settings
            // produced exactly one operation.
            HttpWebService service = store.AddHttpConfiguration("Rest", settings);
            store.AddStep("step", "Rest", service.Operations.Single(), "calls", RuntimeTestStore.SchemaOf(input),
                StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
            return service;
        }

        /// <summary>The operation's runtime wrapper, initialised with a namespace resolver factory of its own.</summary>
        private static Tool.Classes.Runtime.HttpOperationWrapper Wrapper(HttpOperation operation)
        {
            // One resolver factory instance goes to both the constructor and InitialiseOp.
            var resolvers = new Tool.Classes.WebServiceNamespaceResolverFactory();
            var wrapper = new Tool.Classes.Runtime.HttpOperationWrapper(operation, operation.Project, resolvers);
            // Only the resolver factory is passed here; every other argument is null, and the
            // wrapper is ready for LoadCallData and DoCall afterwards.
            wrapper.InitialiseOp(null, null, null, null, null, null, resolvers);
            return wrapper;
        }

        /// <summary>The OutputXML printed, checked against the schemas the step exposes for it.</summary>
        private static string ValidOutput(RuntimeTestStore store, string printed)
        {
            // The section is taken between the "OutputXML:" and "ErrorXML:" markers, so the first
            // marker must come before the second; for example "OutputXML: <a/>\nErrorXML: …" gives
            // "<a/>" after Trim.
            int start = printed.IndexOf("OutputXML:") + "OutputXML:".Length;
            string output = printed.Substring(start, printed.IndexOf("ErrorXML:") - start).Trim();
            // Any validation error or warning fails the test, and the message carries the output
            // text.
            XDocument.Parse(output).Validate(store.OutputSchemaSet("step"), (sender, e) => Assert.Fail(e.Message + "\n" + output));
            return output;
        }

        [Fact]
        public void GetAnsweredInJsonComesOutAsXml()
        {
            using (var store = new RuntimeTestStore())
            {
                // Two of the three customers live in Oslo, so the city filter should return Ann
                // and Cy but not Bob.
                store.Services.Store.AddCustomer("Ann", "Oslo");
                store.Services.Store.AddCustomer("Bob", "Bergen");
                store.Services.Store.AddCustomer("Cy", "Oslo");
                string input = Calls("GetCustomers", "<Parameters><city>Oslo</city></Parameters>");
                // The {city} placeholder in ResourcePath is filled from the city element under
                // Parameters, since city is listed in UrlParameters.
                HttpWebService service = Step(store, new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomers",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers.json?city={city}",
                    UrlParameters = new[] { "city" },
                    OutputSample = "{\"Customers\":[{\"Id\":1,\"Name\":\"Ann\",\"City\":\"Oslo\"},{\"Id\":2,\"Name\":\"Bob\",\"City\":\"Bergen\"}]}"
                }, input);

                string printed;
                int exitCode = store.Run("step", store.Input("calls", input), out printed);

                // The printed text is the failure message, so a failing run shows its own output.
                Assert.True(exitCode == 0, printed);
                Assert.Contains("SuccessCount: 1", printed);
                // Validation against the step's schema shows the JSON answer came out as XML that
                // fits the exposed output shape.
                string output = ValidOutput(store, printed);
                Assert.Contains("<Name>Ann</Name>", output);
                Assert.Contains("<Name>Cy</Name>", output);
                Assert.DoesNotContain("Bob", output);

                // A call that begins with an XML declaration is read from its root element all the same.
                var operation = (HttpOperation)service.Operations.Single();
                var wrapper = Wrapper(operation);
                // LoadCallData takes the operation element itself rather than the Calls wrapper,
                // and here it is preceded by an XML declaration; the city is Bergen, so only Bob
                // should come back.
                wrapper.LoadCallData("<?xml version=\"1.0\"?><GetCustomers xmlns=\"" + Ns + "\"><Parameters><city>Bergen</city></Parameters></GetCustomers>", null, null, null);
                wrapper.DoCall();
                Assert.Contains("<Name>Bob</Name>", wrapper.OutputXml);
                Assert.DoesNotContain("Ann", wrapper.OutputXml);
            }
        }

        [Fact]
        public void PostSendsTheRecordAsXmlAndOutputsTheAnswer()
        {
            using (var store = new RuntimeTestStore())
            {
                // xmlns="" takes Customer and its children out of Ns, so they match the
                // unqualified InputSample.
                string input = Calls("AddCustomer", "<InputSchema><Customer xmlns=\"\"><Name>Dan</Name><City>Bergen</City></Customer></InputSchema>");
                Step(store, new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "AddCustomer",
                    Method = HttpOperation.HttpOperationType.POST,
                    ResourcePath = "customers",
                    InputSample = "<Customer><Name>Ann</Name><City>Oslo</City></Customer>",
                    OutputSample = "<Customer><Id>1</Id><Name>Ann</Name><City>Oslo</City></Customer>"
                }, input);

                string printed;
                int exitCode = store.Run("step", store.Input("calls", input), out printed);

                Assert.True(exitCode == 0, printed);
                // Joining every stored customer's name and city into one string shows the POST
                // created exactly one record.
                Assert.Equal("Dan Bergen", string.Join("|", store.Services.Store.Customers().Select(c => c.Name + " " + c.City)));
                // The Id is read back from the store because the service assigns it.
                int id = store.Services.Store.Customers().Single().Id;
                Assert.Contains("<Id>" + id + "</Id><Name>Dan</Name>", ValidOutput(store, printed));
            }
        }

        /// <summary>A header Connection: close set on the operation goes with the call, which gets its answer.</summary>
        [Fact]
        public void ConnectionCloseHeaderIsSentWithTheCall()
        {
            using (var store = new RuntimeTestStore())
            {
                store.Services.Store.AddCustomer("Ann", "Oslo");
                // Empty content gives an empty operation element, so the call carries no
                // parameters.
                string input = Calls("GetCustomers", "");
                HttpWebService service = store.AddHttpConfiguration("Rest", new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomers",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers.json",
                    OutputSample = "{\"Customers\":[{\"Id\":1,\"Name\":\"Ann\",\"City\":\"Oslo\"}]}"
                });
                var operation = (HttpOperation)service.Operations.Single();
                // The header is created with the request's GUID as its parent and then added to
                // the request's input headers.
                Header connection = service.Project.CreateHeader(operation.Request.GUID);
                connection.Name = "Connection";
                connection.Value = "close";
                operation.Request.InputHttpHeaders.Add(connection);
                // Saving before AddStep keeps the header, which was added after
                // AddHttpConfiguration, in the saved configuration.
                store.Save(service.Project);
                store.AddStep("step", "Rest", operation, "calls", RuntimeTestStore.SchemaOf(input),
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                var sent = new System.Collections.Generic.List<string>();
                // The Served handler records the Connection header of each served call;
                // sent.Single() then requires exactly one call.
                store.Services.Served += call => sent.Add(call.Header("Connection"));

                string printed;
                int exitCode = store.Run("step", store.Input("calls", input), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Contains("SuccessCount: 1", printed);
                // The third argument makes the comparison ignore case.
                Assert.Equal("close", sent.Single(), true);
                Assert.Contains("<Name>Ann</Name>", printed);
            }
        }

        /// <summary>An OAuth 1.0 call signed with PLAINTEXT (two-legged, no token) is accepted and gets its answer.</summary>
        [Fact]
        public void OAuth1PlaintextSignedCallIsAccepted()
        {
            using (var store = new RuntimeTestStore())
            {
                store.Services.Store.AddCustomer("Ann", "Oslo");
                string input = Calls("GetCustomers", "");
                HttpWebService service = store.AddHttpConfiguration("Rest", new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomers",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers.json",
                    OutputSample = "{\"Customers\":[{\"Id\":1,\"Name\":\"Ann\",\"City\":\"Oslo\"}]}"
                });
                // Points the service at the local services' oauth1/signed path in place of the URL
                // set by AddHttpConfiguration.
                service.Url.Value = store.Services.BaseUrl + "oauth1/signed/rest/";
                service.AuthMode = HttpWebService.HttpAuthModeEnum.OpenAuth;
                // The consumer key and secret come from the local auth service. No token is set,
                // which makes this a two-legged call signed with PLAINTEXT.
                service.Authentication.ConsumerKey.Value = store.Services.Auth.ConsumerKey;
                service.Authentication.SharedSecret.Value = store.Services.Auth.ConsumerSecret;
                service.Authentication.SignatureMethod.Value = "PLAINTEXT";
                store.Save(service.Project);
                store.AddStep("step", "Rest", service.Operations.Single(), "calls", RuntimeTestStore.SchemaOf(input),
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);

                string printed;
                int exitCode = store.Run("step", store.Input("calls", input), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Contains("SuccessCount: 1", printed);
                Assert.Contains("<Name>Ann</Name>", printed);
            }
        }

        /// <summary>An OAuth 2.0 call answered 401 whose token refresh is refused gives the record's error output.</summary>
        [Fact]
        public void RefusedOAuth2RefreshGivesTheRecordsErrorOutput()
        {
            using (var store = new RuntimeTestStore())
            {
                string input = Calls("GetCustomers", "");
                HttpWebService service = store.AddHttpConfiguration("Rest", new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomers",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers.json",
                    OutputSample = "{\"Customers\":[{\"Id\":1,\"Name\":\"Ann\",\"City\":\"Oslo\"}]}"
                });
                // The service is pointed at the local bearer path.
                service.Url.Value = store.Services.BaseUrl + "bearer/rest/";
                service.AuthMode = HttpWebService.HttpAuthModeEnum.OAuth2;
                // The values "AccessToken" and "RefreshToken" match the names of the fields set on
                // the global store entry below.
                service.Authentication.AccessToken.Value = "AccessToken";
                service.Authentication.TokenSecret.Value = "RefreshToken";
                service.Authentication.ExchangeEndpointURL.Value = store.Services.Auth.TokenUrl;
                store.Save(service.Project);
                // The global entry gets an access token of "expired" and a refresh token of
                // "unknown", and SaveEntry writes it before the run reads it.
                Host.StoreEntry global = Host.Runner.OpenGlobal(store.Folder);
                global.SetField("AccessToken", "expired");
                global.SetField("RefreshToken", "unknown");
                global.SaveEntry();
                store.AddStep("step", "Rest", service.Operations.Single(), "calls", RuntimeTestStore.SchemaOf(input),
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);

                string printed;
                // The exit code is not checked here; the test only asserts on the counts and the
                // error section.
                store.Run("step", store.Input("calls", input), out printed);

                Assert.Contains("FailCount: 1", printed);
                // The search starts at "ErrorXML:", so the 401 must appear in the error output,
                // not only earlier in the printed text.
                Assert.Contains("401", printed.Substring(printed.IndexOf("ErrorXML:")));
            }
        }

        /// <summary>
        /// A document handed to the operation wrapper, posted as multipart form data: one form-data part under the
        /// configured name, typed as the document, closed by the boundary that the Content-Type header names.
        /// </summary>
        [Fact]
        public void DocumentIsPostedAsAMultipartFormDataPart()
        {
            using (var store = new RuntimeTestStore())
            {
                HttpWebService service = store.AddHttpConfiguration("Rest", new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "Upload",
                    Method = HttpOperation.HttpOperationType.POST,
                    ResourcePath = "customers",
                    OutputSample = "<Customer><Id>1</Id></Customer>"
                });
                var operation = (HttpOperation)service.Operations.Single();
                // These settings make the wrapper post the document handed to it as a form-data
                // part named "file".
                operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.PostOutputFromAnotherTask;
                operation.Request.SendDocumentAsMultiPartFormData = "file";
                WebServices.Call sent = null;
                // The handler keeps the last served call; sent stays null if nothing reaches the
                // service.
                store.Services.Served += call => sent = call;
                var wrapper = Wrapper(operation);

                // The document is a UTF-8 CSV stream with content type text/csv.
                wrapper.LoadCallData("<Upload/>", new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes("Name,City\nAnn,Oslo")), "text/csv", null);
                // Any exception from DoCall is swallowed, because the assertions only inspect the
                // request that was sent.
                try { wrapper.DoCall(); } catch (System.Exception) { }

                // ContentType holds the bare media type, while the raw header also carries the
                // boundary parameter.
                Assert.Equal("multipart/form-data", sent.ContentType);
                // The boundary is the text after "boundary="; for example "multipart/form-data;
                // boundary=xyz" gives "xyz".
                string boundary = sent.Header("Content-Type").Split(new[] { "boundary=" }, System.StringSplitOptions.None)[1];
                // The expected body is the opening delimiter, the disposition naming "file", the
                // part's content type, a blank line, the CSV bytes and the closing delimiter
                // ending in "--", all separated by \n.
                Assert.Equal("--" + boundary + "\nContent-Disposition: form-data; name=\"file\"\nContent-Type: text/csv\n\nName,City\nAnn,Oslo\n--" + boundary + "--\n", sent.Body);
            }
        }

        /// <summary>
        /// An operation whose answer is a document: the step exposes it with its content type and format, and a run
        /// gives its bytes in base64.
        /// </summary>
        [Fact]
        public void DocumentOutputShowsItsContentTypeAndFormat()
        {
            using (var store = new RuntimeTestStore())
            {
                string input = Calls("GetCustomers", "");
                HttpWebService service = store.AddHttpConfiguration("Rest", new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomers",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers.json",
                    OutputSample = "{\"Customers\":[{\"Id\":1,\"Name\":\"Ann\",\"City\":\"Oslo\"}]}"
                });
                var operation = (HttpOperation)service.Operations.Single();
                // The answer is exposed as a document typed application/json rather than mapped to
                // XML.
                operation.Response.MakingDataAvailableMode = HttpOperation.ResponseSettings.ExposingDataMode.Document;
                operation.Response.ContentType = "application/json";
                store.Save(service.Project);
                store.AddStep("step", "Rest", operation, "calls", RuntimeTestStore.SchemaOf(input),
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);

                var printed = new System.IO.StringWriter();
                // ListOutputs writes the step's exposed outputs to the writer without running the
                // step.
                Host.Runner.ListOutputs(store.Folder, "step", printed);

                Assert.Contains("DocumentOutput: content type application/json, format json", printed.ToString());

                // The answer's bytes come out as they were sent, non-ASCII ones too.
                store.Services.Store.AddCustomer("Zoë", "Tromsø");
                string ran;
                Assert.True(store.Run("step", store.Input("calls", input), out ran) == 0, ran);
                // The base64 text is cut from between the ResponseBase64 tags, decoded and read as
                // UTF-8, so the non-ASCII letters only match if the bytes came through unchanged.
                int start = ran.IndexOf("<ResponseBase64>") + "<ResponseBase64>".Length;
                string base64 = ran.Substring(start, ran.IndexOf("</ResponseBase64>") - start);
                Assert.Contains("\"Name\":\"Zoë\",\"City\":\"Tromsø\"", System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(base64)));
            }
        }
    }
}
