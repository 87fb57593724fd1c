using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Utilities
{
	/// <summary>
	/// Represents a colour using the RGB values
	/// </summary>
	public class RgbColour
	{
		// Define a private dictionary of RGB colours. The key is a Colour enum value
		static readonly Dictionary<Colour, RgbColour> ColourLookup = new Dictionary<Colour, RgbColour> (){
			{ Colour.None, new RgbColour { Red = 200, Green = 200, Blue = 200 } },
			{ Colour.Green, new RgbColour { Red = 170, Green = 210, Blue = 35 } },
			{ Colour.Grass, new RgbColour { Red = 80, Green = 190, Blue = 60 } },
			{ Colour.Orange, new RgbColour { Red = 255, Green = 185, Blue = 0 } },
			{ Colour.Pink, new RgbColour { Red = 235, Green = 65, Blue = 120 } },
			{ Colour.Purple, new RgbColour { Red = 180, Green = 66, Blue = 153 } },
			{ Colour.Blue, new RgbColour { Red = 60, Green = 170, Blue = 205 } },
			{ Colour.Grey, new RgbColour { Red = 200, Green = 200, Blue = 200 } },
			{ Colour.Black, new RgbColour { Red = 34, Green = 34, Blue = 34 } },
			{ Colour.Yellow, new RgbColour { Red = 255, Green = 230, Blue = 50 } },
		};

		// The RGB representation of the Colour passed in. RGB values are between 0 and 255
		public int Red { get;set; }
		/// <summary>
		/// None and Grey map to the same value.
		/// </summary>
		public int Green { get; set; }
		public int Blue { get; set; }


		/// <summary>
		/// Gets a <see cref="RgbColour"/> from a Colour Enum value
		/// </summary>
		/// <param name="colour">Coolor enum</param>
		public static RgbColour FromMobileDashboardColour(Colour colour)
		{
			// A Colour with no entry in the table throws KeyNotFoundException.
			return ColourLookup[colour];
		}
	}
}
