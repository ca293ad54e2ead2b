/*
 * Defines a WCF web contract in which a GET request to the root path binds its state and code
 * query values to the AuthComplete arguments.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using IWCallResult;
using IWNetTypes;

namespace TelteNex.OAuth2.Authentication
{
  [ServiceContract]
  internal interface IAuthContract
  {
    [OperationContract]
    [WebGet(UriTemplate = "/?state={state}&code={code}")]
    string AuthComplete(string state, string code);
  }
}
