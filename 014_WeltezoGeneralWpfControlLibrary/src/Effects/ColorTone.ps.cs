/*
 * Exposes the pixel shader in ShaderSource/ColorTone.ps as a WPF ShaderEffect with one sampler
 * input and five parameters. Each parameter is a dependency property registered with
 * PixelShaderConstantCallback(n), so any change is copied to shader constant register n:
 * Desaturation to c0, Toned to c1, LightColor to c2, DarkColor to c3 and Opacity to c4. The static
 * constructor loads the shader once for all instances. The instance constructor attaches that
 * shared shader and pushes every property's value, so registers hold the defaults before anything
 * is set.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace Weltezo.General.WpfControlLibrary.Effects
{
    public class ColorToneEffect : ShaderEffect
    {
        /// <summary>
        /// Sampler register 0; WPF fills it with the visual the effect is applied to unless Input
        /// is set explicitly.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ColorToneEffect), 0);

        /// <summary>
        /// Default 0.5; the register index here must match the constant declared in the compiled
        /// shader, or the value lands in the wrong slot.
        /// </summary>
        public static readonly DependencyProperty DesaturationProperty = DependencyProperty.Register("Desaturation", typeof(double), typeof(ColorToneEffect),
          new UIPropertyMetadata(0.5, PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty TonedProperty = DependencyProperty.Register("Toned", typeof(double), typeof(ColorToneEffect),
          new UIPropertyMetadata(1.0, PixelShaderConstantCallback(1)));

        /// <summary>
        /// Color values go to the shader as a four-component constant, so the registered type must
        /// stay Color for the callback to convert it.
        /// </summary>
        public static readonly DependencyProperty LightColorProperty = DependencyProperty.Register("LightColor", typeof(Color), typeof(ColorToneEffect),
          new UIPropertyMetadata(Color.FromArgb(255, 255, 229, 128), PixelShaderConstantCallback(2)));

        public static readonly DependencyProperty DarkColorProperty = DependencyProperty.Register("DarkColor", typeof(Color), typeof(ColorToneEffect),
          new UIPropertyMetadata(Color.FromArgb(255, 51, 128, 000), PixelShaderConstantCallback(3)));

        /// <summary>
        /// Belongs to this effect only and is sent to register c4.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(ColorToneEffect),
          new UIPropertyMetadata(1.0, PixelShaderConstantCallback(4)));

        private static PixelShader pixelShader;

        static ColorToneEffect()
        {
            pixelShader = new PixelShader();
            pixelShader.UriSource = ShaderEffects.MakePackUri("ShaderSource/ColorTone.ps");
        }

        public ColorToneEffect()
        {
            // All instances reference the same PixelShader object, so the shader file is loaded
            // only once.
            this.PixelShader = pixelShader;
            // Each call copies the property's current value to its register. Without these calls,
            // properties left at their defaults would never reach the shader, because the constant
            // callbacks fire only on change.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(DesaturationProperty);
            this.UpdateShaderValue(TonedProperty);
            this.UpdateShaderValue(OpacityProperty);
            this.UpdateShaderValue(LightColorProperty);
            this.UpdateShaderValue(DarkColorProperty);
        }

        /// <summary>
        /// The custom effect's input sampler exposed as a DependencyProperty
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Windows.Media.Brush Input
        {
            get
            {
                return this.GetValue(InputProperty) as System.Windows.Media.Brush;
            }
            set
            {
                this.SetValue(InputProperty, value);
            }
        }

        /// <summary>
        /// Value of the custom effect's Desaturation variable exposed as a DependencyProperty
        /// </summary>
        public double Desaturation
        {
            get
            {
                return (double)GetValue(DesaturationProperty);
            }
            set
            {
                SetValue(DesaturationProperty, value);
            }
        }

        /// <summary>
        /// Value of the custom effect's Toned variable exposed as a DependencyProperty
        /// </summary>
        public double Toned
        {
            get
            {
                return (double)GetValue(TonedProperty);
            }
            set
            {
                SetValue(TonedProperty, value);
            }
        }

        /// <summary>
        /// Value of the custom effect's Opacity variable exposed as a DependencyProperty
        /// </summary>
        public double Opacity
        {
            get
            {
                return (double)GetValue(OpacityProperty);
            }
            set
            {
                SetValue(OpacityProperty, value);
            }
        }

        /// <summary>
        /// Value of the custom effect's LightColor variable exposed as a DependencyProperty
        /// </summary>
        public Color LightColor
        {
            get
            {
                return (Color)GetValue(LightColorProperty);
            }
            set
            {
                SetValue(LightColorProperty, value);
            }
        }

        /// <summary>
        /// Value of the custom effect's DarkColor variable exposed as a DependencyProperty
        /// </summary>
        public Color DarkColor
        {
            get
            {
                return (Color)GetValue(DarkColorProperty);
            }
            set
            {
                SetValue(DarkColorProperty, value);
            }
        }
    }
}
