// Job 17 (calendars; progress schedules) from the project home against the sync server, and the rules they rest on.
using System;
using System.Linq;
using Cirrious.CrossCore;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;

namespace zallaLia.Tests.Core.Project
{
    /// <summary>
    /// Joins the Mvx collection because each test opens a project through the harness and resolves
    /// services from the static container.
    /// </summary>
    [Collection("Mvx")]
    public class CalendarAndScheduleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class once for each test, so every test gets a fresh harness, and
        /// Dispose tears it down afterwards.
        /// </summary>
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void TheCalendarListsTheRecordsOfEachDayAndStepsToTheNextDayWithRecordsWithinAYear()
        {
            var calendar = _app.OpenProject().CalendarViewModel.ActiveCalendar;

            Assert.Equal("Inspections and targets", calendar.Name);
            // Any date within March yields the month view, which has one day entry per day of the
            // month, so 31 here.
            var march = calendar.GetMonthViewModel(new DateTime(2025, 3, 20));
            Assert.Equal(31, march.Days.Count);
            // Only days holding records are kept, each with its record IDs sorted and joined by
            // spaces, so 14 March reads "2 10".
            Assert.Equal(new[] { (5, "5"), (6, "6"), (14, "2 10"), (28, "12") },
                march.Days.Where(day => day.Records.Any()).Select(day => (day.Date.Day, string.Join(" ", day.Records.Select(record => record.ObjectID).OrderBy(id => id)))));
            Assert.Equal("2", calendar.GetSubtextForDay(new DateTime(2025, 3, 14)));
            // Stepping back from 14 March skips the empty days in between and lands on 6 March,
            // the previous day in the list above.
            Assert.Equal(new DateTime(2025, 3, 6), calendar.GetPreviousDayWithRecords(new DateTime(2025, 3, 14)));
            // No records fall within the year after 28 March.
            Assert.False(calendar.AreRecordsWithinNextYear(new DateTime(2025, 3, 28)));

            // Sought within a year: the first record is on 21 February 2025, 366 days after 21 February 2024.
            Assert.Equal(new DateTime(2025, 2, 21), calendar.GetNextDayWithRecords(new DateTime(2024, 2, 22)));
            // Seen from 22 February 2024, that record is 365 days away and is found; seen from the
            // 21st, it is 366 days away and lies past the year.
            Assert.False(calendar.AreRecordsWithinNextYear(new DateTime(2024, 2, 21)));
            // A time of day on the date still finds that day's records, so the lookup goes by date
            // alone.
            Assert.Equal(new[] { 2, 10 }, calendar.GetDay(new DateTime(2025, 3, 14, 17, 0, 0)).Records.Select(record => record.ObjectID).OrderBy(id => id));
        }

        [Fact]
        public void AUnitWithoutStepRecordsYetHasARowOfEmptySteps()
        {
            _app.OpenProject();
            // Removing the step links of record 8 leaves that unit with no step records.
            Mvx.Resolve<IDataContext>().UserDatabaseConnection.Execute("DELETE FROM StepAssociation WHERE RowRecordID = 8");

            // The schedule for ID 1 is built from the database as just edited.
            var rows = Mvx.Resolve<IProgressScheduleService>().Get(1).Rows;

            // Both rows still get two step cells, so the row without step records stays in place
            // with null cells instead of being dropped.
            Assert.Equal(new[] { 2, 2 }, rows.Select(row => row.StepCells.Count));
            Assert.Equal(new[] { "UNIT-2" }, rows.Where(row => row.StepCells.All(cell => cell == null)).Select(row => row.InfoCells[0].Value));
        }

        [Fact]
        public void ARowLackingAFieldKeepsItsCellsUnderTheirColumnsAndRowsSortByRecordIdBehindAHyphenatedPrefix()
        {
            _app.OpenProject();
            var database = Mvx.Resolve<IDataContext>().UserDatabaseConnection;
            database.Execute("UPDATE RecordDefinition SET FieldPrefix = 'UNIT-B' WHERE ID = 3");
            database.Execute("UPDATE Record SET RecordID = 10 WHERE ID = 8");
            // Record 7 loses its Unit field value, which leaves its row one field short.
            database.Execute("DELETE FROM RecordField WHERE RecordID = 7 AND RecordFieldDefinitionID = (SELECT ID FROM RecordFieldDefinition WHERE Name = 'Unit')");

            var rows = Mvx.Resolve<IProgressScheduleService>().Get(1).Rows;

            Assert.Equal(new[] { "UNIT-B-1", "UNIT-B-10" }, rows.Select(row => row.InfoCells[0].Value));
            // The row without a Unit value holds null in its second info cell while its third cell
            // keeps its value, so later cells are not shifted left.
            Assert.Equal(new[] { (null, "1"), ("Apartment 102", "1") }, rows.Select(row => (row.InfoCells[1].Value, row.InfoCells[2].Value)));
        }

        [Fact]
        public void EachStepIsColouredByTheIndicatorsOfItsOwnRecordDefinition()
        {
            _app.OpenProject();
            var database = Mvx.Resolve<IDataContext>().UserDatabaseConnection;
            // Tiling is fulfilled by Units from now on, whose progress indicator paints every status purple.
            database.Execute("UPDATE StepDefinition SET FulfillingRecordDefinitionID = 3 WHERE Title = 'Tiling'");
            // Records 10 and 12 move to definition 3, so their steps read definition 3's
            // indicators.
            database.Execute("UPDATE Record SET RecordDefinitionID = 3 WHERE ID IN (10, 12)");
            // Definition 3 gets a copy of every existing completion row, and the next statement
            // gives each copy one indicator spanning 0 to 100.
            database.Execute(@"INSERT INTO RecordDefinitionCompletionInformation (RecordDefinitionID, CompletionFieldID, CompletionType, HasTargetDate)
                SELECT 3, CompletionFieldID, CompletionType, HasTargetDate FROM RecordDefinitionCompletionInformation");
            database.Execute(@"INSERT INTO ProgressTaskCompletionIndicator (RecordDefinitionCompletionInformationID, BarStart, BarEnd, BarColour)
                SELECT ID, 0, 100, 5 FROM RecordDefinitionCompletionInformation WHERE RecordDefinitionID = 3");

            var rows = Mvx.Resolve<IProgressScheduleService>().Get(1).Rows;

            // Only the second step changes, and it changes in both rows; the first step keeps the
            // green and orange of its own definition's indicators.
            Assert.Equal(new[] { (Colour.Green, Colour.Purple), (Colour.Orange, Colour.Purple) }, rows.Select(row => (row.StepCells[0].CompletionColour, row.StepCells[1].CompletionColour)));
        }
    }
}
