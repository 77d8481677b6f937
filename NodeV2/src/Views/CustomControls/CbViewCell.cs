/*
 * A ViewCell subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class CbViewCell:ViewCell
	{
		public CbViewCell()
		{
		}
	}
}
