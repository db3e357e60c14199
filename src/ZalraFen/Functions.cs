/*
 * Static helpers that connect the application to a remote HTTP server, its local configuration
 * file and S3 storage. Server calls build JSON bodies by string concatenation, POST them through
 * ServerUrl, and then either parse a JSON array with DataContractJsonSerializer or read a bare
 * integer id. GetLocalData fills the shared Variables lists from semicolon- and pipe-delimited
 * config records. The posting methods for canvases, frames, glassless items, multi-frames and
 * mounts write those same records back once the server returns an id, so both sides must keep one
 * field order. Price methods read Variables.allPrices, and uploadToAmazon sets the shared s3Client
 * that UploadFileAsync then uses.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using ImageMagick;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Transfer;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Primitives;

namespace ZalraFen
{
    /// <summary>
    /// Holds only static members, so every caller shares the same s3Client and the same
    /// configuration object. The nested classes are plain data shapes. DataContractJsonSerializer
    /// fills them by matching public property names to JSON keys, because none of them carries
    /// data-contract attributes.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Receives one element of the version endpoint's JSON array. Each property name must equal
        /// a JSON key exactly, because the serializer maps by name and leaves any property with no
        /// matching key at 0.
        /// </summary>
        public class VersionInfo
        {
            public int current_major { get; set; }
            public int current_minor { get; set; }
            public int current_revision { get; set; }
            public int current_build { get; set; }
        }
        /// <summary>
        /// Mirrors one user row returned by the login endpoint. Every member is a string, even the
        /// numeric ones. login converts userId, the postcode and the card digits with
        /// Int32.TryParse, and any text that does not parse becomes 0.
        /// </summary>
        public class UserInfo
        {
            public string userId { get; set; }
            public string userEmail { get; set; }
            /// <summary>
            /// Carries the base64 form of the stored derived key, and userSalt carries the base64
            /// salt. login derives a key from the typed password with that salt and compares the
            /// bytes against this value.
            /// </summary>
            public string userPassword { get; set; }
            public string userSalt { get; set; }
            public string userStripeId { get; set; }
            public string userBusiness { get; set; }
            public string userContactName { get; set; }
            public string shippingAddressLine1 { get; set; }
            public string shippingAddressLine2 { get; set; }
            public string shippingAddressSuburb { get; set; }
            public string shippingAddressState { get; set; }
            public string shippingAddressPostcode { get; set; }
            public string shippingAddressCountry { get; set; }
            public string userContactPhone { get; set; }
            public string userStripeLast4 { get; set; }
        }

        /// <summary>
        /// Replaced on each uploadToAmazon call, which disposes the previous client first.
        /// UploadFileAsync reads this field, so it must run only after uploadToAmazon has assigned
        /// it.
        /// </summary>
        private static Amazon.S3.IAmazonS3 s3Client;
        /// <summary>
        /// Region for the default client built in uploadToAmazon. The redirected client is
        /// configured through ServiceURL and does not receive this value.
        /// </summary>
        private static readonly RegionEndpoint bucketRegion = RegionEndpoint.APSoutheast2;
        /// <summary>
        /// Target bucket for every upload in UploadFileAsync. Objects are stored under the key the
        /// caller passes to uploadToAmazon.
        /// </summary>
        private const string bucketName = "dralelioau";
        /// <summary>
        /// Evaluated on every access, so this class works on whatever configuration object
        /// Variables._config holds at that moment, not one captured at startup.
        /// </summary>
        private static System.Configuration.Configuration _config => Variables._config;

        /// <summary>
        /// The setting that points the program at another server: where the environment variable
        /// DRALELIO_SERVER holds an address (e.g. http://127.0.0.1:5080), every server address is
        /// sent there with the same path; where it is unset, the addresses stand as written.
        /// </summary>
        public const string ServerSetting = "DRALELIO_SERVER";

        public static string ServerUrl(string url)
        {
            // When the setting is present, the address is rebuilt. A trailing slash is trimmed
            // from the setting, and the path and query of url are appended, so only scheme, host
            // and port change. A url whose path is /appConn3/connect.php keeps that exact path on
            // the new host. new Uri(url) needs an absolute address and is parsed only when the
            // setting is set.
            var server = Environment.GetEnvironmentVariable(ServerSetting);
            return string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        //Gets the version number of the application
        public static VersionInfo getVersion(bool isWindows)
        {
            // The Mac endpoint is the default and is replaced only when isWindows is true. The
            // body sent is the same for both.
            string url = "http://www.frameorders.example/appConn3/getVersionMac.php";
            if (isWindows)
            {
                url = "http://www.frameorders.example/appConn3/getVersionPC.php";
            }
            try
            {
                // Everything from creating the request to reading element 0 sits inside the try. A
                // network failure, an HTTP error status (GetResponse throws WebException for it),
                // malformed JSON or an empty array all end in the catch and return null, so
                // callers must test for null.
                var request = WebRequest.Create(ServerUrl(url));
                request.ContentType = "application/json";
                request.Method = "POST";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string json = "{\"userId\":\"" + Variables.UserId + "\"," +
                        "\"productType\":\"nothing\"}";

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var responseText = streamReader.ReadToEnd();
                    // The already-decoded text is re-encoded as UTF-16 before parsing. The
                    // serializer's JSON reader detects UTF-16 as well as UTF-8 input, so it reads
                    // the same characters. The same step appears in each parsing method below.
                    MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(responseText));
                    DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
                    settings.UseSimpleDictionaryFormat = true;

                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(VersionInfo[]), settings);
                    VersionInfo[] versionList = (VersionInfo[])ser.ReadObject(stream);
                    // Only the first entry counts. An empty array throws IndexOutOfRangeException
                    // here, which the catch turns into null.
                    return versionList[0];
                }
            }
            catch (Exception)
            {
                return null;
            }
            
        }


        //Checks if the user is currently logged in
        public static bool checkLogin()
        {
            // Treats any non-empty saved email as logged in; no password is checked here.
            // GetLocalData fills UserEmail from the config file, so an earlier successful login
            // survives a restart.
            if (Variables.UserEmail != null && Variables.UserEmail != "")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //Logs the user in
        public static bool login(string userEmail, string userPassword)
        {
            Console.WriteLine("logging in");

            // Unlike getVersion, this method has no try/catch. Network failures, HTTP error
            // statuses and JSON errors propagate to the caller instead of producing the warning
            // dialog or false.
            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/connect.php"));
            request.ContentType = "application/json";
            request.Method = "POST";

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Only the email goes to the server. JavaScriptStringEncode escapes quotes and
                // backslashes, so the address cannot end the JSON string early. The typed password
                // is never sent and is checked locally below.
                string json = "{\"userEmail\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(userEmail) + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(responseText));
                DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
                settings.UseSimpleDictionaryFormat = true;
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UserInfo[]), settings);
                UserInfo[] list = (UserInfo[])ser.ReadObject(stream);
                // An empty array means no account matched the email. The user sees the same
                // message as for a wrong password, and the method falls through to return false.
                if (list.Length != 0)
                {
                    string importedUserSalt;
                    string importedUserPassword;
                    int importedUserId;
                    string importedEmail;
                    string importedShippingAddressLine1;
                    string importedShippingAddressLine2;
                    string importedShippingAddressSuburb;
                    int importedShippingAddressPostcode;
                    string importedShippingAddressState;
                    string importedContactPhone;
                    string importedBusiness;
                    int importedStripeLast4;

                    importedUserSalt = list[0].userSalt;
                    importedUserPassword = list[0].userPassword;
                    // TryParse sets its output to 0 when the text is null or not a number, so a
                    // missing id, postcode or card-digit value becomes 0 rather than an exception.
                    // The string fields are copied unchanged, nulls included.
                    Int32.TryParse(list[0].userId, out importedUserId);
                    Console.WriteLine(list[0].userEmail);
                    importedShippingAddressLine1 = list[0].shippingAddressLine1;
                    importedShippingAddressLine2 = list[0].shippingAddressLine2;
                    importedShippingAddressSuburb = list[0].shippingAddressSuburb;
                    Int32.TryParse(list[0].shippingAddressPostcode, out importedShippingAddressPostcode);
                    importedShippingAddressState = list[0].shippingAddressState;
                    importedContactPhone = list[0].userContactPhone;
                    importedBusiness = list[0].userBusiness;
                    Int32.TryParse(list[0].userStripeLast4, out importedStripeLast4);

                    

                    // Convert.FromBase64String throws on null or on text that is not valid base64.
                    // Nothing in login catches it, so a record without a salt or key fails with an
                    // exception rather than the warning.
                    Byte[] saltBytes = System.Convert.FromBase64String(importedUserSalt);
                    Byte[] passwordBytes = System.Convert.FromBase64String(importedUserPassword);

                    // An empty salt string decodes to zero bytes, and that record is refused with
                    // the same message used for a wrong password.
                    if (saltBytes.Length!=0)
                    {

                        // Rfc2898DeriveBytes is PBKDF2, and this constructor uses its default
                        // iteration count and hash. The stored key matches only if it was derived
                        // with the same defaults and salt. The constructor also throws for a salt
                        // shorter than 8 bytes. GetBytes(32) yields 32 bytes, and SequenceEqual
                        // also requires the stored key to be exactly that long.
                        using (var deriveBytes = new Rfc2898DeriveBytes(userPassword, saltBytes))
                        {
                            byte[] newKey = deriveBytes.GetBytes(32);
                            bool result = newKey.SequenceEqual(passwordBytes);

                            if (result)
                            {
                                //Set Defaults
                                Variables.UserId = importedUserId;
                                // Saves the email as typed, not the value from the response. The
                                // derived key and salt are kept, while the typed password itself
                                // is not stored anywhere.
                                Variables.UserEmail = userEmail;
                                Variables.UserPassword = importedUserPassword;
                                Variables.UserSalt = importedUserSalt;
                                Variables.Last4 = importedStripeLast4.ToString();
                                Variables.AddressLine1 = importedShippingAddressLine1;
                                Variables.AddressLine2 = importedShippingAddressLine2;
                                Variables.AddressPostcode = importedShippingAddressPostcode.ToString();
                                Variables.AddressState = importedShippingAddressState;
                                Variables.AddressSuburb = importedShippingAddressSuburb;
                                Variables.UserBusiness = importedBusiness;
                                Variables.UserPhone = importedContactPhone;

                                //Save locally
                                _config.AppSettings.Settings["userId"].Value = importedUserId.ToString();
                                // Each key written here must already exist in appSettings. The
                                // collection's indexer returns null for an unknown key, and
                                // reading Value then throws NullReferenceException. The same holds
                                // for every Settings[...] access in this class.
                                _config.AppSettings.Settings["userEmail"].Value = userEmail;
                                _config.AppSettings.Settings["userContactPhone"].Value = importedContactPhone;
                                _config.AppSettings.Settings["userPassword"].Value = importedUserPassword;
                                _config.AppSettings.Settings["userSalt"].Value = importedUserSalt;
                                _config.AppSettings.Settings["userBusiness"].Value = importedBusiness;
                                _config.AppSettings.Settings["userStripeLast4"].Value = importedStripeLast4.ToString();
                                _config.AppSettings.Settings["shippingAddressLine1"].Value = importedShippingAddressLine1;
                                _config.AppSettings.Settings["shippingAddressLine2"].Value = importedShippingAddressLine2;
                                _config.AppSettings.Settings["shippingAddressSuburb"].Value = importedShippingAddressSuburb;
                                _config.AppSettings.Settings["shippingAddressState"].Value = importedShippingAddressState;
                                _config.AppSettings.Settings["shippingAddressPostcode"].Value = importedShippingAddressPostcode.ToString();
                                // Modified mode writes only the changed settings to disk.
                                // RefreshSection then makes ConfigurationManager reread the
                                // section, so later reads through ConfigurationManager see the new
                                // values instead of cached ones.
                                _config.Save(ConfigurationSaveMode.Modified);
                                ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);

                                // A saved product in any of the five lists sends the user to the
                                // editor; with all lists empty, the adder page is shown.
                                // GetLocalData fills these lists, so the choice depends on it
                                // having run earlier.
                                if (Variables.CanvasList.Count > 0 || Variables.FrameList.Count > 0 || Variables.GlasslessList.Count > 0 || Variables.MultiList.Count > 0 || Variables.MountList.Count>0)
                                {
                                    Variables.ProductEdit = new ProductEdit.ProductEditor();
                                    Variables.MainWindow.changeContent(Variables.ProductEdit);
                                }
                                else
                                {
                                    Variables.ProductAdd = new ProductAdd.ProductAdder();
                                    Variables.MainWindow.changeContent(Variables.ProductAdd);
                                }
                                return true;
                            }
                            else
                            {
                                // On a wrong password the dialog is shown, and control then falls
                                // out of every block to return false at the end.
                                showAlertWarning("Your email or password is incorrect", Variables.Login);
                                Console.WriteLine("password incorrect");
                            }
                        }
                    }
                    else
                    {
                        showAlertWarning("Your email or password is incorrect", Variables.Login);
                        Console.WriteLine("no data here");
                    }
                }
                else
                {
                    showAlertWarning("Your email or password is incorrect", Variables.Login);
                    Console.WriteLine("no data");
                }
            }
            return false;
        }

        //Shows a pop up notification
        public static void showAlertWarning(string message, Avalonia.Controls.ContentControl parent)
        {

            Console.WriteLine(message);
            // Builds a one-button warning box centred on its owner. ShowAsPopupAsync returns a
            // task that is not awaited, so this method returns while the box is still open.
            // Callers such as login reach their own return before the user presses OK.
            var msgBox = MsBox.Avalonia.MessageBoxManager.GetMessageBoxCustom(
            new MessageBoxCustomParams
            {
                ButtonDefinitions = new List<ButtonDefinition> {
                    new ButtonDefinition { Name = "OK",  },
                },
                ContentTitle = "Alert",
                ContentMessage = message,
                Icon = MsBox.Avalonia.Enums.Icon.Warning,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                CanResize = false,
                MaxWidth = 500,
                MaxHeight = 800,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInCenter = true,
                Topmost = true
            });


            msgBox.ShowAsPopupAsync(parent);
        }

        //Gets saved product data locally
        public static void GetLocalData()
        {
            // Every key read here must exist in appSettings (see login). Convert.ToBoolean accepts
            // True or False in any letter case and throws for any other non-null text.
            Variables.InInches = Convert.ToBoolean(_config.AppSettings.Settings["InInches"].Value);
            Variables.UserEmail = _config.AppSettings.Settings["userEmail"].Value;
            Variables.UserPassword = _config.AppSettings.Settings["userPassword"].Value;
            Variables.UserSalt = _config.AppSettings.Settings["userSalt"].Value;
            // An empty userId or onlineOrderId leaves the current Variables value in place. Any
            // other text that is not an integer makes Convert.ToInt32 throw.
            if (_config.AppSettings.Settings["userId"].Value != "")
            {
                Variables.UserId = Convert.ToInt32(_config.AppSettings.Settings["userId"].Value);
            }
            Variables.Last4 = _config.AppSettings.Settings["userStripeLast4"].Value;
            Variables.AddressLine1 = _config.AppSettings.Settings["shippingAddressLine1"].Value;
            Variables.AddressLine2 = _config.AppSettings.Settings["shippingAddressLine2"].Value;
            Variables.AddressPostcode = _config.AppSettings.Settings["shippingAddressPostcode"].Value;
            Variables.AddressState = _config.AppSettings.Settings["shippingAddressState"].Value;
            Variables.AddressSuburb = _config.AppSettings.Settings["shippingAddressSuburb"].Value;
            Variables.UserBusiness = _config.AppSettings.Settings["userBusiness"].Value;
            Variables.UserPhone = _config.AppSettings.Settings["userContactPhone"].Value;
            if (_config.AppSettings.Settings["onlineOrderId"].Value != "")
            {
                Variables.onlineOrderId = Convert.ToInt32(_config.AppSettings.Settings["onlineOrderId"].Value);
            }

            // Each canvasList setting holds one canvas. The key is its integer Key, and the value
            // has 14 semicolon-separated fields: location, height, width, depth, wrap type,
            // moulding index, sample flag, zoom, X offset, Y offset, top, bottom and main colour,
            // online id. newOnlineCanvas writes the same order. Fields are trimmed, a missing
            // field throws on its index, and a non-numeric field throws in Parse. Numbers are read
            // with the current culture, as ToString writes them.
            foreach (KeyValueConfigurationElement canvas_element in ((AppSettingsSection)_config.GetSection("canvasList")).Settings)
            {

                List<string> allVariables = canvas_element.Value.Split(';').Select(s => s.Trim()).ToList();

                MagickColor topColour = null;
                MagickColor bottomColour = null;
                MagickColor mainColour = null;
                // A colour field starting with 0 means no colour and leaves the value null.
                // newOnlineCanvas writes a lone 0 for a null colour, so nulls survive the round
                // trip. Any other text goes to the MagickColor string constructor.
                if (!allVariables[10].StartsWith("0"))
                {
                    topColour = new MagickColor(allVariables[10]);
                }
                if (!allVariables[11].StartsWith("0"))
                {
                    bottomColour = new MagickColor(allVariables[11]);
                }
                if (!allVariables[12].StartsWith("0"))
                {
                    mainColour = new MagickColor(allVariables[12]);
                }

                // Flags are stored as 0 or 1. Int32.Parse reads the digit, and Convert.ToBoolean
                // turns any non-zero value into true. Zoom passes through decimal before becoming
                // a double.
                Variables.CanvasList.Add(new PPCanvas
                {
                    Key = Int32.Parse(canvas_element.Key),
                    Location = allVariables[0],
                    Height = decimal.Parse(allVariables[1]),
                    Width = decimal.Parse(allVariables[2]),
                    Depth = Int32.Parse(allVariables[3]),
                    WrapType = Int32.Parse(allVariables[4]),
                    MouldingIndex = Int32.Parse(allVariables[5]),
                    Sample = Convert.ToBoolean(Int32.Parse(allVariables[6])),
                    Zoom = decimal.ToDouble(decimal.Parse(allVariables[7])),
                    OffsetX = Double.Parse(allVariables[8]),
                    OffsetY = Double.Parse(allVariables[9]),
                    TopColour = topColour,
                    BottomColour = bottomColour,
                    MainColour = mainColour,
                    onlineId = Int32.Parse(allVariables[13])
                });
            }
            // frameList values have 13 fields: location, height, width, mat width, moulding index,
            // mat colour index, glass type, floating flag, sample flag, zoom, X offset, Y offset,
            // online id. newOnlineFrame writes them in this order. There are no colour fields, so
            // zoom sits at index 9.
            foreach (KeyValueConfigurationElement frame_element in ((AppSettingsSection)_config.GetSection("frameList")).Settings)
            {
                List<string> allVariables = frame_element.Value.Split(';').Select(s => s.Trim()).ToList();
                

                Variables.FrameList.Add(new PPFrame
                {
                    Key = Int32.Parse(frame_element.Key),
                    Location = allVariables[0],
                    Height = decimal.Parse(allVariables[1]),
                    Width = decimal.Parse(allVariables[2]),
                    MatWidth = decimal.Parse(allVariables[3]),
                    MouldingIndex = Int32.Parse(allVariables[4]),
                    MatColourIndex = Int32.Parse(allVariables[5]),
                    GlassType = Int32.Parse(allVariables[6]),
                    Floating = Convert.ToBoolean(Int32.Parse(allVariables[7])),
                    Sample = Convert.ToBoolean(Int32.Parse(allVariables[8])),
                    Zoom = decimal.ToDouble(decimal.Parse(allVariables[9])),
                    OffsetX = Double.Parse(allVariables[10]),
                    OffsetY = Double.Parse(allVariables[11]),
                    onlineId = Int32.Parse(allVariables[12])
                });
            }
            // glasslessList values also have 13 fields: location, height, width, border width,
            // moulding index, border colour index, print type, wire type, sample flag, zoom, X
            // offset, Y offset, online id. Width and height are the inner size; newOnlineGlassless
            // adds the borders only when pricing and posting.
            foreach (KeyValueConfigurationElement glassless_element in ((AppSettingsSection)_config.GetSection("glasslessList")).Settings)
            {
                List<string> allVariables = glassless_element.Value.Split(';').Select(s => s.Trim()).ToList();


                Variables.GlasslessList.Add(new PPGlassless
                {
                    Key = Int32.Parse(glassless_element.Key),
                    Location = allVariables[0],
                    Height = decimal.Parse(allVariables[1]),
                    Width = decimal.Parse(allVariables[2]),
                    Borderwidth = decimal.Parse(allVariables[3]),
                    MouldingIndex = Int32.Parse(allVariables[4]),
                    BorderColourIndex = Int32.Parse(allVariables[5]),
                    PrintType = Int32.Parse(allVariables[6]),
                    WireType = Int32.Parse(allVariables[7]),
                    Sample = Convert.ToBoolean(Int32.Parse(allVariables[8])),
                    Zoom = decimal.ToDouble(decimal.Parse(allVariables[9])),
                    OffsetX = Double.Parse(allVariables[10]),
                    OffsetY = Double.Parse(allVariables[11]),
                    onlineId = Int32.Parse(allVariables[12])
                });
            }
            // A multiList value is pipe-separated. The first segment holds 8 frame fields: height,
            // width, moulding index, mat colour index, glass type, floating, sample, online id.
            // Each later segment is one opening. For 30;40;2;1;1;0;0;77|a.jpg;0;0;10;10;1;0;0;-1
            // the frame is 30 high, 40 wide, online id 77, with one 10 by 10 opening at 0,0. No
            // location is stored for the frame itself.
            foreach (KeyValueConfigurationElement multi_element in ((AppSettingsSection)_config.GetSection("multiList")).Settings)
            {
                List<string> allVariablesMulti = multi_element.Value.Split('|').Select(s => s.Trim()).ToList();
                List<string> allVariables = allVariablesMulti[0].Split(';').Select(s => s.Trim()).ToList();
                string[] allOpeningsString = allVariablesMulti.Skip(1).ToArray();
                PPMultiOpening[] ppOpenings = new PPMultiOpening[allOpeningsString.Length];
                int index = 0;
                foreach (string opening in allOpeningsString)
                {
                    // Opening segments carry 9 fields: location, X, Y, width, height, zoom, X
                    // offset, Y offset, online id. Keys are not stored; each opening gets its
                    // position among the segments, starting at 0, so keys are renumbered on every
                    // load.
                    List<string> values = opening.Split(';').Select(s => s.Trim()).ToList();
                    ppOpenings[index] = new PPMultiOpening
                    {
                        XPos = decimal.Parse(values[1]),
                        YPos = decimal.Parse(values[2]),
                        Width = decimal.Parse(values[3]),
                        Height = decimal.Parse(values[4]),
                        Location = values[0],
                        Zoom = Double.Parse(values[5]),
                        OffsetX = Double.Parse(values[6]),
                        OffsetY = Double.Parse(values[7]),
                        Key = index,
                        onlineId = Int32.Parse(values[8])
                    };
                    index++;
                }

                Variables.MultiList.Add(new PPMulti
                {
                    Key = Int32.Parse(multi_element.Key),
                    Height = decimal.Parse(allVariables[0]),
                    Width = decimal.Parse(allVariables[1]),
                    MouldingIndex = Int32.Parse(allVariables[2]),
                    MatColourIndex = Int32.Parse(allVariables[3]),
                    GlassType = Int32.Parse(allVariables[4]),
                    Floating = Convert.ToBoolean(Int32.Parse(allVariables[5])),
                    Sample = Convert.ToBoolean(Int32.Parse(allVariables[6])),
                    Openings = ppOpenings,
                    onlineId = Int32.Parse(allVariables[7])
                });
            }
            // A mountList value is pipe-separated too. The first segment has 9 fields in the order
            // width, height, opening width, opening height, mat colour index, print type, assembly
            // type, mount type, online id, so width comes before height here, unlike the other
            // records. Each later segment is one image location; only text before any semicolon is
            // kept, and images are keyed by position from 0.
            foreach (KeyValueConfigurationElement mount_element in ((AppSettingsSection)_config.GetSection("mountList")).Settings)
            {
                List<string> allVariablesMount = mount_element.Value.Split('|').Select(s => s.Trim()).ToList();
                List<string> allVariables = allVariablesMount[0].Split(';').Select(s => s.Trim()).ToList();
                string[] allImagesString = allVariablesMount.Skip(1).ToArray();
                PPMountImage[] ppImages = new PPMountImage[allImagesString.Length];
                int index = 0;
                foreach (string image in allImagesString)
                {
                    List<string> values = image.Split(';').Select(s => s.Trim()).ToList();
                    ppImages[index] = new PPMountImage
                    {
                        Location = values[0],
                        Key = index,
                    };
                    index++;
                }

                Variables.MountList.Add(new PPMount
                {
                    Key = Int32.Parse(mount_element.Key),
                    Width = decimal.Parse(allVariables[0]),
                    Height = decimal.Parse(allVariables[1]),
                    OpeningWidth = decimal.Parse(allVariables[2]),
                    OpeningHeight = decimal.Parse(allVariables[3]),
                    MatColourIndex = Int32.Parse(allVariables[4]),
                    PrintType = Int32.Parse(allVariables[5]),
                    AssemblyType = Int32.Parse(allVariables[6]),
                    MountType = Int32.Parse(allVariables[7]),
                    images = ppImages.ToList(),
                    onlineId = Int32.Parse(allVariables[8])
                });
            }
        }

        /// <summary>
        /// Both dimensions are held as strings, unlike MountSizeList, whose values are doubles.
        /// </summary>
        public class SizeList
        {
            public string Width { get; set; }
            public string Height { get; set; }
        }

        //Gets a list of size options from the online server
        public static SizeList[] getSizeListFromOnline(int productType)
        {

            // productType is sent inside quotes, as a JSON string. Any failure, including network
            // errors, HTTP error statuses and malformed JSON, is swallowed and yields an empty
            // array. Callers therefore cannot tell a failure from a product type with no sizes.
            try
            {
                var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/getCommonSizeList.php"));
                request.ContentType = "application/json";
                request.Method = "POST";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string json = "{\"userId\":\"" + Variables.UserId + "\"," +
                        "\"productType\":\"" + productType + "\"}";

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var responseText = streamReader.ReadToEnd();
                    MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(responseText));
                    DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
                    settings.UseSimpleDictionaryFormat = true;
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SizeList[]), settings);
                    return (SizeList[])ser.ReadObject(stream);
                }
            }
            catch (Exception)
            {
                return new SizeList[] { };
            }
            
        }
        /// <summary>
        /// Holds an outer size and an opening size per entry, all as doubles.
        /// </summary>
        public class MountSizeList
        {
            public double Width { get; set; }
            public double Height { get; set; }
            public double OpeningWidth { get; set; }
            public double OpeningHeight { get; set; }
        }
        //Gets a list of size options from the online server
        public static MountSizeList[] getMountSizeListFromOnline()
        {
            // Calls the same endpoint as getSizeListFromOnline, with the product type fixed at 3.
            // Each entry is read in the four-number MountSizeList shape, and failures give an
            // empty array in the same way.
            try
            {
                var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/getCommonSizeList.php"));
                request.ContentType = "application/json";
                request.Method = "POST";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string json = "{\"userId\":\"" + Variables.UserId + "\"," +
                        "\"productType\":\"3\"}";

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var responseText = streamReader.ReadToEnd();
                    MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(responseText));
                    DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
                    settings.UseSimpleDictionaryFormat = true;
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(MountSizeList[]), settings);
                    return (MountSizeList[])ser.ReadObject(stream);
                }
            }
            catch (Exception)
            {
                return new MountSizeList[] { };
            }

        }

        /// <summary>
        /// Top of a three-level tree: names contain multis, and multis contain openings. The server
        /// sends the levels as separate flat arrays, and getMultiListFromOnline links them through
        /// multiNameId and multiId.
        /// </summary>
        public class MultiNameList
        {
            public int multiNameId { get; set; }
            public string multiNameName { get; set; }
            public MultiList[] multiList { get; set; }
        }
        /// <summary>
        /// One layout. link_multiNameId names the MultiNameList it belongs to, and multiOpeningList
        /// is filled by matching the openings' link_multiId against multiId.
        /// </summary>
        public class MultiList
        {
            public int multiId { get; set; }
            public double multiTotalHeight { get; set; }
            public double multiTotalWidth { get; set; }
            public string multiDescription { get; set; }
            public int link_multiNameId { get; set; }
            public MultiOpeningList[] multiOpeningList { get; set; }
        }
        /// <summary>
        /// One opening of a layout, with size and position; link_multiId points to its MultiList.
        /// </summary>
        public class MultiOpeningList
        {
            public int multiOpeningId { get; set; }
            public double multiOpeningHeight { get; set; }
            public double multiOpeningWidth { get; set; }
            public double multiOpeningX { get; set; }
            public double multiOpeningY { get; set; }
            public int link_multiId { get; set; }
        }
        //Gets a list of multi options from the online server
        public static MultiNameList[] getMultiListFromOnline()
        {
            try
            {
                var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/getMultiList.php"));
                request.ContentType = "application/json";
                request.Method = "POST";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    // productType is fixed at 1 for this request.
                    string json = "{\"userId\":\"" + Variables.UserId + "\"," +
                        "\"productType\":\"" + 1 + "\"}";

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // These empty defaults are replaced by the parsed arrays. If parsing throws, the
                // catch returns its own empty array instead.
                MultiNameList[] nameList = new MultiNameList[] { };
                MultiList[] multiList = new MultiList[] { };
                MultiOpeningList[] multiOpeningList = new MultiOpeningList[] { };
                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var responseText = streamReader.ReadToEnd();
                    // The body is three JSON arrays joined by a pipe: names, then multis, then
                    // openings. Fewer than three sections makes sections[1] or sections[2] throw
                    // IndexOutOfRangeException, which the catch turns into an empty result. Each
                    // section is parsed with its own stream and serializer.
                    var sections = responseText.Split('|');
                    var nameListJson = sections[0];
                    var multiListJson = sections[1];
                    var openingListJson = sections[2];

                    DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
                    settings.UseSimpleDictionaryFormat = true;

                    using (MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(nameListJson)))
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(MultiNameList[]), settings);
                        nameList = (MultiNameList[])ser.ReadObject(stream);
                    }
                    using (MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(multiListJson)))
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(MultiList[]), settings);
                        multiList = (MultiList[])ser.ReadObject(stream);
                    }
                    using (MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(openingListJson)))
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(MultiOpeningList[]), settings);
                        multiOpeningList = (MultiOpeningList[])ser.ReadObject(stream);
                    }
                }

                // Links the flat arrays into the tree. Each multi gets a new array of the openings
                // whose link_multiId equals its multiId, replacing anything the JSON put there.
                // Each name then gets the multis whose link_multiNameId matches. With multi 5 and
                // openings linked to 5, 5 and 7, multi 5 gets two openings. Items whose link
                // matches nothing are left out of the result.
                foreach (MultiList multi in multiList)
                {
                    multi.multiOpeningList =
                        Array.FindAll(multiOpeningList, element => element.link_multiId == multi.multiId);
                }
                foreach (MultiNameList multiName in nameList)
                {
           
                    multiName.multiList =
                        Array.FindAll(multiList, element => element.link_multiNameId == multiName.multiNameId);
                }
                // Only the names are returned; multis and openings reach the caller through them.
                // FindAll copies references, so the multis under each name already carry their
                // openings.
                return nameList;
            }
            catch (Exception)
            {
                return new MultiNameList[] { };
            }

        }

        /// <summary>
        /// A configuration section with one optional attribute, MyStrings.
        /// CommaDelimitedStringCollectionConverter splits its text at commas into a
        /// CommaDelimitedStringCollection.
        /// </summary>
        public class MySection : ConfigurationSection
        {

            [ConfigurationProperty("MyStrings", IsRequired = false)]
            [TypeConverter(typeof(CommaDelimitedStringCollectionConverter))]
            public CommaDelimitedStringCollection MyStrings
            {
                get { return (CommaDelimitedStringCollection)base["MyStrings"]; }
            }
        }

        //Converts a value in range 1 to range 2
        private static double ConvertFrom_Range1_Input_To_Range2_Output(double _input_range_min, double _input_range_max, double _output_range_min, double _output_range_max, double _input_value_tobe_converted)
        {
            // Maps a value linearly from the first range onto the second: output min + (output
            // span / input span) × (input − input min), with both spans taken as absolute values.
            // The result is not clamped, so mountPrice and mountPrintPrice clamp it themselves.
            // Mapping 754.5 from 309–1200 onto 0–1 gives 0.5. Equal input bounds give a zero span,
            // and the double division then yields infinity or NaN instead of throwing.
            double range2_diff = Math.Abs(_output_range_max - _output_range_min); //depends on range
            //for example 0-120
            double range1_diff = Math.Abs(_input_range_max - _input_range_min); //depends on range
            //for example 0-100
            double range_ratio = range2_diff / range1_diff; //diff ratio
                                                            //given range1 is input range and range2 is output range
                                                            //input is supposed to be in range1
            return _output_range_min + range_ratio * (_input_value_tobe_converted - _input_range_min);
        }
        //Calculates price from width & height
        public static double mountPrice(double width, double height, int qty)
        {
            // The price is area × a per-area rate × quantity, less a size discount. The rate
            // depends on quantity: below 25 uses the single rate, 25 to 99 the twentyfive rate,
            // and 100 or more the onehundred rate. A quantity of 0 gives 0, and a negative
            // quantity falls into the single rate.
            double price = 0.0;

            double area = width * height;

            double singlePrice = Variables.allPrices.mount.one;
            double moreThan25Price = Variables.allPrices.mount.twentyfive;
            double moreThan100Price = Variables.allPrices.mount.onehundred;

            // Area is mapped from 309–1200 onto 0–1 and clamped. Areas of 309 or less get no
            // discount, and areas of 1200 or more get the full one. An area of 754.5 gives 0.5.
            double res = ConvertFrom_Range1_Input_To_Range2_Output(309, 1200, 0, 1, area);

            if (res > 1)
            {
                res = 1;
            }
            else if (res < 0)
            {
                res = 0;
            }

            // Turns the clamped ratio into the fraction taken off, between 0 and 0.46. The 754.5
            // example gives 0.23, so a price of 100 becomes 77 below.
            double saveFactor = res * 0.46;



            if (qty < 25)
            {
                price = area * singlePrice * qty;
            }
            else if (qty < 100)
            {
                price = area * moreThan25Price * qty;
            }
            else
            {
                price = area * moreThan100Price * qty;
            }


            // The discount is applied after multiplying by quantity, so it scales the whole order.
            // The result is returned without rounding, unlike the canvas and frame prices.
            price -= price * saveFactor;


            return price;
        }

        //Calculates price from width & height
        public static double mountPrintPrice(double width, double height, int type)
        {
            double price = 0.0;

            double area = width * height;

            double canvasPrice = 0.02;
            double laminatePrice = 0.02;

            // Only print types 2 and 3 are charged, both at 0.02 per unit of area. Any other type
            // leaves the price at 0, and the surcharge below then adds nothing.
            if (type == 2)
            {
                price = area * canvasPrice;
            }
            else if (type == 3)
            {
                price = area * laminatePrice;
            }

            // Adds a size surcharge of up to 30%: area is mapped from 620–5000 onto 0–0.3 and
            // clamped. An opening with an area of 2810 costs 56.2 before the surcharge. The ratio
            // is 0.15, so the price becomes 64.63, returned unrounded.
            double res = ConvertFrom_Range1_Input_To_Range2_Output(620, 5000, 0, 0.3, area);

            if (res > 0.3)
            {
                res = 0.3;
            }
            else if (res < 0)
            {
                res = 0;
            }
            price += res * price;


            return price;
        }

        //Calculates price from width & height
        public static double canvasPrice(double width, double height, bool sample)
        {
            // Finds a size band, then sets a per-area rate that moves linearly across it. Area is
            // width × height in the units the caller passes; newOnlineCanvas and framedCanvasPrice
            // pass the item's width and height unchanged.
            double area = width * height;

            double highEnd = 0.028;
            double lowEnd = 0.069878239;
            double largestSmallSize = 20645.120000;
            double smallestSmallSize = 780.64360000;

            // Bands are scanned in list order, and the first whose largest area is at least this
            // area wins. An area therefore lands in its own band only when the list is ordered by
            // ascending largest. When no band fits, or the list is empty, the four values declared
            // above stay in effect.
            foreach (Variables.canvasPriceSizes element in Variables.allPrices.canvas)
            {
                if (area <= element.largest)
                {
                    smallestSmallSize = element.smallest;
                    largestSmallSize = element.largest;
                    lowEnd = element.lowend;
                    highEnd = element.highend;
                    break;
                }
            }

            double x = area;
            double value1 = smallestSmallSize;
            double value2 = largestSmallSize;
            double newMax = 0.0;
            double newMin = 1.0;
            // ratio first holds the area's position in the band, 0 at the smallest area and 1 at
            // the largest. It is then flipped, so it is 1 at the smallest and 0 at the largest.
            // Nothing clamps it, so areas outside the band give values outside 0–1.
            var ratio = ((x - value1) / (value2 - value1)) * (newMin - newMax) + newMax;
            ratio = 1 - ratio;

            double portionPrice = ratio;

            double reducedValue1 = 0.0;
            double reducedValue2 = 1.0;
            double reducedMax = highEnd;
            double reducedMin = lowEnd;
            // reducedSum = highEnd + ratio × (lowEnd − highEnd), so the per-area rate is lowEnd at
            // the band's smallest area and highEnd at its largest. Take a band of 1000–3000 with
            // lowend 0.06 and highend 0.03. An area of 2000 gives ratio 0.5, rate 0.045 and price
            // 90, or 54 as a sample.
            var reducedSum = ((portionPrice - reducedValue1) / (reducedValue2 - reducedValue1)) * (reducedMin - reducedMax) + reducedMax;

            double price = area * reducedSum;

            if (sample)
            {
                price = price * 0.6; //40% off
            }

            // Math.Round uses banker's rounding by default, so an exact .5 goes to the nearest
            // even whole number: 90.5 becomes 90 and 91.5 becomes 92.
            return Math.Round(price);
        }
        //Calculates price from width & height
        public static double framePrice(double width, double height, double matWidth, int matType, int mouldingCategory, int glassType, bool sample)
        {
            // Dividing by 100 turns the three lengths into metres. The mat is added on both sides,
            // making the outer size width + 2 × mat by height + 2 × mat. A 50 by 70 picture with a
            // 5 mat is 0.6 by 0.8 m outside, giving a perimeter of 2.8 m and an area of 0.48 m².
            double frameWidth = (width) / 100; //convert to metres
            double frameHeight = (height) / 100;
            matWidth /= 100; //Convert to m

            double perimeter = (((frameWidth + matWidth * 2) * 2) + ((frameHeight + matWidth * 2) * 2)); //(width * 2) + (height * 2)

            double area = ((frameWidth + matWidth * 2) * (frameHeight + matWidth * 2));

            double price;
            // Moulding is charged per metre of perimeter. Mat, glass, foam, misc and the floating
            // extra are charged per square metre of the outer area, so the mat charge covers the
            // whole outer area even when the mat width is 0.
            double mouldingPrice = 0;
            double mattPrice = Variables.allPrices.frame.mattW;
            double glassPrice = 0;
            double foamPrice = Variables.allPrices.frame.foam;
            double miscPrice = Variables.allPrices.frame.misc;
            double floatingPrice = 0;
            // Category 0 uses mouldingS, 1 uses mouldingP, and 2 uses mouldingP plus the floating
            // per-area cost. newOnlineFrame and newOnlineMultiFrame force 2 when the item floats.
            // Any other category leaves the moulding price at 0.
            if (mouldingCategory == 0)
            {
                mouldingPrice = Variables.allPrices.frame.mouldingS;
            }
            else if (mouldingCategory == 1)
            {
                mouldingPrice = Variables.allPrices.frame.mouldingP;
            }
            else if (mouldingCategory == 2)
            {
                mouldingPrice = Variables.allPrices.frame.mouldingP;
                floatingPrice = Variables.allPrices.frame.floating;
            }

            // mattPrice starts at mattW, so mat type 1 and every unlisted type, 0 included, pay
            // that rate. Types 2 and 3 both use mattB, and 4 uses mattI.
            if (matType == 1)
            {
                mattPrice = Variables.allPrices.frame.mattW;
            }
            else if (matType == 2)
            {
                mattPrice = Variables.allPrices.frame.mattB;
            }
            else if (matType == 3)
            {
                mattPrice = Variables.allPrices.frame.mattB;
            }
            else if (matType == 4)
            {
                mattPrice = Variables.allPrices.frame.mattI;
            }

            // Glass types 1 to 3 select a rate; any other value adds no glass charge.
            if (glassType == 1)
            {
                glassPrice = Variables.allPrices.frame.glassS;
            }
            else if (glassType == 2)
            {
                glassPrice = Variables.allPrices.frame.glassP;
            }
            else if (glassType == 3)
            {
                glassPrice = Variables.allPrices.frame.glassN;
            }

            double mouldingPriceFinal = mouldingPrice * perimeter;
            double mattPriceFinal = mattPrice * area;
            double glassPriceFinal = glassPrice * area;
            double foamPriceFinal = foamPrice * area;
            double miscPriceFinal = miscPrice * area;
            double floatingPriceFinal = floatingPrice * area;


            // The sum is rounded here and again at the end, after the multipliers.
            price = Math.Round(mouldingPriceFinal + mattPriceFinal + glassPriceFinal + foamPriceFinal + miscPriceFinal + floatingPriceFinal);

            // Outer areas under 0.225627677776 m² cost 7% more. A 40 by 40 cm outer size (0.16 m²)
            // gets the surcharge, while the 0.48 m² example does not.
            if (area< 0.225627677776)
            {
                price *= 1.07;
            }

            // The sample factor comes before the 10% markup. With a rounded sum of 100 and a small
            // area, 100 × 1.07 × 0.7 × 1.1 = 82.39, returned as 82. The posting methods below pass
            // sample as false and send a 30% discount separately.
            if (sample)
            {
                price = price * 0.7; //30% off
            }

            price *= 1.1;   //Add 10% markup

            return Math.Round(price);
        }

        //Calculates price from width & height
        public static double framedCanvasPrice(double width, double height, int mouldingCategory, bool sample)
        {
            // Moulding is priced per metre of perimeter from the centimetre sizes. Only categories
            // 2 and 3 are charged here, using the framedCanvas mouldingS and mouldingP rates; any
            // other category adds no moulding cost. These category numbers differ from framePrice,
            // where 0 and 1 select the two moulding rates.
            double frameWidth = (width) / 100; //convert to metres
            double frameHeight = (height) / 100;
            double perimeter = ((frameWidth * 2) + (frameHeight * 2)); //(width * 2) + (height * 2)
            double price;
            double mouldingPrice = 0;

            if (mouldingCategory == 2)
            {
                mouldingPrice = Variables.allPrices.framedCanvas.mouldingS;
            }
            if (mouldingCategory == 3)
            {
                mouldingPrice = Variables.allPrices.framedCanvas.mouldingP;
            }

            double canvasPriceFinal = 0;
            // The canvas part uses canvasPrice on the unconverted sizes and without the sample
            // factor, so the sample discount is applied once, to the combined price below.
            canvasPriceFinal = canvasPrice(width, height, false);

            // The 10% markup applies to the moulding only, and the canvas price is already
            // rounded. A 60 by 90 canvas has a 3.0 m perimeter, so its moulding part is 3.3 × the
            // moulding rate.
            price = Math.Round(mouldingPrice * perimeter * 1.1 + canvasPriceFinal);
            if (sample)
            {
                price = price * 0.7; //30% off
            }
            return Math.Round(price);
        }
        //Calculates price from width & height
        public static double glasslessPrice(double width, double height, int mouldingCategory, int printType, bool sample)
        {
            // Sizes are divided by 100 into metres; newOnlineGlassless passes the outer size,
            // border included on both sides. Categories 0 and 1 select a moulding rate, and any
            // other value charges no moulding.
            double frameWidth = (width) / 100; //convert to metres
            double frameHeight = (height) / 100;
            double perimeter = (frameWidth * 2) + (frameHeight * 2); //(width * 2) + (height * 2)
            double area = (frameWidth * frameHeight);
            double price;
            double mouldingPrice = 0;
            double foamPrice = Variables.allPrices.glassless.foam;
            double miscPrice = Variables.allPrices.glassless.misc;
            if (mouldingCategory == 0)
            {
                mouldingPrice = Variables.allPrices.glassless.mouldingS;
            }
            else if (mouldingCategory == 1)
            {
                mouldingPrice = Variables.allPrices.glassless.mouldingP;
            }

            double printPriceFinal = 0;
            // Print type 1 uses the canvas rate per square metre. Every other print type, 0
            // included, uses the laminate rate.
            if (printType == 1)
            {
                printPriceFinal = area * Variables.allPrices.glassless.canvas; //actually canvas
            }
            else
            {
                printPriceFinal = area * Variables.allPrices.glassless.laminate;  //actually laminate
            }


            double mouldingPriceFinal = mouldingPrice * perimeter;
            double foamPriceFinal = foamPrice * area;
            double miscPriceFinal = miscPrice * area;


            // The 10% markup covers moulding, foam and misc but not the print. The sum is rounded,
            // the 0.7 sample factor is applied, and the result is rounded again.
            price = Math.Round((mouldingPriceFinal + foamPriceFinal + miscPriceFinal) * 1.1 + printPriceFinal);


            if (sample)
            {
                price = price * 0.7; //30% off
            }
            return Math.Round(price);
        }

        public static int newOnlineOrder(int pickup, int expressDelivery, int sign, double shippingTotal, int queueJump, double discount, int promoCode)
        {
            // Offline mode skips the server and returns 1 as the order id, without storing it.
            if (Variables.OFFLINE)
            {
                return 1;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newOrder.php"));
            request.ContentType = "application/json";
            request.Method = "POST";
            string json = "";
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Numbers are written with ToString under the current culture and sent as JSON
                // strings. There is no try/catch, so network and HTTP errors propagate to the
                // caller.
                json = "{\"linkUserId\":\"" + Variables.UserId + "\"," +
                    "\"orderPickup\":\"" + pickup.ToString() + "\"," +
                    "\"orderExpressDelivery\":\"" + expressDelivery.ToString() + "\"," +
                    "\"orderSign\":\"" + sign.ToString() + "\"," +
                    "\"orderQueueJump\":\"" + queueJump.ToString() + "\"," +
                    "\"promoCode\":\"" + promoCode.ToString() + "\"," +
                    "\"discount\":\"" + discount.ToString() + "\"," +
                    "\"orderShippingAmount\":\"" + shippingTotal.ToString() + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                int id;
                // The server must answer with nothing but an integer. The id is then kept in
                // Variables.onlineOrderId and in the onlineOrderId setting, which GetLocalData
                // reads back on the next start. Any other reply returns -1 and leaves both
                // unchanged.
                if (Int32.TryParse(responseText, out id))
                {


                    Variables.onlineOrderId = id;
                    _config.AppSettings.Settings["onlineOrderId"].Value = id.ToString();
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                    return id;
                }
            }
            return -1;
        }
        public static String chargeCard(decimal amount)
        {
            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/chargeCard.php"));
            string json = "";
            request.ContentType = "application/json";
            request.Method = "POST";
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                string debug = "";
                // The amount is sent in whole hundredths: amount × 100 is truncated, not rounded,
                // so 12.349 becomes 1234 and 12.999 becomes 1299. The raw response text is
                // returned unparsed, and errors propagate to the caller.
                json = "{\"amount\":\"" + Math.Truncate((amount * 100)).ToString() + "\"," +
                    "\"debug\":\"" + debug + "\"," +
                    "\"userEmail\":\"" + Variables.UserEmail + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        public static bool newOnlineCanvas(PPCanvas data, int dropId, int orderId)
        {
            // Offline mode reports success without assigning an online id or saving the record.
            if (Variables.OFFLINE)
            {
                return true;
            }

            // MouldingIndex indexes the shared moulding list directly. The moulding supplies both
            // the price category and the mouldingTypeId sent to the server.
            var moulding = Variables.MouldingList[data.MouldingIndex];

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newCanvas.php"));
            request.ContentType = "application/json";
            request.Method = "POST";
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {

                int mouldingCategory = moulding.mouldingCategory;
                double canvasPriceTotal = 0;
                double sampleDiscount = 0;

                // Wrap type 4 is priced as a framed canvas with a 30% sample discount; every other
                // wrap uses the plain canvas price with 40%. These match the 0.7 and 0.6 sample
                // factors inside those price methods, up to rounding. Here the full price is sent,
                // with the discount as a separate field.
                if (data.WrapType == 4)
                {
                    canvasPriceTotal = Functions.framedCanvasPrice((double)data.Width, (double)data.Height, mouldingCategory, false);
                    if (data.Sample)
                    {
                        sampleDiscount = canvasPriceTotal * 0.3;
                    }
                }
                else
                {
                    canvasPriceTotal = Functions.canvasPrice((double)data.Width, (double)data.Height, false);
                    if (data.Sample)
                    {
                        sampleDiscount = canvasPriceTotal * 0.4;
                    }
                }

                int depthInt = 1;
                // Depth 4 is sent as 2, and every other depth as 1.
                if (data.Depth == 4)
                {
                    depthInt = 2;
                }

                int topColourEnabled = 0;
                int bottomColourEnabled = 0;
                string topColour = "";
                string bottomColour = "";
                // Each enabled flag is 1 only when its colour is set, and the colour is sent in
                // ToHexString form. An unset colour sends an empty string.
                if (data.TopColour != null)
                {
                    topColourEnabled = 1;
                    topColour = data.TopColour.ToHexString();
                }
                if (data.BottomColour != null)
                {
                    bottomColourEnabled = 1;
                    bottomColour = data.BottomColour.ToHexString();
                }
                if (data.MainColour != null)
                {
                    bottomColour = data.MainColour.ToHexString();
                }

                string json = "{\"canvas_width\":\"" + data.Width.ToString() + "\"," +
                    "\"canvas_height\":\"" + data.Height.ToString() + "\"," +
                    "\"canvas_depth\":\"" + depthInt + "\"," +
                    "\"wrap_type\":\"" + data.WrapType.ToString() + "\"," +
                    "\"topColourEnabled\":\"" + topColourEnabled + "\"," +
                    "\"bottomColourEnabled\":\"" + bottomColourEnabled + "\"," +
                    "\"topColour\":\"" + topColour + "\"," +
                    "\"bottomColour\":\"" + bottomColour + "\"," +
                    "\"dropShippingId\":\"" + dropId + "\"," +
                    "\"sample\":\"" + Convert.ToInt32(data.Sample) + "\"," +
                    "\"canvas_finish\":\"1\"," +
                    "\"moulding_id\":\"" + moulding.mouldingTypeId + "\"," +
                    "\"link_orderId\":\"" + orderId + "\"," +
                    "\"link_userId\":\"" + Variables.UserId + "\"," +
                    "\"canvas_amount\":\"" + canvasPriceTotal.ToString() + "\"," +
                    "\"canvas_discount\":\"" + sampleDiscount.ToString() + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                Console.WriteLine(responseText);
                int id;
                // An integer reply is the new online id. It goes into the object and into the
                // stored record, so the next GetLocalData restores it. Any other reply returns
                // false and leaves the record unchanged.
                if (Int32.TryParse(responseText, out id))
                {
                    data.onlineId = id;
                    int key = data.Key;
                    // The setting under data.Key must already exist. The indexer used below
                    // returns null for an unknown key, and setting Value then throws.
                    KeyValueConfigurationCollection settings = 
                        ((AppSettingsSection)_config.GetSection("canvasList")).Settings;

                    // Colours are saved with ToString, and a missing colour is saved as 0, which
                    // GetLocalData reads back as null because the field starts with 0.
                    string topColour = "0";
                    string bottomColour = "0";
                    string mainColour = "0";
                    if (data.TopColour != null)
                    {
                        topColour = data.TopColour.ToString();
                    }
                    if (data.BottomColour != null)
                    {
                        bottomColour = data.BottomColour.ToString();
                    }
                    if (data.MainColour != null)
                    {
                        mainColour = data.MainColour.ToString();
                    }

                    // Rebuilds the full 14-field record in the order GetLocalData parses, ending
                    // with the new id. Changing the order on only one side breaks loading.
                    string savedRecord = data.Location + ";"
                                                    + data.Height.ToString() + ";"
                                                    + data.Width.ToString() + ";"
                                                    + data.Depth.ToString() + ";"
                                                    + data.WrapType.ToString() + ";"
                                                    + data.MouldingIndex.ToString() + ";"
                                                    + Convert.ToInt16(data.Sample).ToString() + ";"
                                                    + data.Zoom.ToString() + ";"
                                                    + data.OffsetX.ToString() + ";"
                                                    + data.OffsetY.ToString() + ";"
                                                    + topColour + ";"
                                                    + bottomColour + ";"
                                                    + mainColour + ";"
                                                    + id.ToString();
                    settings[key.ToString()].Value = savedRecord;
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                    return true;
                }
                return false;
            }
        }

        public static bool newOnlineFrame(PPFrame data, int dropId, int orderId)
        {
            // Follows the same flow as newOnlineCanvas: post the item with its price, then on an
            // integer reply store the id and rewrite the frameList record.
            if (Variables.OFFLINE)
            {
                return true;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newFrame.php"));
            request.ContentType = "application/json";
            request.Method = "POST";

            var moulding = Variables.MouldingList[data.MouldingIndex];
            int mouldingCategory = moulding.mouldingCategory;
            // A floating frame is priced as category 2 whatever the moulding's own category is.
            // framePrice charges that at the mouldingP rate plus the floating cost.
            if (data.Floating)
            {
                mouldingCategory = 2;
            }

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Priced with sample set to false. A sample gets 30% of that price as a separate
                // discount, matching framePrice's own 0.7 sample factor up to rounding.
                double framePriceTotal = Functions.framePrice((double)data.Width, (double)data.Height, (double)data.MatWidth, data.MatColourIndex, mouldingCategory, data.GlassType, false);
                double sampleDiscount = 0;

                if (data.Sample)
                {
                    sampleDiscount = framePriceTotal * 0.3;
                }

                string json = "{\"frame_width\":\"" + data.Width.ToString() + "\"," +
                    "\"frame_height\":\"" + data.Height.ToString() + "\"," +
                    "\"mat_width\":\"" + data.MatWidth.ToString() + "\"," +
                    "\"moulding_id\":\"" + moulding.mouldingTypeId + "\"," +
                    "\"glass_id\":\"" + data.GlassType.ToString() + "\"," +
                    "\"matColourId\":\"" + data.MatColourIndex.ToString() + "\"," +
                    "\"dropShippingId\":\"" + dropId + "\"," +
                    "\"floating\":\"" + Convert.ToInt32(data.Floating) + "\"," +
                    "\"sample\":\"" + Convert.ToInt32(data.Sample) + "\"," +
                    "\"link_orderId\":\"" + orderId + "\"," +
                    "\"link_userId\":\"" + Variables.UserId + "\"," +
                    "\"frame_amount\":\"" + framePriceTotal.ToString() + "\"," +
                    "\"frame_discount\":\"" + sampleDiscount.ToString() + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                Console.WriteLine(responseText);
                int id;
                if (Int32.TryParse(responseText, out id))
                {
                    data.onlineId = id;
                    int key = data.Key;
                    KeyValueConfigurationCollection settings =
                        ((AppSettingsSection)_config.GetSection("frameList")).Settings;

                    // Writes the 13-field frame record in the order GetLocalData parses.
                    string savedRecord = data.Location + ";"
                                                    + data.Height.ToString() + ";"
                                                    + data.Width.ToString() + ";"
                                                    + data.MatWidth.ToString() + ";"
                                                    + data.MouldingIndex.ToString() + ";"
                                                    + data.MatColourIndex.ToString() + ";"
                                                    + data.GlassType.ToString() + ";"
                                                    + Convert.ToInt16(data.Floating).ToString() + ";"
                                                    + Convert.ToInt16(data.Sample).ToString() + ";"
                                                    + data.Zoom.ToString() + ";"
                                                    + data.OffsetX.ToString() + ";"
                                                    + data.OffsetY.ToString() + ";"
                                                    + id.ToString();
                    settings[key.ToString()].Value = savedRecord;
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                    return true;
                }
                return false;
            }
        }
        public static bool newOnlineGlassless(PPGlassless data, int dropId, int orderId)
        {
            if (Variables.OFFLINE)
            {
                return true;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newGlassless.php"));
            request.ContentType = "application/json";
            request.Method = "POST";

            var moulding = Variables.MouldingList[data.MouldingIndex];
            int mouldingCategory = moulding.mouldingCategory;

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Price and posted sizes both use the outer size: width and height plus the border
                // on both sides. A 40 by 50 print with a 5 border is sent as 50 by 60.
                double glasslessPriceTotal = Functions.glasslessPrice((double)(data.Width + data.Borderwidth*2), (double)(data.Height + data.Borderwidth * 2), mouldingCategory, data.PrintType, false);
                double sampleDiscount = 0;

                if (data.Sample)
                {
                    sampleDiscount = glasslessPriceTotal * 0.3;
                }

                string json = "{\"glassless_width\":\"" + (data.Width + data.Borderwidth * 2).ToString() + "\"," +
                    "\"glassless_height\":\"" + (data.Height + data.Borderwidth * 2).ToString() + "\"," +
                    "\"moulding_id\":\"" + moulding.mouldingTypeId + "\"," +
                    "\"dropShippingId\":\"" + dropId + "\"," +
                    "\"sample\":\"" + Convert.ToInt32(data.Sample) + "\"," +
                    "\"printTypeId\":\"" + data.PrintType.ToString() + "\"," +
                    "\"hangingTypeId\":\"" + data.WireType.ToString() + "\"," +
                    "\"link_orderId\":\"" + orderId + "\"," +
                    "\"link_userId\":\"" + Variables.UserId + "\"," +
                    "\"glassless_amount\":\"" + glasslessPriceTotal.ToString() + "\"," +
                    "\"glassless_discount\":\"" + sampleDiscount.ToString() + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                Console.WriteLine(responseText);
                int id;
                if (Int32.TryParse(responseText, out id))
                {
                    data.onlineId = id;
                    int key = data.Key;
                    KeyValueConfigurationCollection settings =
                        ((AppSettingsSection)_config.GetSection("glasslessList")).Settings;

                    // The saved record keeps the inner width, height and border width separately,
                    // so loading restores the values as entered rather than the outer size.
                    string savedRecord = data.Location + ";"
                                                    + data.Height.ToString() + ";"
                                                    + data.Width.ToString() + ";"
                                                    + data.Borderwidth.ToString() + ";"
                                                    + data.MouldingIndex.ToString() + ";"
                                                    + data.BorderColourIndex.ToString() + ";"
                                                    + data.PrintType.ToString() + ";"
                                                    + data.WireType.ToString() + ";"
                                                    + Convert.ToInt16(data.Sample).ToString() + ";"
                                                    + data.Zoom.ToString() + ";"
                                                    + data.OffsetX.ToString() + ";"
                                                    + data.OffsetY.ToString() + ";"
                                                    + id.ToString();
                    settings[key.ToString()].Value = savedRecord;
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                    return true;
                }
                return false;
            }
        }

        public static int newOnlineMultiFrame(PPMulti data, int dropId, int orderId)
        {
            // Offline mode returns 1 without contacting the server or saving anything.
            if (Variables.OFFLINE)
            {
                return 1;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newMultiFrame.php"));
            request.ContentType = "application/json";
            request.Method = "POST";

            var moulding = Variables.MouldingList[data.MouldingIndex];
            int mouldingCategory = moulding.mouldingCategory;
            if (data.Floating)
            {
                mouldingCategory = 2;
            }

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Pricing uses the shared Variables.multiFrameMatWidthForPrice as the mat width,
                // with sample set to false. The 30% sample discount is sent separately.
                double framePriceTotal = Functions.framePrice((double)data.Width, (double)data.Height, Variables.multiFrameMatWidthForPrice, data.MatColourIndex, mouldingCategory, data.GlassType, false);
                double sampleDiscount = 0;

                if (data.Sample)
                {
                    sampleDiscount = framePriceTotal * 0.3;
                }

                string json = "{\"multiFrame_width\":\"" + data.Width.ToString() + "\"," +
                    "\"multiFrame_height\":\"" + data.Height.ToString() + "\"," +
                    "\"moulding_id\":\"" + moulding.mouldingTypeId + "\"," +
                    "\"glass_id\":\"" + data.GlassType.ToString() + "\"," +
                    "\"matColourId\":\"" + data.MatColourIndex.ToString() + "\"," +
                    "\"dropShippingId\":\"" + dropId + "\"," +
                    "\"floating\":\"" + Convert.ToInt32(data.Floating) + "\"," +
                    "\"sample\":\"" + Convert.ToInt32(data.Sample) + "\"," +
                    "\"link_orderId\":\"" + orderId + "\"," +
                    "\"link_userId\":\"" + Variables.UserId + "\"," +
                    "\"multiFrame_amount\":\"" + framePriceTotal.ToString() + "\"," +
                    "\"multiFrame_discount\":\"" + sampleDiscount.ToString() + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                Console.WriteLine(responseText);
                int id;
                if (Int32.TryParse(responseText, out id))
                {
                    // Unlike the other product methods, this returns the new id, or -1 on failure.
                    // That id is the value newOnlineMultiFrameOpening sends as multiFrameId for
                    // each opening.
                    data.onlineId = id;
                    int key = data.Key;
                    KeyValueConfigurationCollection settings =
                        ((AppSettingsSection)_config.GetSection("multiList")).Settings;

                    string savedRecord = data.Height.ToString() + ";"
                                    + data.Width.ToString() + ";"
                                    + data.MouldingIndex.ToString() + ";"
                                    + data.MatColourIndex.ToString() + ";"
                                    + data.GlassType.ToString() + ";"
                                    + Convert.ToInt16(data.Floating).ToString() + ";"
                                    + Convert.ToInt16(data.Sample).ToString() + ";"
                                    + id.ToString();

                    // Each opening is appended as a pipe-separated segment in the 9-field order
                    // GetLocalData reads. -1 is written as its online id, whatever the opening's
                    // onlineId is at the time.
                    foreach (PPMultiOpening op in data.Openings)
                    {
                        savedRecord = savedRecord + "|" + op.Location + ";"
                                                    + op.XPos.ToString() + ";"
                                                    + op.YPos.ToString() + ";"
                                                    + op.Width.ToString() + ";"
                                                    + op.Height.ToString() + ";"
                                                    + op.Zoom.ToString() + ";"
                                                    + op.OffsetX.ToString() + ";"
                                                    + op.OffsetY.ToString() + ";-1";
                    }
                    settings[key.ToString()].Value = savedRecord;
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                    return id;
                }
                return -1;
            }
        }

        public static bool newOnlineMultiFrameOpening(PPMultiOpening data, int id)
        {
            // Offline mode reports success without setting onlineId.
            if (Variables.OFFLINE)
            {
                return true;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newMultiFrameOpening.php"));
            request.ContentType = "application/json";
            request.Method = "POST";

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Sends the opening's size and position with the parent's id as multiFrameId.
                // Location, zoom and offsets are not sent.
                string json = "{\"opening_width\":\"" + data.Width.ToString() + "\"," +
                    "\"opening_height\":\"" + data.Height.ToString() + "\"," +
                    "\"opening_x\":\"" + data.XPos.ToString() + "\"," +
                    "\"opening_y\":\"" + data.YPos.ToString() + "\"," +
                    "\"multiFrameId\":\"" + id.ToString() + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                Console.WriteLine(responseText);
                int newId;
                // An integer reply sets the opening's onlineId in memory only. Nothing is written
                // to the configuration, so the saved record keeps -1.
                if (Int32.TryParse(responseText, out newId))
                {
                    data.onlineId = newId;

                    return true;
                }
                return false;
            }
        }

        public static bool newOnlineMount(PPMount data, int dropId, int orderId)
        {
            if (Variables.OFFLINE)
            {
                return true;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newMount.php"));
            request.ContentType = "application/json";
            request.Method = "POST";

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // The quantity is the number of images. The bare mount price uses it both to pick
                // the rate tier and as the multiplier.
                int qty = data.images.Count;
                double mountPriceTotal = Functions.mountPrice((double)data.Width, (double)data.Height, data.images.Count);

                int spot = 0;
                foreach (PPMountImage print in data.images)
                {
                    // Mount type 1 adds nothing. Type 2 multiplies the running total by 1.1 only
                    // on the first image, before any print price is added, so the 10% covers the
                    // bare mount alone. With no images neither step runs, and mountPrice has
                    // already returned 0.
                    if (data.MountType == 1)
                    {
                        //mounted 
                    }
                    else if (data.MountType == 2 && spot == 0)
                    {
                        //Double Mounted: 10% of the bare mount, once
                        mountPriceTotal = mountPriceTotal * 1.1;
                    }

                    string location = print.Location;
                    // A print is charged only for an image whose location is non-empty and names
                    // an existing file. Each such image adds one mountPrintPrice for the opening
                    // size. With three images, type 2 and two existing files, the total is bare
                    // price × 1.1 + 2 × print price.
                    if (location != "" )
                    {
                        if (File.Exists(location))
                        {
                            mountPriceTotal += Functions.mountPrintPrice((double)data.OpeningWidth, (double)data.OpeningHeight, data.PrintType);
                        }
                    }
                    spot++;
                }

                // The logo fields and the discount are fixed values in the body.
                string json = "{\"mount_openingWidth\":\"" + data.OpeningWidth.ToString() + "\"," +
                    "\"mount_openingHeight\":\"" + data.OpeningHeight.ToString() + "\"," +
                    "\"mount_width\":\"" + data.Width.ToString() + "\"," +
                    "\"mount_height\":\"" + data.Height.ToString() + "\"," +
                    "\"mount_type\":\"" + data.MountType.ToString() + "\"," +
                    "\"mount_assembly\":\"" + data.AssemblyType.ToString() + "\"," +
                    "\"mount_printType\":\"" + data.PrintType.ToString() + "\"," +
                    "\"mount_colour\":\"" + data.MatColourIndex.ToString() + "\"," +
                    "\"mount_logo\":\"0\"," +
                    "\"mount_logoOrientation\":\"1\"," +
                    "\"mount_logoPosition\":\"1\"," +
                    "\"mount_qty\":\"" + qty.ToString() + "\"," +
                    "\"link_orderId\":\"" + orderId + "\"," +
                    "\"link_userId\":\"" + Variables.UserId + "\"," +
                    "\"mount_amount\":\"" + mountPriceTotal.ToString() + "\"," +
                    "\"dropShippingId\":\"" + dropId + "\"," +
                    "\"mount_discount\":\"0\"}"
                    ;
                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                Console.WriteLine(responseText);
                int id;
                // A reply of 0 counts as failure even though it parses. Any other integer becomes
                // the online id and is saved.
                if (Int32.TryParse(responseText, out id))
                {
                    if (id==0)
                    {
                        return false;
                    }

                    data.onlineId = id;
                    int key = data.Key;
                    KeyValueConfigurationCollection settings =
                        ((AppSettingsSection)_config.GetSection("mountList")).Settings;

                    // The record starts with the 9 mount fields, width first, ending in the new
                    // id. One pipe-separated location per image follows, matching what
                    // GetLocalData splits.
                    string savedRecord = data.Width.ToString() + ";"
                    + data.Height.ToString() + ";"
                    + data.OpeningWidth.ToString() + ";"
                    + data.OpeningHeight.ToString() + ";"
                    + data.MatColourIndex.ToString() + ";"
                    + data.PrintType.ToString() + ";"
                    + data.AssemblyType.ToString() + ";"
                    + data.MountType.ToString() + ";"
                    + id.ToString();

                    foreach (PPMountImage image in data.images)
                    {
                        savedRecord = savedRecord + "|" + image.Location;
                    }
                    settings[key.ToString()].Value = savedRecord;
                    _config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                    return true;
                }
                return false;
            }
        }
        public static int newOnlinePayment(int orderId, decimal paymentAmount, string stripeId)
        {
            if (Variables.OFFLINE)
            {
                return 1;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newPayment.php"));
            request.ContentType = "application/json";
            request.Method = "POST";

            string json = "";
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // paymentType is always sent as 0, and the payment reference string goes in
                // unchanged. paymentAmount uses decimal.ToString under the current culture. The
                // method returns the server's integer id, -1 for any other reply, and 1 when
                // offline.
                json = "{\"linkOrderId\":\"" + orderId.ToString() + "\"," +
                    "\"paymentAmount\":\"" + paymentAmount.ToString() + "\"," +
                    "\"paymentType\":\"" + 0 + "\"," +
                    "\"stripeId\":\"" + stripeId + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                int id;
                if (Int32.TryParse(responseText, out id))
                {

                    return id;
                }
            }

            return -1;
        }
        public static int newOnlineDropShippingAddress(string name, string phone, string line1, string line2, string suburb, string state, string postcode, string email)
        {
            if (Variables.OFFLINE)
            {
                return 1;
            }

            var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/newDropShippingAddress.php"));
            request.ContentType = "application/json";
            request.Method = "POST";
            string json = "";
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Every free-text field is JSON-escaped, including the postcode, which stays a
                // string. The method returns the new address id, -1 for a non-integer reply, or 1
                // offline; network errors propagate.
                json = "{\"dropShipping_name\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(name) + "\"," +
                    "\"dropShipping_phone\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(phone) + "\"," +
                    "\"dropShipping_line1\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(line1) + "\"," +
                    "\"dropShipping_line2\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(line2) + "\"," +
                    "\"dropShipping_suburb\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(suburb) + "\"," +
                    "\"dropShipping_state\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(state) + "\"," +
                    "\"dropShipping_email\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(email) + "\"," +
                    "\"dropShipping_postcode\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(postcode) + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var responseText = streamReader.ReadToEnd();
                int id;
                if (Int32.TryParse(responseText, out id))
                {
                    return id;
                }
            }

            return -1;
        }



        //Handles uploading of data to the amazon S3 cloud
        public static bool uploadToAmazon(byte[] dataBytes, string objectKey)
        {
            // The old client is disposed before a new one is created, so each upload builds a
            // fresh client. The null-conditional call covers the first upload, when no client
            // exists yet.
            s3Client?.Dispose();
            // The storage keys are not held by the program: the AWS SDK reads them from this
            // machine's own AWS settings (environment variables or profile).
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(ServerSetting)))
            {
                s3Client = new Amazon.S3.AmazonS3Client(bucketRegion);
            }
            // The server setting points the S3 client at that server, path style, unsigned.
            else
            {
                s3Client = new Amazon.S3.AmazonS3Client(new Amazon.Runtime.AnonymousAWSCredentials(), new AmazonS3Config { ServiceURL = ServerUrl("https://s3.amazonaws.com/"), ForcePathStyle = true });
            }

            // Result blocks the calling thread until the upload finishes. UploadFileAsync catches
            // every exception and returns false, so this call yields true or false.
            return UploadFileAsync(dataBytes, objectKey).Result;
        }

        //Uploads a file to amazon
        private static async Task<bool> UploadFileAsync(byte[] dataBytes, string keyName)
        {
            try
            {
                // TransferUtility uses the client uploadToAmazon has just created. The
                // MemoryStream wraps the caller's array, and the using block keeps it open until
                // the awaited upload completes.
                var fileTransferUtility = new TransferUtility(s3Client);

                using (System.IO.Stream inputStream = new MemoryStream(dataBytes))
                {
                    // Upload the data     
                    await fileTransferUtility.UploadAsync(inputStream, bucketName, keyName);

                }
                return true;
                
            }
            catch (AmazonS3Exception e)
            {
                // S3 service errors and all other exceptions are logged with different messages,
                // but both return false; the caller sees only the boolean.
                Console.WriteLine(
                        "Error encountered on server. Message:'{0}' when writing an object", e.Message);
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    "Unknown encountered on server. Message:'{0}' when writing an object", e.Message);
                return false;
                
            }
        }

        public static void updateUploadStatus(string productType, int productId, int tries = 3)
        {
            // Any exception, from the network call or from reading the reply, sends control to the
            // catch, which may retry.
            try
            {
                var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/updateUploadStatus.php"));
                request.ContentType = "application/json";
                request.Method = "POST";
                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    json = "{\"linkUserId\":\"" + Variables.UserId + "\"," +
                        "\"productType\":\"" + productType + "\"," +
                        "\"productId\":\"" + productId.ToString() + "\"}";

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    // The reply is only logged; its content does not affect the method.
                    var responseText = streamReader.ReadToEnd();
                    Console.WriteLine(responseText);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("updateUploadStatus " + ex.Message);
                // Each failure waits one second and calls again with tries − 1. The default of 3
                // allows up to three attempts with two waits, and a value of 1 or less means one
                // attempt. The final failure is swallowed, so callers cannot tell whether the
                // status was recorded.
                if (tries > 1)
                {
                    Task.Delay(1000).Wait();
                    updateUploadStatus(productType, productId, tries - 1);
                }
            }

            
        }
        public static void orderUploaded(int orderId)
        {
            // Makes a single attempt with no retry. Any exception is logged and swallowed, and the
            // reply is only printed.
            try
            {
                var request = WebRequest.Create(ServerUrl("https://www.frameorders.example/appConn3/orderUploaded.php"));
                request.ContentType = "application/json";
                request.Method = "POST";
                string json = "";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    json = "{\"userId\":\"" + Variables.UserId + "\"," +
                        "\"orderId\":\"" + orderId.ToString() + "\"}";

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var responseText = streamReader.ReadToEnd();
                    Console.WriteLine(responseText);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("orderUploaded " + ex.Message);
            }
        }
    }
}
