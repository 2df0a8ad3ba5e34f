namespace Branebex.Common.Office
{
    /// <summary>
    /// Which third of a header or footer a piece of content is placed in.
    /// </summary>
    public enum HeaderAndFooterSection
    {
        /// <summary>
        ///     Left.
        /// </summary>
        Left,
        /// <summary>
        ///     Center.
        /// </summary>
        Center,
        /// <summary>
        ///     Right.
        /// </summary>
        Right
    }
}
