using System;

namespace zallaLia.Mobile.Core.Data.Repositories
{
	/// <summary>
	///   Manages getting available temporary storage for our binary cache, migration 83 initally looked in 
	///   the StartFolderPlugin's Environment.SpecialFolder.MyPicture, but this doesn't seem to be available 
	///   on any of iPads I have tried so Im implementing this class that will be used to override the migrations
	///   default setting.
	/// </summary>
	public interface IBinaryCacheRepository
	{
		/// <summary>
		/// Folder for temporary binary files. Implementations can replace the default location that
		/// a migration chose.
		/// </summary>
		string BinaryCacheFolderPath { get; }
		void ClearBinaryCache();
		void DeleteProjectBinary(int projectID);
		/// <summary>
		/// Also switches binary storage to the side-load folder.
		/// </summary>
		bool UseSideLoadFolder { get; set; }
		void DeleteTempFiles();
	}
}
