// Job 16 (QR scan) from the project home against the sync server: a code opens a plan, a record, a record list or the
// workflow list; a code of another project or of no value is not assigned; and QrScanResult's parsing.
using System;
using System.Linq;
using Cirrious.CrossCore;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.ViewModels.Workflows;

namespace zallaLia.Tests.Core.Project
{
    [Collection("Mvx")]
    public class QrScanTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void ACodeOnSeveralPlansListsThemACodeOfNoRecordStartsTheWorkflowListAndAnUnknownCodeIsNotAssigned()
        {
            var qr = _app.OpenProject().QrScanViewModel;

            // "Level 1 - Lobby" given to a hotspot of Level 2 as well.
            Mvx.Resolve<IRepository<HotspotOptionGroupValueMapping>>().Save(new HotspotOptionGroupValueMapping { PlanHotspotID = 3, OptionGroupValueID = 4 });
            Assert.False(qr.ProcessOptionGroupValueId(4, true));
            var plans = _app.WaitFor<PlanListViewModel>().Plans;
            Assert.Equal(new[] { "Level 1", "Level 2" }, plans.Select(plan => plan.Name));
            plans[1].ListItemTappedCommand.Execute(null);
            Assert.Equal(new[] { 3 }, _app.WaitFor<PlanViewModel>().HotspotsFromQrCode);
            var shown = _app.Shown.Count;

            // "Pass with comments" is on no record and no hotspot: Android says "QR not assigned", elsewhere a new record starts.
            Assert.True(qr.ProcessOptionGroupValueId(14, true));
            Assert.Equal(shown, _app.Shown.Count);
            Assert.False(qr.ProcessOptionGroupValueId(14, false));
            Assert.Equal(14, _app.WaitFor<WorkflowListViewModel>().Workflows.First().OptionGroupValueIdFromQrCode);

            // A value of another project is not in this one.
            Assert.True(qr.ProcessOptionGroupValueId(999, true));
            Assert.Equal(shown + 1, _app.Shown.Count);
        }

        [Fact]
        public void QrCodesAreReadAsAppVersionProjectAndValue()
        {
            var known = QrScanResult.FromString("zallaLia:1:7:12");
            Assert.Equal(("zallaLia", 1, 7, 12, true), (known.AppName, known.Version, known.ProjectId, known.OptionGroupValueSyncId, known.IsKnownVersion));
            var later = QrScanResult.FromString("zallaLia:2:7:12");
            Assert.Equal((7, 12, false), (later.ProjectId, later.OptionGroupValueSyncId, later.IsKnownVersion));

            // Whatever is not such a code is a format error, which the scanner shows as "QR code not recognized".
            foreach (var text in new[] { "https://example.com/x", "zallaLia:1:7", "plain text", "zallaLia:1:seven:12" })
                Assert.Throws<FormatException>(() => QrScanResult.FromString(text));
        }
    }
}
