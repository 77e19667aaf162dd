/*
 * Wraps a pixel shader, loaded from ShaderSource/ColorKeyAlpha.ps, as a WPF ShaderEffect whose
 * only input is the brush bound to sampler register 0. The static constructor builds one
 * PixelShader that every instance shares, and each instance points at it and pushes its current
 * Input.
 */
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;

namespace Weltezo.General.WpfControlLibrary.Effects
{
    public class ColorKeyAlphaEffect : ShaderEffect
    {
		public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ColorKeyAlphaEffect), 0);

        private static PixelShader pixelShader;

        static ColorKeyAlphaEffect()
        {
            pixelShader = new PixelShader();
            pixelShader.UriSource = ShaderEffects.MakePackUri("ShaderSource/ColorKeyAlpha.ps");
        }

        public ColorKeyAlphaEffect()
        {
            this.PixelShader = pixelShader;
            // Needed so the default Input reaches the shader, because the sampler callback runs
            // only when the value changes.
            this.UpdateShaderValue(InputProperty);
        }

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

        
    }
}
