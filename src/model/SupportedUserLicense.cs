namespace DoNotSpy78.model
{
    #region Overview

    /// <summary>
    /// To restrict an option to specific operating system licenses
    /// </summary>
    public enum SupportedUserLicense
    {
        /// <summary>
        /// Any is 0, so an unset value means no license restriction.
        /// </summary>
        Any = 0,
        Pro,
        Free
    }
}
#endregion
