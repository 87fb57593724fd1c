/*
 * Keeps the download state of file attachments in step with the SQLite user databases and deletes
 * the local files behind them. Download flags are written per attachment type, with the runtime
 * class name used as the table name: first in every other profile's user database, then in the
 * current one. Project queries count and list plans, signatures and files awaiting upload. Cleanup
 * removes the files of records in closed states and the files of a deleted photo. All file removal
 * goes through DeleteFile, which resolves the native path and skips files that do not exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Forms;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;

namespace zallaLia.Mobile.Core.Data
{
    internal class AttachmentRepository : IAttachmentRepository
    {
        private readonly IDataContext _context;
        private readonly ISessionContext _sessionContext;
        private readonly IMvxFileStore _fileStore;
        private readonly IRecordRepository _recordRepository;
        private readonly IRecordFileService _recordFileService;

        /// <summary>
        /// Shared by the signature count and list queries. {0} becomes either COUNT(*) or
        /// RecordFieldSignature.*, and the left joins reach Record so signatures can be filtered by
        /// their record's project.
        /// </summary>
        private string _recordFieldSignatureSql = @"
                SELECT {0} FROM RecordFieldSignature 
                LEFT JOIN RecordField ON RecordField.ID = RecordFieldSignature.FieldID
                LEFT JOIN Record ON Record.ID = RecordField.RecordID WHERE ProjectID = ?";

        public AttachmentRepository(IDataContext context, ISessionContext sessionContext, IMvxFileStore fileStore, IRecordRepository recordRepository, IRecordFileService recordFileService)
        {
            _context = context;
            _sessionContext = sessionContext;
            _fileStore = fileStore;
            _recordRepository = recordRepository;
            _recordFileService = recordFileService;
        }

        /// <summary>
        /// Attachments are grouped by runtime type because each type lives in its own table named
        /// after the class, and each group gets one UPDATE over all its keys. GetStorageKeys also
        /// sets IsDownloaded to true on every attachment in the group, so the objects in memory
        /// match the rows.
        /// </summary>
        public void MarkDownloadedInCurrentUserDatabase(IEnumerable<IFileAttachment> attachments)
        {
            var types = attachments.Select(x => x.GetType()).Distinct();

            foreach (var type in types)
            {
                var keys = GetStorageKeys(attachments.Where(x => x.GetType() == type));
                MarkDownloadedInternal(keys, type, _context.UserDatabaseConnection);
            }
        }

        public void MarkDownloadedInAllUserDatabases(IEnumerable<IFileAttachment> attachments)
        {
            var attachmentsList = attachments.ToList();
            var types = attachments.Select(x => x.GetType()).Distinct().ToList();

            // A connection to each other profile's user database is opened for the current project
            // and disposed after its updates. The current user database is updated last, through
            // MarkDownloadedInCurrentUserDatabase.
            foreach (var profile in GetAllOtherProfiles().ToArray())
            {
                using (var connection = _context.GetExtraUserDatabaseConnectionForKey(profile.GetDatabaseKey, _sessionContext.CurrentProject.ProjectID))
                {
                    foreach (var type in types)
                    {
                        var keys = GetStorageKeys(attachments.Where(x => x.GetType() == type));
                        MarkDownloadedInternal(keys, type, connection);
                    }
                }
            }

            MarkDownloadedInCurrentUserDatabase(attachmentsList);
        }

        /// <summary>
        /// Other profiles' databases only get IsDownloaded cleared. The current database goes
        /// through MarkNotDownloadedInternal, which deletes the rows of attachments that still
        /// require upload.
        /// </summary>
        public void MarkNotDownloadedInAllUserDatabases(IEnumerable<IFileAttachment> attachments)
        {
            var attachmentsList = attachments.ToList();
            foreach (var profile in GetAllOtherProfiles())
            {
                using (var connection = _context.GetExtraUserDatabaseConnectionForKey(profile.GetDatabaseKey, _sessionContext.CurrentProject.ProjectID))
                {
                    foreach (var attachment in attachmentsList)
                    {
                        MarkNotDownloadedInOtherDatabase(attachment, connection);
                    }
                }
            }
            MarkNotDownloadedInCurrentUserDatabase(attachmentsList);
        }

        public void MarkNotDownloadedInCurrentUserDatabase(IEnumerable<IFileAttachment> attachments)
        {
            foreach (var attachment in attachments)
            {
                MarkNotDownloadedInternal(attachment, _context.UserDatabaseConnection);
            }
        }

        /// <summary>
        /// The argument is the project's local SQLite key, matched against Plan.ProjectID.
        /// </summary>
        public int CountPlansForProject(int sqliteInternalProjectID)
        {
            return
                _context.UserDatabaseConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM Plan Where ProjectID = ?",
                    sqliteInternalProjectID);
        }

        public IEnumerable<Plan> GetAllPlansForProject(int sqliteInternalProjectID)
        {
            // ToArray runs the query before returning, so callers get a finished result rather
            // than a deferred one.
            return
                _context.UserDatabaseConnection.Query<Plan>("SELECT * FROM Plan Where ProjectID = ?", sqliteInternalProjectID).ToArray();
        }

        /// <summary>
        /// Fills the shared signature query with COUNT(*), so it counts the same rows that
        /// GetAllSignaturesForProject returns.
        /// </summary>
        public int CountSignaturesForProject(int projectId)
        {
            return _context.UserDatabaseConnection.ExecuteScalar<int>(string.Format(_recordFieldSignatureSql, "COUNT(*)"), projectId);
        }

        public IEnumerable<RecordFieldSignature> GetAllSignaturesForProject(int sqliteInternalProjectID)
        {
            return _context.UserDatabaseConnection.Query<RecordFieldSignature>(string.Format(_recordFieldSignatureSql, "RecordFieldSignature.*"), sqliteInternalProjectID);
        }

        /// <summary>
        /// Frees device storage for records whose option values mark them as closed. Each
        /// downloaded file is removed from disk and its row flagged IsDownloaded = 0. The rows
        /// stay, so the files can be fetched again later.
        /// </summary>
        public void DeleteClosedRecordFiles()
        {
            // Finds the option values that count as a closed status in any view of the current
            // project; GROUP BY lists each value once.
            var closedOptionsIdsQuery = @"SELECT rdvcs.OptionGroupValueID
                                       FROM RecordDefinitionViewClosedStatus rdvcs
                                       JOIN RecordDefinitionView rdv ON rdvcs.ViewID =  rdv.ID
                                       JOIN OptionGroupValue ogv ON ogv.ID =  rdvcs.OptionGroupValueID
                                       JOIN OptionGroup og ON og.ID = ogv.OptionGroupID
                                       WHERE og.ProjectID = {0}
                                       GROUP BY rdvcs.OptionGroupValueID";

            var projectOptionsIds = _context.UserDatabaseConnection.Query<OptionGroupValueIds>(string.Format(closedOptionsIdsQuery, _sessionContext.CurrentProject.ID)).ToList();
            // With no closed values nothing can match, and the IN lists below would be empty, so
            // the file queries are skipped.
            if (projectOptionsIds.Any())
            {
                var recordFilesQuery = @"SELECT rf.* 
                                          FROM Record r
                                          JOIN RecordField f on f.RecordID = r.ID
                                          JOIN RecordFieldOptionValue rfov on rfov.RecordFieldID  = f.ID
				                          JOIN RecordFile rf on rf.RecordID = r.ID
                                          WHERE rfov.OptionGroupValueID IN ({0}) AND rf.IsDownloaded = 1";

                var markupFilesQuery = @"SELECT mf.* FROM Record r
                                              JOIN RecordField f on f.RecordID = r.ID
                                              JOIN RecordFieldOptionValue rfov on rfov.RecordFieldID  = f.ID
				                              JOIN RecordFile rf on rf.RecordID = r.ID
				                              JOIN MarkupFile mf on mf.RecordFileID = rf.ID
                                              WHERE rfov.OptionGroupValueID IN  ({0}) AND mf.IsDownloaded = 1";

                // Builds the IN list, e.g. IDs 4 and 9 give "4,9".
                var closedOptionsIds = string.Join(",", projectOptionsIds.Select(x => x.OptionGroupValueID));
                var recordFiles = _context.UserDatabaseConnection.Query<RecordFileViewModel>(string.Format(recordFilesQuery, closedOptionsIds));
                var markupFiles = _context.UserDatabaseConnection.Query<MarkupFile>(string.Format(markupFilesQuery, closedOptionsIds));

                // Markup files are cleared before record files. A file can be returned once per
                // matching field row, so a repeat finds the file already gone and sets the same
                // flag again.
                foreach (MarkupFile file in markupFiles)
                {
                    DeleteFile(file.StorageKey);
                    _context.UserDatabaseConnection.Execute(string.Format(@"UPDATE MarkupFile 
                                                              SET IsDownloaded = 0
                                                              WHERE ID = {0}", file.ID));
                }

                foreach (RecordFileViewModel file in recordFiles)
                {
                    DeleteFile(file.StorageKey);
                    _context.UserDatabaseConnection.Execute(string.Format(@"UPDATE RecordFile 
                                                              SET IsDownloaded = 0
                                                              WHERE ID = {0}", file.ID));

                    // Thumbnail keys are optional; only the ones that are set are removed from
                    // disk.
                    if (file.LargeThumbnailKey != null) DeleteFile(file.LargeThumbnailKey);
                    if (file.ThumbnailKey != null) DeleteFile(file.ThumbnailKey);
                }
            }
        }

        public void DeletePhoto(RecordFileViewModel attachedPhoto)
        {
            // A photo may have no stored record yet, which decides whether database rows are
            // removed or only files.
            var record = _recordRepository.Get(attachedPhoto.RecordID);

            if (record != null)
            {
                foreach (var recordFile in record.RecordFiles)
                {
                    // This is a substring match, so every record file whose key contains the
                    // photo's key is removed along with its markups and thumbnails.
                    if (recordFile.StorageKey.Contains(attachedPhoto.StorageKey))
                    {
                        if (recordFile.Markups.Any())
                        {
                            foreach (var markupFile in recordFile.Markups)
                            {
                                DeleteFile(markupFile.StorageKey);
                                // Markup rows are deleted directly here, while the record file row
                                // is removed through the record file service.
                                _context.UserDatabaseConnection.Execute(string.Format("DELETE FROM MarkupFile WHERE ID = {0}", markupFile.ID));
                            }
                        }
                        // On this path the thumbnail URLs are passed to the file store as file
                        // names.
                        if (recordFile.LargeThumbnailUrl != null) DeleteFile(recordFile.LargeThumbnailUrl);
                        if (recordFile.ThumbnailUrl != null) DeleteFile(recordFile.ThumbnailUrl);

                        DeleteFile(recordFile.StorageKey);
                        _recordFileService.DeleteRecordFile(recordFile.ID);
                    }
                }
            }
            else
            {
                // Without a stored record there are no rows to remove, so only the files named by
                // the view model are deleted.
                if (attachedPhoto.Markups.Any()) foreach (MarkupFileViewModel markupFile in attachedPhoto.Markups) DeleteFile(markupFile.StorageKey);

                if (attachedPhoto.LargeThumbnailKey != null) DeleteFile(attachedPhoto.LargeThumbnailKey);
                if (attachedPhoto.ThumbnailKey != null) DeleteFile(attachedPhoto.ThumbnailKey);
                DeleteFile(attachedPhoto.StorageKey);
            }
        }

        /// <summary>
        /// Lists the files of the project's records whose RequireUpload flag is set; ToList runs
        /// the query at once.
        /// </summary>
        public IEnumerable<RecordFile> GetPendingUploadFiles(int projectID)
        {
            return _context.UserDatabaseConnection.Query<RecordFile>(string.Format(@"
                                       SELECT RecordFile.* FROM RecordFile
                                       JOIN Record on Record.ID == RecordFile.RecordID
                                       WHERE RecordFile.RequireUpload = 1
                                       AND Record.ProjectID = {0}", projectID)).ToList();
        }

        /// <summary>
        /// A missing file is skipped rather than treated as an error, so deleting the same name
        /// twice does nothing the second time.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            var fullPath = _fileStore.NativePath(fileName);
            if (_fileStore.Exists(fullPath))
                _fileStore.DeleteFile(fullPath);
        }

        /// <summary>
        /// If the attachment is uploadable and still requires upload, its row is deleted by storage
        /// key and RequireUpload is cleared on the object. Otherwise only IsDownloaded is set to 0.
        /// In both cases the table is the runtime class name, and the object's IsDownloaded becomes
        /// false.
        /// </summary>
        private void MarkNotDownloadedInternal(IFileAttachment attachment, IDomeSqliteConnection connection)
        {
            var tableName = attachment.GetType().Name;

            attachment.IsDownloaded = false;

            string sql = GetUpdateIFileAttachmentDownloadedStatusQuery(tableName, false);

            var uploadable = attachment as IUploadable;
            if (uploadable != null && uploadable.RequireUpload)
            {
                uploadable.RequireUpload = false;
                sql = string.Format(@"DELETE FROM ""{0}"" WHERE {0}.StorageKey = ?", tableName);
            }

            connection.Execute(sql, attachment.StorageKey);
        }

        /// <summary>
        /// Only resets IsDownloaded and never deletes rows, whatever the attachment's upload state.
        /// </summary>
        private void MarkNotDownloadedInOtherDatabase(IFileAttachment attachment, IDomeSqliteConnection connection)
        {
            var tableName = attachment.GetType().Name;

            attachment.IsDownloaded = false;

            var sql = GetUpdateIFileAttachmentDownloadedStatusQuery(tableName, false);

            connection.Execute(sql, attachment.StorageKey);
        }

        /// <summary>
        /// keys is the quoted list from GetStorageKeys, inserted into the IN clause; the type's
        /// Name selects the table.
        /// </summary>
        private void MarkDownloadedInternal(string keys, Type tableName, IDomeSqliteConnection connection)
        {
            var sql = String.Format(@"UPDATE ""{0}"" SET ""IsDownloaded"" = {1} WHERE StorageKey IN ({2});", tableName.Name, 1, keys);
            connection.Execute(sql, keys);
        }

        /// <summary>
        /// For ("RecordFile", false) this gives UPDATE "RecordFile" SET "IsDownloaded" = 0 WHERE
        /// StorageKey = ? ;
        /// </summary>
        private static string GetUpdateIFileAttachmentDownloadedStatusQuery(string tableName, bool isDownloaded)
        {
            string ret;

            if (isDownloaded)
                ret = "1";
            else
                ret = "0";

            return string.Format("UPDATE \"{0}\" SET \"IsDownloaded\" = {1} WHERE StorageKey = ? ;", tableName, ret);
        }

        /// <summary>
        /// Marks each attachment as downloaded, then returns its keys as a quoted SQL list with
        /// single quotes doubled. For example, the keys a and b'c give 'a','b''c'.
        /// </summary>
        private static string GetStorageKeys(IEnumerable<IFileAttachment> attachments)
        {
            foreach (var attachmentDbModel in attachments)
            {
                attachmentDbModel.IsDownloaded = true;
            }

            var storageKeys = attachments.Select(x => x.StorageKey);
            return string.Format("'{0}'", string.Join("','", storageKeys.Select(i => i.Replace("'", "''")).ToArray()));
        }

        /// <summary>
        /// Reads the configuration database for every user profile except the current one.
        /// </summary>
        private IEnumerable<UserProfile> GetAllOtherProfiles()
        {
            return _context.ConfigurationDatabaseConnection.Query<UserProfile>(@" SELECT UserProfile.* 
                                            FROM UserProfile 
                                            WHERE UserProfile.ID <> ?", _sessionContext.CurrentProfile.ID);
        }
    }

    /// <summary>
    /// Row type for the closed-status query, which returns a single column.
    /// </summary>
    internal class OptionGroupValueIds
    {
        public int OptionGroupValueID { get; set; }
    }
}
