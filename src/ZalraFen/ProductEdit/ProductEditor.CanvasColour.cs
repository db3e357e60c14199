/*
 * Lets the user set the canvas wrap style, bar depth and edge colours for the canvas at
 * CurrentIndex in Variables.CanvasList, then saves the model and rebuilds the preview through
 * setupCanvas. Edge colours come from three colour pickers, from the overall colour of
 * storedImage, or from an eyedropper over OverlayImageBorder. The eyedropper is a small state
 * machine: eyeDropperOn plus one of topClicked, bottomClicked or mainClicked. While it runs, that
 * picker's ColorChanged handler is detached, hover updates only the picker and the coloured
 * strips, a press commits and saves, and leaving the overlay cancels. Ordinary picker changes save
 * at once, draw the strips and debounce the rebuild through colourTimer.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace ZalraFen.ProductEdit
{
    public partial class ProductEditor : UserControl
    {
        /// <summary>
        /// Acts only for the radio button that became checked. It maps the button name to WrapType
        /// 1 to 4, fills in what that wrap needs, then saves and rebuilds.
        /// </summary>
        private void rightCanvasWrapRadioChecked(object sender, RoutedEventArgs e)
        {
            var button = (RadioButton)sender;
            if (button.IsChecked!.Value)
            {
                // Clearing MainColour on every wrap change stops a main colour from an earlier
                // wrap carrying over. Only the colour wrap sets a new one here.
                Variables.CanvasList[CurrentIndex].MainColour = null;

                if (button.Name == "rightCanvasWrapGallery")
                {
                    Variables.CanvasList[CurrentIndex].WrapType = 1;
                }
                else if (button.Name == "rightCanvasWrapMirror")
                {
                    Variables.CanvasList[CurrentIndex].WrapType = 2;
                }
                else if (button.Name == "rightCanvasWrapColour")
                {
                    Variables.CanvasList[CurrentIndex].WrapType = 3;
                    // Resizing a clone of storedImage to 1x1 collapses the whole image into one
                    // pixel, whose colour is used as the image's overall colour. storedImage
                    // itself is left as it was, and the clone is disposed at the end of the block.
                    using var clone = storedImage.Clone();
                    clone.Resize(1, 1);
                    var mainColour = clone.GetPixels().GetPixel(0, 0).ToColor();
                    // The picker takes Avalonia's colour type, so the ImageMagick colour is passed
                    // through its hex string.
                    rightCanvasMainColourPicker.Color = Avalonia.Media.Color.Parse(mainColour.ToHexString());
                    Variables.CanvasList[CurrentIndex].MainColour = new ImageMagick.MagickColor(mainColour);
                }
                else if (button.Name == "rightCanvasWrapFramed")
                {
                    Variables.CanvasList[CurrentIndex].WrapType = 4;
                    // A framed wrap needs a moulding of category 2 or 3. If the current one is
                    // neither, the first such row in MouldingList is chosen. If no row qualifies,
                    // MouldingIndex stays unchanged.
                    if (Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingCategory != 2
                        && Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingCategory != 3)
                    {
                        foreach (var row in Variables.MouldingList)
                        {
                            if (row.mouldingCategory == 2 || row.mouldingCategory == 3)
                            {
                                // FindIndex searches by mouldingTypeId, so the stored index is the
                                // first row carrying that id. That is this row unless an earlier
                                // row shares the id.
                                Variables.CanvasList[CurrentIndex].MouldingIndex = Array.FindIndex(Variables.MouldingList, item => item.mouldingTypeId == row.mouldingTypeId);
                                break;
                            }
                        }
                    }
                }

                // Framed forces depth 4 and locks the dropdown on index 1, the entry that the
                // dropdown handler maps to depth 4. Other wraps unlock the dropdown but keep
                // whatever depth was stored.
                if (Variables.CanvasList[CurrentIndex].WrapType == 4)
                {
                    rightCanvasBarDepthDrop.SelectedIndex = 1;
                    rightCanvasBarDepthDrop.IsEnabled = false;
                    Variables.CanvasList[CurrentIndex].Depth = 4;
                }
                else
                {
                    rightCanvasBarDepthDrop.IsEnabled = true;
                }

                // The save and rebuild run for every checked button, including a name that matches
                // none of the four branches and so leaves WrapType unchanged.
                SaveChanges();

                setupCanvas(false);
            }
        }

        /// <summary>
        /// When the dropdown closes with nothing selected, the selection is restored from the
        /// stored Depth: 4 gives index 1, 3 gives index 0, and any other depth leaves it empty.
        /// Nothing is saved in that case. With a selection, tag "2" gives depth 4 and tag "1" gives
        /// depth 3. Any other tag keeps the depth but still saves and rebuilds.
        /// </summary>
        private void RightCanvasBarDepthDrop_OnDropDownClosed(object? sender, EventArgs e)
        {
            if (rightCanvasBarDepthDrop.SelectedValue == null)
            {
                if (Variables.CanvasList[CurrentIndex].Depth == 4)
                {
                    rightCanvasBarDepthDrop.SelectedIndex = 1;
                }
                else if (Variables.CanvasList[CurrentIndex].Depth == 3)
                {
                    rightCanvasBarDepthDrop.SelectedIndex = 0;
                }
            }
            else
            {
                if (((ComboBoxItem)rightCanvasBarDepthDrop.SelectedValue).Tag!.ToString() == "2")
                {
                    Variables.CanvasList[CurrentIndex].Depth = 4;
                }
                else if (((ComboBoxItem)rightCanvasBarDepthDrop.SelectedValue).Tag!.ToString() == "1")
                {
                    Variables.CanvasList[CurrentIndex].Depth = 3;
                }
                SaveChanges();

                setupCanvas(false);
            }
        }

        /// <summary>
        /// Tapping the top picker while no top colour exists seeds it with the image's overall
        /// colour, using the same 1x1 reduction as the colour wrap. The colour is stored in the
        /// model but not saved here. If a colour already exists, the tap changes nothing.
        /// </summary>
        private void RightCanvasTopColourPicker_OnTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            if (Variables.CanvasList[CurrentIndex].TopColour == null)
            {
                using var clone = storedImage.Clone();
                clone.Resize(1, 1);
                var topColour = clone.GetPixels().GetPixel(0, 0).ToColor();
                rightCanvasTopColourPicker.Color = Avalonia.Media.Color.Parse(topColour.ToHexString());
                Variables.CanvasList[CurrentIndex].TopColour = new ImageMagick.MagickColor(topColour);
            }
        }

        /// <summary>
        /// Builds the eyedropper cursor by rendering a 20-pixel white Fluent icon into a bitmap and
        /// turning that bitmap into a cursor.
        /// </summary>
        private void changeCursor()
        {
            var size = 20.0;
            var icon = new FluentIcons.Avalonia.SymbolIcon
            {
                Symbol = FluentIcons.Common.Symbol.Eyedropper,
                FontSize = size,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White, 1)
            };

            var pixelSize = new Avalonia.PixelSize((int)size, (int)size);
            var renderSize = new Avalonia.Size(size, size);
            using var renderTarget = new Avalonia.Media.Imaging.RenderTargetBitmap(pixelSize, new Avalonia.Vector(96, 96));
            // The icon is never added to the visual tree, so Measure and Arrange give it its 20x20
            // bounds before Render draws it.
            icon.Measure(renderSize);
            icon.Arrange(new Avalonia.Rect(renderSize));
            renderTarget.Render(icon);
            using var stream = new System.IO.MemoryStream();
            // Save writes the encoded image into the stream. Rewinding to position 0 lets the
            // Bitmap constructor read it from the start.
            renderTarget.Save(stream);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            // The hotspot (0,19) is the bottom-left pixel of the 20x20 image, so the picked point
            // sits at that corner of the icon.
            Cursor = new Avalonia.Input.Cursor(new Avalonia.Media.Imaging.Bitmap(stream), new Avalonia.PixelPoint(0, 19));
        }

        /// <summary>
        /// Starts or stops a top-edge pick. It also cancels a pick running on another edge without
        /// starting this one, so that case needs a second click.
        /// </summary>
        private void rightCanvasTopColourEyeDropperButton_OnClick(object? sender, RoutedEventArgs e)
        {
            // A click while another edge's eyedropper is active turns that one off the way leaving
            // the overlay does, which gives its picker back its change handler and the cursor.
            if (eyeDropperOn && topClicked == false)
            {
                OnOverlayPointerExited(this, null);
                bottomClicked = false;
                mainClicked = false;
                return;
            }

            // The cursor changes before the toggle-off check. In the toggle-off case,
            // OnOverlayPointerExited puts the arrow back straight after.
            changeCursor();
            // A second click on an active eyedropper turns it off the same way instead of starting
            // a new pick.
            if (eyeDropperOn)
            {
                OnOverlayPointerExited(this, null);
                topClicked = false;
                eyeDropperOn = false;
                return;
            }
            else
            {
                // The press handler is attached only while a pick runs. Both the press handler and
                // OnOverlayPointerExited remove it, so each start adds exactly one subscription.
                OverlayImageBorder.PointerPressed += OverlayImageBorder_PointerPressed;
                topClicked = true;
                eyeDropperOn = true;
            }

            // While the eyedropper is active, the picker's change handler is detached so that
            // hover previews in OnOverlayPointerMoved do not save a colour or restart the rebuild
            // timer. It is reattached when the pick completes, the pointer leaves the overlay or
            // the eyedropper is turned off.
            rightCanvasTopColourPicker.ColorChanged -= rightCanvasTopColourPicker_OnColorChanged;

            // With no stored top colour, the picker and model are seeded with black. This happens
            // after the handler is detached, so it neither saves nor restarts the timer, and it
            // gives a cancelled pick a colour to revert to.
            if (Variables.CanvasList[CurrentIndex].TopColour == null)
            {
                rightCanvasTopColourPicker.Color = Avalonia.Media.Colors.Black;
                Variables.CanvasList[CurrentIndex].TopColour = ImageMagick.MagickColors.Black;
            }

            setupCanvas(false);
        }

        /// <summary>
        /// Mirrors the top-edge button for the bottom picker, bottomClicked and BottomColour. Its
        /// first branch cancels a running top or main pick.
        /// </summary>
        private void rightCanvasBottomColourEyeDropperButton_OnClick(object? sender, RoutedEventArgs e)
        {
            if (eyeDropperOn && bottomClicked == false)
            {
                OnOverlayPointerExited(this, null);
                topClicked = false;
                mainClicked = false;
                return;
            }

            changeCursor();
            if (eyeDropperOn)
            {
                OnOverlayPointerExited(this, null);
                bottomClicked = false;
                eyeDropperOn = false;
                return;
            }
            else
            {
                OverlayImageBorder.PointerPressed += OverlayImageBorder_PointerPressed;
                bottomClicked = true;
                eyeDropperOn = true;
            }

            rightCanvasBottomColourPicker.ColorChanged -= rightCanvasBottomColourPicker_OnColorChanged;

            if (Variables.CanvasList[CurrentIndex].BottomColour == null)
            {
                rightCanvasBottomColourPicker.Color = Avalonia.Media.Colors.Black;
                Variables.CanvasList[CurrentIndex].BottomColour = ImageMagick.MagickColors.Black;
            }

            setupCanvas(false);
        }

        /// <summary>
        /// Mirrors the top-edge button for the main picker, mainClicked and MainColour. The main
        /// colour is previewed on all four strips.
        /// </summary>
        private void rightCanvasMainColourEyeDropperButton_OnClick(object? sender, RoutedEventArgs e)
        {
            if (eyeDropperOn && mainClicked == false)
            {
                OnOverlayPointerExited(this, null);
                topClicked = false;
                bottomClicked = false;
                return;
            }

            changeCursor();
            if (eyeDropperOn)
            {
                OnOverlayPointerExited(this, null);
                mainClicked = false;
                eyeDropperOn = false;
                return;
            }
            else
            {
                OverlayImageBorder.PointerPressed += OverlayImageBorder_PointerPressed;
                mainClicked = true;
                eyeDropperOn = true;
            }

            rightCanvasMainColourPicker.ColorChanged -= rightCanvasMainColourPicker_OnColorChanged;

            if (Variables.CanvasList[CurrentIndex].MainColour == null)
            {
                rightCanvasMainColourPicker.Color = Avalonia.Media.Colors.Black;
                Variables.CanvasList[CurrentIndex].MainColour = ImageMagick.MagickColors.Black;
            }

            setupCanvas(false);
        }

        /// <summary>
        /// Commits the pick. The colour comes from the picker, which holds the last hover preview,
        /// so a press with no move before it keeps the seeded or previous colour. FromRgb drops the
        /// alpha channel.
        /// </summary>
        private void OverlayImageBorder_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // eyeDropperOn is cleared first, so a later move or exit event on the overlay neither
            // previews nor cancels.
            eyeDropperOn = false;
            if (topClicked)
            {
                var colour = rightCanvasTopColourPicker.Color;
                Variables.CanvasList[CurrentIndex].TopColour = ImageMagick.MagickColor.FromRgb(colour.R, colour.G, colour.B);
                rightCanvasTopColourPicker.ColorChanged += rightCanvasTopColourPicker_OnColorChanged;
            }
            else if (bottomClicked)
            {
                var colour = rightCanvasBottomColourPicker.Color;
                Variables.CanvasList[CurrentIndex].BottomColour = ImageMagick.MagickColor.FromRgb(colour.R, colour.G, colour.B);
                rightCanvasBottomColourPicker.ColorChanged += rightCanvasBottomColourPicker_OnColorChanged;
            }
            else if (mainClicked)
            {
                var colour = rightCanvasMainColourPicker.Color;
                Variables.CanvasList[CurrentIndex].MainColour = ImageMagick.MagickColor.FromRgb(colour.R, colour.G, colour.B);
                rightCanvasMainColourPicker.ColorChanged += rightCanvasMainColourPicker_OnColorChanged;
            }

            Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow);

            topClicked = false;
            bottomClicked = false;
            mainClicked = false;

            // Unlike hover previews, a press saves and rebuilds. The strips are then hidden and
            // the handler removed, so further presses on the overlay do nothing until a new pick
            // starts.
            SaveChanges();

            setupCanvas(false);

            topColourRect.IsVisible = false;
            bottomColourRect.IsVisible = false;
            leftColourRect.IsVisible = false;
            rightColourRect.IsVisible = false;
            OverlayImageBorder.PointerPressed -= OverlayImageBorder_PointerPressed;
        }

        /// <summary>
        /// Copies a rectangle out of a rendered bitmap by drawing the whole source shifted by -X,-Y
        /// into a bitmap of the crop's size. Everything outside that size is clipped. Example:
        /// cropRect at (10,20) with size 5x5 puts source pixel (10,20) at (0,0) and keeps pixels up
        /// to (14,24).
        /// </summary>
        public static Avalonia.Media.Imaging.RenderTargetBitmap CropRenderBitmap(Avalonia.Media.Imaging.RenderTargetBitmap source, Avalonia.PixelRect cropRect)
        {
            var result = new Avalonia.Media.Imaging.RenderTargetBitmap(
                pixelSize: new Avalonia.PixelSize(cropRect.Width, cropRect.Height),
                dpi: source.Dpi);

            using var ctx = result.CreateDrawingContext();
            using (ctx!.PushTransform(Avalonia.Matrix.CreateTranslation(-cropRect.X, -cropRect.Y)))
            {
                var imageRect = new Avalonia.Rect(0, 0, source.Size.Width, source.Size.Height);
                ctx.DrawImage(source, imageRect, imageRect);
            }
            return result;
        }

        /// <summary>
        /// Hover preview while the eyedropper runs: it samples the overlay's colour under the
        /// pointer and shows it in the active picker and on the strips.
        /// </summary>
        private void OnOverlayPointerMoved(object? sender, Avalonia.Input.PointerEventArgs e)
        {
            if (!eyeDropperOn) return;

            var mousePos = e.GetPosition(OverlayImageBorder);

            // Positions at or beyond the floored size are skipped. Example: with a width of 300.6,
            // any X of 300 or more is ignored, matching the rendered bitmap's width of 300 after
            // the int cast.
            if (mousePos.Y >= Math.Floor(OverlayImageBorder.Height) || mousePos.X >= Math.Floor(OverlayImageBorder.Width))
            {
                return;
            }

            // The overlay is rendered afresh on each move at 96 DPI, so one device-independent
            // unit is one pixel and pointer coordinates index pixels directly.
            using var target = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize((int)(OverlayImageBorder.Width), (int)(OverlayImageBorder.Height)), new Avalonia.Vector(96, 96));
            target.Render(OverlayImageBorder);

            var hexCode = "#000000";
            // The 5x5 square starts at the rounded pointer position and extends right and down.
            // Near the right or bottom edge it can run past the rendered image.
            using var crop = CropRenderBitmap(target, new Avalonia.PixelRect(new Avalonia.PixelPoint(Convert.ToInt32(mousePos.X), Convert.ToInt32(mousePos.Y)), new Avalonia.PixelSize(5, 5)));
            using (var memoryStream = new System.IO.MemoryStream())
            {
                // The square is encoded as JPEG, then decoded to a width of 1 with high-quality
                // interpolation. This blends the 5x5 area into a single pixel instead of sampling
                // one point.
                crop.Save(memoryStream, Avalonia.Media.Imaging.JpegBitmapEncoderOptions.Default);
                memoryStream.Position = 0;
                using var bitmap = Avalonia.Media.Imaging.Bitmap.DecodeToWidth(memoryStream, 1, Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality);
                hexCode = GetPixelHex(bitmap, 0, 0);
            }

            // The active picker's ColorChanged handler is detached during a pick, so setting Color
            // here only updates the control. The strips show the preview without saving.
            if (topClicked)
            {
                rightCanvasTopColourPicker.Color = Avalonia.Media.Color.Parse(hexCode);
                changeCanvasTopColour(hexCode);
            }
            else if (bottomClicked)
            {
                rightCanvasBottomColourPicker.Color = Avalonia.Media.Color.Parse(hexCode);
                changeCanvasBottomColour(hexCode);
            }
            else if (mainClicked)
            {
                rightCanvasMainColourPicker.Color = Avalonia.Media.Color.Parse(hexCode);
                changeCanvasMainColour(hexCode);
            }
        }

        /// <summary>
        /// Leaving the overlay cancels the pick: the picker reverts to the stored colour, nothing
        /// is saved, the change handler is reattached for the edge that was active, and the
        /// overlay's press handler is taken off as after a pick.
        /// </summary>
        private void OnOverlayPointerExited(object? sender, Avalonia.Input.PointerEventArgs e)
        {
            // Does not use e, which lets the eyedropper buttons call it with null. It does nothing
            // unless a pick is running.
            if (eyeDropperOn)
            {
                // The picker reverts only when a stored colour exists. Starting a pick seeds a
                // missing one with black, so normally there is one.
                if (topClicked && Variables.CanvasList[CurrentIndex].TopColour != null)
                {
                    rightCanvasTopColourPicker.Color = Avalonia.Media.Color.Parse(Variables.CanvasList[CurrentIndex].TopColour!.ToHexString());
                }
                else if (bottomClicked && Variables.CanvasList[CurrentIndex].BottomColour != null)
                {
                    rightCanvasBottomColourPicker.Color = Avalonia.Media.Color.Parse(Variables.CanvasList[CurrentIndex].BottomColour!.ToHexString());
                }
                else if (mainClicked && Variables.CanvasList[CurrentIndex].MainColour != null)
                {
                    rightCanvasMainColourPicker.Color = Avalonia.Media.Color.Parse(Variables.CanvasList[CurrentIndex].MainColour!.ToHexString());
                }

                Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow);
                eyeDropperOn = false;

                // The flags still record which edge was active at this point. They are cleared
                // only after its handler is reattached, and that order matters.
                if (topClicked)
                {
                    rightCanvasTopColourPicker.ColorChanged += rightCanvasTopColourPicker_OnColorChanged;
                }
                else if (bottomClicked)
                {
                    rightCanvasBottomColourPicker.ColorChanged += rightCanvasBottomColourPicker_OnColorChanged;
                }
                else if (mainClicked)
                {
                    rightCanvasMainColourPicker.ColorChanged += rightCanvasMainColourPicker_OnColorChanged;
                }

                topClicked = false;
                bottomClicked = false;
                mainClicked = false;

                topColourRect.IsVisible = false;
                bottomColourRect.IsVisible = false;
                leftColourRect.IsVisible = false;
                rightColourRect.IsVisible = false;
                OverlayImageBorder.PointerPressed -= OverlayImageBorder_PointerPressed;
            }
        }

        /// <summary>
        /// Reads one pixel by copying the bitmap into a BGRA framebuffer. x and y must lie inside
        /// the bitmap, because the address is not bounds-checked.
        /// </summary>
        public unsafe string GetPixelHex(Avalonia.Media.Imaging.Bitmap bitmap, int x, int y)
        {
            var pixelSize = bitmap.PixelSize;
            using var frameBuffer = new Avalonia.Media.Imaging.WriteableBitmap(pixelSize,
                new Avalonia.Vector(96, 96), Avalonia.Platform.PixelFormat.Bgra8888, Avalonia.Platform.AlphaFormat.Premul);

            using var fb = frameBuffer.Lock();
            bitmap.CopyPixels(fb);

            // The row offset uses RowBytes because rows may be padded. Each pixel is 4 bytes in B,
            // G, R, A order. For (0,0) the pointer is the buffer's start address.
            var p = (byte*)fb.Address + y * fb.RowBytes + x * 4;
            // The buffer is premultiplied, so colour channels are already scaled by alpha. The
            // result is opaque RGB, so half-transparent white comes back as roughly 128,128,128.
            var pixelB = *p;
            var pixelG = *(p + 1);
            var pixelR = *(p + 2);
            var pixelA = *(p + 3);

            var hexValue = "#000000";

            // If building or formatting the colour throws, the fallback "#000000" is returned.
            try { hexValue = Avalonia.Media.Color.FromRgb(pixelR, pixelG, pixelB).ToString(); }
            catch (Exception) { }

            return hexValue;
        }

        /// <summary>
        /// Mirrors the top picker's tap for the bottom edge: it seeds BottomColour from the image's
        /// overall colour only when none exists, without saving.
        /// </summary>
        private void RightCanvasBottomColourPicker_OnTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            if (Variables.CanvasList[CurrentIndex].BottomColour == null)
            {
                using var clone = storedImage.Clone();
                clone.Resize(1, 1);
                var bottomColour = clone.GetPixels().GetPixel(0, 0).ToColor();
                rightCanvasBottomColourPicker.Color = Avalonia.Media.Color.Parse(bottomColour.ToHexString());
                Variables.CanvasList[CurrentIndex].BottomColour = new ImageMagick.MagickColor(bottomColour);
            }
        }

        /// <summary>
        /// Draws the top preview strip over MainImageBorder. The border spans the canvas face plus
        /// depth on each side. Example: width 20, height 16, depth 4 and a 280x240 border give
        /// scaledWidth 280/28*20=200, scaledHeight 240/24*16=160 and scaledDepth 240/24*4=40. The
        /// strip then sits at left+40, top+0, sized 200x40.
        /// </summary>
        private void changeCanvasTopColour(string hex)
        {
            var width = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Width);
            var height = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Height);
            var depth = Variables.CanvasList[CurrentIndex].Depth;
            var scaledWidth = Convert.ToInt32(MainImageBorder.Width / (width + (depth * 2)) * width);
            var scaledHeight = Convert.ToInt32(MainImageBorder.Height / (height + (depth * 2)) * height);
            // scaledDepth uses the vertical scale, yet it also serves as the horizontal offset and
            // strip width.
            var scaledDepth = Convert.ToInt32(MainImageBorder.Height / (height + (depth * 2)) * depth);

            topColourRect.IsVisible = true;
            Canvas.SetLeft(topColourRect, Canvas.GetLeft(MainImageBorder) + scaledDepth);
            Canvas.SetTop(topColourRect, Canvas.GetTop(MainImageBorder));
            topColourRect.Width = scaledWidth;
            topColourRect.Height = scaledDepth;
            topColourRect.Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(hex), 1);
        }

        /// <summary>
        /// Draws the bottom strip below the face with the same scaling. In the example it starts at
        /// top+40+160=200 and reaches the border's bottom at 240.
        /// </summary>
        private void changeCanvasBottomColour(string hex)
        {
            var width = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Width);
            var height = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Height);
            var depth = Variables.CanvasList[CurrentIndex].Depth;
            var scaledWidth = Convert.ToInt32(MainImageBorder.Width / (width + (depth * 2)) * width);
            var scaledHeight = Convert.ToInt32(MainImageBorder.Height / (height + (depth * 2)) * height);
            var scaledDepth = Convert.ToInt32(MainImageBorder.Height / (height + (depth * 2)) * depth);

            bottomColourRect.IsVisible = true;
            Canvas.SetLeft(bottomColourRect, Canvas.GetLeft(MainImageBorder) + scaledDepth);
            Canvas.SetTop(bottomColourRect, Canvas.GetTop(MainImageBorder) + scaledDepth + scaledHeight);
            bottomColourRect.Width = scaledWidth;
            bottomColourRect.Height = scaledDepth;
            bottomColourRect.Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(hex), 1);
        }

        /// <summary>
        /// Previews the main colour on all four strips around the face. The left and right strips
        /// are scaledDepth wide and scaledHeight tall. In the example the right strip starts at
        /// left+40+200=240.
        /// </summary>
        private void changeCanvasMainColour(string hex)
        {
            var width = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Width);
            var height = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Height);
            var depth = Variables.CanvasList[CurrentIndex].Depth;
            var scaledWidth = Convert.ToInt32(MainImageBorder.Width / (width + (depth * 2)) * width);
            var scaledHeight = Convert.ToInt32(MainImageBorder.Height / (height + (depth * 2)) * height);
            var scaledDepth = Convert.ToInt32(MainImageBorder.Height / (height + (depth * 2)) * depth);

            topColourRect.IsVisible = true;
            Canvas.SetLeft(topColourRect, Canvas.GetLeft(MainImageBorder) + scaledDepth);
            Canvas.SetTop(topColourRect, Canvas.GetTop(MainImageBorder));
            topColourRect.Width = scaledWidth;
            topColourRect.Height = scaledDepth;
            topColourRect.Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(hex), 1);

            bottomColourRect.IsVisible = true;
            Canvas.SetLeft(bottomColourRect, Canvas.GetLeft(MainImageBorder) + scaledDepth);
            Canvas.SetTop(bottomColourRect, Canvas.GetTop(MainImageBorder) + scaledDepth + scaledHeight);
            bottomColourRect.Width = scaledWidth;
            bottomColourRect.Height = scaledDepth;
            bottomColourRect.Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(hex), 1);

            leftColourRect.IsVisible = true;
            Canvas.SetLeft(leftColourRect, Canvas.GetLeft(MainImageBorder));
            Canvas.SetTop(leftColourRect, Canvas.GetTop(MainImageBorder) + scaledDepth);
            leftColourRect.Width = scaledDepth;
            leftColourRect.Height = scaledHeight;
            leftColourRect.Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(hex), 1);

            rightColourRect.IsVisible = true;
            Canvas.SetLeft(rightColourRect, Canvas.GetLeft(MainImageBorder) + scaledDepth + scaledWidth);
            Canvas.SetTop(rightColourRect, Canvas.GetTop(MainImageBorder) + scaledDepth);
            rightColourRect.Width = scaledDepth;
            rightColourRect.Height = scaledHeight;
            rightColourRect.Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(hex), 1);
        }

        /// <summary>
        /// Each change restarts colourTimer, so a burst of changes triggers one rebuild after the
        /// timer's interval without changes. The colour is stored without alpha and saved at once,
        /// and the strip shows it meanwhile.
        /// </summary>
        private async void rightCanvasTopColourPicker_OnColorChanged(object? sender, Avalonia.Controls.ColorChangedEventArgs e)
        {
            colourTimer.Stop();
            colourTimer.Start();

            Variables.CanvasList[CurrentIndex].TopColour = ImageMagick.MagickColor.FromRgb(e.NewColor.R, e.NewColor.G, e.NewColor.B);
            SaveChanges();
            changeCanvasTopColour(Variables.CanvasList[CurrentIndex].TopColour!.ToHexString());
            await Task.Run(() => { });
        }

        /// <summary>
        /// Stopping the timer makes it fire once per burst. The strips are hidden only after the
        /// awaited rebuild finishes, so they cover the edge until then.
        /// </summary>
        private async void colourTimer_Tick(object? sender, EventArgs e)
        {
            (sender as Avalonia.Threading.DispatcherTimer)!.Stop();
            await setupCanvas(false);

            topColourRect.IsVisible = false;
            bottomColourRect.IsVisible = false;
            leftColourRect.IsVisible = false;
            rightColourRect.IsVisible = false;
        }

        /// <summary>
        /// Same debounce, save and strip preview as the top picker, applied to BottomColour.
        /// </summary>
        private void rightCanvasBottomColourPicker_OnColorChanged(object? sender, Avalonia.Controls.ColorChangedEventArgs e)
        {
            colourTimer.Stop();
            colourTimer.Start();

            Variables.CanvasList[CurrentIndex].BottomColour = ImageMagick.MagickColor.FromRgb(e.NewColor.R, e.NewColor.G, e.NewColor.B);
            SaveChanges();
            changeCanvasBottomColour(Variables.CanvasList[CurrentIndex].BottomColour!.ToHexString());
        }

        /// <summary>
        /// Same debounce and save as the top picker, applied to MainColour, with all four strips
        /// showing the preview.
        /// </summary>
        private void rightCanvasMainColourPicker_OnColorChanged(object? sender, Avalonia.Controls.ColorChangedEventArgs e)
        {
            colourTimer.Stop();
            colourTimer.Start();

            Variables.CanvasList[CurrentIndex].MainColour = ImageMagick.MagickColor.FromRgb(e.NewColor.R, e.NewColor.G, e.NewColor.B);
            SaveChanges();
            changeCanvasMainColour(Variables.CanvasList[CurrentIndex].MainColour!.ToHexString());
        }
    }
}
