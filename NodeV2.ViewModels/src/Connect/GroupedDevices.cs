/*
 * Keeps peripheral view models in two places: a flat FoundDevices list and observable groups keyed
 * by each item's ConnectionStateText. Add appends to the list, then joins the matching group or
 * creates a new one, which InsertGroup places so groups stay ordered by their first member's
 * ConnectionState. Remove takes the item out of the list and out of the group holding an item with
 * the same DeviceId, dropping that group once it is empty. Clear empties both, then adds back the
 * connected device, if there is one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using XamarinUniversity.Infrastructure;
using System.Collections.Generic;

namespace NodeV2.ViewModels.Connect
{
    public class GroupedDevices : ObservableCollection<GroupedObservableCollection<string, PeripheralViewModel>>
    {
        public List<PeripheralViewModel> FoundDevices { get; }
        public GroupedDevices() : base()
        {
            this.FoundDevices = new List<PeripheralViewModel>();
        }
        public bool ShouldRaiseNotifications { get; set; }

        public IEnumerable<PeripheralViewModel> Items()
        {
            return FoundDevices;
        }

        public void Add(PeripheralViewModel peripheralViewModel)
        {
            this.FoundDevices.Add(peripheralViewModel);
            // A group is created only when no group has this key, so keys stay unique and
            // SingleOrDefault finds at most one.
            var group = this.SingleOrDefault(g => g.Key == peripheralViewModel.ConnectionStateText);

            if (group == null)
            {
                group = new GroupedObservableCollection<string, PeripheralViewModel>(peripheralViewModel.ConnectionStateText)
                {
                    peripheralViewModel
                };

                this.InsertGroup(group);
            }
            else
            {
                group.Add(peripheralViewModel);
            }
        }

        /// <summary>
        /// Inserts before the first group whose state is not below the new group's, comparing enum
        /// values; if none qualifies, the group is appended. Example: groups Connected (1) and
        /// PreviouslyConnected (3) with a new Available (2) group: 1 &lt; 2 passes, 3 &lt; 2 fails,
        /// so it goes in at index 1.
        /// </summary>
        private void InsertGroup(GroupedObservableCollection<string, PeripheralViewModel> newGroup)
        {
            for (int i = 0; i < this.Count; i++)
            {
                var group = this[i];
                var groupState = group.First()?.ConnectionState;
                var newGroupState = newGroup.First()?.ConnectionState;

                if (!(groupState < newGroupState))
                {
                    base.Insert(i, newGroup);
                    return;
                }
            }
            base.Add(newGroup);
        }

        public PeripheralViewModel Clear()
        {
            // SingleOrDefault expects at most one Connected device in the list.
            var connectedDevice = FoundDevices.SingleOrDefault(d => d.ConnectionState == DisplayedConnectionState.Connected);
            FoundDevices.Clear();
            base.Clear();
            if (connectedDevice != null)
                this.Add(connectedDevice);
            return connectedDevice;
        }

        public void Remove(PeripheralViewModel existing)
        {
            if (this.FoundDevices.Contains(existing))
                this.FoundDevices.Remove(existing);

            foreach (var groupedCollection in this)
            {
                foreach (var peripheralViewModel in groupedCollection)
                {
                    // Matches on DeviceId and removes the instance held in the group.
                    if (peripheralViewModel.Peripheral.DeviceId == existing.Peripheral.DeviceId)
                    {
                        groupedCollection.Remove(peripheralViewModel);
                        if (groupedCollection.Count == 0)
                            base.Remove(groupedCollection);
                        // Returning at once keeps both loops from moving on after the collections
                        // they enumerate have changed.
                        return;
                    }
                }
            }
        }
    }
}
