/*
 * Wraps a DateTime key and a sequence of AlertViewModel items as an IGrouping, so alerts can be
 * bound as groups headed by a date. The sequence reference is stored as given, and every pass asks
 * it for a fresh enumerator, so a lazy query is re-run each time.
 */
using NodeV2.ViewModels.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NodeV2.ViewModels.Infrastructure
{
    public class AlertGroup : IGrouping<DateTime, AlertViewModel>
    {
        readonly DateTime _key;
        readonly IEnumerable<AlertViewModel> _vms;

        public AlertGroup(DateTime key, IEnumerable<AlertViewModel> vms)
        {
            _key = key;
            _vms = vms;
        }

        public DateTime Key
        {
            get { return _key; }
        }

        public IEnumerator<AlertViewModel> GetEnumerator()
        {
            return _vms.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _vms.GetEnumerator();
        }

        /// <summary>
        /// Writes the key on the first line, then one tab-indented line for each alert's
        /// DeviceName. An empty group yields only the key line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(_key.ToString());
            foreach (var vm in _vms)
            {
                sb.AppendLine("\t" + vm.DeviceName);
            }
            return sb.ToString();
        }
    }
}
