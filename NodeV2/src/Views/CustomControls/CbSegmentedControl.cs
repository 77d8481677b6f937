/*
 * A subclass of the plugin's SegmentedControl that adds no members of its own.
 */
using Plugin.Segmented.Control;

namespace NodeV2.Views.CustomControls
{
	public class CbSegmentedControl : SegmentedControl
	{
		public CbSegmentedControl()
		{
		}
	}
}
