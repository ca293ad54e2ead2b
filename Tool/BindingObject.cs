using System;
using Lanrinex;

namespace Tool
{
    /// <summary>
    /// Base of the data objects that the dialogs bind to. A dialog edits a clone when it must be
    /// able to throw the changes away, and asks Validate before it accepts them.
    /// </summary>
    public abstract class BindingObject : ICloneable
    {
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The base rules hold nothing to check, so the result is valid; subclasses add their own.
        /// </summary>
        public virtual ValidationResult Validate()
        {
            return new ValidationResult();
        }

        /// <summary>
        /// A full copy of the project, with the same GUIDs, made through its XML dump.
        /// </summary>
        public static Lanrinex.Lanrinex CloneLanrinex(Lanrinex.Lanrinex lanrinex)
        {
            var clone = new Lanrinex.Lanrinex();
            clone.CopyFrom(lanrinex);
            return clone;
        }

        /// <summary>
        /// The object of <paramref name="lanrinex"/> that has the same GUID as <paramref name="obj"/>,
        /// e.g. the twin of an object in a clone made by CloneLanrinex.
        /// </summary>
        public static global::Lanrinex.LanrinexObject GetObjectByObject(Lanrinex.Lanrinex lanrinex, global::Lanrinex.LanrinexObject obj)
        {
            return lanrinex.GetRefObject(obj.GUID);
        }
    }
}
