/*
 * Runs the product editor's mount view, the right-hand mount settings panel, moulding drawing and
 * the canvas size boxes. setupMount scales the current mount to a preview, adds one list item per
 * image slot, starts background caching of the images and totals the price. setupMountRight copies
 * the same mount's settings into the panel while the panel's change handlers are detached.
 * DrawMouldingNew and DrawMoulding both build a frame border from one moulding image: each tiles
 * the image down the sides and turns it for the top and bottom with mitred corners, one on an
 * Avalonia drawing context and one by compositing with ImageMagick. Resizing re-runs the setup for
 * whichever left menu is open, and the canvas width and height boxes check their text, store sizes
 * in centimetres, relabel the selected tab, save and redraw.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using ImageMagick;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System.Net.Http;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Controls.Notifications;

namespace ZalraFen.ProductEdit
{
    public partial class ProductEditor : UserControl
    {
        /// <summary>
        /// Shows the current mount as a list of scaled previews and prices it. The base mat price
        /// comes first, then one print price for each slot that has an image file, then an assembly
        /// charge for V-groove mounts. The self-assemble and slip-in options are enabled only when
        /// at least one slot is empty or there are no slots.
        /// </summary>
        public void setupMount(bool reset = false)
        {
            // Only the mount list stays visible in the edit grid; the text overlay and both image
            // borders are hidden.
            MountListBox.IsVisible = true;
            TextOverlay.IsVisible = false;
            OverlayImageBorder.IsVisible = false;
            MainImageBorder.IsVisible = false;

            // The list takes the edit grid's current size; Control_OnSizeChanged repeats this
            // sizing when the control is resized.
            MountListBox.Width = editGrid.Bounds.Width;
            MountListBox.Height = editGrid.Bounds.Height;

            // The longer side of the preview is fixed at 200 units and the shorter side is derived
            // from the mount's proportions.
            decimal matWidthNumber = 200;
            decimal matHeightNumber = 200;
            decimal openingWidth = 0;
            decimal openingHeight = 0;

            // Example: a mount 60 wide and 40 high with a 50 by 30 opening takes this branch,
            // giving a height of 40/60*200 = 133.33, an opening width of 50/60*200 = 166.67 and an
            // opening height of 30/40*133.33 = 100. A square mount takes the else branch and stays
            // 200 by 200. All of these are decimal divisions, so a zero side throws
            // DivideByZeroException.
            if (Variables.MountList[CurrentIndex].Width > Variables.MountList[CurrentIndex].Height)
            {
                matHeightNumber = Variables.MountList[CurrentIndex].Height / Variables.MountList[CurrentIndex].Width * matWidthNumber;
                openingWidth = Variables.MountList[CurrentIndex].OpeningWidth / Variables.MountList[CurrentIndex].Width * matWidthNumber;
                openingHeight = Variables.MountList[CurrentIndex].OpeningHeight / Variables.MountList[CurrentIndex].Height * matHeightNumber;
            }
            else
            {
                matWidthNumber = Variables.MountList[CurrentIndex].Width / Variables.MountList[CurrentIndex].Height * matHeightNumber;
                openingWidth = Variables.MountList[CurrentIndex].OpeningWidth / Variables.MountList[CurrentIndex].Width * matWidthNumber;
                openingHeight = Variables.MountList[CurrentIndex].OpeningHeight / Variables.MountList[CurrentIndex].Height * matHeightNumber;
            }

            // Only colour index 2 gives a black mat; every other index leaves it white.
            var matBrush = new SolidColorBrush(Colors.White, 1);
            if (Variables.MountList[CurrentIndex].MatColourIndex == 2) matBrush = new SolidColorBrush(Colors.Black, 1);

            // The base price depends on the outer size and on the number of image slots, whether
            // or not those slots are filled.
            double matPrice = Functions.mountPrice((double)Variables.MountList[CurrentIndex].Width,
                                                   (double)Variables.MountList[CurrentIndex].Height,
                                                   Variables.MountList[CurrentIndex].images.Count);

            // These fields count only the current mount's slots because they are cleared here, and
            // they decide which assembly options are enabled further down.
            mountsWithImages = 0;
            mountsWithoutImages = 0;

            MountListBox.Items.Clear();

            // The assembly charge is fixed at 10% of the base price before any print prices are
            // added. A base of 20 gives an assembly charge of 2, however many prints are added
            // later.
            double assemblyPrice = matPrice * 0.1;

            int i = 0;
            // Every slot becomes exactly one list item, filled or not, and the counter i gives
            // each item an Id equal to its position.
            foreach (var image in Variables.MountList[CurrentIndex].images)
            {
                var imagePath = image.Location;

                // A slot counts as filled only when its path is non-empty and the file exists.
                // Otherwise it is shown as an empty opening.
                if (imagePath != "" && System.IO.File.Exists(imagePath))
                {
                    var fileData = new Bitmap(image.Location);
                    // Because && binds tighter than ||, the image is turned 90 degrees only when
                    // its orientation is the opposite of the opening's. For example, a 1200 by 800
                    // landscape photo in the 166.67 by 100 opening is not turned, but an 800 by
                    // 1200 portrait photo is. A square opening or a square image is never turned.
                    if (openingHeight > openingWidth && fileData.Size.Width > fileData.Size.Height || openingWidth > openingHeight && fileData.Size.Height > fileData.Size.Width)
                    {
                        fileData = RotateBitmap(fileData, 90);   
                    }

                    // Caching runs off the UI thread so the list can fill without waiting. The key
                    // is read when the task is queued, so a later switch cannot file the image under
                    // another mount.
                    var key = Variables.MountList[CurrentIndex].Key;
                    // The bitmap handed to the task is the one already turned for the opening, so
                    // the cached image has the orientation that is shown.
                    Task.Run(() => 
                    {
                        CacheImage(fileData, "mount", key); 
                    });

                    // The print price depends only on the opening size and print type, not on the
                    // image. It is added once for each filled slot, so three slots with two images
                    // add it twice.
                    double printPrice = Functions.mountPrintPrice((double)Variables.MountList[CurrentIndex].OpeningWidth,
                                                                    (double)Variables.MountList[CurrentIndex].OpeningHeight,
                                                                    Variables.MountList[CurrentIndex].PrintType);

                    matPrice += printPrice;
                    // The item carries the preview-scaled sizes, the mat brush and the possibly
                    // turned bitmap. An empty slot gets the same item without TheImage.
                    MountListBox.Items.Add(new MountItem { Id = i, MatWidth = matWidthNumber, MatHeight = matHeightNumber, OpeningWidth = openingWidth, OpeningHeight = openingHeight, MatColour = matBrush, TheImage = fileData });
                    mountsWithImages++;
                }
                else
                {
                    MountListBox.Items.Add(new MountItem { Id = i, MatWidth = matWidthNumber, MatHeight = matHeightNumber, OpeningWidth = openingWidth, OpeningHeight = openingHeight, MatColour = matBrush });
                    mountsWithoutImages++;
                }

                i++;
            }

            // Mount type 1 adds nothing and type 2 adds the assembly charge. Any other type also
            // adds nothing.
            if (Variables.MountList[CurrentIndex].MountType == 1)
            { // Standard Mount
            }
            else if (Variables.MountList[CurrentIndex].MountType == 2)
            { // V-Groove
                matPrice += assemblyPrice;
            }

            // Example: three slots with three images disable both radio buttons. Three slots with
            // two images, or a mount with no slots, enable them.
            if (mountsWithImages > 0 && mountsWithoutImages == 0)
            {
                rightMountSelfAssemble.IsEnabled = false;
                rightMountSlipIn.IsEnabled = false;
            }
            else
            {
                rightMountSelfAssemble.IsEnabled = true;
                rightMountSlipIn.IsEnabled = true;
            }

            // doPrice receives the full total, including all print prices and any V-groove charge.
            doPrice(matPrice);

            rightMount.IsEnabled = true;
        }

        /// <summary>
        /// Fills the right-hand mount panel from the current mount after removing the overlay
        /// controls from the grid. Print type, mat colour, quantity, assembly and mount-type
        /// controls are set with their handlers detached, so loading the panel is not treated as a
        /// user edit.
        /// </summary>
        private void setupMountRight()
        {
            // Each overlay is removed from editGrid before the list is cleared, so none of them
            // stays attached to the grid.
            foreach (var item in overlayList)
            {
                editGrid.Children.Remove(item);
            }
            overlayList.Clear();

            double matWidth = Decimal.ToDouble(Variables.MountList[CurrentIndex].Width);
            double matHeight = Decimal.ToDouble(Variables.MountList[CurrentIndex].Height);
            double openingWidth = Decimal.ToDouble(Variables.MountList[CurrentIndex].OpeningWidth);
            double openingHeight = Decimal.ToDouble(Variables.MountList[CurrentIndex].OpeningHeight);
            int matColour = Variables.MountList[CurrentIndex].MatColourIndex;
            int printType = Variables.MountList[CurrentIndex].PrintType;
            int assemblyType = Variables.MountList[CurrentIndex].AssemblyType;
            int mountType = Variables.MountList[CurrentIndex].MountType;

            rightMount.IsVisible = true;

            matWidth.ToString();
            matHeight.ToString();
            matWidth.ToString();
            matHeight.ToString();

            if (Variables.InInches)
            {
                (matWidth / 2.54).ToString("0.##");
                (matHeight / 2.54).ToString("0.##");
                (openingWidth / 2.54).ToString("0.##");
                (openingHeight / 2.54).ToString("0.##");
            }

            // Print type and mat colour are stored from 1 but the drop-downs count from 0, so
            // print type 1 selects index 0. The handlers are off while the indexes are set and are
            // reattached straight after.
            rightMountPrintTypeDrop.SelectionChanged -= RightMountPrintTypeDrop_OnSelectionChanged;
            rightMountMatColourDrop.SelectionChanged -= RightMountMatColourDrop_OnSelectionChanged;
            rightMountPrintTypeDrop.SelectedIndex = printType - 1;
            rightMountMatColourDrop.SelectedIndex = matColour - 1;
            rightMountPrintTypeDrop.SelectionChanged += RightMountPrintTypeDrop_OnSelectionChanged;
            rightMountMatColourDrop.SelectionChanged += RightMountMatColourDrop_OnSelectionChanged;

            rightMountMatQTY.ValueChanged -= RightMountMatQTY_OnValueChanged;
            // The quantity shows the number of image slots, the same count setupMount prices.
            rightMountMatQTY.Value = Variables.MountList[CurrentIndex].images.Count;
            rightMountMatQTY.ValueChanged += RightMountMatQTY_OnValueChanged;

            // All four radio handlers are detached before either group is set, because checking
            // one radio unchecks its partner and would otherwise fire both handlers.
            rightMountSelfAssemble.IsCheckedChanged -= rightMountSelfAssembleRadioChecked;
            rightMountSlipIn.IsCheckedChanged -= rightMountSlipInRadioChecked;
            rightMountStandard.IsCheckedChanged -= rightMountStandardRadioChecked;
            rightMountVGroove.IsCheckedChanged -= rightMountVGrooveRadioChecked;

            // Assembly type 1 checks slip-in and 2 checks self-assemble. Any other value leaves
            // both radios as they were, and mount type below follows the same rule.
            if (assemblyType == 1)
            {
                rightMountSlipIn.IsChecked = true;
            }
            else if (assemblyType == 2)
            {
                rightMountSelfAssemble.IsChecked = true;
            }

            if (mountType == 1)
            {
                rightMountStandard.IsChecked = true;
            }
            else if (mountType == 2)
            {
                rightMountVGroove.IsChecked = true;
            }

            // The handlers are reattached only after both radio groups are set.
            rightMountSelfAssemble.IsCheckedChanged += rightMountSelfAssembleRadioChecked;
            rightMountSlipIn.IsCheckedChanged += rightMountSlipInRadioChecked;
            rightMountStandard.IsCheckedChanged += rightMountStandardRadioChecked;
            rightMountVGroove.IsCheckedChanged += rightMountVGrooveRadioChecked;
        }

        /// <summary>
        /// Draws a moulding border on a drawing context from the encoded image in
        /// moulding.mouldingData. The outer width is frameWidthPixels plus two mat widths plus two
        /// moulding widths, and the height is worked out the same way from frameHeightPixels. The
        /// image is tiled down the right side and mirrored for the left. The transform is then
        /// restored and a clip is set to the top and bottom bands, where rotated tiles are drawn.
        /// </summary>
        private void DrawMouldingNew(DrawingContext ctx, Moulding moulding, double wholeWidth, double wholeHeight, int frameWidthPixels, int frameHeightPixels, int frameMatWidthPixels, int frameMouldingWidthPixels)
        {
            using (var mems = new System.IO.MemoryStream(moulding.mouldingData))
            {
                Bitmap fileData = new Bitmap(mems);
                // Each tile is drawn frameMouldingWidthPixels wide and that width times this
                // height-to-width ratio long. Tiles are spaced moulFinalHeight apart.
                double ratio = fileData.Size.Height / fileData.Size.Width;
                int moulFinalHeight = MyRound(frameMouldingWidthPixels * ratio) - 1;

                double mouldingWidth = 0;
                // The moulding width is read from the list that matches the open left menu. Any
                // other menu leaves it at 0.
                if (currentLeftMenu == "LeftMenuCanvases")
                {
                    mouldingWidth = Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingWidth;
                }
                else if (currentLeftMenu == "LeftMenuFrames")
                {
                    mouldingWidth = Variables.MouldingList[Variables.FrameList[CurrentIndex].MouldingIndex].mouldingWidth;
                }
                else if (currentLeftMenu == "LeftMenuGlassless")
                {
                    mouldingWidth = Variables.MouldingList[Variables.GlasslessList[CurrentIndex].MouldingIndex].mouldingWidth;
                }

                double ratioSize = mouldingWidth / fileData.Size.Width;
                double sectionHeight = fileData.Size.Height;
                double sectionWidth = fileData.Size.Width;
                int numberOfSectionsVertical = (int)Math.Ceiling(wholeHeight / (sectionHeight * ratioSize));
                int numberOfSectionsHorizontal = (int)Math.Ceiling(wholeWidth / (sectionWidth * ratioSize));

                numberOfSectionsHorizontal = 1;
                numberOfSectionsVertical = 1;

                // When one tile step is shorter than a side, the tile count is that side divided
                // by the step, rounded up. Example: frame 400, mat 30 and moulding 40 give a side
                // of 400 + 60 + 80 = 540; with a step of 199 that needs ceiling(2.71) = 3 tiles.
                // Otherwise one tile is drawn.
                if (moulFinalHeight < frameWidthPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2))
                {
                    numberOfSectionsHorizontal = (int)Math.Ceiling((double)(frameWidthPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2)) / (double)moulFinalHeight);
                }

                if (moulFinalHeight < frameHeightPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2))
                {
                    numberOfSectionsVertical = (int)Math.Ceiling((double)(frameHeightPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2)) / (double)moulFinalHeight);
                }

                // The right strip starts one moulding width in from the outer edge. With the
                // numbers above, x = 40 + 30 + 400 + 30 = 500, so the strip covers 500 to 540.
                for (int i = 0; i < numberOfSectionsVertical; i++)
                {
                    ctx.DrawImage(fileData, new Rect(frameMouldingWidthPixels + frameMatWidthPixels + frameWidthPixels + frameMatWidthPixels, i * moulFinalHeight, frameMouldingWidthPixels, (fileData.Size.Height / fileData.Size.Width) * frameMouldingWidthPixels));
                }

                // Mirroring across x = 0 maps a rectangle at -moulding onto 0 to moulding. The
                // left strip is therefore the mirror image of the right, with its profile facing
                // inward.
                ctx.PushTransform(Matrix.CreateScale(-1, 1));
                for (int i = 0; i < numberOfSectionsVertical; i++)
                {
                    ctx.DrawImage(fileData, new Rect(-frameMouldingWidthPixels, i * moulFinalHeight, frameMouldingWidthPixels, (fileData.Size.Height / fileData.Size.Width) * frameMouldingWidthPixels));
                }

                // A second mirror multiplies with the first and cancels it, so the top and bottom
                // are drawn without mirroring.
                ctx.PushTransform(Matrix.CreateScale(-1, 1));

                // The clip is two trapezoids. The top one runs from (0,0) to (outer width, 0),
                // then in to (outer width − moulding, moulding) and (moulding, moulding). The
                // bottom one mirrors it along the bottom edge. With the numbers above, the top one
                // reaches (500,40) and (40,40), so the top and bottom meet the sides on 45-degree
                // mitres instead of covering them.
                ctx.PushGeometryClip(PathGeometry.Parse("M0,0 L " + (frameMouldingWidthPixels * 2 + frameMatWidthPixels * 2 + frameWidthPixels).ToString() + ",0 L " + (frameMouldingWidthPixels * 2 + frameMatWidthPixels * 2 + frameWidthPixels - frameMouldingWidthPixels).ToString() + "," + frameMouldingWidthPixels.ToString() + " L " + frameMouldingWidthPixels.ToString() + "," + frameMouldingWidthPixels.ToString() + " L 0,0 M0," + (frameMouldingWidthPixels * 2 + frameMatWidthPixels * 2 + frameHeightPixels).ToString() + " L " + (frameMouldingWidthPixels * 2 + frameMatWidthPixels * 2 + frameWidthPixels).ToString() + ", " + (frameMouldingWidthPixels * 2 + frameMatWidthPixels * 2 + frameHeightPixels).ToString() + " L " + (frameMouldingWidthPixels + frameMatWidthPixels * 2 + frameWidthPixels).ToString() + ", " + (frameMouldingWidthPixels + frameMatWidthPixels * 2 + frameHeightPixels).ToString() + " L " + frameMouldingWidthPixels.ToString() + "," + (frameMouldingWidthPixels + frameMatWidthPixels * 2 + frameHeightPixels).ToString() + " L 0," + (frameMouldingWidthPixels * 2 + frameMatWidthPixels * 2 + frameHeightPixels).ToString()));
                
                // Turning by −90 degrees about (moulding, 0) lays the tiles along the top edge
                // instead of down a side.
                ctx.PushTransform(Matrix.CreateRotation(double.DegreesToRadians(-90), new(frameMouldingWidthPixels, 0)));

                for (int i = 0; i < numberOfSectionsHorizontal; i++)
                {
                    ctx.DrawImage(fileData, new Rect(0, i * moulFinalHeight - frameMouldingWidthPixels, frameMouldingWidthPixels, (fileData.Size.Height / fileData.Size.Width) * frameMouldingWidthPixels));
                }

                // The second set of horizontal tiles is drawn under another mirror and offset by
                // mat + frame height + mat. This places it on the opposite edge from the first
                // set.
                ctx.PushTransform(Matrix.CreateScale(-1, 1));
                for (int i = 0; i < numberOfSectionsHorizontal; i++)
                {
                    ctx.DrawImage(fileData, new Rect(frameMatWidthPixels + frameHeightPixels + frameMatWidthPixels, i * moulFinalHeight - frameMouldingWidthPixels, frameMouldingWidthPixels, (fileData.Size.Height / fileData.Size.Width) * frameMouldingWidthPixels));
                }
            }
        }

        /// <summary>
        /// Composites a moulding border onto finalImage using ImageMagick, with the same outer
        /// layout as DrawMouldingNew. The side strips are placed first. A horizontal strip with
        /// both ends cut on the diagonal is then laid over the top, and the same strip turned 180
        /// degrees is laid over the bottom.
        /// </summary>
        private void DrawMoulding(MagickImage finalImage, Moulding moulding, double wholeWidth, double wholeHeight, int frameWidthPixels, int frameHeightPixels, int frameMatWidthPixels, int frameMouldingWidthPixels)
        {
            using (var fileData = new MagickImage(moulding.mouldingData))
            {
                // The ratio keeps the tile's proportions when it is scaled. Example: a 100 by 600
                // source with a 40-pixel moulding becomes 40 by 240.
                double ratio = (double)fileData.Height / (double)fileData.Width;

                // Set new width for left and right edges of mouldings
                fileData.Scale((uint)frameMouldingWidthPixels, (uint)MyRound(frameMouldingWidthPixels * ratio));

                double mouldingWidth = 0;
                if (currentLeftMenu == "LeftMenuCanvases")
                {
                    mouldingWidth = Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingWidth;
                }
                else if (currentLeftMenu == "LeftMenuFrames")
                {
                    mouldingWidth = Variables.MouldingList[Variables.FrameList[CurrentIndex].MouldingIndex].mouldingWidth;
                }
                else if (currentLeftMenu == "LeftMenuCGlassless")
                {
                    mouldingWidth = Variables.MouldingList[Variables.GlasslessList[CurrentIndex].MouldingIndex].mouldingWidth;
                }

                double ratioSize = mouldingWidth / fileData.Width;
                var sectionHeight = fileData.Height;
                var sectionWidth = fileData.Width;
                int numberOfSectionsVertical = (int)Math.Ceiling(wholeHeight / (sectionHeight * ratioSize));
                int numberOfSectionsHorizontal = (int)Math.Ceiling(wholeWidth / (sectionWidth * ratioSize));

                numberOfSectionsHorizontal = 1;
                numberOfSectionsVertical = 1;

                // Here the step is the scaled tile height itself, so tiles butt up without
                // overlap. The count is the outer side divided by that height, rounded up. A tile
                // at least as long as the side is drawn once.
                if (fileData.Height < frameWidthPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2))
                {
                    numberOfSectionsHorizontal = (int)Math.Ceiling((double)(frameWidthPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2)) / (double)fileData.Height);
                }

                if (fileData.Height < frameHeightPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2))
                {
                    numberOfSectionsVertical = (int)Math.Ceiling((double)(frameHeightPixels + (frameMatWidthPixels * 2) + (frameMouldingWidthPixels * 2)) / (double)fileData.Height);
                }

                // Draw left and right edges
                using (var fileDataClone = fileData.Clone())
                {
                    for (var i = 0; i < numberOfSectionsVertical; i++)
                    {
                        // Northwest gravity measures the offsets from finalImage's top-left. The
                        // right edge is placed one moulding width in from the outer width, as in
                        // DrawMouldingNew.
                        finalImage.Composite(fileDataClone, Gravity.Northwest, frameMouldingWidthPixels + frameMatWidthPixels + frameWidthPixels + frameMatWidthPixels, i * (int)fileData.Height, CompositeOperator.Over);
                    }
                    // Turning the clone 180 degrees flips it on both axes, so the left strip's
                    // profile faces inward. The clone's tiles are then placed from x = 0.
                    fileDataClone.Rotate(180);
                    for (var i = 0; i < numberOfSectionsVertical; i++)
                    {
                        finalImage.Composite(fileDataClone, Gravity.Northwest, 0, i * (int)fileData.Height, CompositeOperator.Over);
                    }
                }


                using (var tempImage = fileData.Clone())
                {
                    // After a −90 degree turn, the tile is scaled height wide and moulding width
                    // high, ready to run along the top.
                    tempImage.Rotate(-90);

                    using (var horizontalStrip = tempImage.Clone())
                    {
                        // Extent grows the canvas to N tiles wide and keeps the original tile at
                        // the east end. The loop then places copies at i tile widths from the
                        // right, filling the strip from right to left.
                        horizontalStrip.Extent((uint)numberOfSectionsHorizontal * tempImage.Width, tempImage.Height, Gravity.East);
                        for (var i = 0; i < numberOfSectionsHorizontal; i++)
                        {
                            horizontalStrip.Composite(tempImage, Gravity.East, i * (int)tempImage.Width, 0, CompositeOperator.Over);
                        }

                        // The strip gets an alpha channel so that Transparent can make the key
                        // colour see-through.
                        horizontalStrip.Alpha(ImageMagick.AlphaAction.Set);
                        // The strip is cut to the outer frame width and one moulding width high.
                        // Example: 540 by 40 for the numbers used above.
                        horizontalStrip.Crop((uint)(frameMouldingWidthPixels * 2 + frameMatWidthPixels * 2 + frameWidthPixels), (uint)(frameMouldingWidthPixels));
                        // The key colour is painted over the corner triangles and then removed by
                        // Transparent. Transparent acts on every pixel of that exact colour in the
                        // strip, not only on the painted triangles.
                        var wrapColor = new ImageMagick.Drawing.DrawableFillColor(new MagickColor("#96ff00"));
                        // Each triangle lies below the diagonal from an outer top corner to the
                        // inner corner, for example (0,0), (40,40), (0,40). That is the part the
                        // side strip should show, which gives a 45-degree mitre.
                        var topLeft = new ImageMagick.Drawing.DrawablePath([
                            new ImageMagick.Drawing.PathMoveToAbs(0, 0),
                            new ImageMagick.Drawing.PathLineToAbs(frameMouldingWidthPixels, frameMouldingWidthPixels),
                            new ImageMagick.Drawing.PathLineToAbs(0, frameMouldingWidthPixels)
                        ]);
                        var topRight = new ImageMagick.Drawing.DrawablePath([
                            new ImageMagick.Drawing.PathMoveToAbs(horizontalStrip.Width, 0),
                            new ImageMagick.Drawing.PathLineToAbs(horizontalStrip.Width - frameMouldingWidthPixels, frameMouldingWidthPixels),
                            new ImageMagick.Drawing.PathLineToAbs(horizontalStrip.Width, frameMouldingWidthPixels)
                        ]);
                        horizontalStrip.Draw([wrapColor, topLeft, topRight]);
                        horizontalStrip.Transparent(new MagickColor("#96ff00"));
                        // The top strip is laid over the side strips already composited. Its
                        // cleared triangles let the side moulding show through at the corners.
                        finalImage.Composite(horizontalStrip, 0, 0, CompositeOperator.Over);

                        // Turning the strip 180 degrees moves its cut triangles to the top edge of
                        // the strip, which suits the bottom corners. It is then placed one
                        // moulding width above the outer height.
                        horizontalStrip.Rotate(180);
                        finalImage.Composite(horizontalStrip, 0, frameMouldingWidthPixels + frameMatWidthPixels + frameHeightPixels + frameMatWidthPixels, CompositeOperator.Over);
                    }

                }
            }
        }

        /// <summary>
        /// Reruns the layout for the open menu with false as the argument. Multis are redrawn only
        /// when overlays exist. Mounts are only resized, so their items and prices are not rebuilt.
        /// </summary>
        private void Control_OnSizeChanged(object? sender, SizeChangedEventArgs e)
        {
            if (currentLeftMenu == "LeftMenuCanvases")
            {
                setupCanvas(false);
            }
            else if (currentLeftMenu == "LeftMenuFrames" || currentLeftMenu == "LeftMenuGlassless")
            {
                setupFrame(false);
            }
            else if (currentLeftMenu == "LeftMenuMultis")
            {
                if (overlayList.Count > 0)
                {
                    setupMulti(false);
                }
            }
            else if (currentLeftMenu == "LeftMenuMounts")
            {
                MountListBox.Width = editGrid.Bounds.Width;
                MountListBox.Height = editGrid.Bounds.Height;
            }
        }

        private void RightCanvasWidth_OnTextChanged(object? sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Valid text leads to a parse and a comparison of the new width with the stored width;
        /// only a changed width is stored, relabelled, saved and redrawn. Sizes are always kept in
        /// centimetres. Example: with inches on, typing 12 stores 12 * 2.54 = 30.48 cm.
        /// </summary>
        private void RightCanvasWidth_OnLostFocus(object? sender, RoutedEventArgs e)
        {
            // Accepts digits with at most one decimal mark of the current culture, the one the
            // sizes are shown and parsed with, such as "30" or "30.5" ("30,5" where the mark is a
            // comma). Empty text, a sign or a leading mark fails, and the box is reset to the
            // stored size, shown in inches when that unit is on.
            if (!Regex.IsMatch(rightCanvasWidth.Text, @"^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
            {
                if (Variables.InInches)
                {
                    // With inches on, the box is reset to at most two decimal places. Example:
                    // 30.48 cm shows as "12".
                    rightCanvasWidth.Text = (Variables.CanvasList[CurrentIndex].Width / 2.54M).ToString("0.##");
                }
                else
                {
                    rightCanvasWidth.Text = Variables.CanvasList[CurrentIndex].Width.ToString();
                }
            }
            else
            {
                // Both boxes are read only after checkSizes runs, and the height box's text is
                // stored together with the width.
                checkSizes(rightCanvasWidth, rightCanvasHeight);

                if (Variables.InInches)
                {
                    // Only the width is compared. When it matches, the handler returns with
                    // nothing stored, saved or redrawn. That is why pressing Enter and then
                    // leaving the box saves only once.
                    if (Variables.CanvasList[CurrentIndex].Width != decimal.Parse(rightCanvasWidth.Text) * 2.54M)
                    {
                        Variables.CanvasList[CurrentIndex].Width = decimal.Parse(rightCanvasWidth.Text) * 2.54M;
                        Variables.CanvasList[CurrentIndex].Height = decimal.Parse(rightCanvasHeight.Text) * 2.54M;
                    }
                    else
                        return;
                }
                else
                {
                    if (Variables.CanvasList[CurrentIndex].Width != decimal.Parse(rightCanvasWidth.Text))
                    {
                        Variables.CanvasList[CurrentIndex].Width = decimal.Parse(rightCanvasWidth.Text);
                        Variables.CanvasList[CurrentIndex].Height = decimal.Parse(rightCanvasHeight.Text);
                    }
                    else
                        return;
                }

                // The tab label puts height first, then width. Example: 40 wide by 30 high in
                // centimetres gives "30x40cm". In inches the label is not rounded, unlike the
                // reset text.
                TabItem currentTab = (TabItem)ProductTabs.SelectedItem;

                string suffix = "cm";
                decimal myWidth = Variables.CanvasList[CurrentIndex].Width;
                decimal myHeight = Variables.CanvasList[CurrentIndex].Height;

                if (Variables.InInches)
                {
                    suffix = "\"";
                    myWidth = myWidth / 2.54M;
                    myHeight = myHeight / 2.54M;
                }

                // The selected tab's position is found by matching Id, because the tab is replaced
                // by position further down.
                var thisIndex = 0;
                foreach (TabItem item in ProductTabs.Items)
                {
                    if (item.Id == currentTab.Id)
                    {
                        break;
                    }
                    thisIndex += 1;
                }

                // The tab is replaced by a new TabItem with the same Id. Its selection handler is
                // off while the tab is reselected, so the change is not handled as a switch
                // between tabs.
                ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
                ProductTabs.Items[thisIndex] = new TabItem { Id = currentTab.Id, Width = Variables.CanvasList[CurrentIndex].Width, Height = Variables.CanvasList[CurrentIndex].Height, Text = myHeight.ToString() + "x" + myWidth.ToString() + suffix };
                ProductTabs.SelectedIndex = thisIndex;
                ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;

                // The change is saved first and the canvas is redrawn from the stored sizes after.
                SaveChanges();
                setupCanvas();
            }
        }

        /// <summary>
        /// Enter takes the same path as losing focus. When the box later loses focus, the width
        /// already matches and nothing is done again.
        /// </summary>
        private void RightCanvasWidth_OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                RightCanvasWidth_OnLostFocus(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Works like the width handler, but here the height is the value compared. An unchanged
        /// height returns without saving, even when the width box holds different text.
        /// </summary>
        private void RightCanvasHeight_OnLostFocus(object? sender, RoutedEventArgs e)
        {
            if (!Regex.IsMatch(rightCanvasHeight.Text, @"^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
            {
                if (Variables.InInches)
                {
                    rightCanvasHeight.Text = (Variables.CanvasList[CurrentIndex].Height / 2.54M).ToString("0.##");
                }
                else
                {
                    rightCanvasHeight.Text = Variables.CanvasList[CurrentIndex].Height.ToString();
                }
            }
            else
            {
                checkSizes(rightCanvasWidth, rightCanvasHeight);

                if (Variables.InInches)
                {
                    if (Variables.CanvasList[CurrentIndex].Height != decimal.Parse(rightCanvasHeight.Text) * 2.54M)
                    {
                        Variables.CanvasList[CurrentIndex].Width = decimal.Parse(rightCanvasWidth.Text) * 2.54M;
                        Variables.CanvasList[CurrentIndex].Height = decimal.Parse(rightCanvasHeight.Text) * 2.54M;
                    }
                    else
                        return;
                }
                else
                {
                    if (Variables.CanvasList[CurrentIndex].Height != decimal.Parse(rightCanvasHeight.Text))
                    {
                        Variables.CanvasList[CurrentIndex].Width = decimal.Parse(rightCanvasWidth.Text);
                        Variables.CanvasList[CurrentIndex].Height = decimal.Parse(rightCanvasHeight.Text);
                    }
                    else
                        return;
                }

                TabItem currentTab = (TabItem)ProductTabs.SelectedItem;

                string suffix = "cm";
                decimal myWidth = Variables.CanvasList[CurrentIndex].Width;
                decimal myHeight = Variables.CanvasList[CurrentIndex].Height;

                if (Variables.InInches)
                {
                    suffix = "\"";
                    myWidth = myWidth / 2.54M;
                    myHeight = myHeight / 2.54M;
                }

                var thisIndex = 0;
                foreach (TabItem item in ProductTabs.Items)
                {
                    if (item.Id == currentTab.Id)
                    {
                        break;
                    }
                    thisIndex += 1;
                }

                ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
                ProductTabs.Items[thisIndex] = new TabItem { Id = currentTab.Id, Width = Variables.CanvasList[CurrentIndex].Width, Height = Variables.CanvasList[CurrentIndex].Height, Text = myHeight.ToString() + "x" + myWidth.ToString() + suffix };
                ProductTabs.SelectedIndex = thisIndex;
                ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;

                SaveChanges();
                setupCanvas();
            }
        }

        /// <summary>
        /// Enter runs the height focus-loss path, and the later real focus loss finds the height
        /// unchanged.
        /// </summary>
        private void RightCanvasHeight_OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                RightCanvasHeight_OnLostFocus(this, new RoutedEventArgs());
        }
    }
}
