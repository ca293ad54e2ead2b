/*
 * Supplies the host pieces the Solvelio tests need. TestRegistry writes and deletes values under
 * the tool's registry Parameters key. On Mono, its static constructor first points the file-based
 * registry at a fresh temp folder. This runs before SetParameter's first registry access, because
 * a static constructor runs before the first use of its class. MemoryStoreEntry keeps fields in a
 * dictionary, throws for a missing field and counts saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using TIAPI.StrongTypes;

namespace Tool.Tests.Solvelio
{
    /// <summary>
    /// Keeps the tests' registry in a temp folder (Mono reads MONO_REGISTRY_PATH once, at the
    /// first registry use) and gives access to the tool's Parameters key.
    /// </summary>
    internal static class TestRegistry
    {
        /// <summary>
        /// This key sits under HKEY_LOCAL_MACHINE; SetParameter creates it when it is absent.
        /// </summary>
        internal const string ParametersPath = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";

        static TestRegistry()
        {
            // This happens only on Mono and only when no registry path is set already; a path set
            // from outside is kept. A new GUID gives each test process its own empty registry
            // folder.
            if (Type.GetType("Mono.Runtime") != null && Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                string path = Path.Combine(Path.GetTempPath(), "tool-tests-registry-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(path);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", path);
            }
        }

        internal static void SetParameter(string name, object value)
        {
            // CreateSubKey opens the key for writing, creating it if missing. The using block
            // closes it after each call.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ParametersPath))
            {
                // A null value removes the value, so the code under test sees it as absent. The
                // false argument means a value that is already missing raises no error.
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    // SetValue picks the registry kind from the object: an int is stored as a
                    // DWORD and a string as a string value.
                    key.SetValue(name, value);
                }
            }
        }
    }

    /// <summary>A store entry kept in memory; a missing field throws as the host's does.</summary>
    internal class MemoryStoreEntry : IStoreEntry
    {
        /// <summary>
        /// Field values by name; SetField replaces an existing value.
        /// </summary>
        internal readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
        /// <summary>
        /// Counts SaveEntry calls so a test can check how many saves happened.
        /// </summary>
        internal int SaveCount;

        public string Name { get; set; }

        public object GetField(string fieldName)
        {
            object value;
            // A missing name throws FieldNotFoundException rather than giving null, so the code
            // under test has to handle absent fields itself.
            if (!Fields.TryGetValue(fieldName, out value))
            {
                throw new FieldNotFoundException(fieldName);
            }
            return value;
        }

        public void SetField(string fieldName, object value) { Fields[fieldName] = value; }
        /// <summary>
        /// Object-map fields, child creation and deletion throw NotSupportedException.
        /// </summary>
        public IObjectMap GetObjectMapField() { throw new NotSupportedException(); }
        public void SetObjectMapField(IObjectMap objectMap) { throw new NotSupportedException(); }
        public void SaveEntry() { SaveCount++; }
        /// <summary>
        /// Reports no children, so any search through child entries ends at once.
        /// </summary>
        public IStoreEntry FindFirstChildEntry(Guid entryType) { return null; }
        public IStoreEntry FindNextChildEntry() { return null; }
        public IStoreEntry CreateChildEntry(Guid entryType) { throw new NotSupportedException(); }
        public void DeleteEntry() { throw new NotSupportedException(); }
    }
}
