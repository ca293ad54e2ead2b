using System;
using System.Text.RegularExpressions;
using TIAPI.StrongTypes;
using Tool.Interfaces;

namespace Tool.Classes
{
    /// <summary>
    /// Checks for step settings; each returns true only when the value is usable.
    /// </summary>
    internal class Validations
    {
        public static bool IsNameValid(string name)
        {
            // Names from 1 to 250 characters pass; null and empty fail.
            return !String.IsNullOrEmpty(name) && !(name.Length > solvelio.CodeConstants.MAXNAME);
        }

        public static bool IsConfigurationValid(IConfigurationDetails configuration)
        {
            return configuration != null;
        }

        public static bool IsOperationValid(IOperationDetails operation, IConfigurationDetails configuration)
        {
            // The operation must exist by name in the given configuration, not merely be non-null.
            return configuration != null && operation != null && configuration.OperationExists(operation.Name);
        }

        public static bool IsTaskFailOptionValid(TaskFailOptions option)
        {
            // Only these two values pass, so any other value cast to the enum fails.
            return option == TaskFailOptions.FailOnUserActionOf ||
                option == TaskFailOptions.TaskContinueOnError;

        }

        public static bool IsStepFailOptionValid(StepFailOptions option)
        {
            return option == StepFailOptions.FailOnError ||
                option == StepFailOptions.StepContinueOnError;
        }

        public static bool IsFilePathValid(string path)
        {
            // Accepts an optional drive letter or leading backslash, then backslash-separated
            // segments. A segment may be "." or "..", must not start or end with a dot or space,
            // and must not contain \ / : * ? " | < or >. A null path throws in IsMatch.
            Regex r = new Regex(@"^(([a-zA-Z]:|\\)\\)?(((\.)|(\.\.)|([^\\/:\*\?""\|<>\. ](([^\\/:\*\?\""\|<>\. ])|([^\\/:\*\?\""\|<>]*[^\\/:\*\?\""\|<>\. ]))?))\\)*[^\\/:\*\?\""\|<>\. ](([^\\/:\*\?\""\|<>\. ])|([^\\/:\*\?\""\|<>]*[^\\/:\*\?\""\|<>\. ]))?$");
            return r.IsMatch(path);
        }

    }

    /// <summary>
    /// Validation result class.
    /// </summary>
    public class ValidationResult
    {
        private bool _isValid;
        private string _failReason;
        private bool _isWarning;

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
        {
            get { return _isValid; }
        }

        /// <summary>
        /// Gets the fail reason.
        /// </summary>
        /// <value>
        /// The fail reason.
        /// </value>
        public string FailReason
        {
            get { return _failReason; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is warning.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is warning; otherwise, <c>false</c>.
        /// </value>
        public bool IsWarning
        {
            get { return _isWarning; }
        }

        /// <summary>
        /// An Ok result has no fail reason and no warning.
        /// </summary>
        private ValidationResult()
        {
            _isValid = true;
            _failReason = string.Empty;
        }

        private ValidationResult(string failReason)
        {
            _isValid = false;
            _failReason = failReason;
        }

        /// <summary>
        /// Oks this instance.
        /// </summary>
        /// <returns></returns>
        public static ValidationResult Ok()
        {
            return new ValidationResult();
        }

        /// <summary>
        /// Fails the specified reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <returns></returns>
        public static ValidationResult Fail(string reason)
        {
            return new ValidationResult(reason);
        }

        /// <summary>
        /// Warns the specified reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <returns></returns>
        public static ValidationResult Warn(string reason)
        {
            // A warning is valid but still carries a reason, so IsValid alone does not tell an Ok
            // result from a warning.
            return new ValidationResult(reason) { _isWarning = true, _isValid = true };
        }
    }
}
