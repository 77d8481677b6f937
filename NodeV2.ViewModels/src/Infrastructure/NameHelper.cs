/*
 * Resolves display names for stations and programs from the current device state. A stored name
 * that is blank, or that equals the English default such as "Station 3" or "Program B", is
 * replaced by a translated label. Defaults therefore follow the app language, while custom names
 * are kept.
 */
using NodeV2.Service.Interface;
using NodeV2.Services;
using System;
using NodeV2.Language;

namespace NodeV2.ViewModels.Infrastructure
{
    public class NameHelper
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;

        public NameHelper(ITranslationService translationService, IDeviceStateManager deviceStateManager)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
        }

        public string GetStationNameByIndex(int index, bool abbreviate = false)
        {
            var data = _deviceStateManager.Current;
            string translatedStationName = _translationService.Translate("StationAndNumber", index + 1);
            // Indices at or past StationCount yield no stored name, so they fall back to the
            // translated numbered label.
            string stationName = index < data.Controller.StationCount ? data.Stations()[index].Name : null;
            if (string.IsNullOrWhiteSpace(stationName))
            {
                stationName = translatedStationName;
            }
            else if (stationName == $"Station {index + 1}")
            {
                // A stored "Station N" that matches this index is swapped for the translated
                // label. For example, index 2 named "Station 3" gets StationAndNumber formatted
                // with 3.
                stationName = _translationService.Translate("StationAndNumber", index + 1);
            }

            // With PmvEnabled, station 0 always gets the PmvAbbrev or SettingsPumpMasterValveLabel
            // translation, whatever name it has.
            if (_deviceStateManager.Current.Controller.PmvEnabled && index == 0)
            {
                if (abbreviate) {
                    return _translationService.Translate("PmvAbbrev");
                }
                return _translationService.Translate("SettingsPumpMasterValveLabel");
            }

            return stationName;

        }

        /// <summary>
        /// Always returns the numbered label, ignoring stored names and PmvEnabled.
        /// </summary>
        public string GetStationLabelByIndex(int index)
        {
            return _translationService.Translate("StationAndNumber", index + 1);
        }

        public string GetProgramNameByIndex(int index)
        {
            // Only indices 0 to 2, programs A to C, are valid. Any other index gives an
            // untranslated "Undefined".
            if (index < 0
                || index > 2)
                return "Undefined";

            var customName = _deviceStateManager.Current.Programs()[index].Name;
            var defaultLabel = GetProgramLabel(index);

            // Index 1 named "Program B", or left blank, returns the ProgramBLabel translation.
            if (string.IsNullOrWhiteSpace(customName) || customName == $"Program {GetProgramCode(index)}")
            {
                return defaultLabel;
            }

            return customName;
        }

        private char GetProgramCode(int index)
        {
            // 0, 1 and 2 map to 'A', 'B' and 'C'.
            return (char)('A' + index);
        }

        private string GetProgramLabel(int index)
        {
            Char programCode = GetProgramCode(index);
            return GetProgramLabel(programCode);
        }

        public string GetProgramLabel(char programCode)
        {
            string label;
            switch (programCode)
            {
                case 'C':
                    label = _translationService.Translate("ProgramCLabel");
                    break;
                case 'B':
                    label = _translationService.Translate("ProgramBLabel");
                    break;
                case 'A':
                    label = _translationService.Translate("ProgramALabel");
                    break;
                default:
                    // Codes other than 'A', 'B' and 'C' throw.
                    throw new ArgumentOutOfRangeException();
            }
            return label;
        }

        private int GetIndexFromProgramCode(char programCode)
        {
            // 'C' gives 2. A lowercase or other code gives an index outside 0 to 2, which
            // GetProgramNameByIndex turns into "Undefined".
            return programCode - 'A';
        }
        
        internal string GetProgramNameByCode(char programCode)
        {
            var index = GetIndexFromProgramCode(programCode);
            return GetProgramNameByIndex(index);
        }

    }
}
