/*
 * Represents one selectable reminder choice: a duration and time unit, with display text
 * translated once at construction. It also carries a selection flag that raises change
 * notification, so a bound list can highlight the chosen row.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.ViewModels.Settings
{
	public class ChangeReminder : ViewModelBase
    {
		private bool _isSelected;

		public string Text { get; set; }

		public int Duration { get; set; }
		public TimeUnits TimeUnit { get; set; }

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				SetProperty(ref _isSelected, value);
			}
		}

		public ChangeReminder(int duration, TimeUnits timeUnit, ITranslationService translationService)
		{
			Duration = duration;
			TimeUnit = timeUnit;
			Text = translationService.TranslateDurationAndTimeUnit(duration, timeUnit);
		}
	}
}
