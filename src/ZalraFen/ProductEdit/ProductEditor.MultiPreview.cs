/*
 * Builds the multi-opening frame preview for ProductEditor and the templates for its removable
 * list items. MultiFramePreview reads the current entry of Variables.MultiList. It prices that
 * entry, draws the mat and moulding into a bitmap, and lines up each opening's overlay image on
 * top of it. It then saves a snapshot of editGrid to the cache. Last, it queues
 * RebuildChoosePhotoButtons, which reads the Canvas positions the overlays were given, so the
 * buttons follow the overlays. The state these methods share is editGrid, overlayList and
 * CurrentIndex.
 */
using Avalonia.Controls;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor : UserControl
{
    /// <summary>
    /// The property returns a new template on every read. Each item becomes a grid holding centred
    /// text and a right-aligned "x" button. Both carry the item's Id in Tag through reflection
    /// bindings, so ItemRemoveButton_OnClick can tell which item was clicked. The -11 margin
    /// stretches the grid 11 units past each side of the space its container gives it.
    /// </summary>
    private FuncDataTemplate<object> RemovableItemTemplate => new FuncDataTemplate<object>((item, scope) =>
    {
        var itemGrid = new Grid
        {
            Margin = new Thickness(-11, 0, -11, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        var itemText = new TextBlock
        {
            Height = 18,
            FontSize = 14,
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        itemText.Bind(TagProperty, new ReflectionBinding("Id"));
        itemText.Bind(TextBlock.TextProperty, new ReflectionBinding("Text"));
        itemGrid.Children.Add(itemText);
        // The ARGB value has alpha zero, so the button background is fully transparent and only
        // the "x" shows.
        var removeButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF)
        };
        removeButton.Bind(TagProperty, new ReflectionBinding("Id"));
        removeButton.Click += ItemRemoveButton_OnClick;
        // Binding to the resource observable keeps the foreground following the Level5Brush
        // resource if it changes later, instead of reading it once.
        removeButton.Bind(Button.ForegroundProperty, removeButton.GetResourceObservable("Level5Brush"));
        removeButton.FontSize = 14;
        removeButton.Content = "x";
        itemGrid.Children.Add(removeButton);
        return itemGrid;
    });

    /// <summary>
    /// A UniformGrid with one row puts every item side by side in equal-width cells.
    /// </summary>
    private FuncTemplate<Panel> SingleRowItemsPanel =>
        new FuncTemplate<Panel>(() => new UniformGrid { Margin = new Thickness(0), Rows = 1 });

    private FuncTemplate<Panel> CentredWrapItemsPanel =>
        new FuncTemplate<Panel>(() => new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center });

    /// <summary>
    /// Runs in three stages. First it sizes and draws the mat and moulding for the current multi
    /// item. Then it positions and fits one overlay per opening over the drawn image. Finally it
    /// snapshots editGrid for caching. It always returns the constant "nothing".
    /// </summary>
    private async Task<String> MultiFramePreview(bool reset)
    {
        MountListBox.IsVisible = false;
        OverlayImageBorder.IsVisible = false;
        MainImageBorder.IsVisible = true;
        decimal dWidth = Variables.MultiList[CurrentIndex].Width;
        decimal dHeight = Variables.MultiList[CurrentIndex].Height;
        double dMouldingWidth = Variables.MouldingList[Variables.MultiList[CurrentIndex].MouldingIndex].mouldingWidth;
        int mI = Variables.MultiList[CurrentIndex].MouldingIndex;
        int mC = Variables.MultiList[CurrentIndex].MatColourIndex;
        int glass = Variables.MultiList[CurrentIndex].GlassType;
        bool floating = Variables.MultiList[CurrentIndex].Floating;
        bool sample = Variables.MultiList[CurrentIndex].Sample;
        TextOverlay.IsVisible = false;
        var selectedMoulding = Variables.MouldingList[mI];
        // The price uses the shared multiFrameMatWidthForPrice, not any width taken from the
        // openings.
        doPrice(Functions.framePrice(decimal.ToDouble(dWidth), decimal.ToDouble(dHeight), Variables.multiFrameMatWidthForPrice,
            mC, selectedMoulding.mouldingCategory, glass, sample));
        double dm1W = selectedMoulding.mouldingWidth;
        int pictureWidthPixels = 0;
        int pictureHeightPixels = 0;
        int border = 0;
        // The outer frame is the picture size plus one moulding width on each side.
        var frameWi = decimal.ToDouble(dWidth) + (dm1W * 2);
        var frameHi = decimal.ToDouble(dHeight) + (dm1W * 2);
        var frameRa = frameWi / frameHi;

        // Fits the frame to editGrid by aspect ratio. Example: picture 20x16 with moulding 2 gives
        // a 24x20 frame, ratio 1.2. On a 600x400 grid, 1.2*400=480 is not more than 600, so height
        // limits. With quality 2 that gives picture height 16/20*400*2=640, width 20/16*640=800,
        // and border 2/20*400*2=80.
        if (frameRa * editGrid.Bounds.Height > editGrid.Bounds.Width)
        {
            var dm1PropW = (double)dWidth / frameWi;
            var dm1PerW = dm1W / frameWi;
            // Width-limited case: the picture area gets its share of the grid width times quality,
            // and the picture height follows from the picture's own aspect ratio.
            pictureWidthPixels = MyRound(dm1PropW * editGrid.Bounds.Width * quality);
            pictureHeightPixels = MyRound((double)dHeight / (double)dWidth * pictureWidthPixels);
            border = MyRound(dm1PerW * editGrid.Bounds.Width * quality);
        }
        else
        {
            var dm1PropH = (double)dHeight / frameHi;
            var dm1PerH = dm1W / frameHi;
            pictureHeightPixels = MyRound(dm1PropH * editGrid.Bounds.Height * quality);
            pictureWidthPixels = MyRound((double)dWidth / (double)dHeight * pictureHeightPixels);
            border = MyRound(dm1PerH * editGrid.Bounds.Height * quality);
        }

        {
            // With scale 1 the bitmap's pixel size equals picture plus two borders, so 960x800 in
            // the example above.
            RenderTargetBitmap rtB = new RenderTargetBitmap(
                PixelSize.FromSize(new Size(pictureWidthPixels + (border * 2), pictureHeightPixels + (border * 2)),
                    1));
            using (DrawingContext ctx = rtB.CreateDrawingContext())
            {
                Avalonia.Media.Color matCol = Avalonia.Media.Colors.White;
                Avalonia.Media.Color? matCol2 = null;
                // Mat colour codes: 1 and 4 are single colours and 5 is black. Codes 2 and 3 pair
                // a main colour with a second one for the band round each opening. Any other code
                // stays white.
                if (mC == 1)
                    matCol = Avalonia.Media.Colors.White;
                else if (mC == 2){
                    matCol = Avalonia.Media.Colors.White;
                    matCol2 = Avalonia.Media.Colors.Black;
                }
                else if (mC == 3){
                    matCol = Avalonia.Media.Colors.Black;
                    matCol2 = Avalonia.Media.Colors.White;
                }
                else if (mC == 4)
                    matCol = Color.FromRgb(255, 255, 247);
                else if (mC == 5)
                    matCol = Avalonia.Media.Colors.Black;
                var bg = new SolidColorBrush(matCol, 1);
                SolidColorBrush bg2 = null;
                // matCol2 is set in exactly the two branches this test matches.
                if (mC == 2 || mC == 3)
                    bg2 = new SolidColorBrush((Avalonia.Media.Color)matCol2, 1);
                // The mat starts as the whole bitmap; openings are cut out of it below.
                var baseRect = new Rect(0, 0, border * 2 + pictureWidthPixels, border * 2 + pictureHeightPixels);
                var geometryGroupMat = new GeometryGroup();
                var geometryRectMat = new RectangleGeometry(baseRect);
                var geometryGroup = new GeometryGroup();
                PPMultiOpening[] openings = Variables.MultiList[CurrentIndex].Openings;
                for (int i = 0; i < openings.Length; i++)
                {
                    PPMultiOpening iO = openings[i];
                    double offsetX = iO.OffsetX;
                    double offsetY = iO.OffsetY;
                    double zoom = iO.Zoom;
                    // Opening size and position become fractions of the picture, then scale to
                    // picture pixels, offset by the border.
                    double ow = (double)iO.Width / (double)dWidth;
                    double oh = (double)iO.Height / (double)dHeight;
                    double xFraction = (double)iO.XPos / (double)dWidth;
                    double yFraction = (double)iO.YPos / (double)dHeight;
                    int openingWFrame = MyRound(ow * pictureWidthPixels);
                    int openingHFrame = MyRound(oh * pictureHeightPixels);
                    int xFrame = MyRound(xFraction * pictureWidthPixels);
                    int yFrame = MyRound(yFraction * pictureHeightPixels);
                    geometryGroup.Children.Add(new RectangleGeometry(new Rect(border + xFrame, border + yFrame,
                        openingWFrame, openingHFrame)
                    ));
                    switch (mC)
                    {
                        case 1:
                        case 4:
                            break;
                        default:
                        {
                            if (mC == 2 || mC == 3)
                            {
                                // bM is 0.1 of the moulding's measuring unit, turned into pixels
                                // using border as the pixel size of one moulding width. With
                                // moulding 2 and border 80, that is ceil(0.1/2*80)=4 pixels.
                                int bM = (int)Math.Ceiling(0.1 / dMouldingWidth * border);
                                geometryGroupMat.Children.Add(new RectangleGeometry(new Rect(
                                    border + xFrame - bM,
                                    border + yFrame - bM, openingWFrame + bM * 2, openingHFrame + bM * 2)));
                            }

                            break;
                        }
                    }
                    // Overlays are matched to openings by comparing Tag and Key as strings.
                    ZoomBorder overlay = overlayList.Find(x => x.Tag.ToString() == iO.Key.ToString());
                    overlay.Width = openingWFrame;
                    overlay.Height = openingHFrame;
                    var topOffset = (editGrid.Bounds.Height - MainImageBorder.Height) / 2;
                    var leftOffset = (editGrid.Bounds.Width - MainImageBorder.Width) / 2;
                    Canvas.SetTop(overlay, topOffset + border + yFrame);
                    Canvas.SetLeft(overlay, leftOffset + border + xFrame);
                    double xPos = decimal.ToDouble(iO.XPos);
                    double yPos = decimal.ToDouble(iO.YPos);
                    double iWidth = decimal.ToDouble(iO.Width);
                    var iH = decimal.ToDouble(iO.Height);
                    // This repeats the frame-aspect fit in display units without quality, sizing
                    // the on-screen image that overlays are placed against.
                    var ra = (dm1W * 2 + decimal.ToDouble(dWidth)) / (dm1W * 2 + decimal.ToDouble(dHeight));
                    // The same fit in display units. With ratio 1.2 on a 600x400 grid, the width
                    // is 480 and fits, so the display is 480x400. A ratio over 1.5 would clamp the
                    // width to 600 instead.
                    double displayWidth = ra * editGrid.Bounds.Height;
                    var displayHeight = editGrid.Bounds.Height;
                    if (displayWidth > editGrid.Bounds.Width)
                    {
                        displayWidth = editGrid.Bounds.Width;
                        displayHeight = editGrid.Bounds.Width / ra;
                    }
                    // The overlay gets the opening's share of the frame width, and its height
                    // follows the opening's aspect. Opening 8x10 on the 24-wide frame gives
                    // 480*8/24=160 by 160*10/8=200.
                    var appImgW = displayWidth * (iWidth / (dm1W * 2 + decimal.ToDouble(dWidth)));
                    var appImgH = (iH / iWidth) * appImgW;
                    var centreX = displayWidth / 2;
                    var centreY = displayHeight / 2;
                    // Offsets from the image centre to the opening centre, using frame fractions
                    // that include the moulding.
                    var padX = centreX - displayWidth * (((dm1W + xPos) / (dm1W * 2 + decimal.ToDouble(dWidth))));
                    var padY = centreY - (displayHeight * ((dm1W + yPos) / (dm1W * 2 + decimal.ToDouble(dHeight))));
                    // After these subtractions, padX and padY are how far the image centre lies
                    // from the opening centre. With xPos 2 and yPos 3, padX is 240-480*4/24-80=80
                    // and padY is 200-400*5/20-100=0.
                    padY -= appImgH / 2;
                    padX -= appImgW / 2;
                    MainImageBorder.Width = displayWidth;
                    MainImageBorder.Height = displayHeight;
                    MainImage.Width = displayWidth;
                    MainImage.Height = displayHeight;
                    overlay.Width = appImgW;
                    overlay.Height = appImgH;
                    // When the file is missing, the overlay keeps whatever Source it already had.
                    if (File.Exists(iO.Location))
                    {
                        ((Image)overlay.Child).Source = new Bitmap(iO.Location);
                    }

                    if (((Image)overlay.Child).Source != null)
                    {
                        var imageRatio = ((Image)overlay.Child).Source.Size.Width / ((Image)overlay.Child).Source.Size.Height;
                        // Cover fit: the image fills the opening on one axis and overflows on the
                        // other. A 1.5-ratio image in the 160x200 opening needs 1.5*200=300 > 160,
                        // so it becomes 300 wide by 200 high.
                        if (imageRatio * appImgH > appImgW)
                        {
                            ((Image)overlay.Child).Height = overlay.Height;
                            ((Image)overlay.Child).Width = overlay.Height * imageRatio;
                        }
                        else
                        {
                            ((Image)overlay.Child).Width = overlay.Width;
                            ((Image)overlay.Child).Height = overlay.Width / imageRatio;
                        }
                    }
                    // The frame image is centred in editGrid, so its left edge in the example is
                    // (600-480)/2=60.
                    topOffset = (editGrid.Bounds.Height - MainImageBorder.Height) / 2;
                    Canvas.SetTop(MainImageBorder, topOffset);
                    leftOffset = (editGrid.Bounds.Width - MainImageBorder.Width) / 2;
                    Canvas.SetLeft(MainImageBorder, leftOffset);
                    topOffset = (editGrid.Bounds.Height - overlay.Height) / 2;
                    leftOffset = (editGrid.Bounds.Width - overlay.Width) / 2;
                    // The overlay is centred in the grid, then shifted by the pad. For the left
                    // edge, (600-160)/2-80=140, which is 60 plus 480*4/24, the opening's left edge
                    // on the image.
                    Canvas.SetTop(overlay, topOffset - padY);
                    Canvas.SetLeft(overlay, leftOffset - padX);
                    var translateTransform = overlay.GetTranslateTransform(overlay.Child);
                    var scaleTransform = overlay.GetScaleTransform(overlay.Child);
                    scaleTransform.ScaleX = zoom;
                    scaleTransform.ScaleY = zoom;
                    // Offsets are fractions of the child size. The absolute value makes the shift
                    // always leftward and upward, whatever the stored sign.
                    translateTransform.X = -Math.Abs(offsetX * overlay.Child.Width);
                    translateTransform.Y = -Math.Abs(offsetY * overlay.Child.Height);
                }

                // Exclude takes every opening rectangle out of the mat rectangle, leaving holes.
                var combinedRectangles =
                    new CombinedGeometry(GeometryCombineMode.Exclude, geometryRectMat, geometryGroup);
                
                // The clip stays in force for all drawing that follows, so nothing is painted
                // inside the openings. The enlarged rectangles therefore show only as a ring bM
                // pixels wide round each hole.
                ctx.PushGeometryClip(combinedRectangles);
                ctx.DrawRectangle(bg, null, baseRect);
                if (mC == 2 || mC == 3)
                    ctx.DrawGeometry(bg2, null, geometryGroupMat);
                DrawMouldingNew(ctx, selectedMoulding, frameWi, frameHi, pictureWidthPixels, pictureHeightPixels, 0, border);
                
            }
            
            
            // Awaiting the delay lets the UI thread apply the new source and sizes before editGrid
            // is rendered into a bitmap.
            MainImage.Source = rtB;
            await Task.Delay(500);
            
            // The snapshot's size is the grid bounds truncated to whole pixels.
            rtB = new RenderTargetBitmap(new PixelSize((int)editGrid.Bounds.Width, (int)editGrid.Bounds.Height));
            rtB.Render(editGrid);
            // The key is read here so the background cache call keeps this item's key.
            var key = Variables.MultiList[CurrentIndex].Key;
            _ = Task.Run(() => CacheImage(rtB, "multi", key));
            // The rebuild touches controls, so it is marshalled to the UI thread. It reads
            // MultiList[CurrentIndex] when it runs, not when it is queued.
            _ = Task.Run(() =>
                Dispatcher.UIThread.Invoke(() => RebuildChoosePhotoButtons(Variables.MultiList[CurrentIndex].Openings)));
            return "nothing";
        }
    }

    /// <summary>
    /// Rebuilds the buttons over the multi openings: each opening without a photo gets a button in
    /// its centre that opens the file picker for that opening. A button is removed with its
    /// opening's overlay, and the next rebuild removes the rest.
    /// </summary>
    private void RebuildChoosePhotoButtons(PPMultiOpening[] openings)
    {
        // ToList takes a copy, so removing children does not disturb the enumeration.
        foreach (Button old in editGrid.Children.OfType<Button>().ToList())
        {
            editGrid.Children.Remove(old);
        }

        foreach (PPMultiOpening opening in openings)
        {
            ZoomBorder overlay = overlayList.Find(x => x.Tag.ToString() == opening.Key.ToString());
            // The overlays may already be gone when this runs after another item was opened.
            if (overlay == null || File.Exists(opening.Location))
            {
                continue;
            }

            // The centre comes from the Canvas position and size that MultiFramePreview last gave
            // the overlay.
            var centre = new Point(Canvas.GetLeft(overlay) + overlay.Width / 2, Canvas.GetTop(overlay) + overlay.Height / 2);
            var button = new Button { Content = "Choose photo", Width = 120, Height = 32, HorizontalContentAlignment = HorizontalAlignment.Center };
            // The handler captures this iteration's centre and overlay, so each button opens the
            // picker for its own opening.
            button.Click += (s, e) => fileDialog(centre, overlay);
            // Only an overlay taken out of editGrid takes its button along; when the whole editor
            // leaves the window, editGrid keeps both.
            overlay.DetachedFromVisualTree += (s, e) =>
            {
                if (overlay.Parent == null)
                    editGrid.Children.Remove(button);
            };
            // Subtracting half of the 120x32 size centres the button on the opening.
            Canvas.SetLeft(button, centre.X - button.Width / 2);
            Canvas.SetTop(button, centre.Y - button.Height / 2);
            editGrid.Children.Add(button);
        }
    }
}
