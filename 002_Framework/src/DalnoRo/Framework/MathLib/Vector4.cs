#pragma warning disable

using System;

namespace DalnoRo.Framework.MathLib
{
	// The struct Vector4
	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float p_x, float p_y, float p_z, float p_w)
		{
			X = p_x;
			Y = p_y;
			Z = p_z;
			W = p_w;
		} // Vector4::Vector4(float p_x, float p_y, float p_z, float p_w)

		internal float get_Item(int p_index)
		{
			return p_index == 0 ? X : p_index == 1 ? Y : p_index == 2 ? Z : W;
		} // Vector4::get_Item(int p_index)
	} // Vector4
} // DalnoRo.Framework.MathLib
