/*
 * Holds a pair of float pixel coordinates for a drawing position.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
    public class DrawingLocation
    {
        public float XPixelPlacement { get; set; }
        public float YPixelPlacement { get; set; }
    }
}
