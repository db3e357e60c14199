using System;
using System.Linq;
using System.Threading.Tasks;
using Dialog;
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
using ProductPlace.Payments.MyPayments;
using ZalraFen.ProductCreate;
using Era.PPSync;
using ZalraFen.Checkout;
using ZalraFen.ImageCreator;
using ZalraFen.Products;
using Era.WorkScheduler;
using Dialog.OpenSaveDialog;
using FluentIcons.Common;
using ZalraFen.Orders;
using ZalraFen.Quotes;
using ZalraFen.Sync;
using AWSCLASS;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor
{

    private void setupCanvasRight()
    {
        // ZoomBorders added for multi-opening previews live in editGrid. They are removed before
        // any other product's panel is filled so that stale openings do not stay on screen.
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();

        // Sizes are stored in centimetres. When inches are on they are divided by 2.54 and shown
        // with at most two decimals: 50 cm shows as 19.69.
        var canvasWidth = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Width);
        var canvasHeight = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Height);
        var canvasDepth = Variables.CanvasList[CurrentIndex].Depth;
        var wrapType = Variables.CanvasList[CurrentIndex].WrapType;
        var sample = Variables.CanvasList[CurrentIndex].Sample;
        var topColour = Variables.CanvasList[CurrentIndex].TopColour;
        var bottomColour = Variables.CanvasList[CurrentIndex].BottomColour;
        var mainColour = Variables.CanvasList[CurrentIndex].MainColour;

        getMouldingTypes(rightCanvasMouldingDrop, true);
        rightCanvas.IsVisible = true;
        var tempCanvasWidth = canvasWidth.ToString();
        var temoCanvasHeight = canvasHeight.ToString();

        if (Variables.InInches)
        {
            tempCanvasWidth = (canvasWidth / 2.54).ToString("0.##");
            temoCanvasHeight = (canvasHeight / 2.54).ToString("0.##");
        }

        rightCanvasWidth.Text = tempCanvasWidth;
        rightCanvasHeight.Text = temoCanvasHeight;

        // Only a stored depth of 4 selects the second bar-depth entry. Every other depth shows the
        // first.
        if (canvasDepth == 4)
        {
            rightCanvasBarDepthDrop.SelectedIndex = 1;
        }
        else
        {
            rightCanvasBarDepthDrop.SelectedIndex = 0;
        }
        if (Variables.InInches)
        {
            rightCanvasMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightCanvasMeasurementDrop.SelectedIndex = 0;
        }

        // The wrap and sample handlers are detached while the stored choices are applied, so that
        // setting IsChecked does not count as a user edit. They are reattached afterwards.
        rightCanvasWrapGallery.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasWrapMirror.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasWrapColour.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasWrapFramed.IsCheckedChanged -= rightCanvasWrapRadioChecked;
        rightCanvasSample.IsCheckedChanged -= RightCanvasSampleRadioChecked;
        
        // Wrap types 1 to 4 map to gallery, mirror, colour and framed. Any other value leaves the
        // radio buttons as they were.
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

        // Only a true flag changes the control. A false sample flag leaves whatever state the
        // control already had.
        if (sample)
        {
            rightCanvasSample.IsChecked = sample;
        }
        
        rightCanvasWrapGallery.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasWrapMirror.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasWrapColour.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasWrapFramed.IsCheckedChanged += rightCanvasWrapRadioChecked;
        rightCanvasSample.IsCheckedChanged += RightCanvasSampleRadioChecked;

        rightCanvasTopColourPicker.ColorChanged -= rightCanvasTopColourPicker_OnColorChanged;
        rightCanvasBottomColourPicker.ColorChanged -= rightCanvasBottomColourPicker_OnColorChanged;
        rightCanvasMainColourPicker.ColorChanged -=rightCanvasMainColourPicker_OnColorChanged;
        // All three pickers reset to white first, so that a null stored colour does not keep the
        // previous product's colour.
        rightCanvasTopColourPicker.Color = Colors.White;
        rightCanvasBottomColourPicker.Color = Colors.White;
        rightCanvasMainColourPicker.Color = Colors.White;
        
        if (topColour != null)
        {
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

        var tempCounter = 0;
        var selectedDropIndex = 0;
        // The drop is searched for the moulding type of the stored moulding. If there is no match
        // it falls back to the first item.
        foreach (frameStyleSelectorItem? item in rightCanvasMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[Variables.CanvasList[CurrentIndex].MouldingIndex].mouldingTypeId)
            {
                selectedDropIndex = tempCounter;
                break;
            }

            tempCounter++;
        }

        rightCanvasMouldingDrop.SelectionChanged -= RightCanvasMouldingDrop_OnSelectionChanged;
        
        rightCanvasMouldingDrop.SelectedIndex = selectedDropIndex;
        
        rightCanvasMouldingDrop.SelectionChanged += RightCanvasMouldingDrop_OnSelectionChanged;


    }
    
    /// <summary>
    /// Fills the framed-print panel from FrameList[CurrentIndex]. This includes the muntin
    /// bar-width list, mount widths, options and preview offsets; reset also overwrites the stored
    /// offsets and zoom.
    /// </summary>
    public async Task<string> setupFrame(bool reset = false)
    {
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();
        

        var muntinMouldingWidthTxt = "";

        getMouldingTypes(rightFrameMouldingDrop,true);
        

        // Muntin width fields are editable only for the "ID Wood" manufacturer. For any other
        // manufacturer they are disabled, show "N/A", and the spacer takes their place.
        if (Variables.MouldingList[Variables.FrameList[CurrentIndex].MouldingIndex].mouldingManufacturer != "ID Wood")
        {
            rightFrameMuntinWidth.IsEnabled = false;
            rightFrameInnerMuntinWidth.IsEnabled = false;
            rightFrameBottomOuterMuntinWidth.IsEnabled = false;
            rightFrameBottomInnerMuntinWidth.IsEnabled = false;
            rightFrameMuntinWidth.Text = "N/A";
            rightFrameInnerMuntinWidth.Text = "N/A";
            rightFrameBottomOuterMuntinWidth.Text = "N/A";
            rightFrameBottomInnerMuntinWidth.Text = "N/A";
            rightFrameInnerMuntinTypeDrop.IsEnabled = false;
            rightFrameBottomMuntinTypeDrop.IsEnabled = false;
            rightFrameSpacer.IsVisible = true;
        }
        else
        {
            rightFrameMuntinWidth.IsEnabled = true;
            rightFrameInnerMuntinWidth.IsEnabled = true;
            rightFrameBottomOuterMuntinWidth.IsEnabled = true;
            rightFrameBottomInnerMuntinWidth.IsEnabled = true;
            
            rightFrameInnerMuntinTypeDrop.IsEnabled = true;
            rightFrameBottomMuntinTypeDrop.IsEnabled = true;
            rightFrameSpacer.IsVisible = false;

            // Single throws unless exactly one labour entry has a conversion equal to this
            // moulding type. Every ID Wood moulding type therefore needs one matching entry.
            muntinMouldingWidthTxt =
                Variables.Labourlist.Single(x => x.conversion == Variables.MouldingList[
                    Variables.FrameList[CurrentIndex].MouldingIndex]
                    .mouldingTypeId).itemname;



            // Only the numeric part of the item name should remain for the parse below. If the
            // text still does not parse, TryParse leaves 0 and the list runs from -50 to 50.
            muntinMouldingWidthTxt = muntinMouldingWidthTxt.Replace("Muntins ", "");
            muntinMouldingWidthTxt = muntinMouldingWidthTxt.Replace("W/M", "");
        }

        rightFrame.IsVisible = true;
        
        



        var tempFrameWidth = Variables.FrameList[CurrentIndex].Width.ToString();
        var tempFrameHeight = Variables.FrameList[CurrentIndex].Height.ToString();

        var tBarV = Variables.FrameList[CurrentIndex].barVWidth.ToString();
        var tBarH = Variables.FrameList[CurrentIndex].barHWidth.ToString();
        var tempMountWidth = Variables.FrameList[CurrentIndex].MatWidth.ToString();

        var mountTopWidth = Variables.FrameList[CurrentIndex].MatTopWidth.ToString();
        var mountBottomWidth = Variables.FrameList[CurrentIndex].MatBottomWidth.ToString();
        var mountLeftWidth = Variables.FrameList[CurrentIndex].MatLeftWidth.ToString();
        var mountRightWidth = Variables.FrameList[CurrentIndex].MatRightWidth.ToString();

        var tempRaisedWidth = Variables.FrameList[CurrentIndex].RaisedWidth.ToString();

        if (Variables.InInches)
        {
            tempFrameWidth = (Variables.FrameList[CurrentIndex].Width / 2.54).ToString("0.##");
            tempFrameHeight = (Variables.FrameList[CurrentIndex].Height / 2.54).ToString("0.##");


            tempMountWidth = (Variables.FrameList[CurrentIndex].MatWidth / 2.54).ToString("0.##");

            mountTopWidth = (Variables.FrameList[CurrentIndex].MatTopWidth / 2.54).ToString("0.##");
            mountBottomWidth = (Variables.FrameList[CurrentIndex].MatBottomWidth / 2.54).ToString("0.##");
            mountLeftWidth = (Variables.FrameList[CurrentIndex].MatLeftWidth / 2.54).ToString("0.##");
            mountRightWidth = (Variables.FrameList[CurrentIndex].MatRightWidth / 2.54).ToString("0.##");

            tempRaisedWidth = (Variables.FrameList[CurrentIndex].RaisedWidth / 2.54).ToString("0.##");
        }
        
        // The list is rebuilt on every call, so entries from the previous product's moulding never
        // remain.
        BarWidthList.Clear();
        
        if (muntinMouldingWidthTxt != "")
        {
            // The first entry is a placeholder whose value 999999 also means "no bar width" in the
            // stored widths below.
            BarWidthList.Add(new BarWidthSelector
            {
                text = "Bar Width",
                value = "999999"
            });
            // The parsed value is the centre of a range of plus or minus 50 in steps of 1. A
            // centre of 100 gives 50..150, which is 101 entries after the placeholder.
            double.TryParse(muntinMouldingWidthTxt, out var muntinDoubleValue);

            var muntinInt = Convert.ToInt32(muntinDoubleValue);
            var start = muntinInt - 50;
            var end = muntinInt + 50;
            for (var i = start; i <= end; i++)
            {
                // Only every fifth entry gets a visible number; the rest show blank columns. This
                // keeps the long list readable.
                var isMetric = i % 5 == 0;

                var metricDisplay = isMetric ? i.ToString("0") : "";
                
                
                var displayTxt = metricDisplay;
                
                if (Variables.InInches)
                {
                    // Inch text is taken from the millimetre value: 100 / 25.4 = 3.937.
                    // MmToFraction supplies the fractional-inch columns.
                    var inchesVal = ((double)i / 25.4).ToString("0.###");
                    var inchesDisplay = isMetric ? inchesVal : "";
                    var converted = MmToFraction(i);
                    var fractionDisplay = isMetric ? converted.inch : "";
                    
                    
                    
                    displayTxt = $"{metricDisplay} - {inchesDisplay} - {fractionDisplay} - {converted.fraction}";
                }


                BarWidthList.Add(new BarWidthSelector
                {
                    text = displayTxt,
                    value = i.ToString()
                });
            }
        }
        else
        {
            BarWidthList.Add(new BarWidthSelector
            {
                text = "Bar Width",
                value = "999999",
                minWidth = 0,
                maxWidth = 0
            });
        }

        var selectedBarIndex = 0;
        var selectedBarLeftIndex = 0;
        var selectedBarRightIndex = 0;
        

        if (Variables.MouldingList[Variables.FrameList[CurrentIndex].MouldingIndex].mouldingManufacturer != "ID Wood")
        {
            // Stored bar widths are multiplied by 10 to match the list values: 1.2 becomes 12.
            // Convert.ToInt32 rounds halves to even, so 1.25 becomes 12. If nothing matches, the
            // index stays -1 and the drop shows no selection.
            if (Variables.FrameList[CurrentIndex].barVWidth != 999999)
            {
                var index = -1;
                foreach (var item in BarWidthList)
                {
                    var temp = Convert.ToInt32(Variables.FrameList[CurrentIndex].barVWidth * 10);
                    
                    if (temp == decimal.Parse(item.value))
                    {
                        index = BarWidthList.IndexOf(item);
                        break;
                    }
                }

                // A SelectedIndex of -1 leaves the bar drop empty rather than on the placeholder.
                rightFrameBarV.SelectedIndex = index;
            }
            else
            {
                rightFrameBarV.SelectedIndex = 0;
            }
            
            if (Variables.FrameList[CurrentIndex].barHWidth != 999999)
            {
                var index = -1;

                foreach (var item in BarWidthList)
                {
                    var temp = Convert.ToInt32(Variables.FrameList[CurrentIndex].barHWidth * 10);
                    if (temp == decimal.Parse(item.value))
                    {
                        index = BarWidthList.IndexOf(item);
                        break;
                    }
                }

                rightFrameBarH.SelectedIndex = index;
            }
            else
            {
                rightFrameBarH.SelectedIndex = 0;
            }
        }

        int selectedFrameIndex = 0;
        int selectedMatColourIndex = 0;
        int selectedGlassType = 0;
        bool isFloating = false;
        bool hasSample = false;


        double offsetX = 50;
        double offsetY = 50;
        double zoom = 0.5;

        // On reset, the stored product gets OffsetX/OffsetY 1 and Zoom 50, while the panel below
        // receives 50, 50 and 100. Without reset, the panel shows the stored values unchanged.
        if (reset)
        {
            Variables.FrameList[CurrentIndex].OffsetX = 1;
            Variables.FrameList[CurrentIndex].OffsetY = 1;
            Variables.FrameList[CurrentIndex].Zoom = 50;

            offsetX = 50;
            offsetY = 50;
            zoom = 100;
        }
        else
        {
            offsetX = Variables.FrameList[CurrentIndex].OffsetX;
            offsetY = Variables.FrameList[CurrentIndex].OffsetY;
            zoom = Variables.FrameList[CurrentIndex].Zoom;
        }

        selectedFrameIndex = Variables.FrameList[CurrentIndex].MouldingIndex;
        selectedMatColourIndex = Variables.FrameList[CurrentIndex].MatColourIndex;
        selectedGlassType = Variables.FrameList[CurrentIndex].GlassType;
        isFloating = Variables.FrameList[CurrentIndex].Floating;
        hasSample = Variables.FrameList[CurrentIndex].Sample;

        var count = 0;
        var selectedDropIndex = 0;

        foreach (frameStyleSelectorItem? item in rightFrameMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[selectedFrameIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }


        rightFrameWidth.Text = tempFrameWidth;
        rightFrameHeight.Text = tempFrameHeight;
        
        rightFrameBarVWidth.Text = tBarV;
        rightFrameBarHWidth.Text = tBarH;
        
        
        rightFrameMatWidth.Text = tempMountWidth;

        rightTopMatWidth.Text = mountTopWidth;
        rightBotMatWidth.Text = mountBottomWidth;
        rightLeftMatWidth.Text = mountLeftWidth;
        rightRightMatWidth.Text = mountRightWidth;
        
        rightFrameRaisedWidth.Text = tempRaisedWidth;

        // Handlers are detached while these values are set from the stored product. Otherwise the
        // programmatic change would run the edit handlers, as if the user had made the choice.
        rightFrameMouldingDrop.SelectionChanged -= RightFrameMouldingDrop_OnSelectionChanged;
        rightFrameMatColourDrop.SelectionChanged -= RightFrameMatColourDrop_OnSelectionChanged;
        rightFrameMouldingDrop.SelectedIndex = selectedDropIndex;
        // Stored mount colour indexes are one-based and the drop is zero-based, so stored 3
        // selects the third item. A stored 0 gives -1, which means no selection.
        rightFrameMatColourDrop.SelectedIndex = selectedMatColourIndex - 1;
        rightFrameMouldingDrop.SelectionChanged += RightFrameMouldingDrop_OnSelectionChanged;
        rightFrameMatColourDrop.SelectionChanged += RightFrameMatColourDrop_OnSelectionChanged;

        rightFrameBarColourDrop.SelectionChanged -= rightFrameBarColourDrop_OnSelectionChanged;
        rightFrameBarColourDrop.SelectedIndex = Variables.FrameList[CurrentIndex].BarColourIndex;
        rightFrameBarColourDrop.SelectionChanged += rightFrameBarColourDrop_OnSelectionChanged;

        rightFrameInnerMuntinTypeDrop.SelectionChanged -= rightFrameInnerMuntinTypeDrop_OnSelectionChanged;
        rightFrameInnerMuntinTypeDrop.SelectedIndex = Variables.FrameList[CurrentIndex].MuntinInnerType;
        rightFrameInnerMuntinTypeDrop.SelectionChanged += rightFrameInnerMuntinTypeDrop_OnSelectionChanged;
        
        rightFrameBottomMuntinTypeDrop.SelectionChanged -= rightFrameBottomMuntinTypeDrop_OnSelectionChanged;
        rightFrameBottomMuntinTypeDrop.SelectedIndex = Variables.FrameList[CurrentIndex].MuntinBottomType;
        rightFrameBottomMuntinTypeDrop.SelectionChanged += rightFrameBottomMuntinTypeDrop_OnSelectionChanged;
        
        rightFrameMeasurementDrop.SelectionChanged -= RightFrameMeasurementDrop_OnSelectionChanged;
        
        if (Variables.InInches)
        {
            rightFrameMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightFrameMeasurementDrop.SelectedIndex = 0;
        }
        
        rightFrameMeasurementDrop.SelectionChanged += RightFrameMeasurementDrop_OnSelectionChanged;
        
        rightFrameGlassStandard.IsCheckedChanged -= rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged -= rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged -= RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged -= RightFrameSampleRadioChecked;
        rightFrameFrontOfBoard.IsCheckedChanged -= rightFrameFrontOfBoardRadioChecked;
        rightFrameMirror.IsCheckedChanged -= rightFrameMirorRadioChecked;
        
        
        
        // Glass type 1 is standard and 2 is premium. Other values check neither button.
        switch (selectedGlassType)
        {
            case 1:
                rightFrameGlassStandard.IsChecked = true;
                break;
            case 2:
                rightFrameGlassPremium.IsChecked = true;
                break;
        }
        


        if (isFloating)
        {
            rightFrameFloating.IsChecked = isFloating;
            
        }

        if (hasSample)
        {
            rightFrameSample.IsChecked = true;
        }
        
        rightFrameGlassStandard.IsCheckedChanged += rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged += rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged += RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged += RightFrameSampleRadioChecked;
        rightFrameFrontOfBoard.IsCheckedChanged += rightFrameFrontOfBoardRadioChecked;
        rightFrameMirror.IsCheckedChanged += rightFrameMirorRadioChecked;

        rightFrameMatType.SelectionChanged -= rightFrameMatTypeChanged;
        
        // Mount type is stored as the zero-based drop index and is set without raising
        // rightFrameMatTypeChanged.
        rightFrameMatType.SelectedIndex = Variables.FrameList[CurrentIndex].MatType;
        
        rightFrameMatType.SelectionChanged += rightFrameMatTypeChanged;       
        OffsetsPanel.offSetX = offsetX;
        OffsetsPanel.offSetY = offsetY;
        OffsetsPanel.zoom = zoom;
        // The zoom border is reset only after the offsets panel holds the new offset and zoom
        // values.
        ClickNav.ResetZoomBorder();



        // The fittings item and its button are shown when a hanger or a stand exists, which is a
        // flag value of 1. Each kind of fitting is then copied separately.
        if (FrameList[CurrentIndex].hangExist == 1 || FrameList[CurrentIndex].standExist == 1)
        {
            singleAssItem.IsVisible = true;
            rightProductAssButton.IsVisible = true;
        }
        else
        {
            singleAssItem.IsVisible = false;
            rightProductAssButton.IsVisible = false;
        }

        if (FrameList[CurrentIndex].hangExist  == 1)
        {
            singleAssItem.CopyFittings("hanging", "Hanging/Standing", "Hangers");
        }

        if (FrameList[CurrentIndex].standExist == 1)
        {
            singleAssItem.CopyFittings("stand", "Hanging/Standing", "Stands");
        }
        
        return "Ok";
    }

    /// <summary>
    /// Fills the framed-print panel with sizes, moulding, mount colour and options only. It leaves
    /// out bar widths, mount sides and fittings, which setupFrame handles.
    /// </summary>
    private void setupFrameRight()
    {
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();

        var frameWidth = decimal.ToDouble(Variables.FrameList[CurrentIndex].Width);
        var frameHeight = decimal.ToDouble(Variables.FrameList[CurrentIndex].Height);
        var matWidth = decimal.ToDouble(Variables.FrameList[CurrentIndex].MatWidth);
        var frameOuterWidth = Variables.MouldingList[Variables.FrameList[CurrentIndex].MouldingIndex].mouldingWidth;

        var framIndex = Variables.FrameList[CurrentIndex].MouldingIndex;
        var matColourIndex = Variables.FrameList[CurrentIndex].MatColourIndex;
        var glassType = Variables.FrameList[CurrentIndex].GlassType;
        var floating = Variables.FrameList[CurrentIndex].Floating;
        var sample = Variables.FrameList[CurrentIndex].Sample;
        var offsetX = Variables.FrameList[CurrentIndex].OffsetX;
        var offsetY = Variables.FrameList[CurrentIndex].OffsetY;
        var zoom = Variables.FrameList[CurrentIndex].Zoom;

        rightFrame.IsVisible = true;
        getMouldingTypes(rightFrameMouldingDrop);

        var tempFrameWidth = frameWidth.ToString();
        var tempFrameHeight = frameHeight.ToString();
        var tempMatWidth = matWidth.ToString();



        if (Variables.InInches)
        {
            tempFrameWidth = (frameWidth / 2.54).ToString("0.##");
            tempFrameHeight = (frameHeight / 2.54).ToString("0.##");
            tempMatWidth = (matWidth / 2.54).ToString("0.##");
        }


        var count = 0;
        var selectedDropIndex = 0;
        foreach (frameStyleSelectorItem? item in rightFrameMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[framIndex].mouldingTypeId)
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
        rightFrameMatColourDrop.SelectedIndex = matColourIndex - 1;
        rightFrameMouldingDrop.SelectionChanged += RightFrameMouldingDrop_OnSelectionChanged;
        rightFrameMatColourDrop.SelectionChanged += RightFrameMatColourDrop_OnSelectionChanged;

        // The measurement drop is set here with its handler still attached.
        if (Variables.InInches)
        {
            rightFrameMeasurementDrop.SelectedIndex = 1;
        }
        else
        {
            rightFrameMeasurementDrop.SelectedIndex = 0;
        }

        rightFrameGlassStandard.IsCheckedChanged -= rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged -= rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged -= RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged -= RightFrameSampleRadioChecked;


        switch (glassType)
        {
            case 1:
                rightFrameGlassStandard.IsChecked = true;
                break;
            case 2:
                rightFrameGlassPremium.IsChecked = true;
                break;
        }


        if (floating)
        {
            rightFrameFloating.IsChecked = floating;
        }

        if (sample)
        {
            rightFrameSample.IsChecked = true;
        }

        rightFrameGlassStandard.IsCheckedChanged += rightFrameStandardGlassRadioChecked;
        rightFrameGlassPremium.IsCheckedChanged += rightFramePremiumGlassRadioChecked;
        rightFrameFloating.IsCheckedChanged += RightFrameFloatingRadioChecked;
        rightFrameSample.IsCheckedChanged += RightFrameSampleRadioChecked;
    }

    /// <summary>
    /// Fills the glassless panel. The border width uses the same centimetre storage and inch
    /// display as the frame sizes.
    /// </summary>
    private void setupGlasslessRight()
    {
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();

        var frameWidth = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Width);
        var frameHeight = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Height);
        var borderwidth = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Borderwidth);
        var frameOuterWidth = Variables.MouldingList[Variables.GlasslessList[CurrentIndex].MouldingIndex].mouldingWidth;

        var framIndex = Variables.GlasslessList[CurrentIndex].MouldingIndex;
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

        if (Variables.InInches)
        {
            tempframeWidth = (frameWidth / 2.54).ToString("0.##");
            tempframeHeight = (frameHeight / 2.54).ToString("0.##");
            tempborderwidth = (borderwidth / 2.54).ToString("0.##");
        }


        var count = 0;
        var selectedDropIndex = 0;
        foreach (frameStyleSelectorItem? item in rightGlasslessMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[framIndex].mouldingTypeId)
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
        // Border colour is stored one-based, like the mount colour, so 0 leaves the drop with no
        // selection.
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

        rightGlasslessCanvas.IsCheckedChanged -= rightGlasslessCanvasRadioChecked;
        rightGlasslessPrint.IsCheckedChanged -= rightGlasslessPrintRadioChecked;
        rightGlasslessSample.IsCheckedChanged -= RightGlasslessSampleRadioChecked;
        rightGlasslessWithWire.IsCheckedChanged -= rightGlasslessWithWireRadioChecked;
        rightGlasslessWithoutWire.IsCheckedChanged -= rightGlasslessWithoutWireRadioChecked;


        // Print type 1 checks print and 2 checks canvas. Wire type 1 is with wire and 2 is
        // without.
        switch (printType)
        {
            case 1:
                rightGlasslessPrint.IsChecked = true;
                break;
            case 2:
                rightGlasslessCanvas.IsChecked = true;
                break;
        }


        if (sample)
        {
            rightGlasslessSample.IsChecked = true;
        }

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
    /// Builds one ZoomBorder per opening and then fills the multi-opening panel. On reset with
    /// multi type 0 or 1, it also selects that type in the type drop and awaits checkMulti.
    /// </summary>
    public async Task<string> setupMulti(bool reset = false)
    {

        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();


        foreach (var opening in Variables.MultiList[CurrentIndex].Openings)
        {
            var zoomBorder = new ZoomBorder();

            // Each opening's key is put in the Tag so that later code can find the border for an
            // opening.
            zoomBorder.Tag = opening.Key;
            zoomBorder.ClipToBounds = true;
            zoomBorder.Focusable = false;
            // A transparent background lets the border receive pointer input across its whole
            // area, not only over the image.
            zoomBorder.Background = new SolidColorBrush(Colors.Transparent);
            
            var image = new Image();
            
            image.Stretch = Stretch.Uniform;
            image.HorizontalAlignment = HorizontalAlignment.Center;
            image.VerticalAlignment = VerticalAlignment.Center;
            
            zoomBorder.Child = image;
            
            editGrid.Children.Add(zoomBorder);
            
            // The border is tracked in overlayList so that the next setup call can remove it from
            // editGrid.
            overlayList.Add(zoomBorder);   
        }
        
        var frameWidth = decimal.ToDouble(Variables.MultiList[CurrentIndex].Width);
        var frameHeight = decimal.ToDouble(Variables.MultiList[CurrentIndex].Height);
        var matWidth = decimal.ToDouble(Variables.MultiList[CurrentIndex].MatWidth);
        var frameOuterWidth = Variables.MouldingList[Variables.MultiList[CurrentIndex].MouldingIndex].mouldingWidth;

        var framIndex = Variables.MultiList[CurrentIndex].MouldingIndex;
        var matColourIndex = Variables.MultiList[CurrentIndex].MatColourIndex;
        var glassType = Variables.MultiList[CurrentIndex].GlassType;
        var floating = Variables.MultiList[CurrentIndex].Floating;
        var sample = Variables.MultiList[CurrentIndex].Sample;


        var rawMuntinVSpace = Variables.MultiList[CurrentIndex].MuntinVerticalSpacing;
        var rawMuntinHSpace = Variables.MultiList[CurrentIndex].MuntinHorizontalSpacing;
        var offsetX = Variables.MultiList[CurrentIndex].OffsetX;
        var offsetY = Variables.MultiList[CurrentIndex].OffsetY;
        var zoom = Variables.MultiList[CurrentIndex].Zoom;

        rightMulti.IsVisible = true;
        getMouldingTypes(rightMultiMouldingDrop);

        var tempframeWidth = frameWidth.ToString();
        var tempframeHeight = frameHeight.ToString();
        var tempmatWidth = matWidth.ToString();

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
            if (item.Value == Variables.MouldingList[framIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }

        rightMultiMouldingDrop.SelectionChanged -= RightMultiMouldingDrop_OnSelectionChanged;
        rightMultiMatColourDrop.SelectionChanged -= RightMultiMatColourDrop_OnSelectionChanged;
        rightMultiMouldingDrop.SelectedIndex = selectedDropIndex;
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


        switch (glassType)
        {
            case 1:
                rightMultiGlassStandard.IsChecked = true;
                break;
            case 2:
                rightMultiGlassPremium.IsChecked = true;
                break;
        }


        if (floating)
        {
            rightMultiFloating.IsChecked = floating;
        }

        if (sample)
        {
            rightMultiSample.IsChecked = true;
        }

        rightMultiGlassStandard.IsCheckedChanged += rightMultiStandardGlassRadioChecked;
        rightMultiGlassPremium.IsCheckedChanged += rightMultiPremiumGlassRadioChecked;
        rightMultiFloating.IsCheckedChanged += RightMultiFloatingRadioChecked;
        rightMultiSample.IsCheckedChanged += RightMultiSampleRadioChecked;
        
        // Both type handlers are detached around setting the mount type. The type drop stays
        // detached until the reset branch has selected its item, so that selection does not raise
        // rightMultiTypeChanged.
        rightMultiTypeDrop.SelectionChanged -= rightMultiTypeChanged;
        rightMultiMatType.SelectionChanged -= rightMultiMatTypeChanged;

        rightMultiMatType.SelectedIndex = Variables.MultiList[CurrentIndex].MatType;
        
        rightMultiMatType.SelectionChanged += rightMultiMatTypeChanged;
        rightMultiTypeDrop.SelectionChanged += rightMultiTypeChanged;

        // The single-image preview is cleared because multi-opening products draw into the
        // per-opening borders instead.
        FrameImage.Source = null;
        
        if (reset)
        {
            switch (Variables.MultiList[CurrentIndex].MultiType)
            {
                // Only types 0 and 1 are matched against the drop items and rechecked. Other types
                // just redraw the type image.
                case 0 or 1:
                    foreach (object o in rightMultiTypeDrop.Items)
                    {
                        if (o is MultiTypes type)
                        {
                            if (type.type == Variables.MultiList[CurrentIndex].MultiType)
                            {
                                rightMultiTypeDrop.SelectedItem = type;
                                MultiTypeImage(Variables.MultiList[CurrentIndex].MultiType);
                                
                                await checkMulti(type);
                                break;
                            }
                        }
                    }
                    
                    break;
                default:
                    MultiTypeImage(Variables.MultiList[CurrentIndex].MultiType);
                    break;
            }
        }
        else
        {
            MultiTypeImage(Variables.MultiList[CurrentIndex].MultiType);
        }

        OffsetsPanel.offSetX = offsetX;
        OffsetsPanel.offSetY = offsetY;
        OffsetsPanel.zoom = zoom;
        // Muntin spacings are passed on without unit conversion.
        OffsetsPanel.muntinHorizontalSpacing = rawMuntinHSpace;
        OffsetsPanel.muntinVerticalSpacing = rawMuntinVSpace;
        
        
        
        ClickNav.ResetZoomBorder();


        if (Variables.MultiList[CurrentIndex].hangExist == 1 || Variables.MultiList[CurrentIndex].standExist == 1)
        {
            multiAssItem.IsVisible = true;
            rightProductAssButton.IsVisible = true;
            
        }
        else
        {
            multiAssItem.IsVisible = false;
            rightProductAssButton.IsVisible = false;
        }

        if (Variables.MultiList[CurrentIndex].hangExist == 1)
        {
            multiAssItem.CopyFittings("hanging" ,"Hanging/Standing", "Hangers");
        }

        if (Variables.MultiList[CurrentIndex].standExist == 1)
        {
            multiAssItem.CopyFittings("stand" ,"Hanging/Standing", "Stands");
        }
        
        return "OK";
    }
    /// <summary>
    /// Same opening borders as setupMulti, but the images are pinned to the top-left instead of
    /// centred. Only sizes, moulding, mount colour and options are filled.
    /// </summary>
    private void setupMultiRight()
    {
        foreach (var con in overlayList)
        {
            editGrid.Children.Remove(con);
        }

        overlayList.Clear();
        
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

        var framIndex = Variables.MultiList[CurrentIndex].MouldingIndex;
        var matColourIndex = Variables.MultiList[CurrentIndex].MatColourIndex;
        var glassType = Variables.MultiList[CurrentIndex].GlassType;
        var floating = Variables.MultiList[CurrentIndex].Floating;
        var sample = Variables.MultiList[CurrentIndex].Sample;

        rightMulti.IsVisible = true;
        getMouldingTypes(rightMultiMouldingDrop);

        var tempframeWidth = frameWidth.ToString();
        var tempframeHeight = frameHeight.ToString();

        if (Variables.InInches)
        {
            tempframeWidth = (frameWidth / 2.54).ToString("0.##");
            tempframeHeight = (frameHeight / 2.54).ToString("0.##");
        }


        var count = 0;
        var selectedDropIndex = 0;
        foreach (frameStyleSelectorItem? item in rightMultiMouldingDrop.Items)
        {
            if (item.Value == Variables.MouldingList[framIndex].mouldingTypeId)
            {
                selectedDropIndex = count;
                break;
            }

            count++;
        }
        rightMultiMouldingDrop.SelectionChanged -= RightMultiMouldingDrop_OnSelectionChanged;
        rightMultiMatColourDrop.SelectionChanged -= RightMultiMatColourDrop_OnSelectionChanged;
        rightMultiMouldingDrop.SelectedIndex = selectedDropIndex;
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


        switch (glassType)
        {
            case 1:
                rightMultiGlassStandard.IsChecked = true;
                break;
            case 2:
                rightMultiGlassPremium.IsChecked = true;
                break;
        }


        if (floating)
        {
            rightMultiFloating.IsChecked = floating;
        }

        if (sample)
        {
            rightMultiSample.IsChecked = true;
        }

        rightMultiGlassStandard.IsCheckedChanged += rightMultiStandardGlassRadioChecked;
        rightMultiGlassPremium.IsCheckedChanged += rightMultiPremiumGlassRadioChecked;
        rightMultiFloating.IsCheckedChanged += RightMultiFloatingRadioChecked;
        rightMultiSample.IsCheckedChanged += RightMultiSampleRadioChecked;
    }

    /// <summary>
    /// Draws the source into a new render target turned by angleDegrees about its centre. Only
    /// angles whose remainder by 180 is exactly 90 or -90 swap the output sides: 400x300 at 90 or
    /// -90 gives 300x400. Any other angle keeps the source size, so corners that turn outside it
    /// are cut off.
    /// </summary>
    public static Bitmap RotateBitmap(Bitmap source, double angleDegrees)
    {
        // Swap width/height for 90/270 to avoid clipping
        bool swapSides = Math.Abs(angleDegrees % 180) == 90;
        // The casts to int truncate fractional sizes, so a 400.6-wide source gives a 400-pixel
        // target.
        int newWidth = swapSides ? (int)source.Size.Height : (int)source.Size.Width;
        int newHeight = swapSides ? (int)source.Size.Width : (int)source.Size.Height;

        var rotated = new RenderTargetBitmap(new PixelSize(newWidth, newHeight));

        using (DrawingContext context = rotated.CreateDrawingContext())
        {
            // Translate to center, rotate, translate back
            Matrix center = Matrix.CreateTranslation((double)newWidth / 2, (double)newHeight / 2);
            Matrix rotation = Matrix.CreateRotation(angleDegrees * Math.PI / 180.0);
            // Avalonia multiplies these left to right. The source centre moves to the origin, the
            // image turns there, and then it moves to the centre of the new size. With 400x300 at
            // 90: shift by (-200,-150), rotate, shift by (150,200).
            Matrix transform = Matrix.CreateTranslation(-(double)source.Size.Width / 2, -(double)source.Size.Height / 2) * rotation * center;

            using (context.PushTransform(transform))
            {
                context.DrawImage(source, new Rect(0, 0, source.Size.Width, source.Size.Height));
            }
        }

        return rotated;
    }
}
