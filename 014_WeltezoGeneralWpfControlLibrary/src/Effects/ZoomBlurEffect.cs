/*
 * Wraps a zoom-blur pixel shader as a WPF effect. It has a sampler input and two shader constants,
 * Center and BlurAmount, whose property callbacks copy each new value into the shader. All
 * instances share one PixelShader loaded once by the static constructor. The instance constructor
 * attaches that shader and pushes every current value.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace Weltezo.General.WpfControlLibrary.Effects
{
	/// <summary>
	/// Simple ShaderEffect that creates a zoom-blur effect on a visual
	/// </summary>
	public class ZoomBlurEffect : ShaderEffect
	{
		/// <summary>
		/// Input maps to sampler register 0.
		/// </summary>
		public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ZoomBlurEffect), 0);
		/// <summary>
		/// Center defaults to (0.5, 0.5). PixelShaderConstantCallback(0) copies each change into
		/// constant register 0.
		/// </summary>
		public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(ZoomBlurEffect), new UIPropertyMetadata(new Point(0.5, 0.5), PixelShaderConstantCallback(0)));
		/// <summary>
		/// BlurAmount defaults to 0.0 and goes to constant register 1.
		/// </summary>
		public static readonly DependencyProperty BlurAmountProperty = DependencyProperty.Register("BlurAmount", typeof(double), typeof(ZoomBlurEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(1)));



		/// <summary>
		/// The source input content
		/// </summary>
		[Browsable(false)]
		public Brush Input
		{
			get
			{
				return (Brush)GetValue(InputProperty);
			}
			set
			{
				SetValue(InputProperty, value);
			}
		}

		/// <summary>
		/// Gets/sets the point of the content that's the centre point of zooming
		/// </summary>
		public Point Center
		{
			get
			{
				return (Point)GetValue(CenterProperty);
			}
			set
			{
				SetValue(CenterProperty, value);
			}
		}

		public double BlurAmount
		{
			get
			{
				return (double)GetValue(BlurAmountProperty);
			}
			set
			{
				SetValue(BlurAmountProperty, value);
			}
		}

		private static PixelShader pixelShader;
		/// <summary>
		/// No ShaderRenderMode is set here, so the PixelShader default applies.
		/// </summary>
		static ZoomBlurEffect()
		{
			pixelShader = new PixelShader();
			pixelShader.UriSource = ShaderEffects.MakePackUri("ShaderSource/ZoomBlur.ps");
		}

		public ZoomBlurEffect()
		{
			PixelShader = pixelShader;
			// Defaults never trigger a change callback, so these calls are what put the initial
			// Input, Center and BlurAmount values into the shader.
			UpdateShaderValue(ZoomBlurEffect.InputProperty);
			UpdateShaderValue(ZoomBlurEffect.CenterProperty);
			UpdateShaderValue(ZoomBlurEffect.BlurAmountProperty);
		}
	}
}
