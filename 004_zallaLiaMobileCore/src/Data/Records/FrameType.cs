/*
 * Frame kinds: form, choice, or NoFrameData.
 */
namespace zallaLia.Mobile.Core.Data.Records
{
	public enum FrameType
	{
		FormFrame,
		ChoiceFrame,
        NoFrameData
	}
}
