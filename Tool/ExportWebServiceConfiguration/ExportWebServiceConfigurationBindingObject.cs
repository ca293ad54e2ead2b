/*
 * Holds the flattened export parameters of one Lanrinex model and splits them into two views by
 * each parameter's MustBeEntered flag. Unset parameters form Parameters and set ones form
 * SelectedParameters. Both views are recomputed from _allParameters on every read, so flipping a
 * flag moves a parameter from one view to the other.
 */
using System.Collections.Generic;
using Lanrinex;
using Tool.Helpers;

namespace Tool.ExportWebServiceConfiguration
{
  public class ExportWebServiceConfigurationBindingObject : LanrinexBindingObject
  {
    private Lanrinex.Lanrinex _lanrinex;
    private List<ExportParameter> _allParameters;
    /// <summary>
    /// Each getter clears and refills its own list instance rather than creating a new one, so a
    /// binding source given the list keeps seeing its current contents.
    /// </summary>
    private List<ExportParameter> _parameters = new List<ExportParameter>();
    private List<ExportParameter> _selectedParameters = new List<ExportParameter>();

    public ExportWebServiceConfigurationBindingObject(Lanrinex.Lanrinex lanrinex)
      : base(lanrinex)
    {
      _lanrinex = lanrinex;
      _allParameters = ExportParametersHelper.FlattenParameters(lanrinex, WorkMode.Export);
      foreach (var parameter in _allParameters)
      {
        // Every parameter starts unselected; selection is tracked only through this flag.
        parameter.MustBeEntered = false;
      }
    }

    public string Name
    {
      get { return _lanrinex.Name; }
      // Writes are ignored, and the name always comes from the model.
      set { }
    }

    public List<ExportParameter> SelectedParameters
    {
      get
      {
        _selectedParameters.Clear();
        foreach (var parameter in _allParameters)
        {
          if (parameter.MustBeEntered)
          {
            _selectedParameters.Add(parameter);
          }
        }
        return _selectedParameters;
      }
      set { }
    }

    public List<ExportParameter> AllParameters
    {
      get { return _allParameters; }
      set { _allParameters = value; }
    }

    public List<ExportParameter> Parameters
    {
      get 
      { 
        _parameters.Clear();
        foreach (var parameter in _allParameters)
        {
          if (!parameter.MustBeEntered)
          {
            _parameters.Add(parameter);
          }
        }
        return _parameters; 
      }
    }

    public override object Clone()
    {
      // The clone is rebuilt from _lanrinex, so every MustBeEntered flag is reset to false and current
      // choices are not copied.
      var clone = new ExportWebServiceConfigurationBindingObject(_lanrinex);
      return clone;
    }

    public override ValidationResult Validate()
    {
      return base.Validate();
    }

  }
}
