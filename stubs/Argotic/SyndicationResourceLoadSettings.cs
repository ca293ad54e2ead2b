// Stand-in for Argotic.Common.SyndicationResourceLoadSettings of the Atom library Argotic: the extension
// types that a load may attach to the entries it reads.
using System;
using System.Collections.ObjectModel;

namespace Argotic.Common
{
    public class SyndicationResourceLoadSettings
    {
        private readonly Collection<Type> _supportedExtensions = new Collection<Type>();

        /// <summary>When true, each supported extension found in an entry is created and loaded from it.</summary>
        public bool AutoDetectExtensions { get; set; }

        /// <summary>Extension types (implementing ISyndicationExtension) that a load may attach.</summary>
        public Collection<Type> SupportedExtensions
        {
            get { return _supportedExtensions; }
        }
    }
}
