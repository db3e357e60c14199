/*
 * Builds the canvas preview for the entry at CurrentIndex in Variables.CanvasList. It sets which
 * colour and moulding controls in the side panel are shown, updates the price, and loads the image
 * into OverlayImage and a reduced MagickImage copy. It then sizes and centres MainImageBorder and
 * OverlayImageBorder inside editGrid and draws a wrap bitmap into MainImage: edge strips that are
 * outlined, filled with a colour or mirrored from the photo, depending on the wrap type. Last,
 * setupCanvas snapshots editGrid and hands it to CacheImage, which files it in
 * Variables.thumbCache under the canvas key. Every size is taken from editGrid.Bounds, so the grid
 * must already be laid out when setupCanvas runs.
 */
using ImageMagick;
using Avalonia.Media.Imaging;
using System.Threading.Tasks;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using System.IO;
using System.Linq;
using Avalonia.Threading;
using Avalonia;

namespace ZalraFen.ProductEdit
{

    public partial class ProductEditor : UserControl
    {

        public async Task<string> setupCanvas(bool reset = false)
        {
            MountListBox.IsVisible = false;
            OverlayImageBorder.IsVisible = true;
            MainImageBorder.IsVisible = true;

            // Every setting is read once from the current entry. Width and height are cast to
            // double so that the ratio arithmetic below never uses integer division.
            double width = (double)Variables.CanvasList[CurrentIndex].Width;
            double height = (double)Variables.CanvasList[CurrentIndex].Height;
            double depth = Variables.CanvasList[CurrentIndex].Depth;
            bool sample = Variables.CanvasList[CurrentIndex].Sample;
            double offsetX = Variables.CanvasList[CurrentIndex].OffsetX;
            double offsetY = Variables.CanvasList[CurrentIndex].OffsetY;
            double zoom = Variables.CanvasList[CurrentIndex].Zoom;
            double WrapType = Variables.CanvasList[CurrentIndex].WrapType;
            var TopColour = Variables.CanvasList[CurrentIndex].TopColour;
            var BottomColour = Variables.CanvasList[CurrentIndex].BottomColour;
            var MainColour = Variables.CanvasList[CurrentIndex].MainColour;
            // The price depends only on width, height and the sample flag. Depth, wrap type and
            // colours do not change it.
            doPrice(Functions.canvasPrice(width, height, sample));

            // With no main colour, the top and bottom colour pickers or the moulding drop-down are
            // shown, depending on the wrap type. With a main colour, only the main colour swatch
            // is shown, whatever the wrap type.
            if (MainColour == null)
            {
                rightCanvasMainColourBorder.IsVisible = false;

                if (Variables.CanvasList[CurrentIndex].WrapType == 4)
                {
                    rightCanvasTopColourText.IsVisible = false;
                    rightCanvasBottomColourText.IsVisible = false;
                    rightCanvasTopColourBorder.IsVisible = false;
                    rightCanvasBottomColourBorder.IsVisible = false;
                    rightCanvasMouldingDrop.IsVisible = true;

                }
                else
                {
                    // Wrap types 1 and 2 move the top and bottom swatches to grid rows 2 and 3
                    // respectively. Any other type leaves them in whatever row they already hold.
                    if (Variables.CanvasList[CurrentIndex].WrapType == 1)
                    {
                        Grid.SetRow(rightCanvasTopColourBorder, 2);
                        Grid.SetRow(rightCanvasBottomColourBorder, 2);
                    }
                    else if (Variables.CanvasList[CurrentIndex].WrapType == 2)
                    {
                        Grid.SetRow(rightCanvasTopColourBorder, 3);
                        Grid.SetRow(rightCanvasBottomColourBorder, 3);
                    }
                    rightCanvasTopColourText.IsVisible = true;
                    rightCanvasBottomColourText.IsVisible = true;
                    rightCanvasTopColourBorder.IsVisible = true;
                    rightCanvasBottomColourBorder.IsVisible = true;
                    rightCanvasMouldingDrop.IsVisible = false;
                }
            }
            else
            {
                rightCanvasTopColourText.IsVisible = false;
                rightCanvasBottomColourText.IsVisible = false;
                rightCanvasTopColourBorder.IsVisible = false;
                rightCanvasBottomColourBorder.IsVisible = false;
                rightCanvasMainColourBorder.IsVisible = true;
                rightCanvasMouldingDrop.IsVisible = false;
            }
            // When the canvas has no image file, editing is disabled and the text overlay is
            // shown. The grid-sized overlay border set here stays only when wrap type 4 returns
            // early; otherwise it is resized further down.
            if (Variables.CanvasList[CurrentIndex].Location == "" || !File.Exists(Variables.CanvasList[CurrentIndex].Location))
            {
                rightCanvas.IsEnabled = false;
                TextOverlay.IsVisible = true;
                OverlayImage.Source = null;
                MainImage.Source = null;
                OverlayImageBorder.Width = editGrid.Bounds.Width;
                OverlayImageBorder.Height = editGrid.Bounds.Height;
            }
            else
            {
                rightCanvas.IsEnabled = true;
                TextOverlay.IsVisible = false;
                TextOverlay.IsEnabled = false;
            }

            // The image is reloaded only on reset or when nothing is stored yet. If neither holds,
            // OverlayImage keeps its current source even when the canvas entry points at another
            // file.
            if (reset || storedImage == null)
            {
                if (File.Exists(Variables.CanvasList[CurrentIndex].Location))
                {
                    // OverlayImage gets the full-size Avalonia bitmap. storedImage is a separate
                    // ImageMagick copy, reduced by Thumbnail so that it fits inside a
                    // thumbnailSize square with its aspect ratio kept.
                    Bitmap b = new Bitmap(Variables.CanvasList[CurrentIndex].Location);
                    storedImage = new MagickImage(Variables.CanvasList[CurrentIndex].Location);
                    storedImage.Thumbnail((uint)Variables.thumbnailSize, (uint)Variables.thumbnailSize);
                    OverlayImage.Source = b;
                }
            }

            // Wrap type 4 is handed to setupFrame, and the method returns before any sizing,
            // drawing or caching.
            if (WrapType == 4)
            {
                setupFrame(false);
                return "nothing";
            }
            int outputImageWrapType = Variables.CanvasList[CurrentIndex].WrapType;

            // Centimetre sizes are converted to pixels at the dpi value, using 2.54 cm per inch,
            // and rounded with MyRound.
            double pixWidth = MyRound(width * (dpi / 2.54));
            double pixHeight = MyRound(height * (dpi / 2.54));
            double pixDepth = MyRound(depth * (dpi / 2.54));

            // The full print, the face plus a depth strip on each side, is first fitted to the
            // grid height. If that is too wide, it is fitted to the grid width instead. Example
            // with w=40, h=30, d=2 and an 800x600 grid: 44/34*600 gives 776.5, which fits, so the
            // print is 776.5x600. With a 700x600 grid, it becomes 700 by 34/44*700, about 540.9.
            double ratioWidth = (width + (depth * 2)) / (height + (depth * 2)) * editGrid.Bounds.Height;
            double ratioHeight = editGrid.Bounds.Height;
            if (ratioWidth <= editGrid.Bounds.Width)
            {

            }
            else if (ratioWidth > editGrid.Bounds.Width)
            {
                double pixelRatio = (height + (depth * 2)) / (width + (depth * 2));
                ratioWidth = editGrid.Bounds.Width;
                ratioHeight = pixelRatio * editGrid.Bounds.Width;
            }

            double ImageWidth = 0;
            double ImageHeight = 0;
            double overlayHeight = 0;
            double overlayWidth = 0;
            double heightShrink = 0;
            // For wrap type 1 the overlay starts at the full print width. Its height depends on
            // which coloured edges are set. With both colours it covers only the face height. With
            // one colour it also covers one depth strip, and heightShrink holds that strip's share
            // of the overlay height.
            if (outputImageWrapType == 1)
            {
                overlayWidth = overlayHeight = ImageWidth = ratioWidth;
                if (Variables.CanvasList[CurrentIndex].TopColour != null && Variables.CanvasList[CurrentIndex].BottomColour != null)
                {
                    overlayHeight = ImageHeight = height / (width + (depth * 2)) * overlayWidth;
                }
                else if (Variables.CanvasList[CurrentIndex].TopColour != null || Variables.CanvasList[CurrentIndex].BottomColour != null)
                {
                    // Example with w=40, h=30, d=2 and overlay width 776.5: the overlay height is
                    // 32/44*776.5, about 564.7, and heightShrink is 2/32*564.7, about 35.3, which
                    // is one depth strip at this scale.
                    overlayHeight = ImageHeight = (height + depth) / (width + (depth * 2)) * overlayWidth;
                    heightShrink = (depth / (height + depth)) * ImageHeight;
                }
                else
                {
                    overlayHeight = ImageHeight = ratioHeight;
                }
                // ImageWidth is recomputed as the face's share of a total that also holds
                // FloatingCanvasGap and the width of the selected moulding on both sides.
                // ImageHeight keeps the canvas w:h ratio.
                ImageWidth = ratioWidth * (width / (width + FloatingCanvasGap * 2 + (Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingWidth) * 2));
                ImageHeight = (height / width) * ImageWidth;
            }
            else if (outputImageWrapType == 4)
            {
                overlayWidth = overlayHeight = ImageWidth = ratioWidth * (width / (width + FloatingCanvasGap * 2 + (Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingWidth) * 2));
                overlayHeight = ImageHeight = (height / width) * ImageWidth;
            }
            else
            {
                // For the other wrap types, the overlay covers only the face, so a depth margin is
                // left on each side for the edge strips. Example: 776.5*40/44 gives a face of
                // about 705.9x529.4.
                overlayWidth = overlayHeight = ImageWidth = ratioWidth * (width / (width + depth * 2));
                overlayHeight = ImageHeight = (height / width) * ImageWidth;
            }

            MainImageBorder.Width = ratioWidth;
            MainImageBorder.Height = ratioHeight;
            MainImage.Width = ratioWidth;
            MainImage.Height = ratioHeight;
            OverlayImageBorder.Width = overlayWidth;
            OverlayImageBorder.Height = overlayHeight;

            // The photo is scaled to cover the overlay box, matching one side and overflowing the
            // other. Example: a 3000x2000 source has ratio 1.5. In a 705.9x529.4 box, 1.5*529.4 is
            // about 794 and exceeds 705.9, so the photo becomes 529.4 high and about 794 wide.
            if (OverlayImage.Source != null)
            {
                double startImageRatio = OverlayImage.Source.Size.Width / OverlayImage.Source.Size.Height;
                if (startImageRatio * overlayHeight > overlayWidth)
                {
                    OverlayImage.Height = OverlayImageBorder.Height;
                    OverlayImage.Width = OverlayImageBorder.Height * startImageRatio;
                }
                else
                {
                    OverlayImage.Width = OverlayImageBorder.Width;
                    OverlayImage.Height = OverlayImageBorder.Width / startImageRatio;
                }
            }


            if (MainImage.RenderTransform != null)
            {
                var transformGroup = (TransformGroup)MainImage.RenderTransform;
                var translateTransform = (TranslateTransform)transformGroup.Children.First(tr => tr is TranslateTransform);
            }

            // Both borders are centred in editGrid by placing each one half of the leftover space
            // from the top and the left.
            var ImageTop = (editGrid.Bounds.Height - MainImageBorder.Height) / 2;
            Canvas.SetTop(MainImageBorder, ImageTop);
            var ImageLeft = (editGrid.Bounds.Width - MainImageBorder.Width) / 2;
            Canvas.SetLeft(MainImageBorder, ImageLeft);

            ImageTop = (editGrid.Bounds.Height - OverlayImageBorder.Height) / 2;
            ImageLeft = (editGrid.Bounds.Width - OverlayImageBorder.Width) / 2;

            // For wrap type 1 with one coloured edge, the overlay is shifted down or up by half of
            // heightShrink. In the 35.3 example, a top colour moves the overlay top from 17.6 to
            // 35.3, just below the coloured top strip of the main image.
            if (outputImageWrapType == 1)
            {
                if (TopColour != null)
                {
                    ImageTop = (editGrid.Bounds.Height - OverlayImageBorder.Height + heightShrink) / 2;
                }
                else if (BottomColour != null)
                {
                    ImageTop = (editGrid.Bounds.Height - OverlayImageBorder.Height - heightShrink) / 2;
                }
            }

            Canvas.SetTop(OverlayImageBorder, ImageTop);
            Canvas.SetLeft(OverlayImageBorder, ImageLeft);
            double imageWrappedWidth = 0;
            double imageWrappedHeight = 0;
            double imageWrappedDepth = 0;

            double widthStretch = width + depth * 2;
            double heightStretch = height + depth * 2;

            // dpiRatio is the same print ratio as above. When it overflows the grid width, the
            // face and depth are sized from the grid width; otherwise they are sized from the grid
            // height. In both cases the result is scaled by quality and rounded.
            double dpiRatio = (width + (depth * 2)) / (height + (depth * 2));
            if (dpiRatio * editGrid.Bounds.Height > editGrid.Bounds.Width)
            {

                double widthRatio = width / widthStretch;
                double depthRatio = depth / widthStretch;

                imageWrappedWidth = MyRound(widthRatio * editGrid.Bounds.Width * quality);
                imageWrappedDepth = MyRound(depthRatio * editGrid.Bounds.Width * quality);
                imageWrappedHeight = MyRound((height / width) * imageWrappedWidth);
            }
            else
            {
                double heightRatio = height / heightStretch;
                double depthRatio = depth / heightStretch;
                imageWrappedHeight = MyRound(heightRatio * editGrid.Bounds.Height * quality);
                imageWrappedDepth = MyRound(depthRatio * editGrid.Bounds.Height * quality);
                imageWrappedWidth = MyRound((width / height) * imageWrappedHeight);
            }
            // For wrap type 1, both branches derive the face from the overlay border width. With
            // overlay width 776.5 this gives a face of 705.9x529.4 and a depth of 35.3, so the
            // bitmap comes to 776.5x600, the same size as the main border.
            if (outputImageWrapType == 1)
            {
                if (dpiRatio * editGrid.Bounds.Height > editGrid.Bounds.Width)
                {
                    imageWrappedWidth = width / (width + depth * 2) * OverlayImageBorder.Width;
                    imageWrappedDepth = depth / width * imageWrappedWidth;
                    imageWrappedHeight = height / width * imageWrappedWidth;
                }
                else
                {
                    imageWrappedWidth = width / (width + depth * 2) * OverlayImageBorder.Width;
                    imageWrappedDepth = depth / width * imageWrappedWidth;
                    imageWrappedHeight = height / width * imageWrappedWidth;
                }

                double framePrintWidth = imageWrappedWidth + imageWrappedDepth * 2;
                double framePrintHeight = imageWrappedHeight + imageWrappedDepth * 2;

                TranslateTransform translateTransform = OverlayImageBorder.GetTranslateTransform(OverlayImage);
                ScaleTransform scaleTransform = OverlayImageBorder.GetScaleTransform(OverlayImage);

                // Zoom is applied to both axes. The offsets are fractions of the displayed photo
                // size and always shift the photo left and up, because the absolute value is
                // negated.
                scaleTransform.ScaleX = zoom;
                scaleTransform.ScaleY = zoom;

                translateTransform.X = -Math.Abs(offsetX * OverlayImage.Width);
                translateTransform.Y = -Math.Abs(offsetY * OverlayImage.Height);

                // The bitmap is the face plus one depth strip on every side, converted to whole
                // pixels at scale 1.
                RenderTargetBitmap newBitmap = new RenderTargetBitmap(PixelSize.FromSize(new Size(framePrintWidth, framePrintHeight), 1));
                using (DrawingContext context = newBitmap.CreateDrawingContext())
                {
                    Pen dashedPen = new Pen(new SolidColorBrush(Colors.White, 1), 1, DashStyle.Dash, PenLineCap.Flat, PenLineJoin.Miter, 10);
                    // The layout is a 3x3 grid. The left and right strips are one depth wide and
                    // one face high, the top and bottom strips are one face wide and one depth
                    // high, and the corners are depth squares. Each strip gets a white dashed
                    // outline, and the top and bottom strips are filled when their colour is set.
                    context.DrawRectangle(dashedPen, new Rect(0, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));
                    context.DrawRectangle(dashedPen, new Rect(imageWrappedWidth + imageWrappedDepth, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));
                    if (TopColour == null)
                    {
                        context.DrawRectangle(dashedPen, new Rect(imageWrappedDepth, 0, imageWrappedWidth, imageWrappedDepth));
                    }
                    else
                    {
                        SolidColorBrush TopBrush = new SolidColorBrush(Color.FromRgb(TopColour.R, TopColour.G, TopColour.B), 1);
                        context.DrawRectangle(TopBrush, dashedPen, new Rect(imageWrappedDepth, 0, imageWrappedWidth, imageWrappedDepth));
                    }
                    if (BottomColour == null)
                    {
                        context.DrawRectangle(dashedPen, new Rect(imageWrappedDepth, imageWrappedHeight + imageWrappedDepth, imageWrappedWidth, imageWrappedDepth));
                    }
                    else
                    {
                        SolidColorBrush BottomBrush = new SolidColorBrush(Color.FromRgb(BottomColour.R, BottomColour.G, BottomColour.B), 1);
                        context.DrawRectangle(BottomBrush, dashedPen, new Rect(imageWrappedDepth, imageWrappedHeight + imageWrappedDepth, imageWrappedWidth, imageWrappedDepth));
                    }
                    // The four corner squares are filled with the theme's Level1Brush. This
                    // assumes the resource exists, because cornerColour is dereferenced without
                    // a check.
                    this.TryFindResource("Level1Brush", ActualThemeVariant, out object cornerColour);
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(0, 0, imageWrappedDepth, imageWrappedDepth));
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(imageWrappedWidth + imageWrappedDepth, 0, imageWrappedDepth, imageWrappedDepth));
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(imageWrappedWidth + imageWrappedDepth, imageWrappedHeight + imageWrappedDepth, imageWrappedDepth, imageWrappedDepth));
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(0, imageWrappedHeight + imageWrappedDepth, imageWrappedDepth, imageWrappedDepth));
                }
                MainImage.Source = newBitmap;
            }
            else if (outputImageWrapType == 11)
            {
                // For wrap type 11, only the depth survives from this branch. Width and height are
                // then replaced by the whole main border, so the strips are drawn inside that size
                // and the face is the total minus two depths.
                if (dpiRatio * editGrid.Bounds.Height > editGrid.Bounds.Width)
                {
                    imageWrappedWidth = ratioWidth;
                    imageWrappedDepth = depth / width * imageWrappedWidth;
                    imageWrappedHeight = height / width * imageWrappedWidth;
                }
                else
                {
                    imageWrappedHeight = ratioHeight;
                    imageWrappedDepth = depth / height * imageWrappedHeight;
                    imageWrappedWidth = width / height * imageWrappedHeight;
                }

                imageWrappedWidth = MainImageBorder.Width;
                imageWrappedHeight = MainImageBorder.Height;

                double framePrintWidth = imageWrappedWidth;
                double framePrintHeight = imageWrappedHeight;

                TranslateTransform translateTransform = OverlayImageBorder.GetTranslateTransform(OverlayImage);
                ScaleTransform scaleTransform = OverlayImageBorder.GetScaleTransform(OverlayImage);

                scaleTransform.ScaleX = zoom;
                scaleTransform.ScaleY = zoom;

                translateTransform.X = -Math.Abs(offsetX * OverlayImage.Width);
                translateTransform.Y = -Math.Abs(offsetY * OverlayImage.Height);

                RenderTargetBitmap newBitmap = new RenderTargetBitmap(PixelSize.FromSize(new Size(framePrintWidth, framePrintHeight), 1));
                using (DrawingContext context = newBitmap.CreateDrawingContext())
                {
                    Pen dashedPen = new Pen(new SolidColorBrush(Colors.White, 1), 1, DashStyle.Dash, PenLineCap.Flat, PenLineJoin.Miter, 10);
                    // Each strip here is inset. The side strips run between the top and bottom
                    // corners, and the top and bottom strips span the width less two depths. The
                    // corners sit at the border's outer edges.
                    context.DrawRectangle(dashedPen, new Rect(0, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight - imageWrappedDepth * 2));
                    context.DrawRectangle(dashedPen, new Rect(imageWrappedWidth - imageWrappedDepth, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight - imageWrappedDepth * 2));
                    if (TopColour == null)
                    {
                        context.DrawRectangle(dashedPen, new Rect(imageWrappedDepth, 0, imageWrappedWidth - imageWrappedDepth * 2, imageWrappedDepth));
                    }
                    else
                    {
                        SolidColorBrush TopBrush = new SolidColorBrush(Color.FromRgb(TopColour.R, TopColour.G, TopColour.B), 1);
                        context.DrawRectangle(TopBrush, dashedPen, new Rect(imageWrappedDepth, 0, imageWrappedWidth - imageWrappedDepth * 2, imageWrappedDepth));
                    }
                    if (BottomColour == null)
                    {
                        context.DrawRectangle(dashedPen, new Rect(imageWrappedDepth, imageWrappedHeight - imageWrappedDepth, imageWrappedWidth - imageWrappedDepth * 2, imageWrappedDepth));
                    }
                    else
                    {
                        SolidColorBrush BottomBrush = new SolidColorBrush(Color.FromRgb(BottomColour.R, BottomColour.G, BottomColour.B), 1);
                        context.DrawRectangle(BottomBrush, dashedPen, new Rect(imageWrappedDepth, imageWrappedHeight - imageWrappedDepth, imageWrappedWidth - imageWrappedDepth * 2, imageWrappedDepth));
                    }
                    this.TryFindResource("Level1Brush", ActualThemeVariant, out object cornerColour);
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(0, 0, imageWrappedDepth, imageWrappedDepth));
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(imageWrappedWidth - imageWrappedDepth, 0, imageWrappedDepth, imageWrappedDepth));
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(imageWrappedWidth - imageWrappedDepth, imageWrappedHeight - imageWrappedDepth, imageWrappedDepth, imageWrappedDepth));
                    context.DrawRectangle(SolidColorBrush.Parse(cornerColour.ToString()), null, new Rect(0, imageWrappedHeight - imageWrappedDepth, imageWrappedDepth, imageWrappedDepth));
                }
                MainImage.Source = newBitmap;
            }
            else if ((outputImageWrapType == 2 || outputImageWrapType == 3) && OverlayImage.Source != null)
            {
                // For wrap types 2 and 3 with a loaded photo, the face is taken from ImageWidth or
                // ImageHeight, depending on which grid side bounds the print. Depth keeps its
                // ratio to that side.
                if (dpiRatio * editGrid.Bounds.Height > editGrid.Bounds.Width)
                {
                    imageWrappedWidth = ImageWidth;
                    imageWrappedDepth = depth / width * imageWrappedWidth;
                    imageWrappedHeight = height / width * imageWrappedWidth;
                }
                else
                {
                    imageWrappedHeight = ImageHeight;
                    imageWrappedDepth = depth / height * imageWrappedHeight;
                    imageWrappedWidth = width / height * imageWrappedHeight;
                }

                double framePrintWidth = imageWrappedWidth + imageWrappedDepth * 2;
                double ratioPrintHeight = imageWrappedHeight + imageWrappedDepth * 2;
                IImage OverlayImageSource = OverlayImage.Source;
                double croppedWidth = 0;
                double croppedHeight = 0;
                double faceRatio = imageWrappedWidth / imageWrappedHeight;
                // This finds the part of the source visible at the current zoom that has the
                // face's aspect ratio. Example: a 3000x2000 source at zoom 1.5 gives 2000x1333.3.
                // With faceRatio 40/30, 1.333*1333.3 is about 1777.8, which is below 2000, so the
                // crop is 1777.8x1333.3.
                if (faceRatio * (OverlayImageSource.Size.Height / zoom) == (OverlayImageSource.Size.Width / zoom))
                {
                    croppedWidth = (OverlayImageSource.Size.Width / zoom);
                    croppedHeight = (OverlayImageSource.Size.Height / zoom);
                }
                else if (faceRatio * (OverlayImageSource.Size.Height / zoom) > (OverlayImageSource.Size.Width / zoom))
                {
                    croppedWidth = (OverlayImageSource.Size.Width / zoom);
                    croppedHeight = (OverlayImageSource.Size.Width / zoom) / faceRatio;
                }
                else
                {
                    croppedWidth = (OverlayImageSource.Size.Height / zoom) * faceRatio;
                    croppedHeight = (OverlayImageSource.Size.Height / zoom);
                }
                // The start offsets use the same fractions as the on-screen translate, measured in
                // source pixels at the current zoom. sourceStripSize is the depth's share of the
                // face, taken from the crop. In the example, 2/40*1777.8 gives about 88.9 source
                // pixels per edge.
                double startOffsetX = (offsetX * OverlayImageSource.Size.Width / zoom);
                double startOffsetY = (offsetY * OverlayImageSource.Size.Height / zoom);
                double sourceStripSize = (imageWrappedDepth / imageWrappedWidth) * croppedWidth;
                TranslateTransform translateTransform = OverlayImageBorder.GetTranslateTransform(OverlayImage);
                ScaleTransform scaleTransform = OverlayImageBorder.GetScaleTransform(OverlayImage);

                scaleTransform.ScaleX = zoom;
                scaleTransform.ScaleY = zoom;

                translateTransform.X = -Math.Abs(offsetX * OverlayImage.Width);
                translateTransform.Y = -Math.Abs(offsetY * OverlayImage.Height);
                RenderTargetBitmap newBitmap = new RenderTargetBitmap(PixelSize.FromSize(new Size(framePrintWidth, ratioPrintHeight), 1));

                using (DrawingContext context = newBitmap.CreateDrawingContext())
                {
                    // A main colour fills all four strips in one colour, and no photo is mirrored.
                    // In this case the top and bottom colours are ignored and the corners are left
                    // empty.
                    if (MainColour != null)
                    {
                        Pen dashedPen = new Pen(new SolidColorBrush(Colors.White, 1), 1, DashStyle.Dash, PenLineCap.Flat, PenLineJoin.Miter, 10);
                        SolidColorBrush mainBrush = new SolidColorBrush(Color.FromRgb(MainColour.R, MainColour.G, MainColour.B), 1);
                        context.DrawRectangle(mainBrush, dashedPen, new Rect(0, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));
                        context.DrawRectangle(mainBrush, dashedPen, new Rect(imageWrappedWidth + imageWrappedDepth, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));
                        context.DrawRectangle(mainBrush, dashedPen, new Rect(imageWrappedDepth, 0, imageWrappedWidth, imageWrappedDepth));
                        context.DrawRectangle(mainBrush, dashedPen, new Rect(imageWrappedDepth, imageWrappedHeight + imageWrappedDepth, imageWrappedWidth, imageWrappedDepth));
                    }
                    else
                    {
                        // This matrix maps x to depth minus x. The left strip is therefore drawn
                        // in place but flipped, showing the crop's first sourceStripSize columns
                        // mirrored outward. The second draw, at x from -w-d to -w, lands between
                        // w+d and w+2d, giving the right strip from the crop's last columns.
                        context.PushTransform(new Matrix(-1, 0, 0, 1, imageWrappedDepth, 0));
                        context.DrawImage(OverlayImageSource, new Rect(startOffsetX, startOffsetY, sourceStripSize, croppedHeight), new Rect(0, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));
                        context.DrawImage(OverlayImageSource, new Rect(startOffsetX + croppedWidth - sourceStripSize, startOffsetY, sourceStripSize, croppedHeight), new Rect(0 - imageWrappedWidth - imageWrappedDepth, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));

                        // Combined with the pushed matrix before it, this leaves x unchanged and
                        // maps y to depth minus y. The top strip is thus the crop's first rows
                        // flipped. The bottom draw, placed at y from -h-d to -h, lands below the
                        // face.
                        context.PushTransform(new Matrix(-1, 0, 0, -1, imageWrappedDepth, imageWrappedDepth));
                        context.DrawImage(OverlayImageSource, new Rect(startOffsetX, startOffsetY, croppedWidth, sourceStripSize), new Rect(imageWrappedDepth, 0, imageWrappedWidth, imageWrappedDepth));
                        context.DrawImage(OverlayImageSource, new Rect(startOffsetX, startOffsetY + croppedHeight - sourceStripSize, croppedWidth, sourceStripSize), new Rect(imageWrappedDepth, 0 - imageWrappedHeight - imageWrappedDepth, imageWrappedWidth, imageWrappedDepth));

                        // The third push cancels the net vertical flip, so the outlines and colour
                        // fills below are drawn in plain bitmap coordinates.
                        context.PushTransform(new Matrix(1, 0, 0, -1, 0, imageWrappedDepth));
                        Pen dashedPen = new Pen(new SolidColorBrush(Colors.White, 1), 1, DashStyle.Dash, PenLineCap.Flat, PenLineJoin.Miter, 10);
                        context.DrawRectangle(dashedPen, new Rect(0, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));
                        context.DrawRectangle(dashedPen, new Rect(imageWrappedWidth + imageWrappedDepth, imageWrappedDepth, imageWrappedDepth, imageWrappedHeight));
                        if (TopColour == null)
                        {
                            context.DrawRectangle(dashedPen, new Rect(imageWrappedDepth, 0, imageWrappedWidth, imageWrappedDepth));
                        }
                        else
                        {
                            SolidColorBrush TopBrush = new SolidColorBrush(Color.FromRgb(TopColour.R, TopColour.G, TopColour.B), 1);
                            context.DrawRectangle(TopBrush, dashedPen, new Rect(imageWrappedDepth, 0, imageWrappedWidth, imageWrappedDepth));
                        }
                        if (BottomColour == null)
                        {
                            context.DrawRectangle(dashedPen, new Rect(imageWrappedDepth, imageWrappedHeight + imageWrappedDepth, imageWrappedWidth, imageWrappedDepth));
                        }
                        else
                        {
                            SolidColorBrush BottomBrush = new SolidColorBrush(Color.FromRgb(BottomColour.R, BottomColour.G, BottomColour.B), 1);
                            context.DrawRectangle(BottomBrush, dashedPen, new Rect(imageWrappedDepth, imageWrappedHeight + imageWrappedDepth, imageWrappedWidth, imageWrappedDepth));
                        }
                    }
                }
                MainImage.Source = newBitmap;
            }

            // After the pause, editGrid is rendered into a bitmap sized to its bounds, truncated
            // to whole pixels. Every path that reaches this point returns the same constant
            // string.
            await Task.Delay(500);
            RenderTargetBitmap rtb = new(new PixelSize((int)editGrid.Bounds.Width, (int)editGrid.Bounds.Height));
            rtb.Render(editGrid);
            // The cache write runs off the UI thread, and the task is not awaited, so setupCanvas
            // returns before the thumbnail is stored. The key is read here, with the snapshot, so
            // a later change of CurrentIndex cannot store it under another canvas.
            var key = Variables.CanvasList[CurrentIndex].Key;
            Task.Run(() =>
            {
                CacheImage(rtb, "canvas", key);
            });
            return "nothing";
        }

        /// <summary>
        /// The cache has two levels: a type string maps to a dictionary from key to bitmap. An
        /// existing key has its bitmap replaced, a new key is added, and a new type gets a fresh
        /// inner dictionary. The ContainsKey checks keep Dictionary.Add from throwing on a key that
        /// is already present.
        /// </summary>
        private void CacheImage(Bitmap bm, string type, int key)
        {
            try
            {
                if (Variables.thumbCache.ContainsKey(type))
                {
                    if (Variables.thumbCache[type].ContainsKey(key))
                    {
                        Variables.thumbCache[type][key] = bm;
                    }
                    else
                    {
                        Variables.thumbCache[type].Add(key, bm);
                    }
                }
                else
                {
                    Variables.thumbCache.Add(type, new Dictionary<int, Bitmap>() { { key, bm } });
                }
            }
            catch (Exception e)
            {
                // Any exception is written to crash.txt in a "Product Place" folder under the
                // local application data folder, which is created if missing. The write is posted
                // to the UI thread. Each entry starts on a new line and holds the time, message,
                // stack trace and inner exception; the image is not cached.
                Dispatcher.UIThread.Post(() =>
                {
                    if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place")))
                    {
                        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place"));
                    }
                    File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place", "crash.txt"), "\n" + DateTime.Now.ToString() + " - CacheImage Message: " + e.Message + " - Stacktrace: " + e.StackTrace + " - Inner: " + e.InnerException);
                });
            }
        }
    }
}
