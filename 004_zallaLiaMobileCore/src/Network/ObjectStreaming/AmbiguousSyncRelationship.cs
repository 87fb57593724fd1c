using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    /// <summary>
    /// Exception is thrown when there are more than 1 properties marked in the source type
    /// object that both resolve to be the related type for the passed name. More often is
    /// suggests that the downloaded data could not be properly mapped.
    /// </summary>
    public class AmbiguousSyncRelationship : Exception
    {

        /// <summary>
        /// The type of class with the sync properties.
        /// </summary>
        public Type SourceType { get; private set; }

        /// <summary>
        /// The type of class that should be connected by the sync property.
        /// </summary>
        public Type DestinationType { get; private set; }

        /// <summary>
        /// The 'name' of the relationship.
        /// 
        /// This is the base type (Mission, Area, etc).
        /// </summary>
        public string RelationName { get; private set; }

        /// <summary>
        /// The properties that sync couldn't determine which one was correct.
        /// </summary>
        public IEnumerable<PropertyInfo> PropertyCandidates { get; private set; }
        /// <summary>
        /// Guid of the sync object whose relationship failed. It is shown in Message.
        /// </summary>
        public string SyncGuid { get; private set; }

        /// <summary>
        /// Only code in this assembly can raise this. PropertyCandidates may be empty when nothing
        /// matched, which Message reports as zero candidates.
        /// </summary>
        internal AmbiguousSyncRelationship(Type sourceType, Type destinationType, string relationName, IEnumerable<PropertyInfo> propertyCandidates, string syncGuid)
        {
            SyncGuid = syncGuid;
            SourceType = sourceType;
            DestinationType = destinationType;
            RelationName = relationName;
            PropertyCandidates = propertyCandidates;
        }

        public override string Message
        {
            get
            {
                return $"Ambiguous or no match when resolving relationship '{RelationName}' between {SourceType.Name} ({SyncGuid}) and {DestinationType.Name} - {PropertyCandidates.Count()} potential properties found. This might indicate that you need to update your client.";
            }
        }
    }
}
