/*
 * Builds the cart's line items and money figures from the global product lists. populateCartList
 * prices each canvas, frame, multi, glassless and mount with the Functions price helpers and works
 * out an optional promo discount. It fills ShoppingCartList, binds it to the list box and returns
 * the item count, subtotal and discount. setupRightView resets the running totals and stores the
 * subtotal in a field, then setupAmounts chooses the shipping path, adds the queue surcharge and
 * writes the labels and grand total. shippingCalculation sums a volumetric size and weight over
 * every product type and passes them to getPostage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System.Net.Mail;
using System.IO;
using Avalonia.Win32;
using System.Net.Http;
using System.Text.Json;
using System.Net.Http.Json;
using Avalonia.Threading;
using Avalonia.Diagnostics;
using System.Drawing;
using Avalonia.Media.TextFormatting;
using Avalonia;
using ZalraFen.ShoppingCart.Models;
using MsBox.Avalonia.Models;
using Avalonia.Markup.Xaml;


namespace ZalraFen.ShoppingCart;

public partial class ShoppingCart : UserControl {

  /// <summary>
  /// Shipping cost that setupAmounts adds into the total; setupRightView and the pickup branch
  /// reset it to zero.
  /// </summary>
  double shippingTotal = 0.0;
  /// <summary>
  /// Grand total computed as queue-adjusted subtotal plus shipping minus discount.
  /// </summary>
  double totalAmount = 0.0;
  /// <summary>
  /// Copy of the discount last passed to setupAmounts.
  /// </summary>
  double totalDiscount = 0.0;
  double totalFees = 0.0;
  /// <summary>
  /// Raw subtotal from populateCartList, before any queue surcharge; setupRightView must set it
  /// before setupAmounts reads it.
  /// </summary>
  double subtotalAmount = 0.0;
  /// <summary>
  /// When standard delivery is off and this is true, setupAmounts prices shipping as express.
  /// </summary>
  bool deliveryExpressBool = false;
  /// <summary>
  /// Passed as the express flag to shippingCalculation when standard delivery is chosen.
  /// </summary>
  bool jump = false;
  bool deliverySign = false;
  int submittedPromoCode = 0;

  /// <summary>
  /// discountProductType picks which list may be discounted ("canvas", "frame", "multi",
  /// "glassless" or "all"). discountType 1 is a flat amount per item and 2 is a percentage; any
  /// other value gives no discount. Mounts are never discounted here. A flat 5 across three
  /// eligible canvases adds 15 to the discount.
  /// </summary>
  public List<double> populateCartList (string discountProductType = "", int discountType = -1, double minSpend = 0.0, double discountAmount = 0.0) {

    // Sum of per-item discounts, each clamped to the range from zero to that item's price.
    double totalDiscounts = 0.0;
    // Counts canvases, frames, multis and glassless items; the mount loop does not add to it.
    int totalProducts = 0;

    // Clear items listbox

    itemListBox.ItemsSource = null;
    // ItemsSource is cleared first because Avalonia does not allow Items to be changed while
    // ItemsSource is set.
    itemListBox.Items.Clear();
    ShoppingCartList.Clear();

    double subTot = 0;

    // Do each canvas
    foreach (PPCanvas canvas in Variables.CanvasList) {

      // A sample still counts as a product and adds to the subtotal, but it is never discounted.
      totalProducts++;

      double finalPrice = 0;

      // Get the price
      if (canvas.WrapType == 4) { // Frame
        // Wrap type 4 is priced as a framed canvas from its moulding's category, so MouldingIndex
        // must be a valid index into MouldingList here.
        int framedCanvasType = Variables.MouldingList[canvas.MouldingIndex].mouldingCategory;
        finalPrice = Functions.framedCanvasPrice((double)canvas.Width,(double)canvas.Height,framedCanvasType,canvas.Sample);
      } else { // Stretched
        finalPrice = Functions.canvasPrice((double)canvas.Width,(double)canvas.Height,canvas.Sample);
      }

      // Do they have a discount and if yes is it this type of discount, and is it not a sample
      if (discountProductType == "canvas" || discountProductType == "all") {
        if (canvas.Sample == false) {
          double discountedAmount = 0;
          if (discountType == 1) { // Dollar amount
            discountedAmount = discountAmount;
          } else if (discountType == 2) { // Percentage
            // Percentage case: a discountAmount of 15 on a 120 item gives 120 × 0.15 = 18.
            discountedAmount = finalPrice*(discountAmount*0.01);
          }
          // Clamping stops the discount from making an item negative; a flat 50 on a 30 item
          // counts as only 30.
          if (discountedAmount < 0) {
            discountedAmount = 0;
          } else if (discountedAmount > finalPrice) {
            discountedAmount = finalPrice;
          }
          totalDiscounts += discountedAmount;
        }
      }

      // Add to subtotal
      subTot += finalPrice;

      // Show prices for inches
      double displayHeight = (double)canvas.Height;
      double displayWidth = (double)canvas.Width;
      // The description reads height first, then width.
      string description = displayHeight.ToString()+"x"+displayWidth.ToString()+"cm Canvas";
      if (Variables.InInches == true) {
        // Centimetres are converted to inches by dividing by 2.54 and rounding to two places, so
        // 76.2 becomes 30.
        displayHeight = Math.Round(displayHeight/2.54,2);
        displayWidth = Math.Round(displayWidth/2.54,2);
        description = displayHeight.ToString()+"x"+displayWidth.ToString()+$"\" Canvas";
      }

      // Path
      string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Product Place","Cache","canvas",canvas.Key.ToString()+".bmp");

      // Check if Thumb in Cache Has Key
      if (Variables.thumbCache.ContainsKey("canvas") && Variables.thumbCache["canvas"].ContainsKey(canvas.Key)) {
        // A cached thumbnail overwrites the product's FinalImage, so the product keeps that image
        // after this call.
        canvas.FinalImage = Variables.thumbCache["canvas"][canvas.Key];
      }

      // ShowPlaceholder is true when no cached .bmp exists at the computed path.
      ShoppingCartItem shoppingCartItem = new() {FinalImage = canvas.FinalImage,Price = finalPrice,Description = description,Qty = 1,ShowPlaceholder = (File.Exists(path) == false)};
      ShoppingCartList.Add(shoppingCartItem);
    }

    // Do each frame
    foreach (PPFrame frame in Variables.FrameList) {

      totalProducts++;
      
      int frameType = Variables.MouldingList[frame.MouldingIndex].mouldingCategory;
      if (frame.Floating == true) {
        // A floating frame is always priced as category 2, whatever its moulding's own category
        // is.
        frameType = 2;
      }
      double finalPrice = Functions.framePrice((double)frame.Width, (double)frame.Height, (double)frame.MatWidth, frame.MatColourIndex, frameType, frame.GlassType, frame.Sample);

      // Do they have a discount
      if (discountProductType == "frame" || discountProductType == "all") {
        if (frame.Sample == false) {
          double discountedAmount = 0;
          if (discountType == 1) { // Dollar amount
            discountedAmount = discountAmount;
          } else if (discountType == 2) { // Percentage
            discountedAmount = finalPrice*(discountAmount*0.01);
          }
          if (discountedAmount < 0) {
            discountedAmount = 0;
          } else if (discountedAmount > finalPrice) {
            discountedAmount = finalPrice;
          }
          totalDiscounts += discountedAmount;
        }
      }

      // Add to subtotal
      subTot += finalPrice;

      double displayHeight = (double)frame.Height;
      double displayWidth = (double)frame.Width;
      string description = displayHeight.ToString()+"x"+displayWidth.ToString()+"cm Frame";
      if (Variables.InInches == true) {
        displayHeight = Math.Round(displayHeight/2.54,2);
        displayWidth = Math.Round(displayWidth/2.54,2);
        description = displayHeight.ToString()+"x"+displayWidth.ToString()+$"\" Frame";
      }

      // Path
      string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Product Place","Cache","frame",frame.Key.ToString()+".bmp");

      // Check if Thumb in Cache Has Key
      if (Variables.thumbCache.ContainsKey("frame") && Variables.thumbCache["frame"].ContainsKey(frame.Key)) {
        frame.FinalImage = Variables.thumbCache["frame"][frame.Key];
      }

      ShoppingCartItem shoppingCartItem = new() { Path = path,FinalImage = frame.FinalImage, Price = finalPrice, Description = description, Qty = 1, ShowPlaceholder = (File.Exists(path) == false) };
      ShoppingCartList.Add(shoppingCartItem);
    }

    // Do each multi
    foreach (PPMulti multi in Variables.MultiList) {

      totalProducts++;
      
      int frameType = Variables.MouldingList[multi.MouldingIndex].mouldingCategory;
      if (multi.Floating == true) {
        frameType = 2;
      }
      // Multis are priced with the shared Variables.multiFrameMatWidthForPrice instead of a mat
      // width of their own.
      double finalPrice = Functions.framePrice((double)multi.Width, (double)multi.Height, Variables.multiFrameMatWidthForPrice, multi.MatColourIndex, frameType, multi.GlassType, multi.Sample);

      // Do they have a discount
      if (discountProductType == "multi" || discountProductType == "all") {
        if (multi.Sample == false) {
          double discountedAmount = 0;
          if (discountType == 1) { // Dollar amount
            discountedAmount = discountAmount;
          } else if (discountType == 2) { // Percentage
            discountedAmount = finalPrice*(discountAmount*0.01);
          }
          if (discountedAmount < 0) {
            discountedAmount = 0;
          } else if (discountedAmount > finalPrice) {
            discountedAmount = finalPrice;
          }
          totalDiscounts += discountedAmount;
        }
      }

      // Add to subtotal
      subTot += finalPrice;

      double displayHeight = (double)multi.Height;
      double displayWidth = (double)multi.Width;
      string description = displayHeight.ToString()+"x"+displayWidth.ToString()+"cm Multi";
      if (Variables.InInches == true) {
        displayHeight = Math.Round(displayHeight/2.54,2);
        displayWidth = Math.Round(displayWidth/2.54,2);
        description = displayHeight.ToString()+"x"+displayWidth.ToString()+$"\" Multi";
      }

      // Path
      string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Product Place","Cache","multi",multi.Key.ToString()+".bmp");

      // Check if Thumb in Cache Has Key
      if (Variables.thumbCache.ContainsKey("multi") && Variables.thumbCache["multi"].ContainsKey(multi.Key)) {
        multi.FinalImage = Variables.thumbCache["multi"][multi.Key];
      }

      ShoppingCartItem shoppingCartItem = new() { Path = path,FinalImage = multi.FinalImage, Price = finalPrice, Description = description, Qty = 1, ShowPlaceholder = (File.Exists(path) == false) };
      ShoppingCartList.Add(shoppingCartItem);
    }

    // Do each Glassless
    foreach (PPGlassless glassless in Variables.GlasslessList) {

      totalProducts++;
      
      // Only the moulding category feeds the price; the floating override used for frames and
      // multis is not applied here.
      int frameType = Variables.MouldingList[glassless.MouldingIndex].mouldingCategory;

      // Priced with its border on each side, as the editor and the order's record price it.
      double finalPrice = Functions.glasslessPrice((double)(glassless.Width + glassless.Borderwidth*2), (double)(glassless.Height + glassless.Borderwidth*2),frameType,glassless.PrintType, glassless.Sample);

      // Do they have a discount
      if (discountProductType == "glassless" || discountProductType == "all") {
        if (glassless.Sample == false) {
          double discountedAmount = 0;
          if (discountType == 1) { // Dollar amount
            discountedAmount = discountAmount;
          } else if (discountType == 2) { // Percentage
            discountedAmount = finalPrice*(discountAmount*0.01);
          }
          if (discountedAmount < 0) {
            discountedAmount = 0;
          } else if (discountedAmount > finalPrice) {
            discountedAmount = finalPrice;
          }
          totalDiscounts += discountedAmount;
        }
      }

      // Add to subtotal
      subTot += finalPrice;

      double displayHeight = (double)glassless.Height;
      double displayWidth = (double)glassless.Width;
      string description = displayHeight.ToString()+"x"+displayWidth.ToString()+"cm Glassless";
      if (Variables.InInches == true) {
        displayHeight = Math.Round(displayHeight/2.54,2);
        displayWidth = Math.Round(displayWidth/2.54,2);
        description = displayHeight.ToString()+"x"+displayWidth.ToString()+$"\" Glassless";
      }

      // Path
      string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Product Place","Cache","glassless",glassless.Key.ToString()+".bmp");
            
      // Check if Thumb in Cache Has Key
      if (Variables.thumbCache.ContainsKey("glassless") && Variables.thumbCache["glassless"].ContainsKey(glassless.Key)) {
        glassless.FinalImage = Variables.thumbCache["glassless"][glassless.Key];
      }

      ShoppingCartItem shoppingCartItem = new() { Path = path,FinalImage = glassless.FinalImage, Price = finalPrice, Description = description, Qty = 1, ShowPlaceholder = (File.Exists(path) == false) };
      ShoppingCartList.Add(shoppingCartItem);
    }

    // Do each Mount
    foreach (PPMount mount in Variables.MountList) {

      // The base price uses the outer size and the number of openings; print costs are added in
      // the loop below.
      double finalPrice = Functions.mountPrice((double)mount.Width,(double)mount.Height,mount.images.Count);

      int openingImageCount = 0;
      foreach (PPMountImage image in mount.images) {
        // Standard and mega mounts keep the base price. A gallery mount multiplies it by 1.1 on
        // the first opening only, before any print is added: a base of 40 becomes 44, and two
        // prints of 5 bring it to 54.
        if (mount.MountType == 0) { // Standard
        } else if (mount.MountType == 1) { // Mega
        } else if (mount.MountType == 2 && openingImageCount == 0) { // Gallery
          // The gallery multiplier is 10% of the bare mount, taken once, before any print price.
          finalPrice *= 1.1;
        }
        string imageLoc = image.Location;
        // A print is charged only for an opening whose image location is non-empty and exists on
        // disk.
        if (imageLoc != "") {
          if (File.Exists(imageLoc)) {
            finalPrice += Functions.mountPrintPrice((double)mount.OpeningWidth,(double)mount.OpeningHeight,mount.PrintType);
          }
        }
        openingImageCount++;
      }

      // Add to subtotal
      subTot += finalPrice;

      double displayHeight = (double)mount.Height;
      double displayWidth = (double)mount.Width;
      double displayHeightOpening = (double)mount.OpeningHeight;
      double displayWidthOpening = (double)mount.OpeningWidth;
      string description = displayHeight.ToString()+"x"+displayWidth.ToString()+$"cm ({displayHeightOpening.ToString()}x{displayWidthOpening.ToString()})"+$" Mount";
      if (Variables.InInches == true) {
        displayHeight = Math.Round(displayHeight/2.54,2);
        displayWidth = Math.Round(displayWidth/2.54,2);
        displayHeightOpening = Math.Round(displayHeightOpening/2.54,2);
        displayWidthOpening = Math.Round(displayWidthOpening/2.54,2);
        description = displayHeight.ToString()+"x"+displayWidth.ToString()+$"\" ({displayHeightOpening.ToString()}x{displayWidthOpening.ToString()})"+$" Mount";
      }

      string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place", "Cache", "mount", mount.Key.ToString()+".bmp");

      // A mount's thumbnail comes only from the cache and is not written back to the mount.
      Bitmap? finalImage = null;
      
      // Check if Thumb in Cache Has Key
      if (Variables.thumbCache.ContainsKey("mount") && Variables.thumbCache["mount"].ContainsKey(mount.Key)) {
        finalImage = Variables.thumbCache["mount"][mount.Key];
      }

      // Qty is the mount's image count, while every other item type uses 1.
      ShoppingCartItem shoppingCartItem = new() { FinalImage = finalImage, Path = path, Price = finalPrice, Description = description, Qty = mount.images.Count, ShowPlaceholder= (File.Exists(path) == false)};
      ShoppingCartList.Add(shoppingCartItem);
    }

    // The minimum spend is compared with the full pre-discount subtotal, including samples and
    // mounts; below it the whole discount drops to zero. For example, a minSpend of 100 with a
    // subtotal of 90 gives no discount.
    if (subTot < minSpend) { // Check subtotal is > then min spend
      totalDiscounts = 0.0;
    }

    itemListBox.ItemsSource = ShoppingCartList;

    // Order of the result is count, subtotal, discount; the count is stored as a double.
    return [totalProducts,subTot,totalDiscounts];
  }

  /// <summary>
  /// populateCartList is called with its defaults, so no promo is computed there; the discount
  /// shown is the value passed into this method.
  /// </summary>
  public void setupRightView(double discountAmount = 0.0) {
    shippingTotal = 0.0;
    totalAmount = 0.0;

    List<double> res = populateCartList();
    double totalProducts = res[0];
    subtotalAmount = res[1];

    setupAmounts(discountAmount);
  }

  private void setupAmounts(double discountAmount = 0.0, bool skipCalc = false) {

    // Passing skipCalc as true redraws the labels from the current shippingTotal without pricing
    // shipping again.
    if (skipCalc == false) {
      // Standard delivery uses the jump field as its express flag, express delivery always prices
      // as express, and anything else counts as pickup with free shipping.
      if (deliveryStandardBool) {
        shippingCalculation(jump);
      } else if (deliveryExpressBool) {
        shippingCalculation(true);
      } else { // Pickup
        shippingTotal = 0.0;
        shippingAmountText.Content = "$0.00";
      }
    }

    totalDiscount = discountAmount;

    double subtotal = subtotalAmount;
    if (deliveryQueue.IsChecked.Value) {
      // The queue surcharge scales only the subtotal, so with a jumpPercent of 0.2 a subtotal of
      // 100 shows as 120; the discount and shipping are not scaled.
      subtotal = subtotal+(subtotal*jumpPercent);
    }

    subtotalAmountText.Content = "$"+subtotal.ToString("0.00");

    // The "#.00" format would show zero as ".00", so zero uses "0.00" instead.
    if (discountAmount == 0) {
      discountAmountText.Content = "$"+discountAmount.ToString("0.00");
    } else {
      discountAmountText.Content = "$"+discountAmount.ToString("#.00");
    }

    if (shippingTotal == 0) {
      shippingAmountText.Content = "$"+shippingTotal.ToString("0.00");
    } else {
      shippingAmountText.Content = "$"+shippingTotal.ToString("#.00");
    }

    // The surcharged subtotal feeds the total, so the total matches the subtotal label rather than
    // subtotalAmount.
    totalAmount = subtotal+shippingTotal - discountAmount;
    totalAmountText.Content = "$"+totalAmount.ToString("0.00");

  }

  private void setupCardFees() {
  }

  private void shippingCalculation(bool express = false) {
    int totalProducts = 0;

    // These allowances are added to the measured sides of each item before volume is worked out.
    double bufferWidth = 2;
    double bufferHeight = 2;

    double totalVolumetric = 0;
    double totalVolumetricWeight = 0;
    // Starts true and is cleared by any oversize side or by more than one product type.
    bool isSmall = true;
    // Counts how many product lists are non-empty, not how many items they hold.
    int totalOfTypes = 0;

    // Do each canvas
    if (Variables.CanvasList.Count > 0) {
      totalOfTypes++;
      foreach (PPCanvas canvas in Variables.CanvasList) {

        totalProducts++;

        double mouldingWidth = 0;
        if (canvas.MouldingIndex != -1) {
          mouldingWidth = Variables.MouldingList[canvas.MouldingIndex].mouldingWidth*2;
        }

        // Canvas volume is the padded width times the padded height times the depth, divided by
        // 11500 for weight. A 50×40 canvas 4 deep with no moulding gives 52 × 42 × 4 = 8736, which
        // is a weight of about 0.76.
        double volumetric = ((double)canvas.Width+mouldingWidth+bufferWidth) * ((double)canvas.Height+mouldingWidth+bufferHeight) * canvas.Depth;
        totalVolumetric += volumetric;
        totalVolumetricWeight += volumetric/11500;
        // Any padded side over 100 marks the shipment as not small.
        if ((double)canvas.Width+mouldingWidth+bufferWidth > 100 || (double)canvas.Height+mouldingWidth+bufferHeight > 100) {
          isSmall = false;
        }

      }
    }

    // Do each frame
    if (Variables.FrameList.Count > 0) {
      totalOfTypes++;
      foreach (PPFrame frame in Variables.FrameList) {

        totalProducts++;

        // Each frame side gets the mat and the moulding on both edges plus both buffers, and the
        // depth is fixed at 3 with a divisor of 6900. A 30×40 frame with a 5 mat and a 2 moulding
        // gives 48 × 58 × 3 = 8352, a weight of about 1.21.
        double height = (double)frame.Height+(double)frame.MatWidth*2+Variables.MouldingList[frame.MouldingIndex].mouldingWidth*2+bufferHeight+bufferWidth;
        double width = (double)frame.Width+(double)frame.MatWidth*2+Variables.MouldingList[frame.MouldingIndex].mouldingWidth*2+bufferHeight+bufferWidth;

        double volumetric = width * height * 3;
        totalVolumetric += volumetric;
        totalVolumetricWeight += volumetric/6900;

        if (width > 100 || height > 100) {
          isSmall = false;
        }

      }
    }

    // Do each multi
    if (Variables.MultiList.Count > 0) {
      totalOfTypes++;
      foreach (PPMulti multi in Variables.MultiList) {
        totalProducts++;

        // Multis are padded like frames but without a mat.
        double height = (double)multi.Height+Variables.MouldingList[multi.MouldingIndex].mouldingWidth*2+bufferHeight+bufferWidth;
        double width = (double)multi.Width+Variables.MouldingList[multi.MouldingIndex].mouldingWidth*2+bufferHeight+bufferWidth;

        double volumetric = width * height * 3;
        totalVolumetric += volumetric;
        totalVolumetricWeight += volumetric/6900;

        if (width > 100 || height > 100) {
          isSmall = false;
        }
      }
    }

    // Do each Glassless
    if (Variables.GlasslessList.Count > 0) {
      totalOfTypes++;
      foreach (PPGlassless glassless in Variables.GlasslessList) {

        totalProducts++;

        // Glassless sides add the border once and only the width buffer, and the weight divisor is
        // 16500.
        double height = (double)glassless.Height+(double)glassless.Borderwidth+Variables.MouldingList[glassless.MouldingIndex].mouldingWidth*2+bufferWidth;
        double width = (double)glassless.Width+(double)glassless.Borderwidth+Variables.MouldingList[glassless.MouldingIndex].mouldingWidth*2+bufferWidth;

        double volumetric = width * height * 3;
        totalVolumetric += volumetric;
        totalVolumetricWeight += volumetric/16500;

        if (width > 100 || height > 100) {
          isSmall = false;
        }

      }
    }

    // Mixing two or more of the four product types above makes the shipment not small; mounts are
    // counted only after this check.
    if (totalOfTypes > 1) {
      isSmall = false;
    }

    // Do each mount
    if (Variables.MountList.Count > 0) {
      // Mounts raise totalOfTypes and totalProducts once for the whole list, not once per mount.
      totalOfTypes++;
      totalProducts++;
      foreach (PPMount mount in Variables.MountList) {

        int numberOfImages = mount.images.Count;
        double height = (double)mount.Height+4;
        double width = (double)mount.Width+4;
        // Mount volume is (width + 4) × (height + 4) × 0.6 times the image count, with weight
        // taken before 1 is added to the volume. A 40×50 mount with 2 images gives 44 × 54 × 0.6 ×
        // 2 = 2851.2, a weight of about 4.01 and a volume of 2852.2.
        double volumetric = (width * height * 0.6) * numberOfImages;
        totalVolumetricWeight += volumetric/711;
        volumetric += 1;
        totalVolumetric += volumetric;

        if (totalProducts == 0) {
          isSmall = true;
        }

        // An oversize mount clears isSmall even after the check above it.
        if (width > 100 || height > 100) {
          isSmall = false;
        }
      }
    }

    // Get pricing for delivery
    getPostage(totalVolumetric,totalOfTypes,totalVolumetricWeight,isSmall,express);

  }
}
