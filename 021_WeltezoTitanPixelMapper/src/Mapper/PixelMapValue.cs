/*
 * Holds one mapped pixel colour: the raw alpha and RGB channels, C, M and Y derived as alpha minus
 * a channel, and a colour model aimed at the RGB value for component lookups by id. SetColour
 * writes the channels first and only then sets the model's target, so Model reflects a colour only
 * after SetColour has been called.
 */
using Weltezo.General.Utilities.Colour;

namespace Weltezo.Titan.PixelMapper.Mapper
{
    public class PixelMapValue
    {
        private bool colourFromVideo = false;
        private RGB colour;
        private ColourModel<int> model = new ColourModel<int>();
        public ColourModel<int> Model
        {
            get
            {
                return model;
            }
        }

        public void SetColour(double alpha, double red, double green, double blue, bool fromVideo)
        {
            colourFromVideo = fromVideo;
            A = alpha;
            R = red;
            G = green;
            B = blue;
            // The colour field is passed by ref, after all channels are written.
            Model.SetTarget(ref colour, false);
            Model.OverSaturate = true;
        }

        // raw values

        public double A { get; protected set; }

        public double R { get { return colour.Red; } protected set { colour.Red = value; } }

        public double G { get { return colour.Green; } protected set { colour.Green = value; } }

        public double B { get { return colour.Blue; } protected set { colour.Blue = value; } }

        // adjusted values

        public double C { get { return A - R; } }

        /// <summary>
        /// Example: A 1 and B 0.25 give Y 0.75.
        /// </summary>
        public double Y { get { return A - B; } }

        public double M { get { return A - G; } }

        public double Luminosity { get { return colour.GetPerceivedLuminance(); } }

        /// <summary>
        /// colourFromVideo is not copied, so the clone answers ids 240, 256 and 272 from its raw
        /// channels.
        /// </summary>
        public PixelMapValue Clone()
        {
            return new PixelMapValue()
            {
                A = A,
                R = R,
                G = G,
                B = B,
                model = model.Clone(false)
            };
        }

        /// <summary>
        /// For colour not from video, ids 240, 256 and 272 return the raw R, G and B values. Every
        /// other id, and every id when the colour came from video, is read from Model.
        /// </summary>
        public double GetSimpleComponentValue(int componentId)
        {
            if (!colourFromVideo)
            {
                switch (componentId)
                {
                    case 240:
                        return this.R;
                    case 256:
                        return this.G;
                    case 272:
                        return this.B;
                }
            }
            {
                return Model[componentId];
            }
        }
    }
}
