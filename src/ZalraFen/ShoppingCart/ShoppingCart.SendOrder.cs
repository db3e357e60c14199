/*
 * Sends the cart as an online order. On a new thread it works out the delivery options, creates
 * the order and any drop-shipping address, and registers each canvas, frame, glassless, multi
 * frame and mount item. It may charge the card, then renders a print JPEG and a thumbnail per item
 * with ImageMagick and uploads both. Progress reaches loadingText and loadingBar through
 * Dispatcher.UIThread posts. The saved order id, transaction id and per-item onlineId and uploaded
 * values let a retry skip finished work. A clean run clears the cart and settings and shows the
 * add-product page.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ImageMagick;
using ImageMagick.Drawing;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using ZalraFen.ProductAdd;
using PPBox = ZalraFen.PPMount;
using PPAccessory = ZalraFen.PPMount;

namespace ZalraFen.ShoppingCart;

public partial class ShoppingCart : UserControl
{
    /// <summary>
    /// Reads the order options from appSettings on the calling thread, then does all network and
    /// image work on a new thread. redo is true only for calls made from the two retry prompts. On
    /// a retry the card charge is skipped, while every other step runs again and relies on saved
    /// ids and upload flags to pass over what is already done.
    /// </summary>
    private void sendData(bool redo = false)
    {
        //Checking if the delivery type is pickup, express or shipping
        int pickup = 0;
        int expressDelivery = 0;
        // deliveryType "0" gives pickup 1 and "2" gives expressDelivery 1. "1" and any other
        // value, including the "" written after a successful send, leave both at 0. The two ints
        // travel to newOnlineOrder as 0/1 flags.
        if (_config.AppSettings.Settings["deliveryType"].Value == "0") //Pickup
        {
            pickup = 1;
        }
        else if (_config.AppSettings.Settings["deliveryType"].Value == "1") //Shipping
        {
            
        }
        else if (_config.AppSettings.Settings["deliveryType"].Value == "2") //Express Delivery
        {
            pickup = 0;
            expressDelivery = 1;
        }

        // signOnDelivery must be exactly "1" to set sign. Any other value, including the ""
        // written after a successful send, leaves it at 0.
        var sign = 0; //Whether or not a label is added to the box
        if (_config.AppSettings.Settings["signOnDelivery"].Value == "1")
        {
            sign = 1;
        }
        // Same rule as sign: only "1" turns queue on, and the value goes to newOnlineOrder as 0 or
        // 1.
        var queue = 0; //Whether or not queue jumping is on or off
        if (_config.AppSettings.Settings["queueJump"].Value == "1")
        {
            queue = 1;
        }

        // cc only controls whether the card is charged later on. After a successful send paymentCC
        // is set back to "1", so the next order starts with card payment chosen.
        bool cc = false;
        if (_config.AppSettings.Settings["paymentCC"].Value == "1") //Check if we're using CC
        {
            cc = true;
        }
        // The lambda below captures dontSend. While it is false every !dontSend branch runs. When
        // it is true, registration, charging and uploads are skipped, and canvas, frame, glassless
        // and multi print images are written under a Temp folder on the desktop instead.
        var dontSend = false; //Testing feature so that we don't send anything (add in at 'if (!dontSend)')
        // A new Thread is a foreground thread by default, so the process stays alive until the
        // send finishes. Code inside must not touch controls directly, and every UI change is
        // posted to Dispatcher.UIThread.
        new Thread(() =>
        {
            try
            {
                // These locals refer to the same List instances held by Variables. So the Count
                // checks on the locals and the later loops over Variables see the same items, and
                // clearing Variables at the end empties these too.
                List<PPCanvas> canvases = Variables.CanvasList;
                List<PPFrame> frames = Variables.FrameList;
                List<PPMulti> multiFrames = Variables.MultiList;
                List<PPGlassless> glassless = Variables.GlasslessList;
                List<PPBox> boxes = Variables.BoxList;
                List<PPMount> mounts = Variables.MountList;
                List<PPAccessory> accessories = Variables.AccessoryList;
                // Any value above zero at the end brings up the retry prompt instead of clearing the
                // cart.
                var failureCount = 0; //Number of items that fail to send
                // -1 is passed to every item to mean no drop-shipping address. A new address
                // record is created on every call where dropShippingAddressLine1 is not empty,
                // retries included, because that setting is only blanked after a successful send.
                int dropShippingId = -1; //The id of the drop shipping details
                if (_config.AppSettings.Settings["dropShippingAddressLine1"].Value != "")
                {
                    if (!dontSend) //Testing
                    {
                        dropShippingId = Functions.newOnlineDropShippingAddress(_config.AppSettings.Settings["dropShippingName"].Value,
                            _config.AppSettings.Settings["dropShippingPhone"].Value,
                            _config.AppSettings.Settings["dropShippingAddressLine1"].Value,
                            _config.AppSettings.Settings["dropShippingAddressLine2"].Value,
                            _config.AppSettings.Settings["dropShippingAddressSuburb"].Value,
                            _config.AppSettings.Settings["dropShippingAddressState"].Value,
                            _config.AppSettings.Settings["dropShippingAddressPostcode"].Value,
                            _config.AppSettings.Settings["dropShippingEmail"].Value);
                    }
                }

                // onlineOrderId is -1 only when no order exists yet for this cart. A retry reuses
                // the stored id, so one cart yields one order until the reset at the end.
                if (Variables.onlineOrderId == -1) //Add a new order if one doesn't exists
                {
                    if (!dontSend) //Testing
                    {
                        // The cart's shipping total, discount and promo code go with the order,
                        // along with the pickup, express, sign and queue flags worked out before
                        // the thread started.
                        Variables.onlineOrderId = Functions.newOnlineOrder(pickup, expressDelivery, sign, shippingTotal, queue,
                            totalDiscount, submittedPromoCode);
                        _config.AppSettings.Settings["onlineOrderId"].Value = Variables.onlineOrderId.ToString();
                        // Saving with Modified writes only the changed settings. RefreshSection
                        // then makes ConfigurationManager read appSettings again, not a cached
                        // copy.
                        _config.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                    }
                }

                // First pass: each item with onlineId -1 is registered under the order and the
                // drop-shipping id. The second pass reads onlineId again and counts any item still
                // at -1 as failed, so these loops must run before the upload loops.
                foreach (PPCanvas canvas in canvases) //Upload any item that isn't already in the database
                {
                    if (canvas.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            Functions.newOnlineCanvas(canvas, dropShippingId, Variables.onlineOrderId);
                        }
                    }
                }

                foreach (PPFrame frame in frames)
                {
                    if (frame.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            Functions.newOnlineFrame(frame, dropShippingId, Variables.onlineOrderId);
                        }
                    }
                }

                foreach (PPGlassless glasslessItem in glassless)
                {
                    if (glasslessItem.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            Functions.newOnlineGlassless(glasslessItem, dropShippingId, Variables.onlineOrderId);
                        }
                    }
                }

                foreach (PPMulti multi in multiFrames)
                {
                    if (multi.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            // The multi frame is registered first to get multiId. Each opening is
                            // then registered under that id, not under the order id.
                            var multiId = Functions.newOnlineMultiFrame(multi, dropShippingId, Variables.onlineOrderId);
                            foreach (PPMultiOpening opening in multi.Openings)
                            {
                                Functions.newOnlineMultiFrameOpening(opening, multiId);
                            }
                        }
                    }
                }

                // Mounts use onlineId <= 0 as the test for needing registration, so an id of 0 is
                // treated as unregistered here too.
                foreach (PPMount mount in mounts)
                {
                    if (mount.onlineId <= 0)
                    {
                        if (!dontSend) //Testing
                        {
                            Functions.newOnlineMount(mount, dropShippingId, Variables.onlineOrderId);
                        }
                    }
                }

                // Charging needs all three conditions: card payment chosen, no transaction id from
                // an earlier run, and not a retry. So a retry never charges, and once a
                // transaction id is stored every later call skips this block.
                if (cc && string.IsNullOrEmpty(Variables.CCTransactionId) && redo == false) //If we're paying by card
                {
                    if (!dontSend) //Testing
                    {
                        // totalAmount plus totalFees is rounded to cents with halves going away
                        // from zero. For example 12.345 becomes 12.35, where the default banker's
                        // rounding would give 12.34.
                        decimal total = Math.Round(Convert.ToDecimal(totalAmount + totalFees), 2, MidpointRounding.AwayFromZero);
                        var transactionId = Functions.chargeCard(total);
                        // chargeCard reports failure by returning text that starts with "Error" or
                        // "error"; any other string is taken as the transaction id. A failed
                        // charge only posts a warning, the order goes on, and no payment is
                        // recorded.
                        if (transactionId.StartsWith("Error") || transactionId.StartsWith("error")) //There has been an error taking payment
                        {
                            Dispatcher.UIThread.Post(() =>
                            {
                                Functions.showAlertWarning("There has been an error charging your card. Your order will still be processed. \n " + transactionId, this);
                            });
                        }
                        else
                        {
                            // On success the payment is recorded against the order. The
                            // transaction id is stored in Variables and saved to config at once,
                            // so a later call, or the next run, will not charge again.
                            Functions.newOnlinePayment(Variables.onlineOrderId, total, transactionId);
                            Variables.CCTransactionId = transactionId;
                            _config.AppSettings.Settings["CCTransactionId"].Value = Variables.CCTransactionId;
                            _config.Save(ConfigurationSaveMode.Modified);
                            ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                        }
                    }
                }

                // Each product type resets the bar to its own item count. The header is posted
                // before that type's per-item increments, and posts run on the UI thread in the
                // order they were made, so the bar counts up from 0.
                if (canvases.Count > 0)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        loadingText.Content = "Sending canvas files.";
                        loadingBar.Value = 0;
                        loadingBar.Maximum = canvases.Count;
                    });
                }

                // Second pass over the canvases. An item still at -1 failed to register and adds
                // one failure. A registered item is rendered and uploaded unless its uploaded flag
                // is already 1.
                foreach (PPCanvas canvas in Variables.CanvasList)
                {
                    if (canvas.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            failureCount++;
                        }
                    }
                    else
                    {
                        if (canvas.uploaded != 1) //If it's already uploaded, then skip it
                        {
                            // Canvas prints use 150 dpi, and sizes are in centimetres: cm / 2.54 *
                            // dpi gives pixels. The border is 4 cm, or 3 cm when Depth is 3, plus
                            // 1 cm, and it is added on both sides. A 30 x 40 canvas of another
                            // depth gets a 5 cm border and a full size of 40 x 50 cm.
                            var dpi = 150.0;
                            decimal borderDec = 4;
                            if (canvas.Depth == 3)
                            {
                                borderDec = 3;
                            }
                            borderDec = borderDec + 1;
                            var canvasWidth = Convert.ToDouble(canvas.Width + borderDec * 2) / 2.54 * dpi;
                            var canvasHeight = Convert.ToDouble(canvas.Height + borderDec * 2) / 2.54 * dpi;
                            var artworkWidth = Convert.ToDouble(canvas.Width) / 2.54 * dpi;
                            var artworkHeight = Convert.ToDouble(canvas.Height) / 2.54 * dpi;
                            var borderWidth = Convert.ToDouble(borderDec) / 2.54 * dpi;
                            var zoom = canvas.Zoom;
                            // The full size is floored while the artwork size is rounded. For the
                            // 30 x 40 example the full size is 2362 x 2952 (2952.76 floored) and
                            // the artwork is 1772 x 2362 (1771.65 rounded). borderWidth stays
                            // unrounded at about 295.3.
                            canvasWidth = Math.Floor(canvasWidth);
                            canvasHeight = Math.Floor(canvasHeight);
                            artworkWidth = Math.Round(artworkWidth);
                            artworkHeight = Math.Round(artworkHeight);

                            // Location is the local path of the artwork file. If ImageMagick
                            // cannot read it, the exception lands in the outer catch and the retry
                            // prompt.
                            using (var img = new MagickImage(canvas.Location))
                            {
                                // img stays as the untouched source. printImage starts as a copy
                                // of it, becomes the output, and both are handed to the crop
                                // helper along with the item's Zoom and offsets.
                                using var printImage = new MagickImage(img);
                                // Density only tags the file with its dpi. The pixel size comes
                                // from the Resize below.
                                printImage.Density = new Density(dpi, DensityUnit.PixelsPerInch); //Setting DPI
                                byte[] cropMain;
                                // WrapType 1 sizes the output to the whole canvas including both
                                // borders. Every other WrapType is sized to the artwork alone.
                                if (canvas.WrapType == 1) //If it's a full wrap
                                {
                                    // IgnoreAspectRatio makes Resize hit these exact pixel sizes,
                                    // stretching if needed, so the output always has the computed
                                    // print size whatever the shape of the source.
                                    var geometry = new MagickGeometry(Convert.ToUInt32(canvasWidth),
                                        Convert.ToUInt32(canvasHeight))
                                    {
                                        IgnoreAspectRatio = true
                                    };
                                    printImage.Resize(geometry);
                                    var topBorderStartY = 0.0; //Y value to start cropping the image from
                                    var mainCropHeight = canvasHeight; //Height of the main crop
                                    // A top colour moves the main crop down by one border and
                                    // shortens it by one border, and a bottom colour shortens it
                                    // again. With both set on the 30 x 40 example the crop starts
                                    // at about 295.3 and is about 2952 - 590.6 = 2361.4 high.
                                    if (canvas.TopColour != null) //If a top border is being used but the image isn't
                                    {
                                        topBorderStartY = borderWidth;
                                        mainCropHeight = mainCropHeight - borderWidth;
                                    }

                                    if (canvas.BottomColour != null) //If a bottom border is being used but the image isn't
                                    {
                                        mainCropHeight = mainCropHeight - borderWidth;
                                    }

                                    // The helper gets the full canvas width plus the start row and
                                    // crop height worked out above, together with the source, zoom
                                    // and offsets.
                                    cropMainImageForGalleryMagick(printImage, img, canvasWidth, mainCropHeight, zoom,
                                        new Point(canvas.OffsetX, canvas.OffsetY), topBorderStartY);
                                }
                                else //If it's no wrap
                                {
                                    // With no wrap the output is the artwork alone at its rounded
                                    // size, for example 1772 x 2362 for the 30 x 40 canvas, with
                                    // no border pixels.
                                    var geometry = new MagickGeometry(Convert.ToUInt32(artworkWidth),
                                        Convert.ToUInt32(artworkHeight))
                                    {
                                        IgnoreAspectRatio = true
                                    };
                                    printImage.Resize(geometry);
                                    cropImageNoWrapMagick(printImage, img, artworkWidth, artworkHeight, zoom,
                                        new Point(canvas.OffsetX, canvas.OffsetY));
                                }
                                
                                // The full-size JPEG at quality 90 must be taken before the
                                // thumbnail step, because that step resizes the same printImage in
                                // place.
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    printImage.Format = MagickFormat.Jpeg;
                                    printImage.Quality = 90;
                                    printImage.Write(ms);
                                    cropMain = ms.ToArray();
                                }

                                if (!dontSend)
                                {
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        // MagickGeometry(150) means 150 x 150, and Resize keeps
                                        // the aspect ratio, so the thumbnail fits inside that box.
                                        // For example 2362 x 2952 becomes 120 x 150.
                                        var ThumbGeometry = new MagickGeometry(150);
                                        printImage.Resize(ThumbGeometry);
                                        printImage.Format = MagickFormat.Jpeg;
                                        printImage.Quality = 60;
                                        printImage.Write(ms);
                                        byte[] thumb = ms.ToArray();
                                        if (!dontSend)
                                        {
                                            // The thumbnail upload result is not checked; only the
                                            // main image decides success. Both keys are built from
                                            // the user id and the item's onlineId, so a retry uses
                                            // the same keys.
                                            Functions.uploadToAmazon(thumb,
                                                "UserFiles/" + Variables.UserId.ToString() + "/Canvas/Thumbs/" +
                                                canvas.onlineId + ".jpg");
                                            if (Functions.uploadToAmazon(cropMain,
                                                    "UserFiles/" + Variables.UserId.ToString() + "/Canvas/" +
                                                    canvas.onlineId + ".jpg"))
                                            {
                                                // Only a successful main upload is followed by
                                                // updateUploadStatus. A failed one adds to
                                                // failureCount, which leads to the retry prompt.
                                                Functions.updateUploadStatus("Canvas", canvas.onlineId);
                                            }
                                            else
                                            {
                                                failureCount++;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With dontSend set, the full print image goes to
                                    // Desktop/Temp/<Key>.jpg and no thumbnail is made.
                                    var path = Environment.GetFolderPath(
                                        Environment.SpecialFolder.DesktopDirectory);
                                    path = Path.Combine(path, "Temp", $"{canvas.Key}.jpg");
                                    printImage.Write(path);
                                }
                            }

                            // The bar moves only for items rendered here. Skipped items and
                            // unregistered items do not advance it, so it may stop short of its
                            // maximum.
                            Dispatcher.UIThread.Post(
                                () => loadingBar.Value = loadingBar.Value + 1);
                        }
                    }
                }

                if (frames.Count > 0)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        loadingBar.Maximum = frames.Count;
                        loadingBar.Value = 0;
                        loadingText.Content = "Sending frame files.";
                    });
                }

                foreach (PPFrame frame in Variables.FrameList)
                {
                    if (frame.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            failureCount++;
                        }
                    }
                    else
                    {
                        if (frame.uploaded != 1) //If it's already uploaded, then skip it
                        {
                            // Frames start at 300 dpi. If the pixel area is over 54,000,000, the
                            // sizes are computed again at 200 dpi. A 60 x 90 cm frame gives about
                            // 7087 x 10630 px, about 75.3 million, so it drops to 4724 x 7087.
                            var dpi =
                                300.0; // Decreasing to 200 for big images
                            var artworkWidth = Convert.ToDouble(frame.Width) / 2.54 * dpi;
                            var artworkHeight = Convert.ToDouble(frame.Height) / 2.54 * dpi;
                            var zoom = frame.Zoom;
                            if (artworkWidth * artworkHeight > 54000000)
                            {
                                //Decreasing DPI
                                dpi = 200;
                                artworkWidth = Convert.ToDouble(frame.Width) / 2.54 * dpi;
                                artworkHeight = Convert.ToDouble(frame.Height) / 2.54 * dpi;
                            }

                            artworkWidth = Math.Round(artworkWidth);
                            artworkHeight = Math.Round(artworkHeight);
                            using (var img = new MagickImage(frame.Location))
                            {
                                using var printImage = new MagickImage(img);
                                printImage.Density = new Density(dpi, DensityUnit.PixelsPerInch); //Setting DPI

                                // Frames have no border: the output is exactly the artwork size
                                // and goes through the same no-wrap crop used for an unwrapped
                                // canvas.
                                var geometry = new MagickGeometry(Convert.ToUInt32(artworkWidth),
                                    Convert.ToUInt32(artworkHeight))
                                {
                                    IgnoreAspectRatio = true
                                };
                                printImage.Resize(geometry);
                                cropImageNoWrapMagick(printImage, img, artworkWidth, artworkHeight, zoom,
                                    new Point(frame.OffsetX, frame.OffsetY));
                                
                                byte[] cropMain;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    printImage.Format = MagickFormat.Jpeg;
                                    printImage.Quality = 90;
                                    printImage.Write(ms);
                                    cropMain = ms.ToArray();
                                }
                                
                                if (!dontSend)
                                {
                                    byte[] thumb;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        var ThumbGeometry = new MagickGeometry(150);
                                        printImage.Resize(ThumbGeometry);
                                        printImage.Format = MagickFormat.Jpeg;
                                        printImage.Quality = 60;
                                        printImage.Write(ms);
                                        thumb = ms.ToArray();
                                    }

                                    if (!dontSend)
                                    {
                                        // Frame keys differ from canvas keys only by the Frame
                                        // folder, and the same rule applies: only the main upload
                                        // result is checked.
                                        Functions.uploadToAmazon(thumb,
                                            "UserFiles/" + Variables.UserId.ToString() + "/Frame/Thumbs/" +
                                            frame.onlineId + ".jpg");
                                        if (Functions.uploadToAmazon(cropMain,
                                                "UserFiles/" + Variables.UserId.ToString() + "/Frame/" +
                                                frame.onlineId + ".jpg"))
                                        {
                                            Functions.updateUploadStatus("Frame", frame.onlineId);
                                        }
                                        else
                                        {
                                            failureCount++;
                                        }
                                    }
                                }
                                else
                                {
                                    var path = Environment.GetFolderPath(
                                        Environment.SpecialFolder.DesktopDirectory);
                                    // With dontSend set, the frame print goes to
                                    // Desktop/Temp/Frame/<Key>.jpg.
                                    path = Path.Combine(path, "Temp", $"Frame", $"{frame.Key}.jpg");
                                    printImage.Write(path);
                                }
                            }

                            Dispatcher.UIThread.Post(
                                () => loadingBar.Value = loadingBar.Value + 1);
                        }
                    }
                }

                if (glassless.Count > 0)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        loadingBar.Maximum = glassless.Count;
                        loadingBar.Value = 0;
                        loadingText.Content = "Sending glassless files.";
                    });
                }

                foreach (PPGlassless glasslessItem in Variables.GlasslessList)
                {
                    if (glasslessItem.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            failureCount++;
                        }
                    }
                    else
                    {
                        // Same second-pass rule as canvases and frames: -1 counts as a failure,
                        // and uploaded 1 skips the item.
                        if (glasslessItem.uploaded != 1) //If it's already uploaded, then skip it
                        {
                            // Glassless items add Borderwidth on every side, converted at the same
                            // dpi as the artwork. The 200 dpi fallback is decided by the artwork
                            // area alone, without the border.
                            var dpi =
                                300.0; // Decreasing to 200 for big images
                            var artworkWidth = Convert.ToDouble(glasslessItem.Width) / 2.54 * dpi;
                            var artworkHeight = Convert.ToDouble(glasslessItem.Height) / 2.54 * dpi;
                            var borderWidth = Convert.ToDouble(glasslessItem.Borderwidth) / 2.54 * dpi;
                            var zoom = glasslessItem.Zoom;
                            if (artworkWidth * artworkHeight > 54000000)
                            {
                                //Decreasing DPI
                                dpi = 200;
                                artworkWidth = Convert.ToDouble(glasslessItem.Width) / 2.54 * dpi;
                                artworkHeight = Convert.ToDouble(glasslessItem.Height) / 2.54 * dpi;
                                borderWidth = Convert.ToDouble(glasslessItem.Borderwidth) / 2.54 * dpi;
                            }

                            artworkWidth = Math.Round(artworkWidth);
                            artworkHeight = Math.Round(artworkHeight);
                            borderWidth = Math.Round(borderWidth);
                            using (var img = new MagickImage(glasslessItem.Location))
                            {
                                using var printImage = new MagickImage(img);
                                printImage.Density = new Density(dpi, DensityUnit.PixelsPerInch); //Setting DPI

                                // The output is the artwork plus two borders each way. A 20 x 30
                                // cm piece with a 2 cm border at 300 dpi gives 2362 x 3543
                                // artwork, a 236 px border and an output of 2834 x 4015.
                                var geometry = new MagickGeometry(
                                    Convert.ToUInt32(artworkWidth + borderWidth * 2),
                                    Convert.ToUInt32(artworkHeight + borderWidth * 2))
                                {
                                    IgnoreAspectRatio = true
                                };
                                printImage.Resize(geometry);
                                // BorderColourIndex 5 gives black; 1 and every other value give
                                // white.
                                MagickColor backgroundColour = MagickColors.White;
                                if (glasslessItem.BorderColourIndex == 1) //White
                                {
                                    backgroundColour = MagickColors.White;
                                }
                                else if (glasslessItem.BorderColourIndex == 5) //Black
                                {
                                    backgroundColour = MagickColors.Black;
                                }
                                // The rectangle covers the whole resized copy, so every pixel
                                // becomes the border colour. The helper then draws the artwork
                                // into it, with borderWidth passed along.
                                Drawables backgroundDrawable = new Drawables();
                                backgroundDrawable.FillColor(backgroundColour);
                                backgroundDrawable.Rectangle(0, 0, printImage.Width, printImage.Height);
                                printImage.Draw(backgroundDrawable);
                                cropImageForGlassless(printImage, img, artworkWidth, artworkHeight, zoom,
                                    new Point(glasslessItem.OffsetX, glasslessItem.OffsetY), borderWidth);
                                
                                byte[] cropMain;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    printImage.Format = MagickFormat.Jpeg;
                                    printImage.Quality = 90;
                                    printImage.Write(ms);
                                    cropMain = ms.ToArray();
                                }
                                
                                if (!dontSend)
                                {
                                    byte[] thumb;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        var ThumbGeometry = new MagickGeometry(150);
                                        printImage.Resize(ThumbGeometry);
                                        printImage.Format = MagickFormat.Jpeg;
                                        printImage.Quality = 60;
                                        printImage.Write(ms);
                                        thumb = ms.ToArray();
                                    }

                                    if (!dontSend)
                                    {
                                        Functions.uploadToAmazon(thumb,
                                            "UserFiles/" + Variables.UserId.ToString() + "/Glassless/Thumbs/" +
                                            glasslessItem.onlineId + ".jpg");
                                        if (Functions.uploadToAmazon(cropMain,
                                                "UserFiles/" + Variables.UserId.ToString() + "/Glassless/" +
                                                glasslessItem.onlineId + ".jpg"))
                                        {
                                            Functions.updateUploadStatus("Glassless", glasslessItem.onlineId);
                                        }
                                        else
                                        {
                                            failureCount++;
                                        }
                                    }
                                }
                                else
                                {
                                    var path = Environment.GetFolderPath(
                                        Environment.SpecialFolder.DesktopDirectory);
                                    path = Path.Combine(path, "Temp", $"Glassless", $"{glasslessItem.Key}.jpg");
                                    printImage.Write(path);
                                }
                            }

                            Dispatcher.UIThread.Post(
                                () => loadingBar.Value = loadingBar.Value + 1);
                        }
                    }
                }

                if (multiFrames.Count > 0)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        loadingBar.Maximum = multiFrames.Count;
                        loadingBar.Value = 0;
                        loadingText.Content = "Sending multi frame files.";
                    });
                }

                foreach (PPMulti multi in Variables.MultiList)
                {
                    if (multi.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            failureCount++;
                        }
                    }
                    else
                    {
                        if (multi.uploaded != 1) //If it's already uploaded, then skip it
                        {
                            //Get all the values needed to create the image that will be printed
                            decimal boundsRight = 0, boundsBottom = 0, boundsLeft = 0, boundsTop = 0;
                            var firstOpening = true;
                            foreach (PPMultiOpening opening in multi.Openings)
                            {
                                if (firstOpening)
                                {
                                    boundsLeft = opening.XPos;
                                    boundsTop = opening.YPos;
                                    firstOpening = false;
                                }

                                // Right and bottom only grow from 0, which assumes openings sit at
                                // non-negative positions. Openings at (2,3) 10 x 10 and (15,3) 10
                                // x 20 give left 2, top 3, right 25 and bottom 23, so the print is
                                // 23 x 20 cm.
                                if (opening.XPos + opening.Width > boundsRight)
                                {
                                    boundsRight = opening.XPos + opening.Width;
                                }

                                if (opening.YPos + opening.Height > boundsBottom)
                                {
                                    boundsBottom = opening.YPos + opening.Height;
                                }

                                if (opening.XPos < boundsLeft)
                                {
                                    boundsLeft = opening.XPos;
                                }

                                if (opening.YPos < boundsTop)
                                {
                                    boundsTop = opening.YPos;
                                }
                            }

                            var printWidth = boundsRight - boundsLeft;
                            var printHeight = boundsBottom - boundsTop;
                            // The same 300 dpi, with the 200 dpi fallback, is applied to the whole
                            // bounding box. Every opening then uses the chosen dpi, so positions
                            // and sizes share one scale.
                            var dpi =
                                300.0; // Decreasing to 200 for big images
                            var artworkWidth = Convert.ToDouble(printWidth) / 2.54 * dpi;
                            var artworkHeight = Convert.ToDouble(printHeight) / 2.54 * dpi;
                            if (artworkWidth * artworkHeight > 54000000)
                            {
                                //Decreasing DPI
                                dpi = 200;
                                artworkWidth = Convert.ToDouble(printWidth) / 2.54 * dpi;
                                artworkHeight = Convert.ToDouble(printHeight) / 2.54 * dpi;
                            }

                            artworkWidth = Math.Round(artworkWidth);
                            artworkHeight = Math.Round(artworkHeight);
                            // The first opening's image only supplies a working copy. Openings[0]
                            // needs at least one opening; an empty list throws into the outer
                            // catch.
                            using (var img = new MagickImage(multi.Openings[0].Location))
                            {
                                using var printImage = new MagickImage(img);
                                printImage.Density = new Density(dpi, DensityUnit.PixelsPerInch); //Setting DPI
                                // The copy is painted white before it is resized. Any area that no
                                // opening covers stays white in the print.
                                Drawables backgroundDrawable = new Drawables();
                                backgroundDrawable.FillColor(MagickColors.White);
                                backgroundDrawable.Rectangle(0, 0, printImage.Width, printImage.Height);
                                printImage.Draw(backgroundDrawable);

                                var geometry = new MagickGeometry(Convert.ToUInt32(artworkWidth),
                                    Convert.ToUInt32(artworkHeight))
                                {
                                    IgnoreAspectRatio = true
                                };
                                printImage.Resize(geometry);
                                // Each opening is converted to pixels relative to the top-left
                                // corner of the bounding box. XPos 15 with left 2 at 300 dpi gives
                                // 13 / 2.54 * 300 = 1535.4, rounded to 1535.
                                foreach (PPMultiOpening opening in multi.Openings)
                                {
                                    var currentArtworkWidth = Convert.ToDouble(opening.Width) / 2.54 * dpi;
                                    var currentArtworkHeight = Convert.ToDouble(opening.Height) / 2.54 * dpi;
                                    currentArtworkWidth = Math.Round(currentArtworkWidth);
                                    currentArtworkHeight = Math.Round(currentArtworkHeight);
                                    var currentArtworkX = Convert.ToDouble(opening.XPos - boundsLeft) / 2.54 * dpi;
                                    var currentArtworkY = Convert.ToDouble(opening.YPos - boundsTop) / 2.54 * dpi;
                                    currentArtworkX = Math.Round(currentArtworkX);
                                    currentArtworkY = Math.Round(currentArtworkY);
                                    using MagickImage currentArtworkImg = new MagickImage(opening.Location);
                                    cropImageForMultiMagick(printImage, currentArtworkImg,
                                        new Point(currentArtworkX, currentArtworkY),
                                        currentArtworkWidth, currentArtworkHeight, opening.Zoom,
                                        new Point(opening.OffsetX, opening.OffsetY));
                                }
                                byte[] cropMain;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    printImage.Format = MagickFormat.Jpeg;
                                    printImage.Quality = 90;
                                    printImage.Write(ms);
                                    cropMain = ms.ToArray();
                                }
                                
                                if (!dontSend)
                                {
                                    byte[] thumb;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        var ThumbGeometry = new MagickGeometry(150);
                                        printImage.Resize(ThumbGeometry);
                                        printImage.Format = MagickFormat.Jpeg;
                                        printImage.Quality = 60;
                                        printImage.Write(ms);
                                        thumb = ms.ToArray();
                                    }

                                    if (!dontSend)
                                    {
                                        Functions.uploadToAmazon(thumb,
                                            "UserFiles/" + Variables.UserId.ToString() + "/Multi/Thumbs/" +
                                            multi.onlineId + ".jpg");
                                        if (Functions.uploadToAmazon(cropMain,
                                                "UserFiles/" + Variables.UserId.ToString() + "/Multi/" +
                                                multi.onlineId + ".jpg"))
                                        {
                                            Functions.updateUploadStatus("MultiFrame", multi.onlineId);
                                        }
                                        else
                                        {
                                            failureCount++;
                                        }
                                    }
                                }
                                else
                                {
                                    var path = Environment.GetFolderPath(
                                        Environment.SpecialFolder.DesktopDirectory);
                                    // With dontSend set, the multi print goes to
                                    // Desktop/Temp/Multi/<Key>.jpg.
                                    path = Path.Combine(path, "Temp", $"Multi", $"{multi.Key}.jpg");
                                    printImage.Write(path);
                                }
                            }

                            Dispatcher.UIThread.Post(
                                () => loadingBar.Value = loadingBar.Value + 1);
                        }
                    }
                }

                if (mounts.Count > 0)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        loadingBar.Maximum = mounts.Count;
                        loadingBar.Value = 0;
                        loadingText.Content = "Sending mount files.";
                    });
                }

                // A mount can hold several images. Each image with an existing file becomes its
                // own print, numbered from 1 by its position.
                foreach (PPMount mount in Variables.MountList)
                {
                    if (mount.onlineId == -1)
                    {
                        if (!dontSend) //Testing
                        {
                            failureCount++;
                        }
                    }
                    else
                    {
                        // imgCount follows the image's place in mount.images and grows even when
                        // the file is missing, so numbers keep their positions. If only images 1
                        // and 3 exist, they upload as 1.jpg and 3.jpg.
                        var imgCount = 1;
                        foreach (PPMountImage image in mount.images)
                        {
                            // The uploaded test sits inside the image loop, so an uploaded mount
                            // skips every image. The bar below still moves once for each
                            // registered mount either way.
                            if (mount.uploaded != 1) //If it's already uploaded, then skip it
                            {
                                // An image with an empty Location or a missing file is skipped
                                // with no print and no failure count.
                                if (image.Location != "" && File.Exists(image.Location))
                                {
                                    var dpi =
                                        300.0; // Decreasing to 200 for big images
                                    double artworkWidth = 0;
                                    double artworkHeight = 0;
                                    artworkWidth = Convert.ToDouble(mount.OpeningWidth) / 2.54 * dpi;
                                    artworkHeight = Convert.ToDouble(mount.OpeningHeight) / 2.54 * dpi;
                                    // The size is the mount's opening, with the same 300 dpi and
                                    // 200 dpi fallback used for frames.
                                    if (artworkWidth * artworkHeight > 54000000)
                                    {
                                        //Decreasing DPI
                                        dpi = 200;
                                        artworkWidth = Convert.ToDouble(mount.OpeningWidth) / 2.54 * dpi;
                                        artworkHeight = Convert.ToDouble(mount.OpeningHeight) / 2.54 * dpi;
                                    }

                                    artworkWidth = Math.Round(artworkWidth);
                                    artworkHeight = Math.Round(artworkHeight);
                                    using (var img = new MagickImage(image.Location))
                                    {
                                        // The opening's orientation is flipped to follow the
                                        // image. A landscape opening with a portrait or square
                                        // image, or a portrait opening with a landscape or square
                                        // image, has its width and height swapped. A 4724 x 3543
                                        // opening with a 2000 x 3000 image becomes 3543 x 4724; a
                                        // square opening is never swapped.
                                        if (artworkWidth > artworkHeight && img.Height >= img.Width)
                                        {
                                            var artworkWidthTemp = artworkWidth;
                                            artworkWidth = artworkHeight;
                                            artworkHeight = artworkWidthTemp;
                                        }
                                        else if (artworkHeight > artworkWidth && img.Width >= img.Height)
                                        {
                                            var artworkWidthTemp = artworkWidth;
                                            artworkWidth = artworkHeight;
                                            artworkHeight = artworkWidthTemp;
                                        }

                                        using var printImage = new MagickImage(img);
                                        printImage.Density = new Density(dpi, DensityUnit.PixelsPerInch); //Setting DPI

                                        var geometry = new MagickGeometry(
                                            Convert.ToUInt32(artworkWidth),
                                            Convert.ToUInt32(artworkHeight))
                                        {
                                            IgnoreAspectRatio = true
                                        };
                                        printImage.Resize(geometry);
                                        // Mount images always use zoom 1 and a fixed offset of
                                        // (0.5, 0.5), not values stored on the item.
                                        cropImageForMountMagick(printImage, img, artworkWidth, artworkHeight, 1, new Point(0.5, 0.5));
                                        
                                        byte[] cropMain;
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            printImage.Format = MagickFormat.Jpeg;
                                            printImage.Quality = 90;
                                            printImage.Write(ms);
                                            cropMain = ms.ToArray();
                                        }
                                        // Unlike the other types, the mount thumbnail is made
                                        // whether or not dontSend is set.
                                        byte[] thumb;
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            var ThumbGeometry = new MagickGeometry(150);
                                            printImage.Resize(ThumbGeometry);
                                            printImage.Format = MagickFormat.Jpeg;
                                            printImage.Quality = 60;
                                            printImage.Write(ms);
                                            thumb = ms.ToArray();
                                        }

                                        if (!dontSend)
                                        {
                                            // Keys add the 1-based image number under the mount's
                                            // id. updateUploadStatus runs after each successful
                                            // image, and any failed image still adds to
                                            // failureCount.
                                            Functions.uploadToAmazon(thumb,
                                                "UserFiles/" + Variables.UserId.ToString() + "/Mounts/Thumbs/" +
                                                mount.onlineId + "/" + imgCount + ".jpg");
                                            if (Functions.uploadToAmazon(cropMain,
                                                    "UserFiles/" + Variables.UserId.ToString() + "/Mounts/" +
                                                    mount.onlineId + "/" + imgCount + ".jpg"))
                                            {
                                                Functions.updateUploadStatus("Mount", mount.onlineId);
                                            }
                                            else
                                            {
                                                failureCount++;
                                            }
                                        }
                                    }
                                }

                                imgCount++;
                            }
                        }

                        Dispatcher.UIThread.Post(
                            () => loadingBar.Value = loadingBar.Value + 1);
                    }
                }

                // Any failure shows a prompt with one OK button. The custom box returns the name
                // of the button pressed, and "OK" starts a retry. The cart, order id and settings
                // stay as they are for that retry, and closing the box any other way starts no
                // retry.
                if (failureCount > 0)
                {
                    Dispatcher
                        .UIThread
                        .Post(async () =>
                        {
                            var result = await MessageBoxManager.GetMessageBoxCustom(new MsBox.Avalonia.Dto.MessageBoxCustomParams
                                {
                                    ButtonDefinitions = new List<MsBox.Avalonia.Models.ButtonDefinition>()
                                    {
                                        new MsBox.Avalonia.Models.ButtonDefinition()
                                        {
                                            Name = "OK",
                                        }
                                    },
                                    ContentTitle = "Alert",
                                    ContentMessage = "There has been an error sending one of the products, try again?",
                                    Icon = MsBox.Avalonia.Enums.Icon.Warning,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    CanResize = false,
                                    MaxWidth = 500,
                                    MaxHeight = 800,
                                    SizeToContent = SizeToContent.WidthAndHeight,
                                    ShowInCenter = true,
                                    Topmost = true,
                                }
                            ).ShowAsync();
                            if (result == "OK")
                            {
                                // The retry runs on a new thread started from the UI thread. It
                                // reads the settings again and skips the card charge because redo
                                // is true.
                                sendData(redo: true);
                            }
                        });
                }
                else
                {
                    // On the success path the cached bitmaps are dropped and an empty cache is put
                    // in their place. The order is then marked as uploaded.
                    Variables.thumbCache.Clear();
                    Variables.thumbCache =
                        new Dictionary<string, Dictionary<int, Avalonia.Media.Imaging.Bitmap>>();
                    Functions.orderUploaded(Variables.onlineOrderId);
                    // Resetting onlineOrderId to -1 and the transaction id to empty means the next
                    // send creates a new order and can charge again. Every cart list, boxes and
                    // accessories included, is emptied.
                    Variables.onlineOrderId = -1;
                    Variables.CCTransactionId = "";
                    Variables.CanvasList.Clear();
                    Variables.FrameList.Clear();
                    Variables.MultiList.Clear();
                    Variables.GlasslessList.Clear();
                    Variables.MountList.Clear();
                    Variables.BoxList.Clear();
                    Variables.AccessoryList.Clear();
                    // The stored drop-shipping address and order options are blanked; only
                    // paymentCC is set back to "1". deliveryType becomes "", which the next send
                    // reads as neither pickup nor express.
                    _config.AppSettings.Settings["dropShippingAddressLine1"].Value = "";
                    _config.AppSettings.Settings["dropShippingAddressLine2"].Value = "";
                    _config.AppSettings.Settings["dropShippingAddressSuburb"].Value = "";
                    _config.AppSettings.Settings["dropShippingAddressState"].Value = "";
                    _config.AppSettings.Settings["dropShippingAddressPostcode"].Value = "";
                    _config.AppSettings.Settings["dropShippingName"].Value = "";
                    _config.AppSettings.Settings["dropShippingPhone"].Value = "";
                    _config.AppSettings.Settings["dropShippingEmail"].Value = "";
                    _config.AppSettings.Settings["onlineOrderId"].Value = "";
                    _config.AppSettings.Settings["CCTransactionId"].Value = "";
                    _config.AppSettings.Settings["queueJump"].Value = "";
                    _config.AppSettings.Settings["signOnDelivery"].Value = "";
                    _config.AppSettings.Settings["paymentCC"].Value = "1";
                    _config.AppSettings.Settings["deliveryType"].Value = "";
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);

                    //Cache clearing
                    ((AppSettingsSection)_config.GetSection("canvasList")).Settings.Clear();
                    ((AppSettingsSection)_config.GetSection("frameList")).Settings.Clear();
                    ((AppSettingsSection)_config.GetSection("multiList")).Settings.Clear();
                    ((AppSettingsSection)_config.GetSection("glasslessList")).Settings.Clear();
                    ((AppSettingsSection)_config.GetSection("mountList")).Settings.Clear();
                    // The five per-type item sections were cleared in memory above. This second
                    // save writes that out, so the cleared cart is kept in the config file.
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name); 
                    // Posting from inside a post puts the dialog at the back of the UI queue a
                    // second time. It waits behind any work queued while the outer callback was
                    // waiting.
                    Dispatcher.UIThread.Post(() => //Place in queue, make sure loader goes before
                    {
                        Dispatcher
                            .UIThread
                            .Post(async () =>
                            {
                                var result = await MessageBoxManager.GetMessageBoxCustom(new MsBox.Avalonia.Dto.MessageBoxCustomParams
                                    {
                                        ButtonDefinitions = new List<MsBox.Avalonia.Models.ButtonDefinition>()
                                        {
                                            new MsBox.Avalonia.Models.ButtonDefinition()
                                            {
                                                Name = "OK",
                                            }
                                        },
                                        ContentTitle = "Alert",
                                        ContentMessage = "Uploading has completed!",
                                        Icon = MsBox.Avalonia.Enums.Icon.Success,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        CanResize = false,
                                        MaxWidth = 500,
                                        MaxHeight = 800,
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        ShowInCenter = true,
                                        Topmost = true,
                                    }
                                ).ShowAsync();
                                // On OK the loader is reset, the overlay is hidden, and the main
                                // window switches to the add-product page. ProductAdder is created
                                // only when none exists and is reused after that. Any other result
                                // leaves the overlay showing.
                                if (result == "OK")
                                {
                                    loadingText.Content = "";
                                    loadingBar.Value = 0;
                                    loadingOverlay.IsVisible = false;
                                    if (Variables.ProductAdd == null)
                                    {
                                        Variables.ProductAdd = new ProductAdd.ProductAdder();
                                    }

                                    Variables.MainWindow.changeContent(Variables.ProductAdd);
                                }
                            });
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and offers the same retry as a product that failed to send.
                // Partly finished work stays on record through the saved order id and upload flags.
                Dispatcher.UIThread.Post(async () =>
                {
                    // Logging runs on the UI thread. The app's folder under local application data
                    // is created if needed. The local time, message, stack trace and inner
                    // exception are appended to crash.txt.
                    if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place")))
                    {
                        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place"));
                    }
                    File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place", "crash.txt"),
                        "\n" + DateTime.Now.ToString() + " - sendData Message: " + e.Message + " - Stacktrace: " + e.StackTrace +
                        " - Inner: " + e.InnerException);
                    // The standard box returns a ButtonResult; Ok starts the same redo retry as
                    // the failure prompt above.
                    if (await MessageBoxManager.GetMessageBoxStandard("Alert", "There has been an error sending one of the products, try again?", MsBox.Avalonia.Enums.ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Warning).ShowAsync() == MsBox.Avalonia.Enums.ButtonResult.Ok)
                    {
                        sendData(redo: true);
                    }
                });
            }
        }).Start();
    }
}
