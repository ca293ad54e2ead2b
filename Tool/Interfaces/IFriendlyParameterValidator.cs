namespace Tool.Interfaces
{
    /// <summary>
    /// Tells whether the parameter and header names saved with a step still match the operation's.
    /// </summary>
    internal interface IFriendlyParameterValidator
    {
        bool AreTheSame();
    }
}
