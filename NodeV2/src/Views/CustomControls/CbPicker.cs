/*
 * A Picker that gives up keyboard focus when it is disposed and leaves visual-state handling to
 * its base class.
 */
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class CbPicker : Picker, System.IDisposable
	{
        protected override void ChangeVisualState()
        {
            _ = AutomationId;
		    base.ChangeVisualState();
        }
		public void Dispose ()
		{
			Unfocus ();
		}
	}
}
