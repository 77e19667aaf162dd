namespace Weltezo.General.IconLibrary
{
    /// <summary>
    /// A plain ARGB colour. Each channel is a byte from 0 to 255.
    /// </summary>
    public struct IconLibrayColor
    {
        public byte Alpha; // the alpha component of the color value.
        public byte Red; // the red component of the color value.
        public byte Green; // the green component of the color value.
        public byte Blue; // the blue component of the color value.

        /// <summary>
        /// The arguments come in alpha, red, green, blue order, matching the field order.
        /// </summary>
        public IconLibrayColor(byte alphaComponent, byte redComponent, byte greenComponent, byte blueComponent)
        {
            this.Alpha = alphaComponent;
            this.Red = redComponent;
            this.Green = greenComponent;
            this.Blue = blueComponent;
        }
    }
}
