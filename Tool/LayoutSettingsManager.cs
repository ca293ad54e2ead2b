/*
 * Keeps a form's window position, size and state in the current user's registry and puts them back
 * later. The constructor ensures the key path exists, then reads any saved settings into
 * DialogLayoutSettings, which may stay null. SaveLayoutSettings copies the form's current bounds
 * into that object and stores it with BinaryFormatter under a subkey named after the form's type,
 * in a binary value named after the GUID. Reading runs the bytes back through a binder that checks
 * type and assembly names. Read and write failures are swallowed, so the form opens with its
 * default layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Drawing;
using System.Security;

namespace Tool
{
	/// <summary>
	/// Manages the layout settings for Windows Forms.
	/// </summary>
	public class LayoutSettingsManager
	{
		#region Fields

		/// <summary>
		/// Form whose bounds are read on save and set on apply; the constructor rejects null.
		/// </summary>
		private Form _form;
		/// <summary>
		/// Its string form names the registry value, so forms of one type with different GUIDs keep
		/// separate layouts.
		/// </summary>
		private Guid _guid;
		/// <summary>
		/// Full type name of the form, used as the subkey under the layout-settings key.
		/// </summary>
		private string _formKeyString = "";

		// Path to Registry Folders
		private string taskCentreKeyPath = @"SOFTWARE\Allador Software\TaskCentre";
		/// <summary>
		/// Relative to taskCentreKeyPath; CreateRegistryKeys joins the two to build the same key as
		/// layoutSettingsKeyPath, so all three paths must change together.
		/// </summary>
		private string layoutSettingsSubKeyPath = @"Web Service Connector Tool\LayoutSettings";
		private string layoutSettingsKeyPath = @"SOFTWARE\Allador Software\TaskCentre\Web Service Connector Tool\LayoutSettings";

		#endregion

		#region Constructor

		public LayoutSettingsManager(Form form, Guid guid)
		{
			if (form == null)
			{
				throw new ArgumentNullException("form");
			}
			_form = form;
            _guid = guid;
            _formKeyString = _form.GetType().ToString();
            
            // The keys are created before the read, so ReadLayoutSettings finds the parent key
            // open on first use.
            CreateRegistryKeys();
            // Null when nothing was saved for this form type and GUID, or when reading failed.
            DialogLayoutSettings = ReadLayoutSettings();
		}

		/// <summary>
		/// Dialog layout settings.
		/// </summary>
		public ToolConfigLayoutSettings DialogLayoutSettings { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Saves the layout settings to the registry.
		/// </summary>
		public void SaveLayoutSettings()
		{
            RegistryKey layoutSettingsKey = null;
            // The constructor can leave the settings null, so a fresh object is made before the
            // form's bounds are copied in.
            if (DialogLayoutSettings == null)
            {
                DialogLayoutSettings = new ToolConfigLayoutSettings();
            }
            DialogLayoutSettings.Location = _form.Location;
            DialogLayoutSettings.Size = _form.Size;
            DialogLayoutSettings.WindowState = _form.WindowState;
            
            try
            {
                // CreateSubKey opens the key, or creates it if needed, in write mode.
                layoutSettingsKey = Registry.CurrentUser.CreateSubKey(layoutSettingsKeyPath);
                if (layoutSettingsKey == null) return;
                SaveSettingsToKey(DialogLayoutSettings, layoutSettingsKey);
            }
            catch (Exception) { }
            finally
            {
                if (layoutSettingsKey != null) layoutSettingsKey.Close();
            }
		}

		/// <summary>
		/// Applies the saved layout.
		/// </summary>
		public void ApplySavedLayout()
		{
			if (DialogLayoutSettings == null) return;
			
            // Size and location are set only when the restored state is Normal, which keeps the
            // form's normal bounds when it opens maximized or minimized.
            _form.WindowState = DialogLayoutSettings.WindowState;
			if (_form.WindowState == FormWindowState.Normal)
			{
				// An empty saved size keeps the form's designer size.
				if (!DialogLayoutSettings.Size.IsEmpty)
				{
					_form.Size = DialogLayoutSettings.Size;
				}
				_form.Location = DialogLayoutSettings.Location;
				
                // Make sure the window is not larger than the screen
                Rectangle screen = Screen.GetBounds(_form);
                // Clamps to the screen holding the form: with a 1920x1080 screen and a saved
                // 2000x900 size, the form becomes 1920x900.
                _form.Width = Math.Min(screen.Width, _form.Width);
                _form.Height = Math.Min(screen.Height, _form.Height);
			}
		}
		
		/// <summary>
		/// Reads the layout settings from the registry.
		/// </summary>
		private ToolConfigLayoutSettings ReadLayoutSettings()
		{
            ToolConfigLayoutSettings settings = null;
            RegistryKey layoutSettingsKey = null;
            
            try
            {
                // Any exception, such as denied access, leaves settings null, as a missing key
                // does.
                layoutSettingsKey = Registry.CurrentUser.OpenSubKey(layoutSettingsKeyPath, true);
                if (layoutSettingsKey != null)
                {
                    settings = ReadSettingsFromKey(layoutSettingsKey);
                }
            }
            catch (Exception) { }
            finally
            {
                if (layoutSettingsKey != null) layoutSettingsKey.Close();
            }
            
			return settings;
		}

		/// <summary>
		/// Creates registry keys if they do not exist.
		/// </summary>
		private void CreateRegistryKeys()
		{
            RegistryKey taskCentreKey = null;
            RegistryKey layoutSettingsKey = null;
            
            try
            {
                // If the parent key does not exist, OpenSubKey returns null and the CreateSubKey
                // call throws; the catch swallows that, so neither key is created.
                taskCentreKey = Registry.CurrentUser.OpenSubKey(taskCentreKeyPath, true);
                layoutSettingsKey = taskCentreKey.CreateSubKey(layoutSettingsSubKeyPath);
            }
            catch (Exception) { }
            finally
            {
                if (taskCentreKey != null) taskCentreKey.Close();
                if (layoutSettingsKey != null) layoutSettingsKey.Close();
            }
		}

		/// <summary>
		/// Saves the properties to a registry key.
		/// </summary>
		/// <param name="key">Key to save to.</param>
		private void SaveSettingsToKey(ToolConfigLayoutSettings settings, RegistryKey key)
		{
			using (RegistryKey formKey = key.CreateSubKey(_formKeyString))
			{
                MemoryStream ms = new MemoryStream();
				
                try
				{
                    // SerializeLayoutSettings swallows its own exceptions, so the copy below still
                    // runs on whatever the stream holds.
                    SerializeLayoutSettings(ref ms, settings);
					byte[] data = new byte[ms.Length];
					ms.Position = 0;
					ms.Read(data, 0, (int)ms.Length);
					
                     formKey.SetValue(_guid.ToString(), data, RegistryValueKind.Binary);
				}
				catch (Exception) { }
				finally
				{
					ms.Close();
				}
			}
		}
		
		private ToolConfigLayoutSettings ReadSettingsFromKey(RegistryKey key)
		{
            ToolConfigLayoutSettings settings = new ToolConfigLayoutSettings();
			// CreateSubKey is used on read too, so reading creates an empty subkey for a new form
			// type.
			using (RegistryKey formKey = key.CreateSubKey(_formKeyString))
			{
                MemoryStream ms = new MemoryStream();
				
                try
				{
					byte[] data = (byte[])formKey.GetValue(_guid.ToString());
					
                    // Null here means nothing was saved; a value that does not deserialize gives
                    // default settings from DeserializeLayoutSettings instead.
                    if (data == null) return null;
					
                    ms.Write(data, 0, data.Length);
                    settings = DeserializeLayoutSettings(ms);
				}
				catch (Exception) { return null; }
                finally
                {
                    ms.Close();
                }
			}
            return settings;
		}
		
		private void SerializeLayoutSettings(ref MemoryStream ms, ToolConfigLayoutSettings settings)
		{
			BinaryFormatter serializer = new BinaryFormatter();

			try
			{
				serializer.Serialize(ms, settings);
			}
            catch (Exception) { }
        }

		private ToolConfigLayoutSettings DeserializeLayoutSettings(MemoryStream ms)
		{
			BinaryFormatter serializer = new BinaryFormatter();

			// The binder restricts which types may be deserialised from the registry data.
			serializer.Binder = ToolConfigLayoutSettingsBinder.Instance;

			try
			{
				// The read starts at the beginning because the caller's Write left the position at
				// the end.
				ms.Position = 0;
				return (ToolConfigLayoutSettings) serializer.Deserialize(ms);
			}
            catch (Exception) { return new ToolConfigLayoutSettings(); }
        }

        private class SafeBinder : SerializationBinder
        {
            private readonly Type[] allowedTypes;
		    private readonly Assembly[] allowedAssemblies;

            public SafeBinder(Type type)
            {
                // The allowed types are the target type plus the types of all its instance fields,
                // public and non-public.
                allowedTypes = new[] { type }.Concat(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(e => e.FieldType)).Distinct().ToArray();
                // GetFields() with no flags returns only public fields, so assemblies are gathered
                // from public fields alone.
                allowedAssemblies = type.GetFields().Select(e => e.FieldType.Assembly).Distinct().ToArray();
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The first test matches names separately against both lists; the second needs a
                // type and its own assembly. Returning null makes the formatter resolve the type
                // itself, and any other name throws SecurityException.
                if (allowedAssemblies.Any(e => e.FullName == assemblyName) && allowedTypes.Any(e => e.FullName == typeName))
                    return null;

                if (allowedTypes.Any(e => e.FullName == typeName && e.Assembly.FullName == assemblyName))
                    return null;

                throw new SecurityException();
            }
        }

        private class ToolConfigLayoutSettingsBinder : SafeBinder
        {
            private ToolConfigLayoutSettingsBinder()
                : base(typeof(ToolConfigLayoutSettings))
            {
            }

            /// <summary>
            /// A single binder is shared, so its allowed lists are built once when the class is
            /// first used.
            /// </summary>
            public readonly static ToolConfigLayoutSettingsBinder Instance = new ToolConfigLayoutSettingsBinder();
        }
		#endregion
	}
}
