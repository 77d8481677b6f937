/*
 * Bindable view state for one station: name, number, image, current state, and cycle and soak
 * values, each raising a change notification when set. One constructor builds it from a Station
 * model plus a separately supplied number. The parameterless one leaves every value at its
 * default.
 */
using NodeV2.Service.Interface;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Dashboard
{
    public class StationViewModel : ViewModelBase
    {
        private string _name;
        private ImageSource _stationImagePath;
        private int _stationNumber;
        private StationState _stationState;
        private int _cycle;
        private int _soak;

        public StationViewModel()
        {
        }

        public StationViewModel(Station station, int stationNumber)
        {
            Name = station.Name;
            StationNumber = stationNumber;
            // Begins with a new state whose remaining time is zero rather than a state taken from
            // the Station; the image is left unset here.
            StationState = new StationState {Remaining = 0};
            Cycle = station.Cycle;
            Soak = station.Soak;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public ImageSource StationImagePath
        {
            get => _stationImagePath;
            set => SetProperty(ref _stationImagePath, value);
        }

        public int StationNumber
        {
            get => _stationNumber;
            set => SetProperty(ref _stationNumber, value);
        }

        public StationState StationState
        {
            get => _stationState;
            set => SetProperty(ref _stationState, value);
        }

        public int Cycle
        {
            get => _cycle;
            set => SetProperty(ref _cycle, value);
        }

        public int Soak
        {
            get => _soak;
            set => SetProperty(ref _soak, value);
        }
    }
}
