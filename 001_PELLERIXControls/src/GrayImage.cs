/*
 * Shows a bitmap either as it is or as a greyscale copy, switched by the Grayscale property. Each
 * of the two dependency properties has a change callback that sets the inherited Source and
 * OpacityMask. The grey copy is built only when needed and is kept in grayBitmap until
 * OriginalSource changes. Gray8 has no alpha channel, so the original bitmap is used as an opacity
 * mask to keep its transparent areas transparent.
 */
using System.Windows.Media.Effects;

namespace PELLERIX.Controls;

public class GrayImage : Image
{
    public static readonly DependencyProperty OriginalSourceProperty = DependencyProperty.Register("OriginalSource", typeof(BitmapSource), typeof(GrayImage), new PropertyMetadata(null, (o, e) => { (o as GrayImage).OriginalSourceChanged(e); }));
    public static readonly DependencyProperty GrayscaleProperty = DependencyProperty.Register("Grayscale", typeof(bool), typeof(GrayImage), new PropertyMetadata(false, (o, e) => { (o as GrayImage).GrayscaleChanged(e); }));

    /// <summary>
    /// Cached grey conversion of the current OriginalSource; null before one is built and after the
    /// source changes.
    /// </summary>
    private FormatConvertedBitmap grayBitmap;

    public GrayImage()
    {
    }

    public BitmapSource OriginalSource
    {
        get { return (BitmapSource)GetValue(OriginalSourceProperty); }
        set { SetValue(OriginalSourceProperty, value); }
    }

    public bool Grayscale
    {
        get { return (bool)GetValue(GrayscaleProperty); }
        set { SetValue(GrayscaleProperty, value); }
    }

    private void GrayscaleChanged(DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue != (bool)e.OldValue)
        {
            if (OriginalSource is null)
            {
                // Nothing to convert yet. Setting OriginalSource later builds the grey copy,
                // since its callback reads Grayscale.
                Source = null;
                OpacityMask = null;
            }
            else if (Grayscale)
            {
                // Reuses the cached copy when Grayscale is turned off and on again while the
                // source stays the same.
                if (grayBitmap == null)
                    createGrayscale();

                Source = grayBitmap;
                OpacityMask = new ImageBrush(OriginalSource);
            }
            else
            {
                Source = OriginalSource;
                OpacityMask = null;
            }
        }
    }

    private void createGrayscale()
    {
        grayBitmap = new FormatConvertedBitmap();
        // Source and DestinationFormat must be set between BeginInit and EndInit; the conversion
        // uses them once EndInit runs.
        grayBitmap.BeginInit();
        grayBitmap.Source = OriginalSource;
        grayBitmap.DestinationFormat = PixelFormats.Gray8;
        grayBitmap.AlphaThreshold = 0;
        grayBitmap.EndInit();
    }

    private void OriginalSourceChanged(DependencyPropertyChangedEventArgs e)
    {
        // Cleared first so that a grey copy of the previous image is never shown for the new one.
        grayBitmap = null;
        if (OriginalSource is null)
        {
            Source = null;
            OpacityMask = null;
            return;
        }
        else
        {
            if (Grayscale)
            {
                createGrayscale();
                Source = grayBitmap;
                OpacityMask = new ImageBrush(OriginalSource);
            }
            else
            {
                Source = OriginalSource;
                OpacityMask = null;
            }
        }
    }
}
