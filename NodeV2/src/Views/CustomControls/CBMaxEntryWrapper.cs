/*
 * An Entry subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class CBMaxEntryWrapper : Entry
	{
		public CBMaxEntryWrapper()
		{
		}
    }
}
