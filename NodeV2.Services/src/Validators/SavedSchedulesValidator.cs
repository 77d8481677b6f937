/*
 * Validates a saved schedule's name: it must be non-null, at least four characters long and, by an
 * async check against the copy-program service, unused by other schedules. The custom message is
 * attached only to the uniqueness rule.
 */
using FluentValidation;
using NodeV2.Service.Interface;
using NodeV2.Services.Data;

namespace NodeV2.Services.Validators
{
    public class SavedSchedulesValidator : AbstractValidator<SavedSchedules>
    {
        public SavedSchedulesValidator(ICopyProgramService copyProgramService)
        {
            RuleFor(savedSchedule => savedSchedule.Name).NotNull().MinimumLength(4)
                .MustAsync(async (string name, System.Threading.CancellationToken cancellation) =>
                {
                    return await copyProgramService.IsScheduleNameUnique(name);
                })
                .WithMessage("This schedule name already exists. Please use a new name.");
        }
    }
}
