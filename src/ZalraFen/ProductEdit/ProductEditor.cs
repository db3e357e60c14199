/*
 * Runs the product editor view, where a JPEG photo is attached to the product item being edited.
 * The constructor builds the tab and mount-list templates, publishes itself through Variables,
 * picks the starting left menu from the first non-empty product list, and wires up file dropping
 * and a colour timer. Photos arrive from a single-file picker or a drop on FileDropper, and both
 * paths end in loadFile. loadFile writes the path into the item chosen by currentLeftMenu and
 * CurrentIndex, resets its view, saves, and rebuilds the matching editor. For multis and mounts,
 * the pointer position picks the opening or mount image that receives the photo.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ImageMagick;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using ZalraFen.ProductEdit;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor : UserControl
{
    /// <summary>
    /// Position of the edited item inside whichever Variables list currentLeftMenu names; loadFile
    /// indexes with it without any range check.
    /// </summary>
    public int CurrentIndex = 0;

    private MagickImage? storedImage;
    private int mountsWithImages;
    private int mountsWithoutImages;
    public bool eyeDropperOn;
    /// <summary>
    /// Rounds half away from zero, because the cast truncates toward zero after the 0.5 shift: 2.5
    /// becomes 3.0 and gives 3, and -2.5 becomes -3.0 and gives -3.
    /// </summary>
    private int MyRound(double d)
    {
        if (d < 0.0)
            return (int)(d - 0.5);
        else
            return (int)(d + 0.5);
    }
    private bool topClicked;
    private bool bottomClicked;
    private bool mainClicked;
    private double FloatingCanvasGap = 0.5;
    private int dpi = 1;
    private DispatcherTimer? colourTimer;
    private double quality = 1;
    public ProductEditor()
    {
        InitializeComponent();
        // The tab headers, the mount list's item template and the two items panels are built in code.
        ProductTabs.ItemTemplate = RemovableItemTemplate;
        ProductTabs.ItemsPanel = SingleRowItemsPanel;
        MountListBox.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<MountItem>((item, scope) => (Control)MountItemTemplate.Build(null!));
        MountListBox.ItemsPanel = CentredWrapItemsPanel;
        // Registering here, before the menu choice, lets other code reach this editor through
        // Variables.ProductEdit.
        Variables.ProductEdit = this;
        // Lists are checked in a fixed order: canvases, frames, glassless, multis, mounts. The
        // first non-empty one wins, and if all are empty the field's initial "LeftMenuCanvases"
        // stays.
        if (Variables.CanvasList.Count > 0)
        {
            currentLeftMenu = "LeftMenuCanvases";
        }
        else if (Variables.FrameList.Count > 0)
        {
            currentLeftMenu = "LeftMenuFrames";
        }
        else if (Variables.GlasslessList.Count > 0)
        {
            currentLeftMenu = "LeftMenuGlassless";
        }
        else if (Variables.MultiList.Count > 0)
        {
            currentLeftMenu = "LeftMenuMultis";
        }
        else if (Variables.MountList.Count > 0)
        {
            currentLeftMenu = "LeftMenuMounts";
        }

        // Bubble routing lets drops on elements inside FileDropper still reach Drop.
        FileDropper.AddHandler(DragDrop.DropEvent, Drop, RoutingStrategies.Bubble);
        colourTimer = new DispatcherTimer();
        colourTimer.Tick += colourTimer_Tick;
        // The timer is only configured here; nothing in the constructor starts it.
        colourTimer.Interval = TimeSpan.FromMilliseconds(400);
    }

    /// <summary>
    /// Because the method is async void, exceptions cannot reach the caller. The catch block
    /// instead appends them to a log under local application data, creating the folder first when
    /// it is missing. mousePos is passed on so multis and mounts can pick their target.
    /// </summary>
    public async void fileDialog(Point mousePos, ZoomBorder? selected = null)
    {
        try
        {
            IStorageProvider provider = TopLevel.GetTopLevel(this)!.StorageProvider;
            FilePickerOpenOptions filePickerOptions = new FilePickerOpenOptions
            {
                Title = "Open Jpeg File",
                AllowMultiple = false,
                FileTypeFilter = new[] { FilePickerFileTypes.ImageJpg }
            };
            var files = await provider.OpenFilePickerAsync(filePickerOptions);

            // A cancelled picker returns an empty list, so nothing is loaded.
            if (files.Count >= 1)
            {
                loadFile(files[0].TryGetLocalPath(), mousePos, selected);
            }
        }
        catch (Exception e)
        {
            // The log entry is written on the UI thread as one new line holding the time, method
            // name, message, stack trace and inner exception.
            Dispatcher.UIThread.Post(() =>
            {
                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place")))
                {
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place"));
                }
                File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Product Place", "crash.txt"),"\n"+ DateTime.Now + " - " + "fileDialog" + " Message: " + e.Message + " - Stacktrace: " + e.StackTrace + " - Inner: " + e.InnerException);
                return;
            });
        }
    }

    private void Drop(object sender, DragEventArgs e)
    {
        // Only the first dropped item is used.
        var items = e.DataTransfer.TryGetFiles();
        if (items != null)
        {
            IStorageItem file= items.First();
            // Lower-casing makes the check case-insensitive, so ".JPG" passes; any other extension
            // is reported on the console and ignored.
            var extension = Path.GetExtension(file.Name).ToLowerInvariant();
            if (extension != ".jpg" && extension != ".jpeg")
            {
                Console.WriteLine("Wrong File Type");
                return;
            }
            // The drop point is measured relative to editGrid before it goes to loadFile.
            loadFile(file.TryGetLocalPath(), e.GetPosition(editGrid));
        }
    }

    public string currentLeftMenu = "LeftMenuCanvases";

    private List<ZoomBorder> overlayList = new List<ZoomBorder>();
    /// <summary>
    /// -1 means no multi opening is under the pointer, and loadFile then leaves every opening
    /// unchanged.
    /// </summary>
    public int currentOpeningHover = -1;
    /// <summary>
    /// -1 means no mount image is under the pointer.
    /// </summary>
    public int currentMountHover = -1;
    private System.Configuration.Configuration _config = Variables._config;

    /// <summary>
    /// Indexing assumes CurrentIndex is valid for the list that matches currentLeftMenu. With no
    /// item tab on screen (every item of the type removed) there is no item to take the photo.
    /// </summary>
    private void loadFile(string? filePath, Point mousePos, ZoomBorder? selected = null)
    {
        // Returning when no item tabs exist keeps the lists below from being indexed.
        if (ProductTabs.Items.Count == 0)
            return;
        switch (currentLeftMenu)
        {
            // Each single-photo case sets Zoom to 1 and both offsets to 0 so the new photo starts
            // unpanned, then saves before rebuilding with setup(true).
            case "LeftMenuCanvases":
                Variables.CanvasList[CurrentIndex].Location = filePath;
                Variables.CanvasList[CurrentIndex].Zoom = 1;
                Variables.CanvasList[CurrentIndex].OffsetX = 0;
                Variables.CanvasList[CurrentIndex].OffsetY = 0;
                SaveChanges();
                setupCanvas(true);
                return;
            case "LeftMenuFrames":
                Variables.FrameList[CurrentIndex].Location = filePath;
                Variables.FrameList[CurrentIndex].Zoom = 1;
                Variables.FrameList[CurrentIndex].OffsetX = 0;
                Variables.FrameList[CurrentIndex].OffsetY = 0;
                SaveChanges();
                setupFrame(true);
                return;
            case "LeftMenuGlassless":
                Variables.GlasslessList[CurrentIndex].Location = filePath;
                Variables.GlasslessList[CurrentIndex].Zoom = 1;
                Variables.GlasslessList[CurrentIndex].OffsetX = 0;
                Variables.GlasslessList[CurrentIndex].OffsetY = 0;
                SaveChanges();
                // Glassless items are rebuilt through setupFrame, the same view that frames use.
                setupFrame(true);
                return;
            case "LeftMenuMultis":
                // GetMultiMousePos sets currentOpeningHover from the point; if it stays -1,
                // nothing is saved or rebuilt.
                GetMultiMousePos(mousePos);
                if (currentOpeningHover != -1)
                {

                    Variables.MultiList[CurrentIndex].Openings[currentOpeningHover].Location = filePath;
                    Variables.MultiList[CurrentIndex].Openings[currentOpeningHover].Zoom = 1;
                    Variables.MultiList[CurrentIndex].Openings[currentOpeningHover].OffsetX = 0;
                    Variables.MultiList[CurrentIndex].Openings[currentOpeningHover].OffsetY = 0;
                    SaveChanges();
                    setupMulti(true);
                }
                return;
            case "LeftMenuMounts":
                // On a miss (hover -1), the image path is skipped, but the print-type switch, save
                // and rebuild still run.
                GetMountMousePos(mousePos);
                if (currentMountHover != -1)
                {
                    Variables.MountList[CurrentIndex].images[currentMountHover].Location = filePath;
                }
                //Mount Switch to SRV2 if dropped. Cannot switch back to SRV1
                if (Variables.MountList[CurrentIndex].PrintType == 1)
                {
                    Variables.MountList[CurrentIndex].PrintType = 2;
                    // The handler is detached while SelectedIndex is set in code, so
                    // RightMountPrintTypeDrop_OnSelectionChanged does not fire for this change;
                    // index 1 is what the drop-down shows for print type 2.
                    rightMountPrintTypeDrop.SelectionChanged -= RightMountPrintTypeDrop_OnSelectionChanged;
                    rightMountPrintTypeDrop.SelectedIndex = 1;
                    rightMountPrintTypeDrop.SelectionChanged += RightMountPrintTypeDrop_OnSelectionChanged;
                }
                SaveChanges();
                setupMount(true);
                return;
        }
    }
}
