/*
 * Groups peripheral view models under one displayed connection state. It exposes them as an
 * IGrouping so that grouped lists can show a header for each state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NodeV2.ViewModels.Infrastructure
{
    public class DeviceGroup : IGrouping<DisplayedConnectionState, Connect.PeripheralViewModel>
    {
        private readonly DisplayedConnectionState _key;
        private readonly IEnumerable<Connect.PeripheralViewModel> _vms;

        public DeviceGroup(DisplayedConnectionState key, IEnumerable<Connect.PeripheralViewModel> vms)
        {
            _key = key;
            // The sequence is kept, not copied, so a lazy query is evaluated again on each
            // enumeration.
            _vms = vms;
        }

        public DisplayedConnectionState Key => _key;

        public IEnumerator<Connect.PeripheralViewModel> GetEnumerator()
        {
            return _vms.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _vms.GetEnumerator();
        }

        /// <summary>
        /// Yields the key on one line, then each device name on its own tab-indented line.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(_key.ToString());
            foreach (var vm in _vms)
            {
                sb.AppendLine("\t" + vm.DeviceName);
            }
            return sb.ToString();
        }
    }
}
