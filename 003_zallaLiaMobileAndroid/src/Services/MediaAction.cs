/*
 * Media actions with None as the zero default and the others spaced a hundred apart.
 */
namespace zallaLia.Mobile.Android.Services
{
	public enum MediaAction
	{
		None = 0,
		SelectPhoto = 100,
		TakePhoto = 200,
		TakeVideo = 300,
		SelectVideo = 400,
		SelectDocument = 500
	}
}
