namespace Tool
{
    /// <summary>
    /// Base class for all LANRINEX configurations
    /// </summary>
    public abstract class LanrinexBindingObject : BindingObject
    {
        //The LANRINEX for this configuration
        private Lanrinex.Lanrinex _lanrinex;

        //Ctor
        public LanrinexBindingObject(Lanrinex.Lanrinex lanrinex)
        {
            // The Lanrinex may be null here and can be replaced later through the property setter.
            _lanrinex = lanrinex;
        }

        /// <summary>
        /// Gets or sets the Lanrinex represened by this BindingObject.
        /// </summary>
        public Lanrinex.Lanrinex Lanrinex
        {
            get { return _lanrinex; }
            set { _lanrinex = value; }
        }
    }
}
