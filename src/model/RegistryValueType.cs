namespace DoNotSpy78.model
{
    #region Overview

    /// <summary>
    /// Registry value types to interact with the registry
    /// </summary>
    public enum RegistryValueType
    {
        /// <summary>
        /// Starts at 1, so a default value of 0 matches no member.
        /// </summary>
        Binary = 1,
        DWord,
        ExpandString,
        MultiString,
        QWord,
        String,
        None
    }

    #endregion
}
