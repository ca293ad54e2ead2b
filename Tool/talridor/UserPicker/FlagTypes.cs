namespace talridor.UserPicker
{
    /// <summary>
    /// Defines the Scope type flags
    /// </summary>
    internal class DSOP_SCOPE_TYPE_FLAGS
    {
        /// <summary>
        /// The target computer, for example, if the DSObject Picker was
        /// called by Computer Management's Add Computer wizard, the target computer
        /// would be the computer selected.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_TARGET_COMPUTER = 0x00000001;

        /// <summary>
        /// The computer's uplevel joined domain. For example, if the computer
        /// is a Windows NT 5.0 workstation that is joined to a domain, that
        /// domain would be the uplevel joined domain.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN = 0x00000002;

        /// <summary>
        /// The computer's downlevel joined domain. For example, if the computer
        /// is a Windows NT 5.0 workstation that is joined to a down-level domain,
        /// that domain would be the downlevel joined domain.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN = 0x00000004;

        /// <summary>
        /// The enterprise of which the computer is a part. The computer must be a member
        /// of a domain that is running Windows 2000, and the caller must have read
        /// access to the configuration container of the directory.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN = 0x00000008;

        /// <summary>
        /// The global catalog container.
        /// 
        /// Reserved for future use.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_GLOBAL_CATALOG = 0x00000010;

        /// <summary>
        /// An external Windows 2000 domain with a two-way, outgoing, or bidirectional
        /// trust relationship with the computer's domain
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN = 0x00000020;

        /// <summary>
        ///  An external down-level domain with a two-way, outgoing, or bidirectional
        ///  trust relationship with the computer's domain
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN = 0x00000040;

        /// <summary>
        /// A workgroup.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_WORKGROUP = 0x00000080;

        /// <summary>
        /// A user-entered scope that represents a Windows 2000 domain. The DSObject
        /// Picker dialog box presents a combo box that contains the scope that the
        /// user entered.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE = 0x00000100;

        /// <summary>
        /// A user-entered scope that represents a down-level domain. The DSObject
        /// Picker dialog box presents a combo box that contains the scope that the
        /// user entered.
        /// </summary>
        public const uint DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200;
    }

    /// <summary>
    /// Defines the Init info flags
    /// </summary>
    internal class DSOP_INIT_INFO_FLAGS
    {
        /// <summary>
        /// Allows the user to select multiple objects.
        /// </summary>
        public const uint DSOP_FLAG_MULTISELECT = 0x00000001;

        /// <summary>
        /// Does not require Enterprise Administrator credentials to configure
        /// the computer. If this value is not specified, the DSObjectPicker dialog
        /// box does not allow the user to target a computer that is unjoined or joined
        /// to a down-level domain.
        /// </summary>
        public const uint DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002;
    }
}
