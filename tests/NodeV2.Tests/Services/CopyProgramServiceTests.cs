using System;
using System.Linq;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Services.Data;
using NodeV2.Services.Files;
using NodeV2.Services.Validators;
using Xunit;

namespace NodeV2.Tests.Services
{
    [Collection("Database")]
    public class CopyProgramServiceTests
    {
        private readonly DataService _data = new DataService(new TempFileService(), new MockMigrationsService());

        [Fact]
        public async Task SavedSchedules_NeedALongUniqueNameAndStayWithinTheLimit()
        {
            var copy = new CopyProgramService(await MockController.ConnectAsync(_data), _data);
            var validator = new SavedSchedulesValidator(copy);

            copy.SaveScheduleWithNameAndCreatedDate("Lawn", new DateTime(2024, 5, 1));
            await MockController.Until(async () => (await copy.GetScheduleList()).Count == 1);
            Assert.Equal(new DateTime(2024, 5, 1), Assert.Single(await copy.GetScheduleList()).CreatedDate);

            Assert.False((await validator.ValidateAsync(new SavedSchedules { Name = " LAWN" })).IsValid);
            Assert.False((await validator.ValidateAsync(new SavedSchedules { Name = "Bed" })).IsValid);
            Assert.True((await validator.ValidateAsync(new SavedSchedules { Name = "Beds" })).IsValid);

            for (var i = 1; i < 20; i++)
            {
                await _data.InsertDataAsync<SavedSchedules>(new SavedSchedules { Name = "Schedule " + i });
            }
            Assert.False(await copy.CanAddSchedule());

            await copy.DeleteScheduleById((await copy.GetScheduleList()).Single(s => s.Name == "Lawn").Id);
            Assert.True(await copy.CanAddSchedule());

            await copy.DeleteAllSchedules();
            Assert.Empty(await copy.GetScheduleList());
        }

        [Fact]
        public async Task PushingASavedSchedule_SendsItsProgramsStationsAndSeasonalAdjust()
        {
            var manager = await MockController.ConnectAsync(_data);
            var copy = new CopyProgramService(manager, _data);
            copy.SaveScheduleWithNameAndCreatedDate("Summer", DateTime.Now);
            await MockController.Until(async () => (await copy.GetScheduleList()).Count == 1);

            await manager.UpdateAsync(Commands.ProgramName('C', "Changed"));
            await manager.UpdateAsync(Commands.StationName(4, "Changed"));
            await manager.UpdateAsync(Commands.GlobalSeasonAdjust(50));

            await copy.PushSavedToDevice((await copy.GetScheduleList()).Single().Id);
            await manager.ReadAllAsync();

            Assert.Equal("Program C", manager.Current.Program_C.Name);
            Assert.Equal("Station 4", manager.Current.Station_4.Name);
            Assert.Equal(100, manager.Current.Controller.SeasonAdjust);
            Assert.Equal("NODE 0001", (await copy.GetScheduleList()).Single().NameOfDeviceJustPushedTo);
        }
    }
}
