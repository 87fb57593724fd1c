/*
 * Turns a stored Record into the request that describes its workflow frames for upload. FromRecord
 * copies the record's IDs and key and collects placeholder plan links. It then builds one
 * WorkflowFrame per frame, sorted by Order, with the frame's values, hyperlinks and signatures.
 * Field values tied to associated child records carry nested requests made by calling FromRecord
 * again for each child, so a record tree becomes a tree of requests.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.RemoteApi.Uploading;
using zallaLia.Mobile.Core.Services;
using zallaLia.RemoteApi.Uploading;
using Newtonsoft.Json;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    public class FrameUploadRequest : IFrameRequest
    {
        public int WorkflowVersionID { get; set; }
        public int Revision { get; set; }
        public bool BypassFrames { get; set; }
        public List<WorkflowFrame> Frames { get; set; }
        public List<NewPlanLink> PlanLinks { get; set; }
        public int RecordID { get; set; }
        public int ClientRecordID { get; set; }
        public string UniqueMobileKey { get; set; }

        /// <summary>
        /// RecordID takes the record's SyncID and ClientRecordID its local ID. The association list
        /// covers the whole tree and is passed unchanged into every nested call.
        /// </summary>
        public static FrameUploadRequest FromRecord(Record record, List<RecordAssiciationViewModel> linkedRecordAssiciationViewModels)
        {
            var request = new FrameUploadRequest
            {
                RecordID = record.SyncID,
                WorkflowVersionID = record.WorkflowVersion.SyncID,
                PlanLinks = GetLinks(record),
                ClientRecordID = record.ID,
                UniqueMobileKey = record.UniqueMobileKey
            };

            FillFramesAndRevision(record, request, linkedRecordAssiciationViewModels);

            return request;
        }

        private static List<NewPlanLink> GetLinks(Record record)
        {
            var planLinks = new List<NewPlanLink>();

            foreach (var link in record.PlanLinks)
            {
                // Only placeholder links that have a plan are sent. A regular link, or a
                // placeholder whose Plan is null, is skipped. For example, one placeholder with a
                // plan, one placeholder without a plan and one regular link give a list of one.
                if (!link.IsPlaceholder || link.Plan == null)
                    continue;

                var newPlanLink = new NewPlanLink
                {
                    PlanID = link.Plan.SyncID,
                    XLocation = link.XLocation,
                    YLocation = link.YLocation
                };

                planLinks.Add(newPlanLink);
            }

            return planLinks;
        }

        private static void FillFramesAndRevision(Record record, FrameUploadRequest request, List<RecordAssiciationViewModel> linkedRecordAssiciationViewModels)
        {
            var frames = record.Frames.ToList();

            // Revision comes from the first frame in stored order, not in Order order. A record
            // with no frames makes First throw InvalidOperationException before any frame is
            // built.
            request.Revision = frames.First().Revision;
            request.Frames = new List<WorkflowFrame>();

            // Frames are sent sorted by Order, whatever order the record holds them in.
            foreach (var frame in record.Frames.OrderBy(frame => frame.Order))
            {
                request.Frames.Add(new WorkflowFrame
                {
                    Order = frame.Order,
                    HyperlinkValues = GetHyperlinks(frame),
                    SignatureValues = GetSignatures(frame),
                    Values = GetValues(frame, linkedRecordAssiciationViewModels)
                });
            }
        }

        private static List<WorkflowFrameValue> GetValues(RecordFrame frame, List<RecordAssiciationViewModel> recordAssociationViewModel)
        {
            var frameValues = new List<WorkflowFrameValue>();

            // Associations are narrowed to this frame once, and then, for each value, to that
            // value's field definition.
            var thisFramesRecordAssoication = recordAssociationViewModel.Where(model => model.RecordFrameID == frame.ID).ToList();

            foreach (var value in frame.Values)
            {
                if (value.WorkflowFormField != null)
                {
                    // A value bound to a form field gets one nested request per matching
                    // association, built from the child record with the full association list, so
                    // nesting follows the association chain. A value without a form field gets an
                    // empty list, never null.
                    var matchingRecordAssoication = thisFramesRecordAssoication.Where(model => model.RecordFieldDefinitionID == value.WorkflowFormField.RecordFieldDefinitionID);

                    frameValues.Add(new WorkflowFrameValue
                    {
                        Key = value.Key,
                        Locked = value.Locked,
                        Value = value.Value,
                        FrameRequests = matchingRecordAssoication.Select(model => model.GetChildRecord()).Select(record => FromRecord(record, recordAssociationViewModel)).ToList()
                    });
                }
                else
                {
                    frameValues.Add(new WorkflowFrameValue
                    {
                        Key = value.Key,
                        Locked = value.Locked,
                        Value = value.Value,
                        FrameRequests = new List<FrameUploadRequest>()
                    });
                }
            }

            return frameValues;
        }

        private static List<WorkflowFrameHyperlinkValue> GetHyperlinks(RecordFrame frame)
        {
            var frameHyperlinks = new List<WorkflowFrameHyperlinkValue>();

            // A null collection yields an empty list, so the request never carries null
            // hyperlinks. GetSignatures below follows the same rule.
            if (frame.HyperlinkValues == null)
            {
                return frameHyperlinks;
            }

            foreach (var plan in frame.HyperlinkValues)
            {
                frameHyperlinks.Add(new WorkflowFrameHyperlinkValue
                {
                    Key = plan.Key,
                    HyperlinkText = plan.HyperlinkText,
                    Value = plan.Value
                });
            }

            return frameHyperlinks;
        }

        private static List<WorkflowFrameSignatureValue> GetSignatures(RecordFrame frame)
        {
            var frameSignatures = new List<WorkflowFrameSignatureValue>();

            if (frame.SignatureValues == null)
            {
                return frameSignatures;
            }

            foreach (var sig in frame.SignatureValues)
            {
                frameSignatures.Add(new WorkflowFrameSignatureValue
                {
                    Key = sig.Key,
                    StorageKey = sig.StorageKey,
                    Value = sig.Value
                });
            }

            return frameSignatures;
        }
    }
}
