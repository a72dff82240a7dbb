/*
 * Adapts two delegates into an IEqualityComparer<T>; the hash delegate must give equal codes for
 * any two values the equality delegate calls equal.
 */
namespace Com.Evletro.Common.Util.Basic
{
	using System;
	using System.Collections.Generic;

	public class LambdaEqualityComparer<T> : IEqualityComparer<T>
	{
		private readonly Func<T, T, bool> _equals;
		private readonly Func<T, int> _getHashCode;

		public LambdaEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
		{
			_equals = equals;
			_getHashCode = getHashCode;
		}

		public bool Equals(T x, T y)
		{
			return _equals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return _getHashCode(obj);
		}
	}
}
