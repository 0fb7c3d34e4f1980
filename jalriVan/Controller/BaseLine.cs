/*
 * Draws a one-unit-high horizontal divider from a BoxView, black and with no margin by default.
 */
using Xamarin.Forms;

namespace jalriVan.Controller
{
    /// <summary>
    /// 线控制器
    /// 分割线
    /// </summary>
    public class BaseLine : BoxView
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public BaseLine()
        {
            HeightRequest = 1;
            HorizontalOptions = LayoutOptions.StartAndExpand;
            this.BackgroundColor = Color.Black;
            this.Margin = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// 设置颜色
        /// </summary>
        public Color LineColor
        {
            // LineColor is only another name for BackgroundColor, so setting either one changes
            // the same drawn colour.
            set
            {
                this.BackgroundColor = value;
            }
            get
            {
                return this.BackgroundColor;
            }
        }



    }
}
