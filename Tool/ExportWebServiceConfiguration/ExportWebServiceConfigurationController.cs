/*
 * Drives the export web service dialog. Process creates the form, and the grid handlers then move
 * parameters between the available and selected lists by setting MustBeEntered and refreshing the
 * form. On OK the model is prepared and saved to a file the user picks. Process must run before
 * any handler, because _form is only assigned there.
 */
using System.Windows.Forms;
using Tool.Helpers;
using Tool.Resources;
using Lanrinex;
using System.Diagnostics;
using Tool.InputTipText;

namespace Tool.ExportWebServiceConfiguration
{
  public class ExportWebServiceConfigurationController : Controller
  {
    ExportWebServiceConfigurationBindingObject _bo;
    ExportWebServiceConfigurationForm _form;

    public ExportWebServiceConfigurationController(ExportWebServiceConfigurationBindingObject bo)
      : base(bo)
    {
      _bo = bo;
    }

    public void OnSelect()
    {
      if (_form.parametersGrid.CurrentRow!=null)
      {
        // The row index is used against Parameters, which is rebuilt in _allParameters order on
        // each read; setting the flag moves this parameter into SelectedParameters.
        _bo.Parameters[_form.parametersGrid.CurrentRow.Index].MustBeEntered = true;
        _form.RefreshUI();
      }
    }

    public void OnUnselect()
    {
      if (_form.selectedParametersGrid.CurrentRow != null)
      {
        _bo.SelectedParameters[_form.selectedParametersGrid.CurrentRow.Index].MustBeEntered = false;
        _form.RefreshUI();
      }
    }

    public void OnSelectAll()
    {
      foreach (var parameter in _bo.AllParameters)
      {
        parameter.MustBeEntered = true;
      }
      _form.RefreshUI();
    }

    public void OnUnselectAll()
    {
      foreach (var parameter in _bo.AllParameters)
      {
        parameter.MustBeEntered = false;
      }
      _form.RefreshUI();
    }

    public void OnLoad()
    {
      _form.exportParameterBindingSource.DataSource = _bo.Parameters;
      _form.selectedExportParameterBindingSource.DataSource = _bo.SelectedParameters;
    }

    public void OnEditTipText(int selectedParameterNumber)
    {
      var parameter = _bo.SelectedParameters[selectedParameterNumber];
      var inputTipTextBO = new InputTipTextBindingObject();
      inputTipTextBO.TipText = parameter.TipText;
      var controller = new InputTipTextController(inputTipTextBO);
      // The tip is edited on a separate binding object and copied back only when that dialog
      // returns true, so cancelling leaves the parameter unchanged.
      if (controller.Process())
      {
        parameter.TipText = inputTipTextBO.TipText;
      }
    }

    public override void OnHelp()
    {
      LaunchHelp(Resources.HelpMapping.ExportWebServiceConfiguration);
    }

    public override bool Process()
    {
      _form = new ExportWebServiceConfigurationForm(this, _bo);
      return Process(_form, _bo);
    }

    public override bool OnOkJob()
    {
      if (base.OnOkJob())
      {
        string path = DialogHelper.GetLanrinexFileToSave();
        // An empty path from the save dialog ends the job with false and leaves the model
        // untouched.
        if (!string.IsNullOrEmpty(path))
        {
          ExportParametersHelper.RemovePrefixes(_bo.Lanrinex);
          WsdlHelper.UpdateSoapLocations(_bo.Lanrinex, WorkMode.Export);
          try
          {
            _bo.Lanrinex.Save(path);
          }
          catch (System.UnauthorizedAccessException ex)
          {
            MessageBox.Show(ex.Message, _form.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            // Access errors are shown to the user and keep the dialog open; other exceptions from
            // Save are not caught here.
            return false;
          }
          return true;
        }
      }
      return false;
    }
  }
}
