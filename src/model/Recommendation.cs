namespace DoNotSpy78.model
{
    #region Overview

    /// <summary>
    /// To generate a rating of the registry key
    /// </summary>
    public enum Recommendation
    {
        /// <summary>
        /// Recommended is 0, so an unset value reads as Recommended.
        /// </summary>
        Recommended = 0,
        Caution,
        NotRecommended,
        None
    }

    #endregion
}
