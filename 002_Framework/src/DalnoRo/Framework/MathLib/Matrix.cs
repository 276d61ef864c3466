/*
 * A 4x4 float matrix stored as four column vectors. It offers an identity, column access by index,
 * multiplication and a flat column-major array that C3DSceneNode.SetNodeLocalTM sends to native
 * code.
 */
#pragma warning disable

using System;

namespace DalnoRo.Framework.MathLib
{
	// The struct Matrix: four columns, points transform as column vectors.
	public struct Matrix
	{
		private Vector4 m_column0;
		private Vector4 m_column1;
		private Vector4 m_column2;
		private Vector4 m_column3;

		public static Matrix Identity
		{
			get
			{
				// new Matrix() is all zeros, so every column is set explicitly below.
				Matrix identity = new Matrix();
				identity.set_Columns(0, new Vector4(1f, 0f, 0f, 0f));
				identity.set_Columns(1, new Vector4(0f, 1f, 0f, 0f));
				identity.set_Columns(2, new Vector4(0f, 0f, 1f, 0f));
				identity.set_Columns(3, new Vector4(0f, 0f, 0f, 1f));
				return identity;
			}
		} // Matrix::Identity

		public Vector4 get_Columns(int p_index)
		{
			// Any index other than 0, 1 or 2 gives column 3, so an out-of-range index never
			// throws. set_Columns below follows the same rule.
			return p_index == 0 ? m_column0 : p_index == 1 ? m_column1 : p_index == 2 ? m_column2 : m_column3;
		} // Matrix::get_Columns(int p_index)

		public void set_Columns(int p_index, Vector4 p_column)
		{
			if (p_index == 0) m_column0 = p_column;
			else if (p_index == 1) m_column1 = p_column;
			else if (p_index == 2) m_column2 = p_column;
			else m_column3 = p_column;
		} // Matrix::set_Columns(int p_index, Vector4 p_column)

		public static Matrix operator *(Matrix p_left, Matrix p_right)
		{
			Matrix result = new Matrix();
			for (int column = 0; column < 4; column++)
			{
				float[] value = new float[4];
				for (int row = 0; row < 4; row++)
				{
					for (int k = 0; k < 4; k++)
					{
						// Result row r, column c sums left[r, k] times right[k, c]. With column
						// vectors, left * right applies right to a point first. If left is the
						// identity, only k == row survives, so right comes back unchanged.
						value[row] += p_left.get_Columns(k).get_Item(row) * p_right.get_Columns(column).get_Item(k);
					}
				}
				result.set_Columns(column, new Vector4(value[0], value[1], value[2], value[3]));
			}
			return result;
		} // Matrix::operator *(Matrix p_left, Matrix p_right)

		internal float[] ToArray()
		{
			float[] values = new float[16];
			for (int i = 0; i < 16; i++)
			{
				// Column-major order: values 0 to 3 are column 0 (X, Y, Z, W) and values 12 to 15
				// are column 3, where a translation sits under the column-vector convention.
				values[i] = get_Columns(i / 4).get_Item(i % 4);
			}
			return values;
		} // Matrix::ToArray()
	} // Matrix
} // DalnoRo.Framework.MathLib
