namespace DoNotSpy78.model
{
    #region Overview

    /// <summary>
    /// To restrict an option to specific products
    /// </summary>
    public enum SupportedProduct
    {
        /// <summary>
        /// Any is 0, so an unset value restricts no product.
        /// </summary>
        Any = 0,
        Office2013
    }

    #endregion
}
