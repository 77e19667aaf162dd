namespace Weltezo.Acw
{
    /// <summary>
    /// Make sure a class supports the idea of having a location in space
    /// </summary>
    /// <typeparam name="T">Type of parent class that implements this interface</typeparam>
    public interface IAcwLocation<T>
        where T : IAcwLocation<T>
    {
        /// <summary>
        /// The X World Axis position of the item
        /// </summary>
        float XPosition { get; set; }

        /// <summary>
        /// The Y World Axis position of the item
        /// </summary>
        float YPosition { get; set; }

        /// <summary>
        /// Set the value of this classes properties to the values of the supplied class
        /// </summary>
        /// <param name="source">Class that this class will be updated to</param>
        void Copy( T source );
    }
}
