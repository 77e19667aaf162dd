namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// Members run from smallest to largest with implicit values 0 to 5. Global, 6, follows Huge
    /// but stands for a global size rather than a larger step.
    /// </summary>
    public enum DiscreteSize
    {


        /// <summary>
        /// Really really small
        /// </summary>
        Tiny,
        /// <summary>
        /// Really small
        /// </summary>
        Small,

        /// <summary>
        /// Normal
        /// </summary>
        Normal,


        /// <summary>
        /// Large
        /// </summary>
        Large,

        /// <summary>
        /// More Large
        /// </summary>
        VeryLarge,


        /// <summary>
        /// Huge
        /// </summary>
        Huge,

        /// <summary>
        /// Global size if appropriate for a popup window
        /// </summary>
        Global
    }
}
