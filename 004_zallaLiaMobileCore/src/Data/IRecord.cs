/*
 * Gives a model a settable integer ID, which IDeletingRepository requires.
 */
namespace zallaLia.Mobile.Core.Data
{
	public interface IRecord
	{
		int ID { get; set; }
	}
}
