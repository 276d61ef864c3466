#pragma warning disable

using System;

namespace DalnoRo.Framework.MathLib
{
	// The struct Color4
	public struct Color4
	{
		public float Alpha;
		public float Red;
		public float Green;
		public float Blue;

		public Color4(float p_alpha, float p_red, float p_green, float p_blue)
		{
			Alpha = p_alpha;
			Red = p_red;
			Green = p_green;
			Blue = p_blue;
		} // Color4::Color4(float p_alpha, float p_red, float p_green, float p_blue)
	} // Color4
} // DalnoRo.Framework.MathLib
