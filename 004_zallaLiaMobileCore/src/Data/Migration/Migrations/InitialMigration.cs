/*
 * Builds the first local SQLite schema through the Connection inherited from DatabaseMigration.
 * ApplyMigration asks sqlite_master for a table named Record and returns without changes if a row
 * comes back. Otherwise it issues 44 CREATE TABLE statements and then a long run of CREATE INDEX
 * statements, each through its own Connection.Execute call in a fixed order. Every table gets an
 * autoincrementing integer ID, and most carry a SyncGuid column that is indexed later.
 * ParentMigration and Hash are not read inside the class, and ApplyMigration uses no state but
 * Connection.
 */
using System;
using System.Linq;
using zallaLia.Mobile.Migration;
using zallaLia.Mobile.Migration.Migrations;


namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    /// <summary>
    ///     This is the "Initial" migration record which has no parent. Because it has no parent
    ///     we want it to be careful about running. Before we run we check to see if a large table
    ///     which would exist if this migration had already been sucessful. We run the create table
    ///     queries and then return here.
    /// </summary>
    public class InitialMigration : DatabaseMigration
    {
        /// <summary>
        ///     Query to check to see if the "Record" table exists.
        /// </summary>
        private const string TableExistsQuery =
            "SELECT tbl_name AS TableName FROM sqlite_master WHERE type='table' AND name='Record'";


        /// <summary>
        ///     This tells the migration runner that this migration has no parent so it will be the first
        ///     migration ran.
        /// </summary>
        public override string ParentMigration => string.Empty;


        /// <summary>
        ///     This tells the migration runner what our migration hash is. This is important for determining if
        ///     we have been ran before.
        /// </summary>
        public override string Hash => "D7557B0F478CB46812486297C7AD9F60";

        /// <summary>
        ///     This performs our migration. It checks to see if our tables already exist and returns
        ///     and does nothing if they do.
        /// </summary>
        public override void ApplyMigration()
        {
            // For the first migration we want to check to see if the database has already
            // ran migrations or not. If it has, we return and do nothing.
            var result = Connection.Query<TableInformation>(TableExistsQuery);
            // Any() is true as soon as sqlite_master yields one row, which happens only when a
            // table named Record exists. Only that one table is looked up, so Record's presence
            // stands for the whole schema: once Record is there, every table and index below is
            // taken to be in place and none of them is checked.
            if (result.Any())
            {
                // Returning here changes nothing and raises nothing, so calling ApplyMigration
                // again on a database it has already built does no work.
                return;
            }

            // All tables are created before any index, since CREATE INDEX needs its table to
            // exist. SQLite reads the embedded \r\n and spaces as whitespace, and it accepts a
            // single-quoted name where only an identifier can stand. Only ID is NOT NULL; every
            // other column accepts NULL. This method opens no transaction, so if a statement
            // throws, the ones before it have already run unless the caller wraps the call in one.
            // Creating this first AUTOINCREMENT table also makes SQLite add its sqlite_sequence
            // table.
            Connection.Execute("CREATE TABLE 'HotspotOptionGroupValueMapping'(\r\n                            'PlanHotspotID' integer ,\r\n                            'OptionGroupValueID' integer ,\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // RecordFileID is a plain integer with no FOREIGN KEY clause, so SQLite neither checks
            // that the RecordFile row exists nor removes markup rows when it goes; the same holds
            // for every link column in this schema. varchar(140) only gives TEXT affinity, so
            // SQLite does not cut or reject longer values.
            Connection.Execute("CREATE TABLE 'MarkupFile'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'Url' varchar(140) ,\r\n                            'StorageKey' varchar(140) ,\r\n                            'FileSize' integer ,\r\n                            'IsDownloaded' integer ,\r\n                            'RequireUpload' integer ,\r\n                            'RecordFileID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'ThumbnailUrl' varchar(140) ,\r\n                            'LargeThumbnailUrl' varchar(140) ,\r\n                            'AttachmentSizeVersion' integer ,\r\n                            'DateUploaded' datetime ,\r\n                            'SyncID' integer );");

            // OptionGroup has a SyncGuid but no SyncID, so its indexes later cover only ProjectID
            // and SyncGuid. IsDynamic is an integer because SQLite has no separate boolean storage
            // class; the other Is-, Require- and Allow- flag columns in this schema follow the
            // same pattern.
            Connection.Execute("CREATE TABLE 'OptionGroup'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'Name' varchar(140) ,\r\n                            'OptionGroupTypeID' integer ,\r\n                            'IsDynamic' integer ,\r\n                            'ProjectID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // The column is spelled Colour here, while RecordDefinition below uses Color; anything
            // that reads or writes these columns by name has to use each spelling as declared.
            // UserID and RoleID on this table get no index later.
            Connection.Execute("CREATE TABLE 'OptionGroupValue'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'OptionGroupID' integer ,\r\n                            'StringValue' varchar(140) ,\r\n                            'UserID' integer ,\r\n                            'RoleID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer ,\r\n                            'Colour' integer );");

            // OptionGroupValue1ID and OptionGroupValue2ID are each indexed on their own later, so
            // a search on either column alone can use an index; there is no combined index on the
            // pair, and no UNIQUE rule stops the same pair appearing twice.
            Connection.Execute("CREATE TABLE 'OptionGroupValueMapping'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'OptionGroupValue1ID' integer ,\r\n                            'OptionGroupValue2ID' integer ,\r\n                            'SyncID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // PLAN is in SQLite's keyword list (as in EXPLAIN QUERY PLAN), and the quotes make
            // sure it is read as a table name; quoting it in other statements does the same.
            // WidthInPixels and HeightInPixels are integers, so sizes are whole pixels.
            Connection.Execute("CREATE TABLE 'Plan'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'Name' varchar(140) ,\r\n                            'WidthInPixels' integer ,\r\n                            'HeightInPixels' integer ,\r\n                            'ProjectID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer ,\r\n                            'Url' varchar(140) ,\r\n                            'StorageKey' varchar(140) ,\r\n                            'TileSourceKey' varchar(140) ,\r\n                            'ThumbnailUrl' varchar(140) ,\r\n                            'LargeThumbnailUrl' varchar(140) ,\r\n                            'FileSize' integer ,\r\n                            'IsDownloaded' integer );");

            // PlanHotspot holds no coordinates of its own; the XLocation, YLocation and SortOrder
            // values tied to a hotspot sit in PlanHotspotPathPoint, created next, keyed by
            // PlanHotSpotID.
            Connection.Execute("CREATE TABLE 'PlanHotspot'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'PlanID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // The column is spelled PlanHotSpotID with a capital S. SQLite matches identifiers
            // without regard to case, so a query naming PlanHotspotID still finds it. XLocation
            // and YLocation are float, giving REAL affinity. SortOrder carries no uniqueness rule,
            // so two points may share a value.
            Connection.Execute("CREATE TABLE 'PlanHotspotPathPoint'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'PlanHotSpotID' integer ,\r\n                            'XLocation' float ,\r\n                            'YLocation' float ,\r\n                            'SortOrder' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // PlanLink ties a point on a Plan to a RecordID, and both columns are indexed later so
            // the link can be found from either side. IsPlaceholder also appears on Record and is
            // a plain integer in both places.
            Connection.Execute("CREATE TABLE 'PlanLink'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'XLocation' float ,\r\n                            'YLocation' float ,\r\n                            'PlanID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'RecordID' integer ,\r\n                            'IsPlaceholder' integer ,\r\n                            'SyncID' integer );");

            // As in HotspotOptionGroupValueMapping, ID comes after the two link columns. Its
            // position does not matter: a new row still gets its ID from AUTOINCREMENT whenever ID
            // is left out or NULL.
            Connection.Execute("CREATE TABLE 'PlanOptionGroupValueMapping'(\r\n                            'PlanID' integer ,\r\n                            'OptionGroupValueID' integer ,\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // PlanTile declares X, Y and ZoomLevel but indexes only PlanID, SyncGuid and SyncID
            // later. A lookup by tile position therefore narrows through PlanID or scans, and
            // nothing prevents two rows with the same PlanID, X, Y and ZoomLevel.
            Connection.Execute("CREATE TABLE 'PlanTile'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'PlanID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'X' integer ,\r\n                            'Y' integer ,\r\n                            'ZoomLevel' integer ,\r\n                            'Url' varchar(140) ,\r\n                            'StorageKey' varchar(140) ,\r\n                            'ThumbnailUrl' varchar(140) ,\r\n                            'LargeThumbnailUrl' varchar(140) ,\r\n                            'FileSize' integer ,\r\n                            'IsDownloaded' integer ,\r\n                            'SyncID' integer );");

            // Project has neither SyncGuid nor SyncID. Instead it carries SyncDelta and a
            // ProjectID column of its own next to the ID key, so ID and ProjectID are separate
            // numbers. Only UserProfileID is indexed later.
            Connection.Execute("CREATE TABLE 'Project'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'UserProfileID' integer ,\r\n                            'Name' varchar(140) ,\r\n                            'AccountName' varchar(140) ,\r\n                            'ProjectID' integer ,\r\n                            'SyncDelta' integer );");

            // ProjectUser keeps both UserSyncID and SyncID, and each gets its own index later.
            // IsSystemAdministrator is an integer flag.
            Connection.Execute("CREATE TABLE 'ProjectUser'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'ProjectID' integer ,\r\n                            'FirstName' varchar(140) ,\r\n                            'LastName' varchar(140) ,\r\n                            'EmailAddress' varchar(140) ,\r\n                            'CompanyName' varchar(140) ,\r\n                            'IsSystemAdministrator' integer ,\r\n                            'UserSyncID' integer ,\r\n                            'SyncID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // ProjectUserRole stores ProjectUserID and RoleID pairs with no UNIQUE constraint, so
            // the same pair can be inserted more than once.
            Connection.Execute("CREATE TABLE 'ProjectUserRole'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'ProjectUserID' integer ,\r\n                            'RoleID' integer ,\r\n                            'SyncID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // Record is the table the check at the top looks for, so it must keep this exact name.
            // Renaming it here would make that check miss an existing schema, and every later call
            // would run these CREATE TABLE statements against tables that already exist. None of
            // these statements uses IF NOT EXISTS, so such a call would raise an error.
            Connection.Execute("CREATE TABLE 'Record'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'ProjectID' integer ,\r\n                            'RecordID' integer ,\r\n                            'IsPlaceholder' integer ,\r\n                            'WorkflowVersionID' integer ,\r\n                            'RecordDefinitionID' integer ,\r\n                            'CurrentNodeID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer ,\r\n                            'Revision' integer );");

            // Comments is declared varchar(140), but with TEXT affinity it holds longer text
            // unchanged. AddedAt is declared datetime, which SQLite maps to NUMERIC affinity; the
            // stored form is whatever the writer supplies. RecordID on this table gets no index
            // later.
            Connection.Execute("CREATE TABLE 'RecordComment'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'Comments' varchar(140) ,\r\n                            'AddedAt' datetime ,\r\n                            'RecordID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // RecordDefinition uses Color where OptionGroupValue uses Colour. It holds a
            // RecordDefinitionViewID, and RecordDefinitionView holds a RecordDefinitionID, so each
            // table points at the other; only the RecordDefinitionView side is indexed later.
            Connection.Execute("CREATE TABLE 'RecordDefinition'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'ProjectID' integer ,\r\n                            'NameSingular' varchar(140) ,\r\n                            'NamePlural' varchar(140) ,\r\n                            'FieldPrefix' varchar(140) ,\r\n                            'Color' integer ,\r\n                            'Icon' integer ,\r\n                            'RecordDefinitionViewID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'CreatedByFieldID' integer );");

            // TitleFieldID, SummaryFieldID, DueDateFieldID and StatusFieldID are plain integers
            // with no index, so a search on any of them scans the table.
            Connection.Execute("CREATE TABLE 'RecordDefinitionView'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordDefinitionID' integer ,\r\n                            'TitleFieldID' integer ,\r\n                            'SummaryFieldID' integer ,\r\n                            'DueDateFieldID' integer ,\r\n                            'StatusFieldID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // Here the view link is named ViewID rather than RecordDefinitionViewID, which the
            // next three tables use, and the index later takes its name from ViewID.
            Connection.Execute("CREATE TABLE 'RecordDefinitionViewClosedStatus'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'ViewID' integer ,\r\n                            'OptionGroupValueID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // Only RecordDefinitionViewID, SyncGuid and SyncID are indexed later.
            // RecordFieldDefinitionID and SortOrder are not, and nothing enforces distinct
            // SortOrder values within a view.
            Connection.Execute("CREATE TABLE 'RecordDefinitionViewOtherField'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'SortOrder' integer ,\r\n                            'RecordDefinitionViewID' integer ,\r\n                            'RecordFieldDefinitionID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // SyncID comes before SyncGuid here. Column order has no effect on statements that
            // name their columns.
            Connection.Execute("CREATE TABLE 'RecordDefinitionViewSection'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordDefinitionViewID' integer ,\r\n                            'Title' varchar(140) ,\r\n                            'SortOrder' integer ,\r\n                            'SyncID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // RecordDefinitionViewSectionID ties a row to a section, and the index later on that
            // column lets a section's fields be gathered without a scan.
            Connection.Execute("CREATE TABLE 'RecordDefinitionViewSectionField'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordDefinitionViewSectionID' integer ,\r\n                            'RecordFieldDefinitionID' integer ,\r\n                            'SortOrder' integer ,\r\n                            'SyncID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // RecordField keeps its value in one of four typed columns: IntState, StringState,
            // BoolState and DateState. All four are nullable and no CHECK rule exists, so nothing
            // here forces exactly one of them to be set. Disabled is an integer flag.
            Connection.Execute("CREATE TABLE 'RecordField'(\r\n                            'RecordID' integer ,\r\n                            'Disabled' integer ,\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordFieldDefinitionID' integer ,\r\n                            'IntState' integer ,\r\n                            'StringState' varchar(140) ,\r\n                            'BoolState' integer ,\r\n                            'DateState' datetime ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // Type is an integer with no CHECK constraint, so any number is accepted.
            // AllowMultipleSelect is an integer flag.
            Connection.Execute("CREATE TABLE 'RecordFieldDefinition'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordDefinitionID' integer ,\r\n                            'Name' varchar(140) ,\r\n                            'Type' integer ,\r\n                            'AllowMultipleSelect' integer ,\r\n                            'OptionGroupID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // Of this table's link columns, only RecordFieldID and OptionGroupValueID are indexed
            // later. ObjectID is left without one.
            Connection.Execute("CREATE TABLE 'RecordFieldOptionValue'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordFieldID' integer ,\r\n                            'OptionGroupValueID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'ObjectID' integer ,\r\n                            'SyncID' integer );");

            // RecordFieldSignature repeats the file columns found on MarkupFile, RecordFile, Plan
            // and PlanTile (Url, StorageKey, thumbnail URLs, FileSize, IsDownloaded). Its FieldID
            // and UserSyncID are indexed later.
            Connection.Execute("CREATE TABLE 'RecordFieldSignature'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'Url' varchar(140) ,\r\n                            'StorageKey' varchar(140) ,\r\n                            'ThumbnailUrl' varchar(140) ,\r\n                            'LargeThumbnailUrl' varchar(140) ,\r\n                            'FileSize' integer ,\r\n                            'IsDownloaded' integer ,\r\n                            'DateTime' datetime ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'FieldID' integer ,\r\n                            'UserSyncID' integer ,\r\n                            'SyncID' integer );");

            // MarkupFile's RecordFileID refers to this table's ID. RequireUpload and IsDownloaded
            // are integer flags, and DateUploaded has NUMERIC affinity like every datetime column
            // here.
            Connection.Execute("CREATE TABLE 'RecordFile'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'Url' varchar(140) ,\r\n                            'StorageKey' varchar(140) ,\r\n                            'ThumbnailUrl' varchar(140) ,\r\n                            'LargeThumbnailUrl' varchar(140) ,\r\n                            'FileSize' integer ,\r\n                            'IsDownloaded' integer ,\r\n                            'DateUploaded' datetime ,\r\n                            'RequireUpload' integer ,\r\n                            'RecordID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // ORDER is an SQL keyword, so this column can only be named in a statement when
            // quoted, as it is here. RecordFrame has no sync columns, and RecordID is its only
            // index later.
            Connection.Execute("CREATE TABLE 'RecordFrame'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordID' integer ,\r\n                            'Order' integer ,\r\n                            'FrameType' integer );");

            // Like RecordFrameValue after it, this table has no sync columns. SignatureUser is
            // stored as text, not as an integer reference. FormFieldID and RecordFrameID are both
            // indexed later.
            Connection.Execute("CREATE TABLE 'RecordFrameSignatureValue'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'FormFieldID' integer ,\r\n                            'RecordFrameID' integer ,\r\n                            'Value' varchar(140) ,\r\n                            'StorageKey' varchar(140) ,\r\n                            'SignatureUser' varchar(140) );");

            // Locked is an integer flag. ChoiceKey and Value have TEXT affinity, and ObjectID here
            // is not indexed.
            Connection.Execute("CREATE TABLE 'RecordFrameValue'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordFrameID' integer ,\r\n                            'FormFieldID' integer ,\r\n                            'ChoiceKey' varchar(140) ,\r\n                            'Value' varchar(140) ,\r\n                            'Locked' integer ,\r\n                            'ObjectID' integer );");

            // RecordID is indexed later but UserWhoModifiedID is not, so finding the rows for one
            // modifying user scans the table. IsCreated is an integer flag.
            Connection.Execute("CREATE TABLE 'RecordModification'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RecordID' integer ,\r\n                            'UserWhoModifiedID' integer ,\r\n                            'DateOfChange' datetime ,\r\n                            'IsCreated' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // AllRecords is an integer flag stored next to the role's Name and ProjectID.
            // ProjectID, SyncID and SyncGuid are indexed later.
            Connection.Execute("CREATE TABLE 'Role'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'ProjectID' integer ,\r\n                            'Name' varchar(140) ,\r\n                            'SyncID' integer ,\r\n                            'AllRecords' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // RoleOptionGroup pairs a RoleID with an OptionGroupID and adds a ReadAll flag.
            // RoleValue rows refer to it through RoleOptionGroupID.
            Connection.Execute("CREATE TABLE 'RoleOptionGroup'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RoleID' integer ,\r\n                            'OptionGroupID' integer ,\r\n                            'SyncID' integer ,\r\n                            'ReadAll' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // RoleID and RecordDefinitionID are indexed separately later, and no UNIQUE rule
            // covers the pair.
            Connection.Execute("CREATE TABLE 'RoleRecordDefinition'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RoleID' integer ,\r\n                            'RecordDefinitionID' integer ,\r\n                            'SyncID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // RoleValue is the only table whose ObjectID gets an index later.
            // RecordFieldOptionValue and RecordFrameValue also have ObjectID columns without one.
            Connection.Execute("CREATE TABLE 'RoleValue'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'SyncID' integer ,\r\n                            'RoleOptionGroupID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'ObjectID' integer );");

            // Workflow has a SyncGuid but no SyncID. Its ActiveVersionID and WorkflowVersion's
            // WorkflowID point at each other, and both are indexed later.
            Connection.Execute("CREATE TABLE 'Workflow'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'ProjectID' integer ,\r\n                            'RecordDefinitionID' integer ,\r\n                            'Name' varchar(140) ,\r\n                            'ButtonText' varchar(140) ,\r\n                            'ActiveVersionID' integer );");

            // WorkflowChoice refers to two nodes, WorkflowNodeID and TargetNodeID. Both are
            // indexed later, so a choice can be found from the node it belongs to or from the node
            // it targets.
            Connection.Execute("CREATE TABLE 'WorkflowChoice'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'Name' varchar(140) ,\r\n                            'TargetNodeID' integer ,\r\n                            'WorkflowNodeID' integer ,\r\n                            'SortOrder' integer ,\r\n                            'SyncID' integer );");

            // WorkflowForm is one of six tables with a SyncGuid but no SyncID; the others are
            // OptionGroup, RecordDefinition, RecordDefinitionView, RecordFieldDefinition and
            // Workflow.
            Connection.Execute("CREATE TABLE 'WorkflowForm'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'Title' varchar(140) ,\r\n                            'RecordDefinitionID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // IsRequired is an integer flag. RecordFieldDefinitionID is indexed later on this
            // table and on RecordField, but not on the view tables or on WorkflowNode.
            Connection.Execute("CREATE TABLE 'WorkflowFormField'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'WorkflowFormSectionID' integer ,\r\n                            'Title' varchar(140) ,\r\n                            'Description' varchar(140) ,\r\n                            'IsRequired' integer ,\r\n                            'InfoField' varchar(140) ,\r\n                            'RecordFieldDefinitionID' integer ,\r\n                            'SyncID' integer ,\r\n                            'SortOrder' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // SortOrder orders a section within its form but is not indexed; WorkflowFormID is.
            Connection.Execute("CREATE TABLE 'WorkflowFormSection'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'WorkflowFormID' integer ,\r\n                            'Title' varchar(140) ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SortOrder' integer ,\r\n                            'SyncID' integer );");

            // NextNodeID refers back to this same table, and with no constraint a node may name
            // itself or an ID that does not exist. Only NextNodeID and WorkflowVersionID get
            // lookup indexes later; NodeTypeID, RecordFieldDefinitionID and WorkflowFormID get
            // none.
            Connection.Execute("CREATE TABLE 'WorkflowNode'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'NextNodeID' integer ,\r\n                            'NodeTypeID' integer ,\r\n                            'RecordFieldDefinitionID' integer ,\r\n                            'WorkflowVersionID' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer ,\r\n                            'WorkflowFormID' integer ,\r\n                            'Title' varchar(140) );");

            // Only ParentNodeID is indexed later. Going from a parent to its children can use an
            // index, while going from a child back to its parents scans the table.
            Connection.Execute("CREATE TABLE 'WorkflowNodeRelationship'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'ParentNodeID' integer ,\r\n                            'ChildNodeID' integer ,\r\n                            'SortOrder' integer ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'SyncID' integer );");

            // WorkflowRole, like RoleRecordDefinition, has no UNIQUE rule on its RoleID and
            // WorkflowID pair.
            Connection.Execute("CREATE TABLE 'WorkflowRole'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'RoleID' integer ,\r\n                            'WorkflowID' integer ,\r\n                            'SyncID' integer ,\r\n                            'SyncGuid' varchar(36) );");

            // WorkflowVersion is the last table created. Once it exists, every table the following
            // CREATE INDEX statements name is in place.
            Connection.Execute("CREATE TABLE 'WorkflowVersion'(\r\n                            'ID' integer primary key autoincrement not null ,\r\n                            'SyncGuid' varchar(36) ,\r\n                            'WorkflowID' integer ,\r\n                            'VersionNumber' integer ,\r\n                            'SyncID' integer );");

            // None of these indexes is UNIQUE, so they speed up lookups without rejecting
            // duplicate values, including repeated SyncGuid strings. Index names share a single
            // namespace across the whole database, which is why each one is prefixed with its
            // table name when the same column, such as SyncGuid, is indexed on many tables. CREATE
            // INDEX without IF NOT EXISTS fails if the name is already taken.
            Connection.Execute("CREATE INDEX 'HotspotOptionGroupValueMapping_PlanHotspotID' on 'HotspotOptionGroupValueMapping'('PlanHotspotID');");

            Connection.Execute("CREATE INDEX 'HotspotOptionGroupValueMapping_OptionGroupValueID' on 'HotspotOptionGroupValueMapping'('OptionGroupValueID');");

            // SyncGuid is declared as 36 characters, the length of a GUID in hyphenated text form.
            // The index compares text with SQLite's default BINARY collation, so letter case must
            // match for an equality lookup to use it.
            Connection.Execute("CREATE INDEX 'HotspotOptionGroupValueMapping_SyncGuid' on 'HotspotOptionGroupValueMapping'('SyncGuid');");

            // SyncID and SyncGuid get separate single-column indexes; there is no index on the two
            // together.
            Connection.Execute("CREATE INDEX 'HotspotOptionGroupValueMapping_SyncID' on 'HotspotOptionGroupValueMapping'('SyncID');");

            // This index lets all MarkupFile rows for one RecordFile be found without scanning the
            // table.
            Connection.Execute("CREATE INDEX 'MarkupFile_RecordFileID' on 'MarkupFile'('RecordFileID');");

            Connection.Execute("CREATE INDEX 'MarkupFile_SyncGuid' on 'MarkupFile'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'MarkupFile_SyncID' on 'MarkupFile'('SyncID');");

            // OptionGroup gets no SyncID index because the table has no SyncID column.
            Connection.Execute("CREATE INDEX 'OptionGroup_ProjectID' on 'OptionGroup'('ProjectID');");

            Connection.Execute("CREATE INDEX 'OptionGroup_SyncGuid' on 'OptionGroup'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'OptionGroupValue_OptionGroupID' on 'OptionGroupValue'('OptionGroupID');");

            Connection.Execute("CREATE INDEX 'OptionGroupValue_SyncGuid' on 'OptionGroupValue'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'OptionGroupValue_SyncID' on 'OptionGroupValue'('SyncID');");

            Connection.Execute("CREATE INDEX 'OptionGroupValueMapping_OptionGroupValue1ID' on 'OptionGroupValueMapping'('OptionGroupValue1ID');");

            Connection.Execute("CREATE INDEX 'OptionGroupValueMapping_OptionGroupValue2ID' on 'OptionGroupValueMapping'('OptionGroupValue2ID');");

            Connection.Execute("CREATE INDEX 'OptionGroupValueMapping_SyncID' on 'OptionGroupValueMapping'('SyncID');");

            Connection.Execute("CREATE INDEX 'OptionGroupValueMapping_SyncGuid' on 'OptionGroupValueMapping'('SyncGuid');");

            // ProjectID is indexed on Plan, OptionGroup, ProjectUser, Record, RecordDefinition,
            // Role and Workflow, so rows for one project can be selected through an index in each
            // of them.
            Connection.Execute("CREATE INDEX 'Plan_ProjectID' on 'Plan'('ProjectID');");

            Connection.Execute("CREATE INDEX 'Plan_SyncGuid' on 'Plan'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'Plan_SyncID' on 'Plan'('SyncID');");

            Connection.Execute("CREATE INDEX 'PlanHotspot_PlanID' on 'PlanHotspot'('PlanID');");

            Connection.Execute("CREATE INDEX 'PlanHotspot_SyncGuid' on 'PlanHotspot'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'PlanHotspot_SyncID' on 'PlanHotspot'('SyncID');");

            // The index name keeps the column's capital S. Because identifiers are
            // case-insensitive, a query naming PlanHotspotID still resolves to this column and can
            // use this index.
            Connection.Execute("CREATE INDEX 'PlanHotspotPathPoint_PlanHotSpotID' on 'PlanHotspotPathPoint'('PlanHotSpotID');");

            Connection.Execute("CREATE INDEX 'PlanHotspotPathPoint_SyncGuid' on 'PlanHotspotPathPoint'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'PlanHotspotPathPoint_SyncID' on 'PlanHotspotPathPoint'('SyncID');");

            Connection.Execute("CREATE INDEX 'PlanLink_PlanID' on 'PlanLink'('PlanID');");

            Connection.Execute("CREATE INDEX 'PlanLink_SyncGuid' on 'PlanLink'('SyncGuid');");

            // Together with PlanLink_PlanID, this lets links be found from either the plan or the
            // record side.
            Connection.Execute("CREATE INDEX 'PlanLink_RecordID' on 'PlanLink'('RecordID');");

            Connection.Execute("CREATE INDEX 'PlanLink_SyncID' on 'PlanLink'('SyncID');");

            Connection.Execute("CREATE INDEX 'PlanOptionGroupValueMapping_PlanID' on 'PlanOptionGroupValueMapping'('PlanID');");

            Connection.Execute("CREATE INDEX 'PlanOptionGroupValueMapping_OptionGroupValueID' on 'PlanOptionGroupValueMapping'('OptionGroupValueID');");

            Connection.Execute("CREATE INDEX 'PlanOptionGroupValueMapping_SyncGuid' on 'PlanOptionGroupValueMapping'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'PlanOptionGroupValueMapping_SyncID' on 'PlanOptionGroupValueMapping'('SyncID');");

            // PlanID is the only non-sync column indexed on PlanTile; X, Y and ZoomLevel stay
            // unindexed.
            Connection.Execute("CREATE INDEX 'PlanTile_PlanID' on 'PlanTile'('PlanID');");

            Connection.Execute("CREATE INDEX 'PlanTile_SyncGuid' on 'PlanTile'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'PlanTile_SyncID' on 'PlanTile'('SyncID');");

            // Project gets this single index. Its own ProjectID column has none.
            Connection.Execute("CREATE INDEX 'Project_UserProfileID' on 'Project'('UserProfileID');");

            Connection.Execute("CREATE INDEX 'ProjectUser_ProjectID' on 'ProjectUser'('ProjectID');");

            // UserSyncID is indexed here and on RecordFieldSignature, so rows in both tables can
            // be matched on it through an index.
            Connection.Execute("CREATE INDEX 'ProjectUser_UserSyncID' on 'ProjectUser'('UserSyncID');");

            Connection.Execute("CREATE INDEX 'ProjectUser_SyncID' on 'ProjectUser'('SyncID');");

            Connection.Execute("CREATE INDEX 'ProjectUser_SyncGuid' on 'ProjectUser'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'ProjectUserRole_ProjectUserID' on 'ProjectUserRole'('ProjectUserID');");

            Connection.Execute("CREATE INDEX 'ProjectUserRole_RoleID' on 'ProjectUserRole'('RoleID');");

            Connection.Execute("CREATE INDEX 'ProjectUserRole_SyncID' on 'ProjectUserRole'('SyncID');");

            Connection.Execute("CREATE INDEX 'ProjectUserRole_SyncGuid' on 'ProjectUserRole'('SyncGuid');");

            // Record gets seven indexes, more than any other table: ProjectID, RecordID,
            // WorkflowVersionID, RecordDefinitionID, CurrentNodeID, SyncGuid and SyncID. Each one
            // has to be updated on every insert into Record and on any update that changes its
            // column.
            Connection.Execute("CREATE INDEX 'Record_ProjectID' on 'Record'('ProjectID');");

            Connection.Execute("CREATE INDEX 'Record_RecordID' on 'Record'('RecordID');");

            Connection.Execute("CREATE INDEX 'Record_WorkflowVersionID' on 'Record'('WorkflowVersionID');");

            Connection.Execute("CREATE INDEX 'Record_RecordDefinitionID' on 'Record'('RecordDefinitionID');");

            Connection.Execute("CREATE INDEX 'Record_CurrentNodeID' on 'Record'('CurrentNodeID');");

            Connection.Execute("CREATE INDEX 'Record_SyncGuid' on 'Record'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'Record_SyncID' on 'Record'('SyncID');");

            // RecordComment is indexed only on its sync columns; its RecordID has no index.
            Connection.Execute("CREATE INDEX 'RecordComment_SyncGuid' on 'RecordComment'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordComment_SyncID' on 'RecordComment'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordDefinition_ProjectID' on 'RecordDefinition'('ProjectID');");

            Connection.Execute("CREATE INDEX 'RecordDefinition_SyncGuid' on 'RecordDefinition'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionView_RecordDefinitionID' on 'RecordDefinitionView'('RecordDefinitionID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionView_SyncGuid' on 'RecordDefinitionView'('SyncGuid');");

            // The name follows the ViewID column as it was declared, not the
            // RecordDefinitionViewID naming used by the sibling tables.
            Connection.Execute("CREATE INDEX 'RecordDefinitionViewClosedStatus_ViewID' on 'RecordDefinitionViewClosedStatus'('ViewID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewClosedStatus_OptionGroupValueID' on 'RecordDefinitionViewClosedStatus'('OptionGroupValueID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewClosedStatus_SyncGuid' on 'RecordDefinitionViewClosedStatus'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewClosedStatus_SyncID' on 'RecordDefinitionViewClosedStatus'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewOtherField_RecordDefinitionViewID' on 'RecordDefinitionViewOtherField'('RecordDefinitionViewID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewOtherField_SyncGuid' on 'RecordDefinitionViewOtherField'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewOtherField_SyncID' on 'RecordDefinitionViewOtherField'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewSection_RecordDefinitionViewID' on 'RecordDefinitionViewSection'('RecordDefinitionViewID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewSection_SyncID' on 'RecordDefinitionViewSection'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewSection_SyncGuid' on 'RecordDefinitionViewSection'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewSectionField_RecordDefinitionViewSectionID' on 'RecordDefinitionViewSectionField'('RecordDefinitionViewSectionID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewSectionField_SyncID' on 'RecordDefinitionViewSectionField'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordDefinitionViewSectionField_SyncGuid' on 'RecordDefinitionViewSectionField'('SyncGuid');");

            // Together with the next index, this lets the fields of one record, or every value of
            // one field definition, be read through an index.
            Connection.Execute("CREATE INDEX 'RecordField_RecordID' on 'RecordField'('RecordID');");

            Connection.Execute("CREATE INDEX 'RecordField_RecordFieldDefinitionID' on 'RecordField'('RecordFieldDefinitionID');");

            Connection.Execute("CREATE INDEX 'RecordField_SyncGuid' on 'RecordField'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordField_SyncID' on 'RecordField'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordFieldDefinition_RecordDefinitionID' on 'RecordFieldDefinition'('RecordDefinitionID');");

            Connection.Execute("CREATE INDEX 'RecordFieldDefinition_SyncGuid' on 'RecordFieldDefinition'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordFieldOptionValue_RecordFieldID' on 'RecordFieldOptionValue'('RecordFieldID');");

            Connection.Execute("CREATE INDEX 'RecordFieldOptionValue_OptionGroupValueID' on 'RecordFieldOptionValue'('OptionGroupValueID');");

            Connection.Execute("CREATE INDEX 'RecordFieldOptionValue_SyncGuid' on 'RecordFieldOptionValue'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordFieldOptionValue_SyncID' on 'RecordFieldOptionValue'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordFieldSignature_SyncGuid' on 'RecordFieldSignature'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordFieldSignature_FieldID' on 'RecordFieldSignature'('FieldID');");

            Connection.Execute("CREATE INDEX 'RecordFieldSignature_UserSyncID' on 'RecordFieldSignature'('UserSyncID');");

            Connection.Execute("CREATE INDEX 'RecordFieldSignature_SyncID' on 'RecordFieldSignature'('SyncID');");

            Connection.Execute("CREATE INDEX 'RecordFile_RecordID' on 'RecordFile'('RecordID');");

            Connection.Execute("CREATE INDEX 'RecordFile_SyncGuid' on 'RecordFile'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordFile_SyncID' on 'RecordFile'('SyncID');");

            // This is RecordFrame's only index, since the table has no sync columns to index.
            Connection.Execute("CREATE INDEX 'RecordFrame_RecordID' on 'RecordFrame'('RecordID');");

            Connection.Execute("CREATE INDEX 'RecordFrameSignatureValue_FormFieldID' on 'RecordFrameSignatureValue'('FormFieldID');");

            Connection.Execute("CREATE INDEX 'RecordFrameSignatureValue_RecordFrameID' on 'RecordFrameSignatureValue'('RecordFrameID');");

            Connection.Execute("CREATE INDEX 'RecordFrameValue_RecordFrameID' on 'RecordFrameValue'('RecordFrameID');");

            Connection.Execute("CREATE INDEX 'RecordFrameValue_FormFieldID' on 'RecordFrameValue'('FormFieldID');");

            // RecordID is indexed here, while UserWhoModifiedID is not.
            Connection.Execute("CREATE INDEX 'RecordModification_RecordID' on 'RecordModification'('RecordID');");

            Connection.Execute("CREATE INDEX 'RecordModification_SyncGuid' on 'RecordModification'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RecordModification_SyncID' on 'RecordModification'('SyncID');");

            Connection.Execute("CREATE INDEX 'Role_ProjectID' on 'Role'('ProjectID');");

            Connection.Execute("CREATE INDEX 'Role_SyncID' on 'Role'('SyncID');");

            Connection.Execute("CREATE INDEX 'Role_SyncGuid' on 'Role'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RoleOptionGroup_RoleID' on 'RoleOptionGroup'('RoleID');");

            Connection.Execute("CREATE INDEX 'RoleOptionGroup_OptionGroupID' on 'RoleOptionGroup'('OptionGroupID');");

            Connection.Execute("CREATE INDEX 'RoleOptionGroup_SyncID' on 'RoleOptionGroup'('SyncID');");

            Connection.Execute("CREATE INDEX 'RoleOptionGroup_SyncGuid' on 'RoleOptionGroup'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RoleRecordDefinition_RoleID' on 'RoleRecordDefinition'('RoleID');");

            Connection.Execute("CREATE INDEX 'RoleRecordDefinition_RecordDefinitionID' on 'RoleRecordDefinition'('RecordDefinitionID');");

            Connection.Execute("CREATE INDEX 'RoleRecordDefinition_SyncID' on 'RoleRecordDefinition'('SyncID');");

            Connection.Execute("CREATE INDEX 'RoleRecordDefinition_SyncGuid' on 'RoleRecordDefinition'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'RoleValue_SyncID' on 'RoleValue'('SyncID');");

            Connection.Execute("CREATE INDEX 'RoleValue_RoleOptionGroupID' on 'RoleValue'('RoleOptionGroupID');");

            Connection.Execute("CREATE INDEX 'RoleValue_SyncGuid' on 'RoleValue'('SyncGuid');");

            // This ObjectID index exists only on RoleValue.
            Connection.Execute("CREATE INDEX 'RoleValue_ObjectID' on 'RoleValue'('ObjectID');");

            Connection.Execute("CREATE INDEX 'Workflow_SyncGuid' on 'Workflow'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'Workflow_ProjectID' on 'Workflow'('ProjectID');");

            Connection.Execute("CREATE INDEX 'Workflow_RecordDefinitionID' on 'Workflow'('RecordDefinitionID');");

            // Paired with WorkflowVersion_WorkflowID further down, this lets a workflow and its
            // versions be found through an index in either direction.
            Connection.Execute("CREATE INDEX 'Workflow_ActiveVersionID' on 'Workflow'('ActiveVersionID');");

            Connection.Execute("CREATE INDEX 'WorkflowChoice_SyncGuid' on 'WorkflowChoice'('SyncGuid');");

            // TargetNodeID and WorkflowNodeID both get indexes, so choices can be found from
            // either node.
            Connection.Execute("CREATE INDEX 'WorkflowChoice_TargetNodeID' on 'WorkflowChoice'('TargetNodeID');");

            Connection.Execute("CREATE INDEX 'WorkflowChoice_WorkflowNodeID' on 'WorkflowChoice'('WorkflowNodeID');");

            Connection.Execute("CREATE INDEX 'WorkflowChoice_SyncID' on 'WorkflowChoice'('SyncID');");

            Connection.Execute("CREATE INDEX 'WorkflowForm_RecordDefinitionID' on 'WorkflowForm'('RecordDefinitionID');");

            Connection.Execute("CREATE INDEX 'WorkflowForm_SyncGuid' on 'WorkflowForm'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'WorkflowFormField_WorkflowFormSectionID' on 'WorkflowFormField'('WorkflowFormSectionID');");

            Connection.Execute("CREATE INDEX 'WorkflowFormField_RecordFieldDefinitionID' on 'WorkflowFormField'('RecordFieldDefinitionID');");

            Connection.Execute("CREATE INDEX 'WorkflowFormField_SyncID' on 'WorkflowFormField'('SyncID');");

            Connection.Execute("CREATE INDEX 'WorkflowFormField_SyncGuid' on 'WorkflowFormField'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'WorkflowFormSection_WorkflowFormID' on 'WorkflowFormSection'('WorkflowFormID');");

            Connection.Execute("CREATE INDEX 'WorkflowFormSection_SyncGuid' on 'WorkflowFormSection'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'WorkflowFormSection_SyncID' on 'WorkflowFormSection'('SyncID');");

            // This index covers the self-reference on WorkflowNode, so finding the nodes whose
            // NextNodeID is a given node avoids a scan.
            Connection.Execute("CREATE INDEX 'WorkflowNode_NextNodeID' on 'WorkflowNode'('NextNodeID');");

            Connection.Execute("CREATE INDEX 'WorkflowNode_WorkflowVersionID' on 'WorkflowNode'('WorkflowVersionID');");

            Connection.Execute("CREATE INDEX 'WorkflowNode_SyncGuid' on 'WorkflowNode'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'WorkflowNode_SyncID' on 'WorkflowNode'('SyncID');");

            // Only the parent side of WorkflowNodeRelationship is indexed; ChildNodeID has no
            // index.
            Connection.Execute("CREATE INDEX 'WorkflowNodeRelationship_ParentNodeID' on 'WorkflowNodeRelationship'('ParentNodeID');");

            Connection.Execute("CREATE INDEX 'WorkflowNodeRelationship_SyncGuid' on 'WorkflowNodeRelationship'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'WorkflowNodeRelationship_SyncID' on 'WorkflowNodeRelationship'('SyncID');");

            Connection.Execute("CREATE INDEX 'WorkflowRole_RoleID' on 'WorkflowRole'('RoleID');");

            Connection.Execute("CREATE INDEX 'WorkflowRole_WorkflowID' on 'WorkflowRole'('WorkflowID');");

            Connection.Execute("CREATE INDEX 'WorkflowRole_SyncID' on 'WorkflowRole'('SyncID');");

            Connection.Execute("CREATE INDEX 'WorkflowRole_SyncGuid' on 'WorkflowRole'('SyncGuid');");

            Connection.Execute("CREATE INDEX 'WorkflowVersion_SyncGuid' on 'WorkflowVersion'('SyncGuid');");

            // This pairs with Workflow_ActiveVersionID so that each of the two mutually referring
            // columns has an index.
            Connection.Execute("CREATE INDEX 'WorkflowVersion_WorkflowID' on 'WorkflowVersion'('WorkflowID');");

            // When this last statement returns, every table and index exists. ApplyMigration
            // writes no marker of its own; on a later call, the Record check at the top is what
            // makes it return early.
            Connection.Execute("CREATE INDEX 'WorkflowVersion_SyncID' on 'WorkflowVersion'('SyncID');");
        }
    }
}
