/*
 * Groups 2-D points into clusters and reports, through an out array, the index of each point's
 * cluster in the returned centers. Greedy and Nearest make one pass over the points. In that pass,
 * a point at least radius away from every existing center becomes a new center, so the data
 * decides how many clusters there are. KMeans instead fixes the count, seeds means from random
 * input points and runs a set number of assign-and-average rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Util.Basic
{
	public static class Clustering
	{
		/// <param name="outPointClusterIdx">pointCluster number for each point. Maps to cluster means.</param>
		/// <return>List of cluster means.</return>
		public static List<Point> Greedy(IEnumerable<Point> points, out int[] outPointClusterIdxs, double radius, List<Point> centers = null)
		{
			if (centers == null)
				centers = new List<Point>();

			outPointClusterIdxs = new int[points.Count()];

			int i = 0;
			foreach (Point point in points)
			{
				bool isAssigned = false;
				for (int j = 0; j < centers.Count; j++)
				{
					if (centers[j].Distance(point) < radius)
					{
						outPointClusterIdxs[i] = j;
						isAssigned = true;
						break;
					}
				}

				// no center within radius, so we need a new center
				if (!isAssigned)
				{
					centers.Add(point);
					outPointClusterIdxs[i] = centers.Count - 1;
				}
				i++;
			}

			return centers;
		}

		/// <param name="outPointClusterIdx">pointCluster number for each point. Maps to cluster means.</param>
		/// <return>List of cluster means.</return>
		public static List<Point> Nearest(IEnumerable<Point> points, out int[] outPointClusterIdxs, double radius, Func<int, bool> isValidClusterPoint)
		{
			var centers = new List<Point>();
			var outOfRangePoints = new List<(int index, Point point)>();
			(int index, double sqDist) ClosestCenter(Point point)
			{
				double closestDistanceSquared = Double.MaxValue;
				int 
				closestIndex = -1;
				for (int j = 0; j < centers.Count; j++)
				{
					double dSq = centers[j].DistanceSquared(point);
					if(dSq < closestDistanceSquared)
					{
						closestDistanceSquared = dSq;
						closestIndex = j;
					}
				}

				return (closestIndex, closestDistanceSquared);
			}

			outPointClusterIdxs = new int[points.Count()];

			for ( int i = 0; i < points.Count(); i++)
			{
				Point point = points.ElementAt(i);
				
				(int index, double sqDist) = ClosestCenter(point);
				var closestIndex = index;

				if (Math.Sqrt(sqDist) < radius)
				{
					outPointClusterIdxs[i] = closestIndex;
				}
				else
				{
					if (isValidClusterPoint(i))
					{
						centers.Add(point);
						outPointClusterIdxs[i] = centers.Count - 1;
					}
					else
					{
						outOfRangePoints.Add((i, point));
					}

				}
			}

			// Deferred points are handled in input order. Each joins any center now in range,
			// including one opened by an earlier deferred point, or else becomes a center itself.
			foreach ((var i, var point) in outOfRangePoints)
			{
				(int index, double sqDist) = ClosestCenter(point);
				var closestIndex = index;

				if (Math.Sqrt(sqDist) < radius)
				{
					outPointClusterIdxs[i] = closestIndex;
				}
				else
				{
					centers.Add(point);
					outPointClusterIdxs[i] = centers.Count - 1;
				}
			}


			return centers;
		}

		/// <return>Array of cluster centers</return>
		public static Point[] KMeans(Point[] points, int numClusters, out int[] outPointClusterIdxs, int iterations = 100)
		{
			var means = CreateRandomClusterMeans(points, numClusters);

			var pointClusterIdxs = new int[points.Length].Fill(0);
			var pointCountOfEachCluster = new int[numClusters];
			var coordinateSumOfEachCluster = new Point[numClusters];

			for (int i = 0; i < iterations; i++)
			{
				coordinateSumOfEachCluster.Fill(Point.Zero);
				pointCountOfEachCluster.Fill(0);

				// set pointClusterIdxs
				for (int j = 0; j < points.Length; j++)
				{
					double dSqMin = double.MaxValue;
					int closestClusterIdx = 0;
					for (int k = 0; k < numClusters; k++)
					{
						var dSq = Point.DistanceSquared(points[j], means[k]);
						if (dSq < dSqMin)
						{
							dSqMin = dSq;
							closestClusterIdx = k;
						}
					}
					pointClusterIdxs[j] = closestClusterIdx;
				}

				// coordinateSumOfEachCluster, pointCountOfEachCluster
				for (int j = 0; j < points.Length; j++)
				{
					var clusterIdx = pointClusterIdxs[j];
					coordinateSumOfEachCluster[clusterIdx].X += points[j].X;
					coordinateSumOfEachCluster[clusterIdx].Y += points[j].Y;
					++pointCountOfEachCluster[clusterIdx];
				}

				// set means
				for (int k = 0; k < numClusters; k++)
				{
					// An empty cluster keeps a Point.Zero sum and a divisor clamped to 1, so its
					// mean moves to (0,0).
					var countOrMinOne = Math.Max(1, pointCountOfEachCluster[k]);
					means[k].X = coordinateSumOfEachCluster[k].X / countOrMinOne;
					means[k].Y = coordinateSumOfEachCluster[k].Y / countOrMinOne;
				}
			}

			outPointClusterIdxs = pointClusterIdxs;
		
			return means;
		}

		public static Point[] KMeans(Point[] points, int numClusters, int iterations = 100)
			=> KMeans(points, numClusters, out _, iterations);

		private static Point[] CreateRandomClusterMeans(Point[] points, int numClusters)
		{
			// Seeds are drawn with replacement, so two means can start on one point; ties then go
			// to the lower index, leaving the other empty.
			Random random = new Random();
			return new Point[numClusters]
				.Fill(i =>points[random.Next(0, points.Length)]);
		}
	}
}
