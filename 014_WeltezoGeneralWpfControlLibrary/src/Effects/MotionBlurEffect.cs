using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Weltezo.General.WpfControlLibrary.Effects
{
	/// <summary>
	/// ShaderEffect that fades and smears a visual by BlurAmount (0 to 1), used to leave a trail
	/// of the previous frame behind the next.
	/// </summary>
	public class MotionBlurEffect : ShaderEffect, IDisposable
	{
		public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(MotionBlurEffect), 0);
		/// <summary>
		/// BlurAmount feeds register c0.
		/// </summary>
		public static readonly DependencyProperty BlurAmountProperty = DependencyProperty.Register("BlurAmount", typeof(double), typeof(MotionBlurEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

		[Browsable(false)]
		public Brush Input
		{
			get { return (Brush)GetValue(InputProperty); }
			set { SetValue(InputProperty, value); }
		}

		public double BlurAmount
		{
			get { return (double)GetValue(BlurAmountProperty); }
			set { SetValue(BlurAmountProperty, value); }
		}

		private static PixelShader pixelShader;
		static MotionBlurEffect()
		{
			pixelShader = new PixelShader();
			pixelShader.UriSource = ShaderEffects.MakePackUri("ShaderSource/MotionBlur.ps");
		}

		public MotionBlurEffect()
		{
			PixelShader = pixelShader;
			UpdateShaderValue(InputProperty);
			UpdateShaderValue(BlurAmountProperty);
		}

		/// <summary>
		/// Lets go of the input and the shader, so the effect holds no frame once its visual drops it.
		/// </summary>
		public void Dispose()
		{
			ClearValue(InputProperty);
			PixelShader = null;
		}
	}
}
