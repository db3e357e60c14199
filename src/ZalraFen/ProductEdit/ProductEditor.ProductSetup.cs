/*
 * Loads the item at CurrentIndex from one of the Variables lists (canvas, frame, glassless or
 * multi-opening) into the matching right-hand panel, and for frames and multi-opening items also
 * draws the preview. Each setup method first removes the controls held in overlayList from
 * editGrid and empties the list, so overlays from the previous item never stay on screen; the
 * multi-opening methods then refill it with one ZoomBorder per opening. While controls are set
 * from stored values, their change handlers are detached and reattached afterwards, so loading an
 * item does not run the edit handlers. RotateBitmap is a standalone helper that draws a bitmap
 * turned about its centre.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using ImageMagick;
using FluentIcons.Common;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor
{

    /// <summary>
    /// Shows the canvas panel for CanvasList[CurrentIndex]: sizes in the current unit, bar depth,
    /// wrap type, sample flag, the three wrap colours and the moulding type. It draws no preview.
    /// </summary>
    private void setupCanvasRight()
    {
        // Overlays, such as the multi-opening borders, belong to the item shown before. Removing
        // them from editGrid and then clearing the list keeps the grid and the list in step.
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();

        // Sizes are stored as decimal centimetres and turned into doubles for the text boxes and
        // the inch conversion.
        var canvasWidth = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Width);
        var canvasHeight = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Height);
        var canvasDepth = Variables.CanvasList[CurrentIndex].Depth;
        var wrapType = Variables.CanvasList[CurrentIndex].WrapType;
        var sample = Variables.CanvasList[CurrentIndex].Sample;
        var topColour = Variables.CanvasList[CurrentIndex].TopColour;
        var bottomColour = Variables.CanvasList[CurrentIndex].BottomColour;
        var mainColour = Variables.CanvasList[CurrentIndex].MainColour;

        // The drop-down is refilled before its selection is set further down, because the index
        // search walks its Items.
        getMouldingTypes(rightCanvasMouldingDrop, true);
        rightCanvas.IsVisible = true;
        var tempCanvasWidth = canvasWidth.ToString();
        var tempCanvasHeight = canvasHeight.ToString();

        // Inches are the stored centimetres divided by 2.54, with at most two decimals. For
        // example, 50 gives 19.685..., shown as "19.69", and 30 gives "11.81". In centimetres the
        // double is printed as it is.
        if (Variables.InInches)
        {
            tempCanvasWidth = (canvasWidth / 2.54).ToString("0.##");
            tempCanvasHeight = (canvasHeight / 2.54).ToString("0.##");
        }

        rightCanvasWidth.Text = tempCanvasWidth;
        rightCanvasHeight.Text = tempCanvasHeight;

        // Depth 4 selects the second entry; any other depth falls back to the first.
        if (canvasDepth == 4)
        {
            rightCanvasBarDepthDrop.SelectedIndex = 1;
        }
        else
        {
            rightCanvasBarDepthDrop.SelectedIndex = 0;
        }
        // The unit drop-down follows the global Variables.InInches flag, not a per-item setting:
        // index 1 for inches, 0 for centimetres.
        if (Variables.InInches)
        {
            rightCanvasMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightCanvasMeasurementDrop.SelectedIndex = 0;
        }

        // Setting IsChecked raises IsCheckedChanged, so the handlers are detached while the stored
        // wrap type and sample flag are applied, and reattached right after. Otherwise loading the
        // item would run the same code as a user click.
        rightCanvasWrapGallery.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasWrapMirror.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasWrapColour.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasWrapFramed.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasSample.IsCheckedChanged -= RightCanvasSampleRadioChecked;
        
        // Only wrap types 1 to 4 check a radio; any other value leaves the radios as the previous
        // item left them.
        switch (wrapType)
        {
            case 1:
                rightCanvasWrapGallery.IsChecked = true;
                break;
            case 2:
                rightCanvasWrapMirror.IsChecked = true;
                break;
            case 3:
                rightCanvasWrapColour.IsChecked = true;
                break;
            case 4:
                rightCanvasWrapFramed.IsChecked = true;
                break;
        }

        // Sample is a bool, so this line both checks and unchecks the box.
        rightCanvasSample.IsChecked = sample;
        
        rightCanvasWrapGallery.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasWrapMirror.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasWrapColour.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasWrapFramed.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasSample.IsCheckedChanged += RightCanvasSampleRadioChecked;

        // The colour pickers follow the same detach, set and reattach pattern, because
        // ColorChanged fires on each Color assignment.
        rightCanvasTopColourPicker.ColorChanged -= rightCanvasTopColourPicker_OnColorChanged;
        rightCanvasBottomColourPicker.ColorChanged -= rightCanvasBottomColourPicker_OnColorChanged;
        rightCanvasMainColourPicker.ColorChanged -=rightCanvasMainColourPicker_OnColorChanged;
        // Each picker is reset to white first, so a null stored colour shows white instead of the
        // previous item's colour.
        rightCanvasTopColourPicker.Color = Colors.White;
        rightCanvasBottomColourPicker.Color = Colors.White;
        rightCanvasMainColourPicker.Color = Colors.White;
        
        if (topColour != null)
        {
            // Only R, G and B are copied, and FromRgb gives a fully opaque colour.
            rightCanvasTopColourPicker.Color = Color.FromRgb(topColour.R, topColour.G, topColour.B);
        }

        if (bottomColour != null)
        {
            rightCanvasBottomColourPicker.Color = Color.FromRgb(bottomColour.R, bottomColour.G, bottomColour.B);
        }

        if (mainColour != null)
        {
            rightCanvasMainColourPicker.Color = Color.FromRgb(mainColour.R, mainColour.G, mainColour.B);
        }
        
        rightCanvasTopColourPicker.ColorChanged += rightCanvasTopColourPicker_OnColorChanged;
        rightCanvasBottomColourPicker.ColorChanged += rightCanvasBottomColourPicker_OnColorChanged;
        rightCanvasMainColourPicker.ColorChanged +=rightCanvasMainColourPicker_OnColorChanged;

        // Finds the drop-down position of the canvas moulding's type by walking Items in order.
        // The first match wins; when none matches, the index stays 0 and the first entry is shown.
        var tempCounter = 0;
        var selectedDropIndex = 0;
        foreach (frameStyleSelectorItem? item in rightCanvasMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingTypeId)
            {
                selectedDropIndex = tempCounter;
                break;
            }

            tempCounter++;
        }

        // The handler is detached so that selecting the stored moulding type does not trigger it.
        rightCanvasMouldingDrop.SelectionChanged -= RightCanvasMouldingDrop_OnSelectionChanged;
        
        rightCanvasMouldingDrop.SelectedIndex = selectedDropIndex;
        
        rightCanvasMouldingDrop.SelectionChanged += RightCanvasMouldingDrop_OnSelectionChanged;


    }
    
    /// <summary>
    /// Fills the framed-print panel from FrameList[CurrentIndex] and draws the preview with
    /// UpdateFrameImage. Glassless items and framed canvases only get the preview; reset reloads
    /// the picture.
    /// </summary>
    public async Task<string> setupFrame(bool reset = false)
    {
        // Overlays are cleared before the menu check, so the preview-only path also leaves no
        // stale borders.
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();

        // Glassless items and framed canvases use only the preview; the panel below is the frame's.
        if (currentLeftMenu != "LeftMenuFrames")
        {
            // The string result is "Ok" on both paths, so it carries no status.
            await UpdateFrameImage(reset);
            return "Ok";
        }
        


        // Moulding types are loaded before the index search below walks Items.
        getMouldingTypes(rightFrameMouldingDrop);
        

        rightFrame.IsVisible = true;
        
        



        // Here the sizes stay decimal, so in centimetres a value is printed with the scale it is
        // stored with: 40.50m shows as "40.50". setupFrameRight converts to double first and would
        // show "40.5".
        var tempFrameWidth = Variables.FrameList[CurrentIndex].Width.ToString();
        var tempFrameHeight = Variables.FrameList[CurrentIndex].Height.ToString();

        var tempMatWidth = Variables.FrameList[CurrentIndex].MatWidth.ToString();


        if (Variables.InInches)
        {
            // Dividing by 2.54m keeps decimal arithmetic; for example, a width of 40 gives
            // 15.748..., shown as "15.75".
            tempFrameWidth = (Variables.FrameList[CurrentIndex].Width / 2.54m).ToString("0.##");
            tempFrameHeight = (Variables.FrameList[CurrentIndex].Height / 2.54m).ToString("0.##");


            tempMatWidth = (Variables.FrameList[CurrentIndex].MatWidth / 2.54m).ToString("0.##");

        }

        int selectedMouldingIndex = Variables.FrameList[CurrentIndex].MouldingIndex;
        int selectedMatColourIndex = Variables.FrameList[CurrentIndex].MatColourIndex;
        int selectedGlassType = Variables.FrameList[CurrentIndex].GlassType;
        bool isFloating = Variables.FrameList[CurrentIndex].Floating;
        bool hasSample = Variables.FrameList[CurrentIndex].Sample;

        var count = 0;
        var selectedDropIndex = 0;

        // This is the same first-match search as in the other panels; no match leaves index 0.
        foreach (frameStyleSelectorItem? item in rightFrameMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[selectedMouldingIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }


        rightFrameWidth.Text = tempFrameWidth;
        rightFrameHeight.Text = tempFrameHeight;
        
        
        
        rightFrameMatWidth.Text = tempMatWidth;


        // Both drop-downs' SelectionChanged handlers are detached while the stored values are
        // applied.
        rightFrameMouldingDrop.SelectionChanged -= RightFrameMouldingDrop_OnSelectionChanged;
        rightFrameMatColourDrop.SelectionChanged -= RightFrameMatColourDrop_OnSelectionChanged;
        rightFrameMouldingDrop.SelectedIndex = selectedDropIndex;
        // MatColourIndex is one-based against the drop-down: stored 1 selects entry 0 and stored 3
        // selects entry 2. A stored 0 gives -1, which leaves nothing selected.
        rightFrameMatColourDrop.SelectedIndex = selectedMatColourIndex - 1;
        rightFrameMouldingDrop.SelectionChanged += RightFrameMouldingDrop_OnSelectionChanged;
        rightFrameMatColourDrop.SelectionChanged += RightFrameMatColourDrop_OnSelectionChanged;

        
        
        if (Variables.InInches)
        {
            rightFrameMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightFrameMeasurementDrop.SelectedIndex = 0;
        }
        
        
        // The four IsCheckedChanged handlers are detached so that applying glass type, floating
        // and sample does not run them.
        rightFrameGlassStandard.IsCheckedChanged -= rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged -= rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged -= RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged -= RightFrameSampleRadioChecked;
        
        
        
        // Glass type 1 checks standard and 2 checks premium; any other value changes neither
        // radio.
        switch (selectedGlassType)
        {
            case 1:
                rightFrameGlassStandard.IsChecked = true;
                break;
            case 2:
                rightFrameGlassPremium.IsChecked = true;
                break;
        }
        


        // Floating and sample are bools, so they check or uncheck directly, unlike the glass
        // radios, which are only ever checked.
        rightFrameFloating.IsChecked = isFloating;

        rightFrameSample.IsChecked = hasSample;
        
        rightFrameGlassStandard.IsCheckedChanged += rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged += rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged += RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged += RightFrameSampleRadioChecked;

        
        // The preview is drawn after the panel is filled and the handlers are back in place.
        await UpdateFrameImage(reset);
        return "Ok";
    }

    /// <summary>
    /// Fills the framed-print panel with sizes, moulding, mount colour and options only. It draws
    /// no preview, which setupFrame does.
    /// </summary>
    private void setupFrameRight()
    {
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();

        // Unlike in setupFrame, the sizes become doubles before formatting, so centimetre text
        // drops trailing zeros.
        var frameWidth = decimal.ToDouble(Variables.FrameList[CurrentIndex].Width);
        var frameHeight = decimal.ToDouble(Variables.FrameList[CurrentIndex].Height);
        var matWidth = decimal.ToDouble(Variables.FrameList[CurrentIndex].MatWidth);
        var frameOuterWidth = Variables.MouldingList[Variables.FrameList[CurrentIndex].MouldingIndex].mouldingWidth;

        var mouldingIndex = Variables.FrameList[CurrentIndex].MouldingIndex;
        var matColourIndex = Variables.FrameList[CurrentIndex].MatColourIndex;
        var glassType = Variables.FrameList[CurrentIndex].GlassType;
        var floating = Variables.FrameList[CurrentIndex].Floating;
        var sample = Variables.FrameList[CurrentIndex].Sample;
        var offsetX = Variables.FrameList[CurrentIndex].OffsetX;
        var offsetY = Variables.FrameList[CurrentIndex].OffsetY;
        var zoom = Variables.FrameList[CurrentIndex].Zoom;

        // The panel is shown and its moulding drop-down refilled before the selection search
        // further down walks Items.
        rightFrame.IsVisible = true;
        getMouldingTypes(rightFrameMouldingDrop);

        var tempFrameWidth = frameWidth.ToString();
        var tempFrameHeight = frameHeight.ToString();
        var tempMatWidth = matWidth.ToString();



        // Frame width, height and mat width are all divided by 2.54 in inches; a mat width of 5
        // shows as "1.97".
        if (Variables.InInches)
        {
            tempFrameWidth = (frameWidth / 2.54).ToString("0.##");
            tempFrameHeight = (frameHeight / 2.54).ToString("0.##");
            tempMatWidth = (matWidth / 2.54).ToString("0.##");
        }


        var count = 0;
        var selectedDropIndex = 0;
        // No match leaves the first entry selected.
        foreach (frameStyleSelectorItem? item in rightFrameMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[mouldingIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }

        rightFrameWidth.Text = tempFrameWidth;
        rightFrameHeight.Text = tempFrameHeight;
        rightFrameMatWidth.Text = tempMatWidth;

        rightFrameMouldingDrop.SelectionChanged -= RightFrameMouldingDrop_OnSelectionChanged;
        rightFrameMatColourDrop.SelectionChanged -= RightFrameMatColourDrop_OnSelectionChanged;
        rightFrameMouldingDrop.SelectedIndex = selectedDropIndex;
        // Stored mount colour 1 maps to drop-down entry 0.
        rightFrameMatColourDrop.SelectedIndex = matColourIndex - 1;
        rightFrameMouldingDrop.SelectionChanged += RightFrameMouldingDrop_OnSelectionChanged;
        rightFrameMatColourDrop.SelectionChanged += RightFrameMatColourDrop_OnSelectionChanged;

        if (Variables.InInches)
        {
            rightFrameMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightFrameMeasurementDrop.SelectedIndex = 0;
        }

        // The handlers are off while glass type, floating and sample are applied, and are then
        // restored.
        rightFrameGlassStandard.IsCheckedChanged -= rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged -= rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged -= RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged -= RightFrameSampleRadioChecked;


        // Values other than 1 and 2 leave both glass radios as they were.
        switch (glassType)
        {
            case 1:
                rightFrameGlassStandard.IsChecked = true;
                break;
            case 2:
                rightFrameGlassPremium.IsChecked = true;
                break;
        }


        rightFrameFloating.IsChecked = floating;

        rightFrameSample.IsChecked = sample;

        rightFrameGlassStandard.IsCheckedChanged += rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged += rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged += RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged += RightFrameSampleRadioChecked;
    }

    /// <summary>
    /// Shows the glassless panel for GlasslessList[CurrentIndex]: sizes, border width, moulding,
    /// border colour, print type, wire type and sample flag. It draws no preview.
    /// </summary>
    private void setupGlasslessRight()
    {
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();

        // Border width is converted like the outer sizes, so all three text boxes share the same
        // unit.
        var frameWidth = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Width);
        var frameHeight = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Height);
        var borderwidth = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Borderwidth);
        var frameOuterWidth = Variables.MouldingList[Variables.GlasslessList[CurrentIndex].MouldingIndex].mouldingWidth;

        var mouldingIndex = Variables.GlasslessList[CurrentIndex].MouldingIndex;
        var bordercolourIndex = Variables.GlasslessList[CurrentIndex].BorderColourIndex;
        var printType = Variables.GlasslessList[CurrentIndex].PrintType;
        var wireType = Variables.GlasslessList[CurrentIndex].WireType;
        var sample = Variables.GlasslessList[CurrentIndex].Sample;
        var offsetX = Variables.GlasslessList[CurrentIndex].OffsetX;
        var offsetY = Variables.GlasslessList[CurrentIndex].OffsetY;
        var zoom = Variables.GlasslessList[CurrentIndex].Zoom;

        rightGlassless.IsVisible = true;
        getMouldingTypes(rightGlasslessMouldingDrop);

        var tempframeWidth = frameWidth.ToString();
        var tempframeHeight = frameHeight.ToString();
        var tempborderwidth = borderwidth.ToString();

        // In inches, a border of 2 reads "0.79".
        if (Variables.InInches)
        {
            tempframeWidth = (frameWidth / 2.54).ToString("0.##");
            tempframeHeight = (frameHeight / 2.54).ToString("0.##");
            tempborderwidth = (borderwidth / 2.54).ToString("0.##");
        }


        var count = 0;
        var selectedDropIndex = 0;
        // The first matching moulding type wins; with none, the first entry stays selected.
        foreach (frameStyleSelectorItem? item in rightGlasslessMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[mouldingIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }

        rightGlasslessWidth.Text = tempframeWidth;
        rightGlasslessHeight.Text = tempframeHeight;
        rightGlasslessBorderWidth.Text = tempborderwidth;

        rightGlasslessMouldingDrop.SelectionChanged -= RightGlasslessMouldingDrop_OnSelectionChanged;
        rightGlasslessBorderColourDrop.SelectionChanged -= RightGlasslessBorderColourDrop_OnSelectionChanged;
        rightGlasslessMouldingDrop.SelectedIndex = selectedDropIndex;
        // BorderColourIndex is one-based against the drop-down, so stored 2 selects entry 1.
        rightGlasslessBorderColourDrop.SelectedIndex = bordercolourIndex - 1;
        rightGlasslessMouldingDrop.SelectionChanged += RightGlasslessMouldingDrop_OnSelectionChanged;
        rightGlasslessBorderColourDrop.SelectionChanged += RightGlasslessBorderColourDrop_OnSelectionChanged;

        if (Variables.InInches)
        {
            rightGlasslessMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightGlasslessMeasurementDrop.SelectedIndex = 0;
        }

        // All five radio handlers are detached so that the stored print type, sample flag and wire
        // type are applied without running them.
        rightGlasslessCanvas.IsCheckedChanged -= rightGlasslessCanvasRadioChecked;
        rightGlasslessPrint.IsCheckedChanged -= rightGlasslessPrintRadioChecked;
        rightGlasslessSample.IsCheckedChanged -= RightGlasslessSampleRadioChecked;
        rightGlasslessWithWire.IsCheckedChanged -= rightGlasslessWithWireRadioChecked;
        rightGlasslessWithoutWire.IsCheckedChanged -= rightGlasslessWithoutWireRadioChecked;


        // Print type 1 checks the print radio and 2 the canvas radio; other values check neither.
        switch (printType)
        {
            case 1:
                rightGlasslessPrint.IsChecked = true;
                break;
            case 2:
                rightGlasslessCanvas.IsChecked = true;
                break;
        }


        rightGlasslessSample.IsChecked = sample;

        // Wire type 1 checks with-wire and 2 without-wire; any other value leaves both unchanged.
        switch (wireType)
        {
            case 1:
                rightGlasslessWithWire.IsChecked = true;
                break;
            case 2:
                rightGlasslessWithoutWire.IsChecked = true;
                break;
        }

        rightGlasslessCanvas.IsCheckedChanged += rightGlasslessCanvasRadioChecked;
        rightGlasslessPrint.IsCheckedChanged += rightGlasslessPrintRadioChecked;
        rightGlasslessSample.IsCheckedChanged += RightGlasslessSampleRadioChecked;
        rightGlasslessWithWire.IsCheckedChanged += rightGlasslessWithWireRadioChecked;
        rightGlasslessWithoutWire.IsCheckedChanged += rightGlasslessWithoutWireRadioChecked;


    }

    /// <summary>
    /// Builds one ZoomBorder per opening, fills the multi-opening panel, then draws the preview
    /// with MultiFramePreview.
    /// </summary>
    public async Task<string> setupMulti(bool reset = false)
    {

        // The previous item's overlays go first, because the loop below adds a new set for this
        // item.
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();


        // Creates one ZoomBorder per entry in Openings, each holding an Image with no source yet.
        foreach (var opening in Variables.MultiList[CurrentIndex].Openings)
        {
            var zoomBorder = new ZoomBorder();

            // The Tag holds the opening's key, which is the only link from a border back to its
            // entry in Openings.
            zoomBorder.Tag = opening.Key;
            // ClipToBounds keeps a zoomed or panned image inside its opening, and Focusable false
            // keeps the borders out of keyboard focus.
            zoomBorder.ClipToBounds = true;
            zoomBorder.Focusable = false;
            // A transparent brush, unlike no background, makes the whole border hit-testable, so
            // pointer input reaches it even where the image does not cover it.
            zoomBorder.Background = new SolidColorBrush(Colors.Transparent);
            
            var image = new Image();
            
            image.Stretch = Stretch.Uniform;
            // Pinned to the top-left, as the pan and the print crop count the offsets from there.
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Top;
            
            zoomBorder.Child = image;
            
            // Each border is both added to editGrid and tracked in overlayList, so the next setup
            // call can remove exactly these controls.
            editGrid.Children.Add(zoomBorder);
            
            overlayList.Add(zoomBorder);   
        }
        
        // Sizes and options are read after the borders exist; these are the same fields
        // setupMultiRight reads.
        var frameWidth = decimal.ToDouble(Variables.MultiList[CurrentIndex].Width);
        var frameHeight = decimal.ToDouble(Variables.MultiList[CurrentIndex].Height);
        var matWidth = decimal.ToDouble(Variables.MultiList[CurrentIndex].MatWidth);
        var frameOuterWidth = Variables.MouldingList[Variables.MultiList[CurrentIndex].MouldingIndex].mouldingWidth;

        var mouldingIndex = Variables.MultiList[CurrentIndex].MouldingIndex;
        var matColourIndex = Variables.MultiList[CurrentIndex].MatColourIndex;
        var glassType = Variables.MultiList[CurrentIndex].GlassType;
        var floating = Variables.MultiList[CurrentIndex].Floating;
        var sample = Variables.MultiList[CurrentIndex].Sample;



        rightMulti.IsVisible = true;
        getMouldingTypes(rightMultiMouldingDrop);

        var tempframeWidth = frameWidth.ToString();
        var tempframeHeight = frameHeight.ToString();
        var tempmatWidth = matWidth.ToString();

        // Width, height and mat width are converted together; for example, a height of 60 shows as
        // "23.62".
        if (Variables.InInches)
        {
            tempframeWidth = (frameWidth / 2.54).ToString("0.##");
            tempframeHeight = (frameHeight / 2.54).ToString("0.##");
            tempmatWidth = (matWidth / 2.54).ToString("0.##");
        }


        var count = 0;
        var selectedDropIndex = 0;
        foreach (frameStyleSelectorItem? item in rightMultiMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[mouldingIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }

        rightMultiMouldingDrop.SelectionChanged -= RightMultiMouldingDrop_OnSelectionChanged;
        rightMultiMatColourDrop.SelectionChanged -= RightMultiMatColourDrop_OnSelectionChanged;
        rightMultiMouldingDrop.SelectedIndex = selectedDropIndex;
        // The mat colour is one-based, as in the frame panel: stored 1 selects entry 0.
        rightMultiMatColourDrop.SelectedIndex = matColourIndex - 1;
        rightMultiMouldingDrop.SelectionChanged += RightMultiMouldingDrop_OnSelectionChanged;
        rightMultiMatColourDrop.SelectionChanged += RightMultiMatColourDrop_OnSelectionChanged;

        if (Variables.InInches)
        {
            rightMultiMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightMultiMeasurementDrop.SelectedIndex = 0;
        }

        rightMultiGlassStandard.IsCheckedChanged -= rightMultiStandardGlassRadioChecked;
        rightMultiGlassPremium.IsCheckedChanged -= rightMultiPremiumGlassRadioChecked;
        rightMultiFloating.IsCheckedChanged -= RightMultiFloatingRadioChecked;
        rightMultiSample.IsCheckedChanged -= RightMultiSampleRadioChecked;


        // Only 1 and 2 are mapped, to the standard and premium radios.
        switch (glassType)
        {
            case 1:
                rightMultiGlassStandard.IsChecked = true;
                break;
            case 2:
                rightMultiGlassPremium.IsChecked = true;
                break;
        }


        rightMultiFloating.IsChecked = floating;

        rightMultiSample.IsChecked = sample;

        rightMultiGlassStandard.IsCheckedChanged += rightMultiStandardGlassRadioChecked;
        rightMultiGlassPremium.IsCheckedChanged += rightMultiPremiumGlassRadioChecked;
        rightMultiFloating.IsCheckedChanged += RightMultiFloatingRadioChecked;
        rightMultiSample.IsCheckedChanged += RightMultiSampleRadioChecked;
        
        
        // The result is always "OK", in capitals unlike setupFrame's "Ok", so a caller comparing
        // strings must match each exactly.
        await MultiFramePreview(reset);
        return "OK";
    }
    /// <summary>
    /// Same opening borders as setupMulti, with the images pinned to the top-left. Only sizes,
    /// moulding, mount colour and options are filled.
    /// </summary>
    private void setupMultiRight()
    {
        // Overlays from the shown item are removed before this item's openings get their own
        // borders.
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();
        
        // Borders are built as in setupMulti: Tag set to the opening key, clipped, not focusable,
        // with a transparent background.
        foreach (var opening in Variables.MultiList[CurrentIndex].Openings)
        {
            var zoomBorder = new ZoomBorder();

            zoomBorder.Tag = opening.Key;
            zoomBorder.ClipToBounds = true;
            zoomBorder.Focusable = false;
            zoomBorder.Background = new SolidColorBrush(Colors.Transparent);
            
            var image = new Image();
            
            image.Stretch = Stretch.Uniform;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Top;
            
            zoomBorder.Child = image;
            
            editGrid.Children.Add(zoomBorder);
            
            overlayList.Add(zoomBorder);   
        }
        
        var frameWidth = decimal.ToDouble(Variables.MultiList[CurrentIndex].Width);
        var frameHeight = decimal.ToDouble(Variables.MultiList[CurrentIndex].Height);
        var matWidth = decimal.ToDouble(Variables.MultiList[CurrentIndex].MatWidth);
        var frameOuterWidth = Variables.MouldingList[Variables.MultiList[CurrentIndex].MouldingIndex].mouldingWidth;

        var mouldingIndex = Variables.MultiList[CurrentIndex].MouldingIndex;
        var matColourIndex = Variables.MultiList[CurrentIndex].MatColourIndex;
        var glassType = Variables.MultiList[CurrentIndex].GlassType;
        var floating = Variables.MultiList[CurrentIndex].Floating;
        var sample = Variables.MultiList[CurrentIndex].Sample;

        // The panel is shown and its moulding drop-down refilled before the selection search.
        rightMulti.IsVisible = true;
        getMouldingTypes(rightMultiMouldingDrop);

        // Only width and height are formatted here; in inches, 45 becomes "17.72".
        var tempframeWidth = frameWidth.ToString();
        var tempframeHeight = frameHeight.ToString();

        if (Variables.InInches)
        {
            tempframeWidth = (frameWidth / 2.54).ToString("0.##");
            tempframeHeight = (frameHeight / 2.54).ToString("0.##");
        }


        var count = 0;
        var selectedDropIndex = 0;
        // No match keeps index 0.
        foreach (frameStyleSelectorItem? item in rightMultiMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[mouldingIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }
        rightMultiMouldingDrop.SelectionChanged -= RightMultiMouldingDrop_OnSelectionChanged;
        rightMultiMatColourDrop.SelectionChanged -= RightMultiMatColourDrop_OnSelectionChanged;
        rightMultiMouldingDrop.SelectedIndex = selectedDropIndex;
        // The stored mount colour is one-based; stored 4 selects entry 3.
        rightMultiMatColourDrop.SelectedIndex = matColourIndex - 1;
        rightMultiMouldingDrop.SelectionChanged += RightMultiMouldingDrop_OnSelectionChanged;
        rightMultiMatColourDrop.SelectionChanged += RightMultiMatColourDrop_OnSelectionChanged;

        if (Variables.InInches)
        {
            rightMultiMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightMultiMeasurementDrop.SelectedIndex = 0;
        }

        // The handlers are turned off, the stored glass type, floating and sample are applied, and
        // the handlers are turned back on.
        rightMultiGlassStandard.IsCheckedChanged -= rightMultiStandardGlassRadioChecked;
        rightMultiGlassPremium.IsCheckedChanged -= rightMultiPremiumGlassRadioChecked;
        rightMultiFloating.IsCheckedChanged -= RightMultiFloatingRadioChecked;
        rightMultiSample.IsCheckedChanged -= RightMultiSampleRadioChecked;


        // Glass types other than 1 and 2 leave both radios unchanged.
        switch (glassType)
        {
            case 1:
                rightMultiGlassStandard.IsChecked = true;
                break;
            case 2:
                rightMultiGlassPremium.IsChecked = true;
                break;
        }


        rightMultiFloating.IsChecked = floating;

        rightMultiSample.IsChecked = sample;

        rightMultiGlassStandard.IsCheckedChanged += rightMultiStandardGlassRadioChecked;
        rightMultiGlassPremium.IsCheckedChanged += rightMultiPremiumGlassRadioChecked;
        rightMultiFloating.IsCheckedChanged += RightMultiFloatingRadioChecked;
        rightMultiSample.IsCheckedChanged += RightMultiSampleRadioChecked;
    }

    /// <summary>
    /// Returns a new RenderTargetBitmap holding source turned by angleDegrees about its centre; the
    /// source is only drawn from, not changed.
    /// </summary>
    public static Bitmap RotateBitmap(Bitmap source, double angleDegrees)
    {
        // Swap width/height for 90/270 to avoid clipping
        bool swapSides = Math.Abs(angleDegrees % 180) == 90;
        // For a 200 x 100 source at 90, -90 or 270 degrees the target is 100 x 200; the remainder
        // keeps its sign, so Math.Abs lets -90 count. Other angles, such as 45, keep the source
        // size, so corners that turn beyond it are cut off. The sizes are truncated to whole
        // pixels.
        int newWidth = swapSides ? (int)source.Size.Height : (int)source.Size.Width;
        int newHeight = swapSides ? (int)source.Size.Width : (int)source.Size.Height;

        var rotated = new RenderTargetBitmap(new PixelSize(newWidth, newHeight));

        using (DrawingContext context = rotated.CreateDrawingContext())
        {
            // Translate to center, rotate, translate back
            Matrix center = Matrix.CreateTranslation((double)newWidth / 2, (double)newHeight / 2);
            // Degrees become radians, as CreateRotation expects; 90 gives π/2.
            Matrix rotation = Matrix.CreateRotation(angleDegrees * Math.PI / 180.0);
            // The matrices apply left to right: the source centre is moved to the origin, rotated,
            // then moved to the target centre. For the 200 x 100 example at 90 degrees, the point
            // (100, 50) goes to (0, 0), stays there when rotated, and lands at (50, 100).
            Matrix transform = Matrix.CreateTranslation(-source.Size.Width / 2, -source.Size.Height / 2) * rotation * center;

            using (context.PushTransform(transform))
            {
                // The source is drawn at its own size at the origin; the pushed transform does all
                // the placement.
                context.DrawImage(source, new Rect(0, 0, source.Size.Width, source.Size.Height));
            }
        }

        // The bitmap is created here and handed to the caller, which is then responsible for
        // disposing of it.
        return rotated;
    }
}
