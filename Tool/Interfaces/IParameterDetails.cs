/*
 * Describes one operation parameter: its name, display name, optionality, ID and ParameterType.
 */
using System;
using Tool.Enums;

namespace Tool.Interfaces
{
    public interface IParameterDetails
    {
        string Name { get; }

        string FriendlyName { get; }

        bool Optional { get; }

        Guid ParameterID { get; }

        ParameterType Type { get; }
    }
}
