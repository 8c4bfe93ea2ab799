namespace DoNotSpy78.model
{
    #region Overview

    /// <summary>
    /// To restrict an option to specific systems
    /// </summary>
    public enum SupportedSystem
    {
        /// <summary>
        /// Sys stores these as int; unrecognised versions get 0, which is Any.
        /// </summary>
        Any = 0,
        WindowsXp,
        WindowsVista,
        Windows7,
        Windows8,
        Windows81,
        Windows10
    }

    #endregion
}
