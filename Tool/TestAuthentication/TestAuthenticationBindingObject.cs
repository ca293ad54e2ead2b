/*
 * Exposes a flat list of operations gathered from a Lanrinex model, for the test-authentication
 * screen to pick from by position. Each read of Operations builds a fresh list: the operations of
 * each web service in order, then every multiple operation. List indices therefore line up with
 * the combo box entries that the form fills from the same property.
 */
using System.Collections.Generic;

namespace Tool.TestAuthentication
{
    public class TestAuthenticationBindingObject :  LanrinexBindingObject
    {
        private Lanrinex.Lanrinex _lanrinex;

        public TestAuthenticationBindingObject(Lanrinex.Lanrinex lanrinex)
            : base(lanrinex)
        {
        }

        public List<Lanrinex.Operation> Operations
        {
            get
            {
                // A new list is built on every read, so callers that read it twice walk the
                // services each time; indices stay aligned only while the model is unchanged.
                List<Lanrinex.Operation> result = new List<Lanrinex.Operation>();

                foreach (Lanrinex.WebService webService in Lanrinex.WebServices)
                {
                    Lanrinex.HttpWebService httpWebService = webService as Lanrinex.HttpWebService;
                    Lanrinex.WsdlWebService wsdlWebService = webService as Lanrinex.WsdlWebService;

                    // HTTP services are checked first; every other service goes through the WSDL
                    // branch.
                    if (httpWebService != null)
                    {
                        foreach (Lanrinex.HttpOperation httpOperation in httpWebService.Operations)
                        {
                            result.Add(httpOperation);
                        }
                    }
                    else
                    {
                        foreach (Lanrinex.WsdlOperation wsdlOperation in wsdlWebService.Operations)
                        {
                            result.Add(wsdlOperation);
                        }
                    }
                }

                // Multiple operations come after all service operations; with two services of 3
                // and 2 operations, the first multiple operation sits at index 5.
                foreach (Lanrinex.MultipleOperation multipleOperation in Lanrinex.MultipleOperations)
                {
                    result.Add(multipleOperation);
                }

                return result;
            }
        }

        public override object Clone()
        {
            // The copy is a new binding object built around whatever CloneLanrinex returns for the
            // current model.
            return new TestAuthenticationBindingObject(CloneLanrinex(Lanrinex));
        }
    }
}
