using System;

namespace NodeV2.Views.CustomControls
{
    /// <summary>
    /// Picker wheel that reports the new index with SelectedIndexChanged.
    /// </summary>
    public class CustomPicker : CbPicker
    {
        public CustomPicker()
        {
            base.SelectedIndexChanged += (sender, e) => SelectedIndexChanged?.Invoke(this, SelectedIndex);
        }

        public new event EventHandler<int> SelectedIndexChanged;

        public bool WrapSelectorWheel { get; set; }
    }
}
