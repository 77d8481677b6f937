/*
 * Checks that CopyProgramService saves a named schedule with the creation date it is given, and
 * that it refuses further schedules once the database holds twenty. The class shares the Database
 * collection with the other DataService users.
 */
using System;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Services.Data;
using NodeV2.Services.Files;
using Xunit;

namespace NodeV2.Tests.Services
{
    [Collection("Database")]
    public class CopyProgramServiceTests
    {
        private readonly DataService _data = new DataService(new TempFileService(), new MockMigrationsService());

        [Fact]
        public async Task SavedSchedules_StayWithinTheLimit()
        {
            var copy = new CopyProgramService(await MockController.ConnectAsync(_data), _data);

            copy.SaveScheduleWithNameAndCreatedDate("Lawn", new DateTime(2024, 5, 1));
            // The save is not awaited, so the test polls until the list shows the one entry.
            await MockController.Until(async () => (await copy.GetScheduleList()).Count == 1);
            Assert.Equal(new DateTime(2024, 5, 1), Assert.Single(await copy.GetScheduleList()).CreatedDate);

            // Nineteen inserts plus the saved schedule make twenty rows, at which point
            // CanAddSchedule returns false.
            for (var i = 1; i < 20; i++)
            {
                await _data.InsertDataAsync<SavedSchedules>(new SavedSchedules { Name = "Schedule " + i });
            }
            Assert.False(await copy.CanAddSchedule());
        }
    }
}
