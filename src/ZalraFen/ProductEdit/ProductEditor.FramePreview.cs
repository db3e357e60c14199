/*
 * Builds the framed preview in the product editor. It reads the selected item from the list that
 * `currentLeftMenu` points at, using `CurrentIndex`, and shows that item's price through
 * `doPrice`. It then sizes and centres two stacked borders inside `editGrid`: one for the whole
 * frame and one for the picture opening. The mat or border and the moulding are painted into a
 * bitmap at `quality` times the layout size. After a pause, the whole grid is snapshotted and
 * passed to `CacheImage` on a background task. The nested classes are small property holders for
 * item data.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Interactivity;
using System.Threading.Tasks;
using Avalonia.Markup.Xaml;
using System;
using Avalonia.Controls.Shapes;
using System.IO;

namespace ZalraFen.ProductEdit
{
    public partial class ProductEditor : UserControl
    {
        /// <summary>
        /// A plain holder for an id, a label and decimal dimensions; `Text` starts as null despite
        /// its non-nullable type, so it must be assigned before it is read.
        /// </summary>
        public class TabItem
        {
            public int Id { get; set; }
            public string Text { get; set; } = null!;
            public decimal Width { get; set; }
            public decimal Height { get; set; }
        }
        /// <summary>
        /// Holds mat and opening sizes in decimals, a required mat brush (null until assigned, like
        /// `Text` above) and an optional bitmap.
        /// </summary>
        public class MountItem
        {
            public int Id { get; set; }
            public decimal MatWidth { get; set; }
            public decimal MatHeight { get; set; }
            public decimal OpeningWidth { get; set; }
            public decimal OpeningHeight { get; set; }
            public SolidColorBrush MatColour { get; set; } = null!;
            public Bitmap? TheImage { get; set; }
        }
        /// <summary>
        /// A holder for a display name, a numeric value, an enabled flag and a position; `Name`
        /// must be assigned before it is read.
        /// </summary>
        public class frameStyleSelectorItem
        {
            public string Name { get; set; } = null!;
            public int Value { get; set; }
            public bool IsEnabled { get; set; }
            public int Index { get; set; }
        }
        /// <summary>
        /// It sets control properties, so it has to run on the UI thread. `reset` forces the
        /// overlay picture to be reloaded from disk. The returned string is always "nothing", so
        /// callers learn only that the work finished.
        /// </summary>
        private async Task<string> UpdateFrameImage(bool reset)
        {
            // The mount list gives way to the two image borders for the whole time this preview is
            // shown.
            MountListBox.IsVisible = false;
            OverlayImageBorder.IsVisible = true;
            MainImageBorder.IsVisible = true;

            // These stay zero unless a menu branch below fills them in; the pricing and pixel
            // maths further down read whichever values were set.
            double width = 0;
            double height = 0;
            double gap = 0;
            double mouldingWidth = 0;
            int mouldingPosition = 0;
            int colourPosition = 0;
            int glassType = 0;
            bool sample = false;
            double offsetX = 0;
            double offsetY = 0;
            double zoom = 0;
            // For frames, every value comes from the frame entry, including its mat width as `gap`
            // and its mat colour index.
            if (currentLeftMenu == "LeftMenuFrames")
            {
                width = Convert.ToDouble(Variables.FrameList[CurrentIndex].Width);
                height = Convert.ToDouble(Variables.FrameList[CurrentIndex].Height);
                gap = Convert.ToDouble(Variables.FrameList[CurrentIndex].MatWidth);
                mouldingWidth = Variables.MouldingList[Variables.FrameList[CurrentIndex].MouldingIndex].mouldingWidth;
                mouldingPosition = Variables.FrameList[CurrentIndex].MouldingIndex;
                colourPosition = Variables.FrameList[CurrentIndex].MatColourIndex;
                glassType = Variables.FrameList[CurrentIndex].GlassType;
                bool floating = Variables.FrameList[CurrentIndex].Floating;
                sample = Variables.FrameList[CurrentIndex].Sample;
                offsetX = Variables.FrameList[CurrentIndex].OffsetX;
                offsetY = Variables.FrameList[CurrentIndex].OffsetY;
                zoom = Variables.FrameList[CurrentIndex].Zoom;

                // An empty location and a missing file are handled the same way: the right-hand
                // panel is disabled, `TextOverlay` is shown and both image sources are cleared.
                if (Variables.FrameList[CurrentIndex].Location == "")
                {
                    rightFrame.IsEnabled = false;
                    TextOverlay.IsVisible = true;
                    OverlayImage.Source = null;
                    MainImage.Source = null;
                    OverlayImageBorder.Width = editGrid.Bounds.Width;
                    OverlayImageBorder.Height = editGrid.Bounds.Height;
                }
                else if (!File.Exists(Variables.FrameList[CurrentIndex].Location))
                {
                    rightFrame.IsEnabled = false;
                    TextOverlay.IsVisible = true;
                    OverlayImage.Source = null;
                    MainImage.Source = null;
                    OverlayImageBorder.Width = editGrid.Bounds.Width;
                    OverlayImageBorder.Height = editGrid.Bounds.Height;
                }
                else
                {
                    // Only when the picture file exists are the side controls re-enabled and the
                    // text prompt hidden.
                    rightFrame.IsEnabled = true;
                    TextOverlay.IsVisible = false;
                    TextOverlay.IsEnabled = false;
                }
            }
            else if (currentLeftMenu == "LeftMenuGlassless")
            {
                // Only the picture location is checked here; glassless sizes and moulding are read
                // further down.
                if (Variables.GlasslessList[CurrentIndex].Location == "")
                {
                    rightGlassless.IsEnabled = false;
                    TextOverlay.IsVisible = true;
                    OverlayImage.Source = null;
                    MainImage.Source = null;
                    OverlayImageBorder.Width = editGrid.Bounds.Width;
                    OverlayImageBorder.Height = editGrid.Bounds.Height;
                }
                else if (!File.Exists(Variables.GlasslessList[CurrentIndex].Location))
                {
                    rightGlassless.IsEnabled = false;
                    TextOverlay.IsVisible = true;
                    OverlayImage.Source = null;
                    MainImage.Source = null;
                    OverlayImageBorder.Width = editGrid.Bounds.Width;
                    OverlayImageBorder.Height = editGrid.Bounds.Height;
                }
                else
                {
                    rightGlassless.IsEnabled = true;
                    TextOverlay.IsVisible = false;
                    TextOverlay.IsEnabled = false;
                }
            }
            // Without `reset`, an existing `storedImage` keeps the current overlay source, so no
            // disk read happens; canvases never load a picture in this block.
            if (reset || storedImage is null)
            {
                if (currentLeftMenu == "LeftMenuFrames")
                {
                    if (File.Exists(Variables.FrameList[CurrentIndex].Location))
                    {
                        OverlayImage.Source = new Bitmap(Variables.FrameList[CurrentIndex].Location);
                    }
                }
                else if (currentLeftMenu == "LeftMenuGlassless")
                {
                    if (File.Exists(Variables.GlasslessList[CurrentIndex].Location))
                    {
                        OverlayImage.Source = new Bitmap(Variables.GlasslessList[CurrentIndex].Location);
                    }
                }
            }

            // `mouldingPosition` is still 0 unless the frames branch set it, so `MouldingList`
            // needs at least one entry even for the other menus.
            int mPosition = mouldingPosition;

            Moulding m = Variables.MouldingList[mPosition];
            // Only a canvas with `WrapType` 4 gets a moulding here; its gap is the fixed
            // `FloatingCanvasGap`, and colour position 5 paints that gap black.
            if (currentLeftMenu == "LeftMenuCanvases" && Variables.CanvasList[CurrentIndex].WrapType == 4)
            {
                width = Convert.ToDouble(Variables.CanvasList[CurrentIndex].Width);
                height = Convert.ToDouble(Variables.CanvasList[CurrentIndex].Height);
                gap = FloatingCanvasGap;
                zoom = Variables.CanvasList[CurrentIndex].Zoom;
                offsetX = Variables.CanvasList[CurrentIndex].OffsetX;
                offsetY = Variables.CanvasList[CurrentIndex].OffsetY;

                colourPosition = 5;

                mPosition = Variables.CanvasList[CurrentIndex].MouldingIndex;
                mouldingWidth = Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingWidth;
                m = Variables.MouldingList[mPosition];

                doPrice(Functions.framedCanvasPrice(width, height, m.mouldingCategory, Variables.CanvasList[CurrentIndex].Sample));
            }
            else if (currentLeftMenu == "LeftMenuGlassless")
            {
                // Glassless items use their border width as `gap` and their border colour index in
                // place of a mat colour.
                width = Convert.ToDouble(Variables.GlasslessList[CurrentIndex].Width);
                height = Convert.ToDouble(Variables.GlasslessList[CurrentIndex].Height);
                gap = Convert.ToDouble(Variables.GlasslessList[CurrentIndex].Borderwidth);
                mouldingWidth = Variables.MouldingList[Variables.GlasslessList[CurrentIndex].MouldingIndex].mouldingWidth;
                mPosition = Variables.GlasslessList[CurrentIndex].MouldingIndex;
                colourPosition = Variables.GlasslessList[CurrentIndex].BorderColourIndex;
                zoom = Variables.GlasslessList[CurrentIndex].Zoom;
                offsetX = Variables.GlasslessList[CurrentIndex].OffsetX;
                offsetY = Variables.GlasslessList[CurrentIndex].OffsetY;
                m = Variables.MouldingList[mPosition];

                // The price is taken on the outer size including both borders; a 40 by 30 print
                // with a 5 border is priced as 50 by 40.
                doPrice(Functions.glasslessPrice(width + (gap * 2), height + (gap * 2), m.mouldingCategory, Variables.GlasslessList[CurrentIndex].PrintType, Variables.GlasslessList[CurrentIndex].Sample));
            }
            else
            {
                // Frames reach this branch with the mat width, mat colour and glass type read in
                // the first block.
                doPrice(Functions.framePrice(width, height, gap, colourPosition, m.mouldingCategory, glassType, sample));
            }

            double mouldingWidthDouble = m.mouldingWidth;

            // we need to work out whether the max giving is the height or the width of the grid
            int matWidthPixels = 0;
            int mouldingWidthPixels = 0;
            int widthPixels = 0;
            int heightPixels = 0;
            // The aspect ratio of the finished frame decides whether the grid's height or its
            // width limits the preview. Example: width 40, height 30, gap 5, moulding 2 gives 54
            // by 44, about 1.227. In a 600 by 400 grid, 1.227 × 400 ≈ 491 ≤ 600, so height is the
            // limit.
            double editGridRatio = ((width + (gap * 2) + (mouldingWidthDouble * 2)) / (height + (gap * 2) + (mouldingWidthDouble * 2)));

            double wholeFrameWidth = ((width + (gap * 2) + (mouldingWidthDouble * 2)));
            double wholeFrameHeight = ((height + (gap * 2) + (mouldingWidthDouble * 2)));
            if (editGridRatio * editGrid.Bounds.Height <= editGrid.Bounds.Width)
            {
                double heightDividedByHeight = height / wholeFrameHeight;
                double gapWidthDividedByHeight = gap / wholeFrameHeight;
                double mouldingWidthDividedByHeight = mouldingWidthDouble / wholeFrameHeight;

                // With the example above and `quality` 2, the value before `MyRound` is 30/44 ×
                // 400 × 2 ≈ 545.5. The width follows from the print's own aspect: 40/30 × that
                // height ≈ 727.
                heightPixels = MyRound(heightDividedByHeight * editGrid.Bounds.Height * quality);
                widthPixels = MyRound(width / height * heightPixels);
                // matWidthPixels holds the gap (mat or border) thickness in pixels.
                // mouldingWidthPixels holds the moulding thickness.
                matWidthPixels = MyRound(gapWidthDividedByHeight * editGrid.Bounds.Height * quality);
                mouldingWidthPixels = MyRound(mouldingWidthDividedByHeight * editGrid.Bounds.Height * quality);
            }
            else
            {
                double widthDividedByWidth = width / wholeFrameWidth;
                double gapWidthDividedByWidth = gap / wholeFrameWidth;
                double mouldingWidthDividedByWidth = mouldingWidthDouble / wholeFrameWidth;

                // Width-limited case: the print width gets its share of the grid width, and the
                // height follows from the print aspect. The mat and moulding pixels scale by the
                // whole-frame width instead of the height.
                widthPixels = MyRound(widthDividedByWidth * editGrid.Bounds.Width * quality);
                heightPixels = MyRound(height / width * widthPixels);
                matWidthPixels = MyRound(gapWidthDividedByWidth * editGrid.Bounds.Width * quality);
                mouldingWidthPixels = MyRound(mouldingWidthDividedByWidth * editGrid.Bounds.Width * quality);
            }

            // The same ratio is recomputed here to find layout sizes, without `quality`. The two
            // branches cover every ordinary ratio, so the starting value of `widthUsed` is
            // normally replaced.
            double pictureRatio = (width + (gap * 2) + (mouldingWidthDouble * 2)) / (height + (gap * 2) + (mouldingWidthDouble * 2));
            double heightUsed = editGrid.Bounds.Height;
            double widthUsed = editGrid.Bounds.Height;
            if (pictureRatio * editGrid.Bounds.Height <= editGrid.Bounds.Width)
            {
                heightUsed = editGrid.Bounds.Height;
                widthUsed = pictureRatio * editGrid.Bounds.Height;
            }
            else if (pictureRatio * editGrid.Bounds.Height > editGrid.Bounds.Width)
            {
                widthUsed = editGrid.Bounds.Width;
                heightUsed = editGrid.Bounds.Width / pictureRatio;
            }
            // This is the opening's on-screen size. In the example, widthUsed ≈ 491, so 491 ×
            // 40/54 ≈ 364 wide and 364 × 30/40 ≈ 273 high.
            double newImageWidth = widthUsed * ((width) / (width + (gap * 2) + (mouldingWidthDouble * 2)));
            double newImageHeight = (height / width) * newImageWidth;

            // The main image spans the whole frame, while the overlay border covers only the
            // picture opening inside it.
            MainImageBorder.Width = widthUsed;
            MainImageBorder.Height = heightUsed;
            MainImage.Width = widthUsed;
            MainImage.Height = heightUsed;
            OverlayImageBorder.Width = newImageWidth;
            OverlayImageBorder.Height = newImageHeight;

            // The picture is scaled to cover the opening: the side that would fall short is
            // matched to the border, and the other side grows past it, keeping the image's own
            // aspect.
            if (OverlayImage.Source is not null)
            {
                double imageRatio = OverlayImage.Source.Size.Width / OverlayImage.Source.Size.Height;

                // if the width of the overlay image will need to be larger than OverlayImageBorder
                if (imageRatio * newImageHeight > newImageWidth)
                {
                    OverlayImage.Height = OverlayImageBorder.Height;
                    OverlayImage.Width = OverlayImageBorder.Height * imageRatio;
                }
                else
                {
                    OverlayImage.Width = OverlayImageBorder.Width;
                    OverlayImage.Height = OverlayImageBorder.Width / imageRatio;
                }
            }


            // Both borders are centred in `editGrid` by halving the spare space on each axis.
            // Because they share a centre, the opening lines up with the middle of the frame
            // bitmap.
            double mainImageBorderTop = (editGrid.Bounds.Height - MainImageBorder.Height) / 2;
            Canvas.SetTop(MainImageBorder, mainImageBorderTop);
            double mainImageBorderLeft = (editGrid.Bounds.Width - MainImageBorder.Width) / 2;
            Canvas.SetLeft(MainImageBorder, mainImageBorderLeft);

            double overlayImageBorderTop = (editGrid.Bounds.Height - OverlayImageBorder.Height) / 2;
            double overlayImageBorderLeft = (editGrid.Bounds.Width - OverlayImageBorder.Width) / 2;

            Canvas.SetTop(OverlayImageBorder, overlayImageBorderTop);
            Canvas.SetLeft(OverlayImageBorder, overlayImageBorderLeft);


            // The transforms come from helper methods on the border, and their values are set
            // fresh on every call.
            TranslateTransform tt = OverlayImageBorder.GetTranslateTransform(OverlayImage);
            ScaleTransform st = OverlayImageBorder.GetScaleTransform(OverlayImage);

            st.ScaleX = zoom;
            st.ScaleY = zoom;

            // Offsets are fractions of the displayed picture size, and their sign is dropped, so
            // the picture only ever shifts left and up. For example, 0.1 on a 500-wide image moves
            // it 50 left.
            tt.X = -Math.Abs(offsetX * OverlayImage.Width);
            tt.Y = -Math.Abs(offsetY * OverlayImage.Height);

            // The bitmap covers the print plus a mat and a moulding on each side. In the example,
            // this is about 727 + 2 × 91 + 2 × 36 = 981 by 545 + 182 + 72 = 799 pixels.
            RenderTargetBitmap rtb = new(new PixelSize(widthPixels + (matWidthPixels * 2) + (mouldingWidthPixels * 2), heightPixels + (matWidthPixels * 2) + (mouldingWidthPixels * 2)));

            using (var ctx = rtb.CreateDrawingContext())
            {
                // Colour positions 1 to 5 map to white, white with a black inner line, black with
                // a white inner line, off-white and black. Any other value draws no bands here,
                // only the moulding.
                Color mainColour = Colors.White;
                Color? colourToPass = null;

                if (colourPosition == 1)
                {
                    mainColour = Colors.White;
                }
                else if (colourPosition == 2)
                {
                    mainColour = Colors.White;
                    colourToPass = Colors.Black;
                }
                else if (colourPosition == 3)
                {
                    mainColour = Colors.Black;
                    colourToPass = Colors.White;
                }
                else if (colourPosition == 4)
                {
                    mainColour = Color.FromRgb(255, 255, 247);
                }
                else if (colourPosition == 5)
                {
                    mainColour = Colors.Black;
                }
                // Four bands, each as thick as moulding plus mat, are drawn: left and right at
                // full height, top and bottom at full width. The picture opening in the middle is
                // left transparent so the overlay shows through.
                if (colourPosition == 1 || colourPosition == 4 || colourPosition == 5)
                {
                    SolidColorBrush mainColourBrush = new SolidColorBrush(mainColour, 1);
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(0, 0, mouldingWidthPixels + matWidthPixels, heightPixels + (matWidthPixels * 2) + (2 * mouldingWidthPixels)));
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(mouldingWidthPixels + matWidthPixels + widthPixels, 0, mouldingWidthPixels + matWidthPixels, heightPixels + (matWidthPixels * 2) + (2 * mouldingWidthPixels)));
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(0, 0, (2 * matWidthPixels) + (2 * mouldingWidthPixels) + widthPixels, matWidthPixels + mouldingWidthPixels));
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(0, mouldingWidthPixels + matWidthPixels + heightPixels, (2 * matWidthPixels) + (2 * mouldingWidthPixels) + widthPixels, matWidthPixels + mouldingWidthPixels));
                }
                else if (colourPosition == 2 || colourPosition == 3) // white mat with black blackspot or black mat with white blackspot
                {
                    // The blackspot band is 0.1 of the same units as gap, scaled by pixels per
                    // unit of gap and rounded up so it is at least one pixel wide. With gap = 5
                    // and matWidthPixels = 200 this gives ceil(0.02 * 200) = 4 pixels. A gap
                    // of zero divides by zero here.
                    Int32 blackSpotHeight = (int)Math.Ceiling(0.1 / gap * matWidthPixels);

                    SolidColorBrush mainColourBrush = new SolidColorBrush(mainColour, 1);
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(0, 0, mouldingWidthPixels + matWidthPixels, heightPixels + (matWidthPixels * 2) + (2 * mouldingWidthPixels)));
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(mouldingWidthPixels + matWidthPixels + widthPixels, 0, mouldingWidthPixels + matWidthPixels, heightPixels + (matWidthPixels * 2) + (2 * mouldingWidthPixels)));
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(0, 0, (2 * matWidthPixels) + (2 * mouldingWidthPixels) + widthPixels, matWidthPixels + mouldingWidthPixels));
                    ctx.DrawRectangle(mainColourBrush, null, new Rect(0, mouldingWidthPixels + matWidthPixels + heightPixels, (2 * matWidthPixels) + (2 * mouldingWidthPixels) + widthPixels, matWidthPixels + mouldingWidthPixels));

                    // `colourToPass` is set in both of the cases that reach this branch, so
                    // `.Value` has a colour here.
                    SolidColorBrush mainColourBrushBlackSpot = new SolidColorBrush(colourToPass.Value, 1);
                    Rect myRect = new Rect((matWidthPixels + mouldingWidthPixels - blackSpotHeight), (matWidthPixels + mouldingWidthPixels - blackSpotHeight), (matWidthPixels + mouldingWidthPixels + widthPixels + blackSpotHeight), (matWidthPixels + mouldingWidthPixels + heightPixels + blackSpotHeight));
                    // Each inner line is `blackSpotHeight` thick and is laid along one edge of the
                    // opening. It starts `blackSpotHeight` before the opening's top-left corner on
                    // both axes.
                    ctx.DrawRectangle(mainColourBrushBlackSpot, null, new Rect((matWidthPixels + mouldingWidthPixels - blackSpotHeight), (matWidthPixels + mouldingWidthPixels - blackSpotHeight), (blackSpotHeight), (heightPixels + blackSpotHeight)));
                    ctx.DrawRectangle(mainColourBrushBlackSpot, null, new Rect((matWidthPixels + mouldingWidthPixels + widthPixels - blackSpotHeight), (matWidthPixels + mouldingWidthPixels - blackSpotHeight), (blackSpotHeight), (heightPixels + blackSpotHeight)));
                    ctx.DrawRectangle(mainColourBrushBlackSpot, null, new Rect((matWidthPixels + mouldingWidthPixels - blackSpotHeight), (matWidthPixels + mouldingWidthPixels - blackSpotHeight), (widthPixels + blackSpotHeight), (blackSpotHeight)));
                    ctx.DrawRectangle(mainColourBrushBlackSpot, null, new Rect((matWidthPixels + mouldingWidthPixels - blackSpotHeight), (matWidthPixels + mouldingWidthPixels + heightPixels - blackSpotHeight), (widthPixels + blackSpotHeight), (blackSpotHeight)));
                }

                // The moulding is drawn after the bands, so whatever it paints lands on top of
                // them. It receives both the layout sizes and the pixel sizes.
                DrawMouldingNew(ctx, m, widthUsed, heightUsed, widthPixels, heightPixels, matWidthPixels, mouldingWidthPixels);
            }

            // The new bitmap replaces the previous frame image; the overlay picture sits above it
            // in the opening.
            MainImage.Source = rtb;

            // Awaiting here returns control to the dispatcher for half a second. This lets the
            // size, position and source changes above be laid out before `editGrid` is captured.
            await Task.Delay(500);


            // use a render target bitmap instead
            RenderTargetBitmap rtb2 = new RenderTargetBitmap(new PixelSize((int)editGrid.Bounds.Width, (int)editGrid.Bounds.Height));
            // The snapshot is taken at the grid's layout size, with fractions truncated by the
            // cast. It is not multiplied by `quality`, and it includes the overlay picture with
            // its zoom and offset.
            rtb2.Render(editGrid);

            // do it on another thread
            if (currentLeftMenu == "LeftMenuFrames")
            {
                // The cache write runs in the background and is not awaited, so its failures are
                // not observed here. The key is read here, with the snapshot, when the task is
                // queued.
                var key = Variables.FrameList[CurrentIndex].Key;
                // The lambda captures this snapshot and key. The category string passed with them
                // tells `CacheImage` which kind of item the image belongs to.
                _ = Task.Run(() => CacheImage(rtb2, "frame", key));
            }
            else if (currentLeftMenu == "LeftMenuGlassless")
            {
                var key = Variables.GlasslessList[CurrentIndex].Key;
                _ = Task.Run(() => CacheImage(rtb2, "glassless", key));
            }
            else if (currentLeftMenu == "LeftMenuCanvases")
            {
                var key = Variables.CanvasList[CurrentIndex].Key;
                _ = Task.Run(() => CacheImage(rtb2, "canvas", key));
            }

            // The return value is a fixed word, so awaiting callers only learn that the preview
            // and snapshot are done.
            return "nothing";
        }
    }
}
