/*
 * Sets up the main window: it makes sure a per-user settings folder and XML config exist, loads
 * local data, downloads the moulding catalogue with its images and the price table, then picks the
 * first screen to show. Both downloads follow one pattern: an empty JSON POST, the reply read as a
 * string and deserialized with DataContractJsonSerializer into a static field on Variables, and
 * any exception setting that field to null. The constructor checks for those nulls and stops
 * before any screen is created. Later screens are swapped in through changeContent, which other
 * code reaches via Variables.MainWindow.
 */
using System;
using System.IO;
using Avalonia.Controls;
using System.Runtime.Serialization.Json;
using System.Net;
using System.Configuration;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Models;
using MsBox.Avalonia.Enums;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia;
using Avalonia.Input;
using Avalonia.Styling;
using System.Net.Http;

namespace ZalraFen
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // Stored before any screen is built, so the screens created below can reach this
            // window, for example to call changeContent.
            Variables.MainWindow = this;

            // Settings live in a DraleLio subfolder of the user's local application data folder,
            // which is created on first run.
            string draleLioRootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraleLio");
            if (!Directory.Exists(draleLioRootFolder))
            {
                Directory.CreateDirectory(draleLioRootFolder);
            }

            Variables.configFile = Path.Combine(draleLioRootFolder, "app");

            if (!File.Exists(Variables.configFile))
            {
                // OpenExeConfiguration below is given this path and reads its settings from the
                // path plus .config, so an empty file named app is created here, and the real
                // app.config is written next to it.
                File.Create(Variables.configFile).Close();

                // Default settings: the appSettings keys start empty except InInches (True),
                // onlineOrderId (-1) and paymentCC (1). Each list section holds only a comment
                // naming its semicolon-separated fields. In the multiList and mountList layouts, a
                // bar splits the item's own fields from the per-location fields that follow.
                string configContent = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
    <configSections>
        <section  name=""canvasList"" type=""System.Configuration.AppSettingsSection"" />
        <section  name=""frameList"" type=""System.Configuration.AppSettingsSection"" />
        <section  name=""glasslessList"" type=""System.Configuration.AppSettingsSection"" />
        <section  name=""multiList"" type=""System.Configuration.AppSettingsSection"" />
        <section  name=""mountList"" type=""System.Configuration.AppSettingsSection"" />
        <section  name=""TEST"" type=""System.Configuration.AppSettingsSection"" />
    </configSections>
    <startup>
        <supportedRuntime version=""v4.0"" sku="".NETFramework,Version=v4.5"" />
    </startup>
    <appSettings>
        <add key=""userId"" value=""""/>
        <add key=""userEmail"" value=""""/>
        <add key=""userContactPhone"" value=""""/>
        <add key=""userPassword"" value=""""/>
        <add key=""userSalt"" value=""""/>
        <add key=""userBusiness"" value=""""/>
        <add key=""userStripeLast4"" value=""""/>
        <add key=""shippingAddressLine1"" value=""""/>
        <add key=""shippingAddressLine2"" value=""""/>
        <add key=""shippingAddressSuburb"" value=""""/>
        <add key=""shippingAddressState"" value=""""/>
        <add key=""shippingAddressPostcode"" value=""""/>
        <add key=""userEnabled"" value=""""/>
        <add key=""samplesFrame"" value=""""/>
        <add key=""samplesCanvas"" value=""""/>
        <add key=""InInches"" value=""True"" />
        <add key=""dropShippingAddressLine1"" value=""""/>
        <add key=""dropShippingAddressLine2"" value=""""/>
        <add key=""dropShippingAddressSuburb"" value=""""/>
        <add key=""dropShippingAddressState"" value=""""/>
        <add key=""dropShippingAddressPostcode"" value=""""/>
        <add key=""dropShippingName"" value=""""/>
        <add key=""dropShippingPhone"" value=""""/>
        <add key=""dropShippingEmail"" value=""""/>
        <add key=""onlineOrderId"" value=""-1""/>
        <add key=""CCTransactionId"" value=""""/>
        <add key=""deliveryType"" value=""""/>
        <add key=""signOnDelivery"" value=""""/>
        <add key=""queueJump"" value=""""/>
        <add key=""paymentCC"" value=""1""/>
    </appSettings>
    <canvasList>
        <!-- Location;Height;Width;Depth;WrapType;MouldingIndex;Sample;Zoom;OffsetX;OffsetY;TopColour;BottomColour;MainColour;onlineId -->
    </canvasList>
    <frameList>
        <!-- Location;Height;Width;MatWidth;MouldingIndex;MatColourIndex;GlassType;Floating;Sample;Zoom;OffsetX;OffsetY;onlineId -->
    </frameList>
    <glasslessList>
        <!-- Location;Height;Width;BorderWidth;MouldingIndex;BorderColourIndex;PrintType;WireType;Sample;Zoom;OffsetX;OffsetY;onlineId -->
    </glasslessList>
    <multiList>
        <!-- Height;Width;MouldingIndex;MatColourIndex;GlassType;Floating;Sample;onlineId|Location;Xpos;Ypos;Width;Height;Zoom;OffsetX;OffsetY;onlineId -->
    </multiList>
    <mountList>
        <!-- Width;Height;OpeningWidth;OpeningHeight;MatColourIndex;PrintType;AssemblyType;MountType;onlineId|Location -->
    </mountList>
</configuration>";

                // Runs only when the app file is missing, so this code leaves an existing config,
                // with its saved lists and settings, untouched.
                File.WriteAllText(Variables.configFile + ".config", configContent);
            }

            Variables._config = ConfigurationManager.OpenExeConfiguration(Path.Combine(draleLioRootFolder, "app"));

            // Local data is read before the downloads, and LoadPrices checks Variables.UserId, so
            // the prices load after this call.
            Functions.GetLocalData();
            GetMouldings();
            LoadPrices();

            // The theme is recorded before the failure check, so it is set even when startup stops
            // at the warning.
            Variables.CurrentTheme = Avalonia.Application.Current.ActualThemeVariant;

            // Without the mouldings or the prices no screen can work, so none is opened.
            if (Variables.MouldingList == null || Variables.allPrices == null)
            {
                Functions.showAlertWarning("Could not load the mouldings and prices from the server. Please check your internet connection and start the program again.", ContentArea);
                return;
            }

            foreach (var item in Resources)
            {
                System.Console.WriteLine(item.Key);
            }

            // Example: with a valid login and onlineOrderId 57, the shopping cart opens. With
            // onlineOrderId -1 and one saved frame, the editor opens. With -1 and all five lists
            // empty, the adder opens. Without a valid login, only the login screen is shown.
            if (Functions.checkLogin())
            {
                if (Variables.onlineOrderId != -1)
                {
                    Variables.ShoppingCart = new ShoppingCart.ShoppingCart();
                    changeContent(Variables.ShoppingCart);

                    return;
                }
                else if (Variables.CanvasList.Count > 0 || Variables.FrameList.Count > 0 || Variables.GlasslessList.Count > 0 || Variables.MultiList.Count > 0 || Variables.MountList.Count > 0)
                {
                    Variables.ProductEdit = new ProductEdit.ProductEditor();
                    changeContent(Variables.ProductEdit);

                    return;
                }

                Variables.ProductAdd = new ProductAdd.ProductAdder();
                changeContent(Variables.ProductAdd);
            }
            else
            {
                Variables.Login = new Login.Login();
                changeContent(Variables.Login);
            }
        }

        /// <summary>
        /// Replaces whatever screen ContentArea currently shows; each screen is expected to be a
        /// control that ContentArea can display.
        /// </summary>
        public void changeContent(object content)
        {
            this.ContentArea.Content = content;
        }

        private void GetMouldings()
        {
            try
            {
                // The request is a POST with an empty JSON body, and the URL first passes through
                // Functions.ServerUrl.
                var request = (HttpWebRequest)WebRequest.Create(Functions.ServerUrl("https://www.frame-shop.example/appConn3/getMouldings.php"));

                request.ContentType = "application/json";
                request.Method = "POST";

                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string data = "";

                    streamWriter.Write(data);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();

                    // The reply string is turned back into UTF-16 bytes because the serializer
                    // reads from a stream. UseSimpleDictionaryFormat lets dictionaries arrive as
                    // plain JSON objects keyed by name.
                    using (MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(result)))
                    {
                        DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
                        settings.UseSimpleDictionaryFormat = true;

                        Variables.MouldingList = (Moulding[])new DataContractJsonSerializer(typeof(Moulding[]), settings).ReadObject(stream);
                    }

                    // Images are fetched one at a time and each waits on .Result, which blocks the
                    // UI thread for each moulding. A failed download jumps to the catch below, which
                    // drops the whole list, as the screens need every moulding's image.
                    foreach (Moulding moulding in Variables.MouldingList)
                    {
                        System.Console.WriteLine("https://cdn.frame-shop.example/mouldings/" + moulding.mouldingTypeId + ".jpg");
                        using (var client = new HttpClient())
                        {
                            // Each image is requested by the moulding's mouldingTypeId, and its
                            // bytes are stored in mouldingData for the screens to use.
                            var getImg = client.GetByteArrayAsync(Functions.ServerUrl("https://cdn.frame-shop.example/mouldings/" + moulding.mouldingTypeId + ".jpg"));

                            moulding.mouldingData = getImg.Result;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                // Null tells the constructor that loading failed. This holds even when the list
                // was parsed and only one image download threw.
                Variables.MouldingList = null;
            }
        }

        /// <summary>
        /// Static, unlike GetMouldings, so it can be called without a window instance; it uses the
        /// same POST-and-deserialize steps against the price endpoint.
        /// </summary>
        public static void LoadPrices()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Functions.ServerUrl("https://www.frame-shop.example/appConn3/loadPrices.php"));

                request.ContentType = "application/json";
                request.Method = "POST";

                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string data = "";

                    streamWriter.Write(data);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();

                    using (MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(result)))
                    {
                        DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
                        settings.UseSimpleDictionaryFormat = true;

                        // The whole price table arrives as one Variables.prices object; a reply
                        // that does not match that shape throws into the catch below.
                        Variables.allPrices = (Variables.prices)new DataContractJsonSerializer(typeof(Variables.prices), settings).ReadObject(stream);

                        // For user id 44 only, the frame mouldingS price is lowered by 9.50
                        // straight after loading, e.g. 30.00 becomes 20.50. Each call reloads the
                        // table first, so repeated calls apply the cut once per load rather than
                        // stacking it.
                        if(Variables.UserId == 44)
                        {
                            Variables.allPrices.frame.mouldingS -= 9.50;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                // Null here makes the constructor show the connection warning and open no screen.
                Variables.allPrices = null;
            }
        }
    }

}
