#pragma warning disable

using System;

namespace DalnoRo.Framework.MathLib
{
	// The struct Color3
	public struct Color3
	{
		public float Red;
		public float Green;
		public float Blue;

		public Color3(float p_red, float p_green, float p_blue)
		{
			Red = p_red;
			Green = p_green;
			Blue = p_blue;
		} // Color3::Color3(float p_red, float p_green, float p_blue)
	} // Color3
} // DalnoRo.Framework.MathLib
