/*
 * A Grid that, after each size allocation, pads its top and bottom equally when its height exceeds
 * four thirds of its width.
 */
using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
    public class SquareGrid : Grid
    {
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var relation = height / width;

            if (relation > 1.3333333333333333) // 16/9 = 1.7777, 16/10 = 1.6, 4/3 = 1.3333
            {
                // Example: width 300 and height 600 give ratio 2, so the margins are 5 left and
                // right and 150 top and bottom.
                Margin = new Thickness(5, (height - width) / 2);
            }
            else
            {
                if (width > height)
                {
                    if (Margin.Top > 5)
                    {
                        if (Margin.Bottom > 5)
                        {
                            Margin = new Thickness(5, 5);
                        }
                    }
                }
            }
        }
    }

}
