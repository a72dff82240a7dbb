/*
 * Even-odd point-in-polygon test over the first numberOfPoints vertices of parallel X and Y lists.
 */
namespace Com.Evletro.Common.Util.Basic
{
	using System.Collections.Generic;

	public class EvletroPolygon
	{
		private List<double> pointsX;
		private List<double> pointsY;
		private int _numberOfPoints;

		public EvletroPolygon(List<double> pointsX, List<double> pointsY, int numberOfPoints)
		{
			this.pointsX = pointsX;
			this.pointsY = pointsY;
			this._numberOfPoints = numberOfPoints;
		}
		public bool Contains(double x, double y)
		{
			bool bsContains = false;
			for (int i = 0, j = _numberOfPoints - 1; i < _numberOfPoints; j = i++) {
				// j trails i so the closing edge is tested too. Requiring one endpoint below y and
				// one at or above it skips horizontal edges and keeps the divisor non-zero.
				if ((pointsY[i] < y && pointsY[j] >= y)
						|| (pointsY[j] < y && pointsY[i] >= y)) {
					if (pointsX[i] + (y - pointsY[i]) / (pointsY[j] - pointsY[i]) * (pointsX[j] - pointsX[i]) < x) {
						bsContains = !bsContains;
					}
				}
			}
			return bsContains;
		}


	}
}
