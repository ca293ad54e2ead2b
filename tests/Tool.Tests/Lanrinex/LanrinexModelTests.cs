/*
 * Builds a small project with a SOAP-style service (two operations, a mappable header and a
 * constant) and an HTTP service (one GET operation with an optional query parameter and an output
 * schema). It then checks what survives a save to a temp file and a load, both with and without
 * GUID remapping. The remaining tests check that the constant's value is not in the XML dump as
 * quoted text, that a typed collection refuses a foreign item, and that a duplicate operation name
 * is refused. BuildProject is the shared fixture, and SaveAndLoad is the round trip the load tests
 * go through.
 */
using System;
using System.IO;
using System.Linq;
using Lanrinex;
using Lanrinex.Exceptions;
using Xunit;
using Project = Lanrinex.Lanrinex;

namespace Tool.Tests.LanrinexModel
{
    public class LanrinexModelTests
    {
        /// <summary>
        /// Each object is made by the project from its parent's GUID and then added to the parent's
        /// collection by hand. The load tests rely on the order of adding: Customers is at index 0
        /// and Rest at index 1.
        /// </summary>
        private static Project BuildProject()
        {
            var project = new Project { Name = "Shop", Description = "two services" };

            WsdlWebService wsdl = project.CreateWsdlWebService(project.GUID);
            wsdl.Name = "Customers";
            wsdl.AuthMode = WsdlWebService.WsdlAuthModeEnum.BasicDigest;
            wsdl.SelectedEndPoint = "CustomersSoap";
            wsdl.AvailableEndPoints.Add("CustomersSoap");
            wsdl.Url.Value = "http://127.0.0.1:8123/soap";
            project.WebServices.Add(wsdl);

            WsdlOperation add = project.CreateWsdlOperation(wsdl, wsdl.GUID);
            add.Name = "AddCustomer";
            add.MethodName = "AddCustomer";
            add.InputMessageSchema.Value = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'/>";
            // The header is parented to the operation's GUID, so the remap test can check that its
            // Parent follows the operation's new GUID.
            Header header = project.CreateHeader(add.GUID);
            header.Name = "X-Trace";
            header.Value = "on";
            header.AllowMapping = true;
            add.InputHttpHeaders.Add(header);
            wsdl.Operations.Add(add);

            WsdlOperation get = project.CreateWsdlOperation(wsdl, wsdl.GUID);
            get.Name = "GetCustomer";
            wsdl.Operations.Add(get);

            // The constant's value "north" is checked twice: once as read back after loading, and
            // once as absent in quoted form from the dump.
            ExportParameter constant = project.CreateExportParameter(wsdl.GUID);
            constant.Name = "Region";
            constant.Value = "north";
            wsdl.Constants.Add(constant);

            HttpWebService http = project.CreateHttpWebService(project.GUID);
            http.Name = "Rest";
            http.Type = WebServiceType.ODATA;
            project.WebServices.Add(http);

            HttpOperation list = project.CreateHttpOperation(http, http.GUID);
            list.Name = "ListCustomers";
            list.Request.ResourcePath = "/rest/customers";
            list.Request.Type = HttpOperation.HttpOperationType.GET;
            SimpleParameter city = project.CreateSimpleParameter(list.Request.GUID);
            city.Name = "city";
            city.Value = "Oslo";
            city.Optional = true;
            list.Request.HttpQueryParameters.Add(city);
            list.Response.OutputSchemaSet.Add("<schema/>");
            http.Operations.Add(list);
            return project;
        }

        private static Project SaveAndLoad(Project project, bool remapGuids)
        {
            // GetTempFileName creates an empty file that Save then writes to. The finally deletes
            // it even when Save or Load throws, so the loaded project must not need the file once
            // Load returns.
            string file = Path.GetTempFileName();
            try
            {
                project.Save(file);
                var loaded = new Project();
                // With remapGuids false the loaded objects keep their saved GUIDs, and with true
                // they get new ones.
                loaded.Load(file, remapGuids);
                return loaded;
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Besides names and values, this test checks that order, GUIDs and parent links come back.
        /// Parent links must come back as references to the loaded objects, not as copies.
        /// </summary>
        [Fact]
        public void ProjectSavedToFileReadsBackWhole()
        {
            Project project = BuildProject();
            Project loaded = SaveAndLoad(project, false);

            Assert.Equal("Shop", loaded.Name);
            Assert.Equal(project.GUID, loaded.GUID);
            Assert.Equal(2, loaded.WebServices.Count);

            var wsdl = (WsdlWebService)loaded.WebServices[0];
            var original = (WsdlWebService)project.WebServices[0];
            Assert.Equal(original.GUID, wsdl.GUID);
            Assert.Equal("Customers", wsdl.Name);
            Assert.Equal(WsdlWebService.WsdlAuthModeEnum.BasicDigest, wsdl.AuthMode);
            Assert.Equal(new[] { "CustomersSoap" }, wsdl.AvailableEndPoints.ToArray());
            Assert.Equal("http://127.0.0.1:8123/soap", wsdl.Url.Value);
            Assert.Equal(new[] { "AddCustomer", "GetCustomer" }, wsdl.Operations.Select(o => o.Name).ToArray());
            WsdlOperation add = wsdl.Operations[0];
            Assert.Equal(original.Operations[0].GUID, add.GUID);
            Assert.Same(wsdl, add.ParentWebService);
            Assert.Contains("xs:schema", add.InputMessageSchema.Value);
            Header header = add.InputHttpHeaders.Single();
            // Comparing tuples checks name, value and the mapping flag in a single assertion.
            Assert.Equal(("X-Trace", "on", true), (header.Name, header.Value, header.AllowMapping));
            Assert.Empty(wsdl.Operations[1].InputHttpHeaders);
            Assert.Equal("north", wsdl.Constants.Single().Value);

            var http = (HttpWebService)loaded.WebServices[1];
            Assert.Equal(WebServiceType.ODATA, http.Type);
            HttpOperation list = http.Operations.Single();
            Assert.Same(http, list.ParentWebService);
            Assert.Equal("/rest/customers", list.Request.ResourcePath);
            SimpleParameter city = list.Request.HttpQueryParameters.Single();
            Assert.Equal(("city", "Oslo", true), (city.Name, city.Value, city.Optional));
            Assert.Equal(new[] { "<schema/>" }, list.Response.OutputSchemaSet.ToArray());
            // The loaded project's GUID lookup must return the very instance reached through its
            // WebServices collection.
            Assert.Same(list, loaded.GetRefObject(list.GUID));
        }

        [Fact]
        public void ConstantValuesAreNotWrittenAsPlainText()
        {
            Project project = BuildProject();
            // The dump is taken from the unsaved project. The assertion only rules out the value
            // written in double quotes, not every form of it.
            Assert.DoesNotContain("\"north\"", project.XMLDump);
        }

        [Fact]
        public void RemappedGuidsAreNewAndReferencesStillResolve()
        {
            Project project = BuildProject();
            // After remapping, the GUIDs differ from the saved ones, yet each Parent field and
            // ParentWebService still points at the remapped parent.
            Project loaded = SaveAndLoad(project, true);

            var wsdl = (WsdlWebService)loaded.WebServices[0];
            Assert.NotEqual(project.WebServices[0].GUID, wsdl.GUID);
            Assert.NotEqual(project.GUID, loaded.GUID);
            Assert.Equal(loaded.GUID, wsdl.Parent);
            Assert.Same(wsdl, wsdl.Operations[0].ParentWebService);
            Assert.Equal(wsdl.Operations[0].GUID, wsdl.Operations[0].InputHttpHeaders[0].Parent);
        }

        [Fact]
        public void CollectionRefusesAnItemOfAnotherType()
        {
            Project project = BuildProject();
            BatchDesign batch = project.CreateBatchDesign(project.GUID);
            batch.Sequence.Add(project.CreateOperationDesign(batch.GUID));
            // A Sequence that takes an OperationDesign throws ArgumentException for a Header. The
            // Single check that follows shows the refused item was not kept.
            Assert.Throws<ArgumentException>(() => batch.Sequence.Add(project.CreateHeader(batch.GUID)));
            Assert.Single(batch.Sequence);
        }

        [Fact]
        public void SecondOperationOfTheSameNameIsRefused()
        {
            Project project = BuildProject();
            var http = (HttpWebService)project.WebServices[1];
            // The new operation is added to the collection before it is named. That way the name
            // setter sees its sibling "ListCustomers" and throws OperationNameInUse at the
            // assignment.
            HttpOperation second = project.CreateHttpOperation(http, http.GUID);
            http.Operations.Add(second);
            Assert.Throws<OperationNameInUse>(() => second.Name = "ListCustomers");
        }
    }
}
