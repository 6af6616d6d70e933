/*
 * Button whose content is the Image property shown as a 16x16 picture and whose opacity follows
 * IsEnabled.
 */
namespace VALDADEX
{
    /// <summary>
    /// 画像を表示するボタン。使えないときは半透明にする。
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            nameof(Image), typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, (d, e) =>
            {
                ((ImageButton)d).Content = new System.Windows.Controls.Image { Source = (ImageSource)e.NewValue, Width = 16, Height = 16 };
            }));

        public ImageButton()
        {
            // Enabled buttons show at full opacity, disabled ones at 0.4.
            IsEnabledChanged += (s, e) => Opacity = IsEnabled ? 1.0 : 0.4;
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
    }
}
