using System;
using System.Runtime.CompilerServices;
using NodeV2.Language;
using NodeV2.ViewModels.Enums;

namespace NodeV2.ViewModels.Schedule
{
    public class Day
    {
        //we need to reference a shared object for language selection which is an infrastructure object.
        public DaysOfWeek DayType { get; set; }

        /// <summary>
        /// Resolves the translator from the container on every read. The index is the enum member's
        /// position in declaration order, not its numeric value.
        /// </summary>
        public string Name
        {
            get
            {
                var translator = XLabs.Ioc.Resolver.Resolve<ITranslationService>();
                int dayOfWeekIndex = Array.IndexOf(Enum.GetValues(typeof(DaysOfWeek)), DayType);
                return translator.GetDayOfWeekFromInteger(dayOfWeekIndex);
            }
        }

        public bool IsSelected { get; set; }
    }
}
