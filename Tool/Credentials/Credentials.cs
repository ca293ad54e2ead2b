/*
 * Keeps a user name, password and domain for binding, and runs a choice form whose certificate
 * radio button sets the credentials mode.
 */
namespace Tool.Credentials {
 using System;
 using System.Net.Security;
 using System.Net;
 using solvelio;

 public class CredentialsBindingObject : BindingObject {

  public ICredentials Credentials {
   get {
    // Builds a new NetworkCredential from the current values on each read, so later edits show in
    // the next read.
    return new NetworkCredential (UserName, Password, Domain);
   }
  }
  public string UserName {get; set;}
  public string Password {get; set;}
  public string Domain {get; set;}

   public override Object Clone () {
   return new CredentialsBindingObject () {
    Domain = Domain,
    Password = Password,
    UserName = UserName,
   };
   }
 }

 public class CredentialsChoiceController : Tool.Controller {
  CredentialsChoiceBindingObject _bo;
  CredentialsChoiceForm _form;
  public CredentialsChoiceController (CredentialsChoiceBindingObject bo) : base (bo) {
   _bo = bo;
  }
  public override bool Process () {
   _form = new CredentialsChoiceForm (this, _bo);
   return  Process (_form, _bo);
  }
  internal void OnChoiceChanged () {
   // Needs Process to have run first, because _form is only set there.
   if (!_form.useCertificateRadio.Checked) {
    _bo.Mode = CredentialsMode.Credentials;
   } else {
    _bo.Mode = CredentialsMode.Certificate;
   }
  }
 }
}
