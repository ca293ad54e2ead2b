using System.Linq;
using Lanrinex;
using TIAPI.StrongTypes;
using Tool.Tests.Talridor;
using Xunit;

namespace Tool.Tests.Runtime
{
    /// <summary>
    /// Steps on multiple operations made in the designer, run as "Host.exe run" runs them.
    /// </summary>
    public class MultipleOperationRuntimeTests
    {
        [Fact]
        public void SoapOperationsRunInSequenceForEachRecordAndAFailingCallGoesToErrorXml()
        {
            using (var store = new RuntimeTestStore())
            {
                global::Lanrinex.Lanrinex project = store.AddSoapConfiguration("Customers").Project;
                MultipleOperation multiple = project.CreateMultipleOperation(project.GUID);
                project.MultipleOperations.Add(multiple);
                OperationDesignerTests.Design(multiple, "AddCustomer", "ListCustomers", "name", "city");
                store.Save(project);
                store.AddStep("multi", "Customers", multiple, "customers", multiple.InputSchema.Value,
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);

                // The run is the host's, as "Host.exe run" makes it, without the designer's UI context.
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                string printed;
                int exitCode = store.Run("multi", store.Input("two", "<Customers><InputData><name>Ann</name><city>Oslo</city></InputData>"
                    + "<InputData><name></name><city>Bergen</city></InputData></Customers>"), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.True(printed.Contains("SuccessCount: 1"), printed);
                Assert.Contains("FailCount: 1", printed);
                string outputXml = printed.Substring(printed.IndexOf("OutputXML:"), printed.IndexOf("ErrorXML:") - printed.IndexOf("OutputXML:"));
                Assert.Contains("<AddCustomerResult xmlns=\"\">1</AddCustomerResult>", outputXml);
                Assert.Contains("<Customer><Id>1</Id><Name>Ann</Name><City>Oslo</City></Customer>", outputXml);
                Assert.Contains("A customer needs a name.", printed.Substring(printed.IndexOf("ErrorXML:")));
                Assert.Equal(new[] { "Ann" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }
    }
}
