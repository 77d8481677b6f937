/*
 * SQLite row for a named saved schedule with an auto-incremented id; the command model and both
 * dates are stored as JSON text.
 */
using SQLite;

namespace NodeV2.Services.Data
{
    public class SavedSchedules
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string CommandModel { get; set; }
        public string CreatedOn { get; set; }
        public string LastUsedDate { get; set; }
        public string NameOfDeviceJustPushedTo { get; set; }
    }
}
