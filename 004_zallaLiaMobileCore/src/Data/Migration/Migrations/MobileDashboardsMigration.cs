/*
 * Creates the local schema for mobile dashboards. A dashboard belongs to a project and holds
 * widgets. Each widget is tied to record definitions and to widget fields. Each widget field can
 * carry chosen option group values, users and roles. Every table has an autoincrement ID plus
 * SyncID and SyncGuid, and both sync keys are indexed along with each integer link column. Once
 * every table exists, SyncDelta is reset on all projects. Its Hash is PakPlanMigration's parent,
 * so that step runs after this one.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class MobileDashboardsMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "20079920B403906C2B5F4E0B9C2AC870"; }
        }

        public override string Hash
        {
            get { return "CE1CAA08DABA548E4C03FE45E5E0D2C7"; }
        }

        public override void ApplyMigration()
        {
            // This table sits at the top of the hierarchy, and each dashboard points to its
            // project through ProjectID.
            Connection.Execute(@"CREATE TABLE 'MobileDashboard'(
                                'ID' integer primary key autoincrement not null ,
                                'SyncGuid' varchar(36),
                                'SyncID' integer,
                                'Name' varchar(140) ,
                                'Description' varchar(140) ,
                                'ProjectID' integer );");

            // ID needs no extra index because it is the primary key; the three indexes serve
            // lookups by project and by either sync key.
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboard_ProjectID' on 'MobileDashboard'('ProjectID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboard_SyncID' on 'MobileDashboard'('SyncID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboard_SyncGuid' on 'MobileDashboard'('SyncGuid');");


            // Widgets reference their dashboard through MobileDashboardID and have no ProjectID of
            // their own, so a widget's project is reached through its dashboard.
            // AllRecordDefinitions and Colour are plain integer columns.
            Connection.Execute(@"CREATE TABLE 'MobileDashboardWidget'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'SyncGuid' varchar(36),
                                'SyncID' integer,
                                'Name' varchar(140) ,
                                'AllRecordDefinitions' integer,
                                'MobileDashboardID' integer,
                                'Colour' integer
                            );");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidget_SyncID' on 'MobileDashboardWidget'('SyncID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidget_SyncGuid' on 'MobileDashboardWidget'('SyncGuid');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidget_MobileDashboardID' on 'MobileDashboardWidget'('MobileDashboardID');");


            // This is a join table between widgets and record definitions, with one row for each
            // pair; no uniqueness constraint is declared on that pair.
            Connection.Execute(@"CREATE TABLE 'MobileDashboardWidgetRecordDefinition'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'SyncGuid' varchar(36),
                                'SyncID' integer,
                                'RecordDefinitionID' integer,
                                'MobileDashboardWidgetID' integer
                            );");
            // Both link columns are indexed, so the join can be read from either side: the widgets
            // that use a record definition, or the record definitions of a widget.
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetRecordDefinition_SyncID' on 'MobileDashboardWidgetRecordDefinition'('SyncID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetRecordDefinition_SyncGuid' on 'MobileDashboardWidgetRecordDefinition'('SyncGuid');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetRecordDefinition_RecordDefinitionID' on 'MobileDashboardWidgetRecordDefinition'('RecordDefinitionID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetRecordDefinition_MobileDashboardWidgetID' on 'MobileDashboardWidgetRecordDefinition'('MobileDashboardWidgetID');");


            // Each widget field row belongs to one widget through MobileDashboardWidgetID. It also
            // names a record field definition, an option group and an ActiveUser integer, all held
            // as plain integers.
            Connection.Execute(@"CREATE TABLE 'MobileDashboardWidgetField'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'SyncGuid' varchar(36),
                                'SyncID' integer,
                                'RecordFieldDefinitionID' integer,
                                'OptionGroupID' integer,
                                'ActiveUser' integer,
                                'MobileDashboardWidgetID' integer
                            );");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetField_SyncID' on 'MobileDashboardWidgetField'('SyncID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetField_SyncGuid' on 'MobileDashboardWidgetField'('SyncGuid');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetField_RecordFieldDefinitionID' on 'MobileDashboardWidgetField'('RecordFieldDefinitionID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetField_OptionGroupID' on 'MobileDashboardWidgetField'('OptionGroupID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardWidgetField_MobileDashboardWidgetID' on 'MobileDashboardWidgetField'('MobileDashboardWidgetID');");


            // Values hang off a widget field rather than a widget: each row pairs one option group
            // value ID with one MobileDashboardWidgetField row.
            Connection.Execute(@"CREATE TABLE 'MobileDashboardValue'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'SyncGuid' varchar(36),
                                'SyncID' integer,
                                'OptionGroupValueID' integer,
                                'MobileDashboardWidgetFieldID' integer
                            );");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardValue_SyncID' on 'MobileDashboardValue'('SyncID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardValue_SyncGuid' on 'MobileDashboardValue'('SyncGuid');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardValue_OptionGroupValueID' on 'MobileDashboardValue'('OptionGroupValueID');");
            Connection.Execute(
                @"CREATE INDEX 'MobileDashboardValue_MobileDashboardWidgetFieldID' on 'MobileDashboardValue'('MobileDashboardWidgetFieldID');");


            // DashboardUser and DashboardRole, below, have the same shape: the sync keys, a user
            // or role ID, and the widget field they attach to, with every one of these columns
            // indexed.
            Connection.Execute(@"CREATE TABLE 'DashboardUser'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'SyncGuid' varchar(36),
                                'SyncID' integer,
                                'UserID' integer,
                                'MobileDashboardWidgetFieldID' integer
                            );");
            Connection.Execute(
                @"CREATE INDEX 'DashboardUser_SyncID' on 'DashboardUser'('SyncID');");
            Connection.Execute(
                @"CREATE INDEX 'DashboardUser_SyncGuid' on 'DashboardUser'('SyncGuid');");
            Connection.Execute(
                @"CREATE INDEX 'DashboardUser_UserID' on 'DashboardUser'('UserID');");
            Connection.Execute(
                @"CREATE INDEX 'DashboardUser_MobileDashboardWidgetFieldID' on 'DashboardUser'('MobileDashboardWidgetFieldID');");


            Connection.Execute(@"CREATE TABLE 'DashboardRole'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'SyncGuid' varchar(36),
                                'SyncID' integer,
                                'RoleID' integer,
                                'MobileDashboardWidgetFieldID' integer
                            );");
            Connection.Execute(
                @"CREATE INDEX 'DashboardRole_SyncID' on 'DashboardRole'('SyncID');");
            Connection.Execute(
                @"CREATE INDEX 'DashboardRole_SyncGuid' on 'DashboardRole'('SyncGuid');");
            Connection.Execute(
                @"CREATE INDEX 'DashboardRole_RoleID' on 'DashboardRole'('RoleID');");
            Connection.Execute(
                @"CREATE INDEX 'DashboardRole_MobileDashboardWidgetFieldID' on 'DashboardRole'('MobileDashboardWidgetFieldID');");

            // With no WHERE clause, this sets SyncDelta to 0 on every Project row, not only on
            // projects that have dashboards. It runs after the schema changes are done.
            Connection.Execute("UPDATE Project SET SyncDelta = 0 ");
        }
    }
}
