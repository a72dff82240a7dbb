/*
 * Holds brush settings: arrays of offsets and colours, an angle, and start and end points, all
 * taken by the constructor and settable afterwards.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views.Geometry
{
	public class EvletroBrush
	{
		public double[] Offset { get; set; }
		public Color[] Color { get; set; }
		public double Angle { get; set; }
		public Point StartPoint { get; set; }
		public Point EndPoint { get; set; }

		public EvletroBrush(double[] offset, Color[] color, double angle, Point startPoint, Point endPoint)
		{
			this.Offset = offset;
			this.Color = color;
			this.Angle = angle;
			this.StartPoint = startPoint;
			this.EndPoint = endPoint;
		}
	}
}
