/*
 * Wraps a compiled pixel shader as a WPF effect with a single sampler input. All instances share
 * one PixelShader, loaded once in the static constructor and set to render on hardware only.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace Weltezo.General.WpfControlLibrary.Effects
{
	/// <summary>
	/// Simple ShaderEffect that creates a 'toonish' effect on a visual
	/// </summary>
	public class ToonShaderEffect : ShaderEffect
	{
		/// <summary>
		/// Binds Input to sampler register 0 of the shader, so the element's rendered content
		/// becomes the texture it samples.
		/// </summary>
		public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ToonShaderEffect), 0);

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

		private static PixelShader pixelShader;
		/// <summary>
		/// Runs once per type, so every effect instance reuses this one PixelShader.
		/// </summary>
		static ToonShaderEffect()
		{
			pixelShader = new PixelShader();
			pixelShader.UriSource = ShaderEffects.MakePackUri("ShaderSource/ToonShader.ps");
			pixelShader.ShaderRenderMode = ShaderRenderMode.HardwareOnly;
		}

		public ToonShaderEffect()
		{
			PixelShader = pixelShader;
			// Pushes the current Input value to the shader at construction.
			UpdateShaderValue(ToonShaderEffect.InputProperty);
		}
	}
}
