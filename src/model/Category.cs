namespace DoNotSpy78.model
{
    #region Overview

    /// <summary>
    /// To sort the options to a category
    /// </summary>
    public enum Category
    {
        /// <summary>
        /// None is 0, so an unset category reads as None.
        /// </summary>
        None = 0,
        Advertising,
        Apps, //Office & OneDrive
        Defender,
        Edge,
        GameDvr,
        Privacy,
        Search,
        Start,
        Updates
    }

    #endregion
}
