namespace DoNotSpy78.model
{
    #region Overview

    /// <summary>
    /// To define the platform the option should work on
    /// </summary>
    public enum RegistryPlatform
    {
        /// <summary>
        /// Any is 0, so an unset platform matches both architectures.
        /// </summary>
        Any = 0,
        X64,
        X86
    }

    #endregion
}
