/*
 * Holds a point and zoom level; RecordID stays 0 unless set after construction.
 */
namespace zallaLia.Mobile.Core
{
	public class ZoomCoordinates
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Zoom { get; set; }
		public int RecordID { get; set; }
		public ZoomCoordinates(double x, double y, double zoom)
		{
			X = x;
			Y = y;
			Zoom = zoom;
		}
	}
}
