/*
 * Builds the fixed set of writers that unpack stored JSON bodies for the current project: one for
 * records and their nested field data, and one for plan hotspots and their points. The project ID
 * is read once in the constructor and joined into each writer's filter text. The writers therefore
 * keep filtering by that project even after the session's project changes, and are listed with
 * records first.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;
using Record = zallaLia.Mobile.Core.Data.Records.Record;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    internal class ComplexObjectConfiguration : IComplexObjectConfiguration
    {
        private readonly IDataContext _context;
        private readonly ISessionContext _sessionContext;
        public List<IComplexObjectDBWriter> Configurations { get; private set; }

        public ComplexObjectConfiguration(IDataContext context, ISessionContext sessionContext)
        {
            _context = context;
            _sessionContext = sessionContext;
            Configurations = new List<IComplexObjectDBWriter>();

            AddRecordConfiguration();
            AddHotspotConfiguration();
        }

        private void AddBaseConfiguration<TBody>(ComplexObjectConfigurator<TBody> configuration)
            where TBody : class, ISyncObject, IRecord, IComplexObject, new()
        {
            Configurations.Add(configuration);
        }

        private void AddHotspotConfiguration()
        {
            // The filter joins Plan so that hotspots are selected by the project of the plan they
            // belong to.
            var configurator = new ComplexObjectConfigurator<PlanHotspot>(_context, 
                " JOIN Plan on Plan.ID = PlanHotspot.PlanID " +
                "where Plan.ProjectID = " + _sessionContext.CurrentProject.ID);
            
            configurator.FromBody(hotspot => hotspot.Points, point => point.PlanHotSpotID);
            AddBaseConfiguration(configurator);
        }

        private void AddRecordConfiguration()
        {
            var configurator = new ComplexObjectConfigurator<Record>(_context, " WHERE Record.ProjectID = " + _sessionContext.CurrentProject.ID);

            var fieldConfiguration = configurator.FromBody(record => record.Fields, recordField => recordField.RecordID);
            // Each field's definition ID is looked up in the RecordFieldDefinition table by its
            // sync guid.
            fieldConfiguration.HasForeignKey<RecordFieldDefinition>(f=>f.RecordFieldDefinitionID,f=>f.RecordFieldDefinitionSyncGuid);
                
                // These three collections hang off each field, so they are written after the field
                // rows and keyed by the field's ID.
                fieldConfiguration.FromBody(f => f.OptionValues, f => f.RecordFieldID)
                    .HasForeignKey<OptionGroupValue>(value => value.OptionGroupValueID, value => value.OptionGroupValueSyncGuid);
                
                fieldConfiguration.FromBody(f => f.AssociatedRecords, f => f.RecordFieldID)
                    .HasForeignKey<Record>(a => a.RecordID, a => a.RecordSyncGuid);
                
                // Signatures get no guid lookup, only the field ID as their parent key.
                fieldConfiguration.FromBody(f => f.Signatures, f=>f.FieldID);

            AddBaseConfiguration(configurator);
        }
    }
}
