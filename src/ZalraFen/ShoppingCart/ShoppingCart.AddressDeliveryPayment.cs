/*
 * Runs the shipping and payment steps of the cart screen, keeping the user's delivery, signature,
 * queue-jump, payment and dropshipping-address choices in the shared app configuration as they
 * change. Each checkbox or radio handler updates the in-memory flags, calls setupAmounts to
 * refresh the totals, then saves the matching setting and refreshes the appSettings section so
 * later reads see it. The continue and back buttons move between a shipping grid and a payment
 * grid, and the payment step ends in sendData. getPostage builds a JSON quote request from the box
 * count, volume, weight and destination address, picks a carrier price from the reply, adjusts it,
 * and stores it in shippingTotal before recomputing the amounts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using ZalraFen.ShoppingCart.Models;

namespace ZalraFen.ShoppingCart;

public partial class ShoppingCart : UserControl
{
    /// <summary>
    /// Holds the same Configuration object as Variables._config, so settings written here are seen
    /// by any other code using that object.
    /// </summary>
    private Configuration _config = Variables._config;
    /// <summary>
    /// Starts as an empty list; the property has no setter, so callers change its contents but
    /// never swap the list itself.
    /// </summary>
    public List<ShoppingCartItem> ShoppingCartList { get; } = [];
    private bool deliveryStandardBool = true;
    /// <summary>
    /// Fraction used for the queue-jump figure; the constructor shows it as a percent, so 0.1
    /// appears as 10%.
    /// </summary>
    private double jumpPercent = 0.1;

    public ShoppingCart()
    {
        InitializeComponent();
        cardNumberText.Content = "Pay with card ending in " + Variables.Last4;
        queueJumpAmount.Content = (jumpPercent * 100).ToString() + "%";

        // The screen starts on its defaults (standard delivery, no signature, no queue jump, card),
        // so the saved choices that sendData reads start on them too; setupAddress saves them.
        _config.AppSettings.Settings["deliveryType"].Value = "";
        // Settings are changed in memory here and only written to disk when setupAddress saves
        // them a few lines below.
        _config.AppSettings.Settings["signOnDelivery"].Value = "";
        _config.AppSettings.Settings["queueJump"].Value = "";
        _config.AppSettings.Settings["paymentCC"].Value = "1";
        // Shows the first right-hand view, then fills the address labels; setupAddress also saves
        // the reset choices above.
        setupRightView(0);
        setupAddress();

        // With an order id already set (anything but -1), the screen skips user input and sends
        // the data at once, passing true where the continue button passes false.
        if (Variables.onlineOrderId != -1)
        {
            loadingOverlay.IsVisible = true;    
            loadingText.Content = "Sending product data.";
            sendData(true);
        }
    }

    private void setupAddress()
    {
        // A non-empty first dropshipping line is the single test for a dropshipping address being
        // in use; the edit popup and getPostage use the same test, and deleting clears it to "".
        if (_config.AppSettings.Settings["dropShippingAddressLine1"].Value != "")
        {
            shippingAddressLine1.Content = _config.AppSettings.Settings["dropShippingAddressLine1"].Value;
            // Lines join the second address line and suburb with a comma, and the state and
            // postcode with a space, e.g. "Unit 2, Sampleton" and "QLD 4000".
            shippingAddressLine2.Content = _config.AppSettings.Settings["dropShippingAddressLine2"].Value + ", " + _config.AppSettings.Settings["dropShippingAddressSuburb"].Value;
            shippingState.Content = _config.AppSettings.Settings["dropShippingAddressState"].Value + " " + _config.AppSettings.Settings["dropShippingAddressPostcode"].Value;
            shippingName.Content = _config.AppSettings.Settings["dropShippingName"].Value;
            shippingPhone.Content = _config.AppSettings.Settings["dropShippingPhone"].Value + " " + _config.AppSettings.Settings["dropShippingEmail"].Value;
            DeleteAddressText.IsVisible = true;
            EditAddressText.Text = "Edit Dropshipping Address";
        }
        else
        {
            shippingAddressLine1.Content = _config.AppSettings.Settings["shippingAddressLine1"].Value;
            shippingAddressLine2.Content = _config.AppSettings.Settings["shippingAddressLine2"].Value + ", " + _config.AppSettings.Settings["shippingAddressSuburb"].Value;
            shippingState.Content = _config.AppSettings.Settings["shippingAddressState"].Value + " " + _config.AppSettings.Settings["shippingAddressPostcode"].Value;
            // Without a dropshipping address, the label shows the account's business, phone and
            // email instead of a recipient name.
            shippingName.Content = _config.AppSettings.Settings["userBusiness"].Value;
            shippingPhone.Content = _config.AppSettings.Settings["userContactPhone"].Value + " " + _config.AppSettings.Settings["userEmail"].Value;
            DeleteAddressText.IsVisible = false;
            EditAddressText.Text = "Add Dropshipping address";
        }
        // Save with Modified writes only changed settings to the file; RefreshSection then makes
        // ConfigurationManager reread appSettings, and this same pair follows every setting change
        // in the file.
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
    }

    private void ContinueButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // The visible grid is the wizard step: on the payment step this sends the order, otherwise
        // it moves to payment.
        if (paymentGrid.IsVisible)
        {
            loadingOverlay.IsVisible = true;
            loadingText.Content = "Sending product data.";
            sendData(false);
        } else
        {
            shippingGrid.IsVisible = false;
            // Reads both colours from the theme dictionary of the window for the theme variant now
            // in use, so the step labels follow the theme.
            ResourceDictionary theme = (ResourceDictionary)((ResourceDictionary)Variables.MainWindow.Resources)
                .ThemeDictionaries[Application.Current.ActualThemeVariant];
            SolidColorBrush active = new SolidColorBrush(Color.Parse(theme["Level4Brush"].ToString()), 1);
            SolidColorBrush inactive = new SolidColorBrush(Color.Parse(theme["Level6Brush"].ToString()), 1);
            // The shipping tab takes the Level4 colour and the payment tab the Level6 colour; the
            // back button swaps them again.
            shippingMenu.Foreground = active;
            shippingMenuLine.Fill = active;
            
            paymentGrid.IsVisible = true;
            paymentMenu.Foreground = inactive;
            paymentMenuLine.Fill = inactive;
            // After this label change the next press finds the payment grid visible and takes the
            // send branch.
            continueButton.Content = "Complete Order";

            // Card fees are set up each time the payment step is entered, as well as when the card
            // choice changes.
            setupCardFees();
        }
    }

    private void BackButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (paymentGrid.IsVisible)
        {
            ResourceDictionary theme = (ResourceDictionary)((ResourceDictionary)Variables.MainWindow.Resources)
                .ThemeDictionaries[Application.Current.ActualThemeVariant];
            SolidColorBrush active = new SolidColorBrush(Color.Parse(theme["Level4Brush"].ToString()), 1);
            SolidColorBrush inactive = new SolidColorBrush(Color.Parse(theme["Level6Brush"].ToString()), 1);
            
            paymentGrid.IsVisible = false;
            paymentMenu.Foreground = active;
            paymentMenuLine.Fill = active;
            
            shippingGrid.IsVisible = true;
            shippingMenu.Foreground = inactive;
            shippingMenuLine.Fill = inactive;
            
            continueButton.Content = "Continue to Payment";
        } else
        {
            // The product editor is created once on first use and kept in Variables, so later
            // visits reuse the same editor and its state.
            if (Variables.ProductEdit == null)
            {
                Variables.ProductEdit = new ProductEdit.ProductEditor();
            }
            Variables.MainWindow.changeContent(Variables.ProductEdit);
        }
    }

    /// <summary>
    /// Copies the popup's fields into the dropshipping settings and saves them; a suburb must be
    /// selected, since its Name and StateShort are read from the cast SelectedItem and a null
    /// selection throws.
    /// </summary>
    public void addressSaved()
    {
        _config.AppSettings.Settings["dropShippingAddressLine1"].Value = addressPopup.addressLine1.Text;
        _config.AppSettings.Settings["dropShippingAddressLine2"].Value = addressPopup.addressLine2.Text;
        _config.AppSettings.Settings["dropShippingAddressSuburb"].Value = ((AddressPopup.Location)addressPopup.addressSuburb.SelectedItem).Name.ToString();
        // The state is taken from the chosen suburb entry, not typed separately.
        _config.AppSettings.Settings["dropShippingAddressState"].Value = ((AddressPopup.Location)addressPopup.addressSuburb.SelectedItem).StateShort.ToString();
        _config.AppSettings.Settings["dropShippingAddressPostcode"].Value = addressPopup.addressPostcode.Text;
        _config.AppSettings.Settings["dropShippingName"].Value = addressPopup.addressName.Text;
        _config.AppSettings.Settings["dropShippingPhone"].Value = addressPopup.addressPhone.Text;
        _config.AppSettings.Settings["dropShippingEmail"].Value = addressPopup.addressEmail.Text;
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
        
        shippingAddressLine1.Content = _config.AppSettings.Settings["dropShippingAddressLine1"].Value;
        shippingAddressLine2.Content = _config.AppSettings.Settings["dropShippingAddressLine2"].Value + ", " + _config.AppSettings.Settings["dropShippingAddressSuburb"].Value;
        shippingState.Content = _config.AppSettings.Settings["dropShippingAddressState"].Value + " " + _config.AppSettings.Settings["dropShippingAddressPostcode"].Value;
        shippingName.Content = _config.AppSettings.Settings["dropShippingName"].Value;
        shippingPhone.Content = _config.AppSettings.Settings["dropShippingPhone"].Value + " " + _config.AppSettings.Settings["dropShippingEmail"].Value;
        EditAddressText.Text = "Edit Dropshipping Address";
        DeleteAddressText.IsVisible = true;
        
        // setupAddress rewrites the same labels from the saved values and saves the configuration
        // again; the amounts are then recomputed because the destination has changed.
        setupAddress();
        setupAmounts(0, false);
    }
    
    private void EditAddress_OnTapped(object? sender, TappedEventArgs e)
    {
        // The popup is shown and laid out first: before its first showing the postcode box is not
        // set up yet and loses a text given to it.
        addressPopupBorder.IsVisible = true;
        TopLevel.GetTopLevel(this)?.UpdateLayout();
        if (_config.AppSettings.Settings["dropShippingAddressLine1"].Value != "")
        {
            addressPopup.addressName.Text = _config.AppSettings.Settings["dropShippingName"].Value;
            addressPopup.addressPhone.Text = _config.AppSettings.Settings["dropShippingPhone"].Value;
            addressPopup.addressLine1.Text = _config.AppSettings.Settings["dropShippingAddressLine1"].Value;
            addressPopup.addressLine2.Text = _config.AppSettings.Settings["dropShippingAddressLine2"].Value;
            addressPopup.addressPostcode.Text = _config.AppSettings.Settings["dropShippingAddressPostcode"].Value;
            // The suburb selection is cleared even when a saved address is loaded, so the user
            // picks it again before saving.
            addressPopup.addressSuburb.SelectedItem = null;
            addressPopup.addressEmail.Text = _config.AppSettings.Settings["dropShippingEmail"].Value;
        }
        else
        {
            addressPopup.addressName.Text = "";
            addressPopup.addressPhone.Text = "";
            addressPopup.addressLine1.Text = "";
            addressPopup.addressLine2.Text = "";
            addressPopup.addressPostcode.Text = "";
            addressPopup.addressSuburb.SelectedItem = null;
            addressPopup.addressEmail.Text = "";
        }
        addressPopupBorder.IsVisible = true;
    }
    private void DeleteAddress_OnTapped(object? sender, TappedEventArgs e)
    {
        // Clearing every field, including the first line, switches all address readers back to the
        // account shipping address.
        _config.AppSettings.Settings["dropShippingAddressLine1"].Value = "";
        _config.AppSettings.Settings["dropShippingAddressLine2"].Value = "";
        _config.AppSettings.Settings["dropShippingAddressSuburb"].Value = "";
        _config.AppSettings.Settings["dropShippingAddressState"].Value = "";
        _config.AppSettings.Settings["dropShippingAddressPostcode"].Value = "";
        _config.AppSettings.Settings["dropShippingName"].Value = "";
        _config.AppSettings.Settings["dropShippingPhone"].Value = "";
        _config.AppSettings.Settings["dropShippingEmail"].Value = "";
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
        setupAddress();
        setupAmounts(0, false);
    }
    
    private void DeliveryStandard_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        // Events raised before the control has finished initializing are ignored, so loading the
        // screen does not save settings.
        if (!((RadioButton)sender).IsInitialized) return;
        // When a signature is wanted, the signature tick follows the delivery type: choosing
        // standard ticks the standard signature box and unticks the express one.
        if (deliverySign)
        {
            if (deliveryStandard.IsChecked.Value == true)
            {
                // The signature handlers are detached while the boxes are set; otherwise unticking
                // the express box would run its handler, set deliverySign to false and save "0",
                // undoing the signature choice.
                deliveryStandardSign.IsCheckedChanged -= DeliveryStandardSign_OnIsCheckedChanged;
                deliveryExpressSign.IsCheckedChanged -= DeliveryExpressSign_OnIsCheckedChanged;

                deliveryStandardSign.IsChecked = true;
                deliveryExpressSign.IsChecked = false;

                deliveryStandardSign.IsCheckedChanged += DeliveryStandardSign_OnIsCheckedChanged;
                deliveryExpressSign.IsCheckedChanged += DeliveryExpressSign_OnIsCheckedChanged;
            }
        }
        
        if (deliveryStandard != null)
        {
            if (deliveryStandard.IsChecked!.Value)
            {
                deliveryStandardBool = true;
                deliveryExpressBool = false;
                setupAmounts(0, false);

                // deliveryType codes written by the three delivery handlers: "1" standard, "2"
                // express, "0" pickup.
                _config.AppSettings.Settings["deliveryType"].Value = "1";
                _config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
            }
        }
    }

    /// <summary>
    /// Mirrors the standard handler: choosing express moves the signature tick to the express box
    /// with the handlers detached.
    /// </summary>
    private void DeliveryExpress_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsInitialized) return;

        if (deliverySign)
        {
            if (deliveryExpress.IsChecked.Value == true)
            {
                deliveryStandardSign.IsCheckedChanged -= DeliveryStandardSign_OnIsCheckedChanged;
                deliveryExpressSign.IsCheckedChanged -= DeliveryExpressSign_OnIsCheckedChanged;

                deliveryStandardSign.IsChecked = false;
                deliveryExpressSign.IsChecked = true;

                deliveryStandardSign.IsCheckedChanged += DeliveryStandardSign_OnIsCheckedChanged;
                deliveryExpressSign.IsCheckedChanged += DeliveryExpressSign_OnIsCheckedChanged;
            }
        }

        if (deliveryExpress != null)
        {
            if (deliveryExpress.IsChecked!.Value)
            {
                deliveryExpressBool = true;
                deliveryStandardBool = false;
                setupAmounts(0, false);
                
                _config.AppSettings.Settings["deliveryType"].Value = "2";
                _config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
            }
        }
    }

    /// <summary>
    /// Pickup clears both delivery flags and leaves the signature boxes as they are.
    /// </summary>
    private void DeliveryPickup_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsInitialized) return;
        if (deliveryPickup != null)
        {
            if (deliveryPickup.IsChecked!.Value)
            {
                deliveryStandardBool = false;
                deliveryExpressBool = false;
                setupAmounts(0, false);
                
                _config.AppSettings.Settings["deliveryType"].Value = "0";
                _config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
            }
        }
    }

    private void DeliveryQueue_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!((CheckBox)sender).IsInitialized) return;
        // jump follows the checkbox; the totals are recomputed before the choice is saved.
        if (deliveryQueue != null && deliveryQueue.IsChecked.Value)
        {
            jump = true;
        } else
        {
            jump = false;
        }
        
        setupAmounts(0, false);

        // Convert.ToInt32 turns true into 1 and false into 0, so the setting holds "1" or "0".
        _config.AppSettings.Settings["queueJump"].Value = Convert.ToInt32(jump).ToString();
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
    }

    /// <summary>
    /// Both signature boxes write the same deliverySign flag and signOnDelivery setting, so the box
    /// that changed last decides the value.
    /// </summary>
    private void DeliveryStandardSign_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!((CheckBox)sender).IsInitialized) return;

        if (deliveryStandardSign != null && deliveryStandardSign.IsChecked.Value)
        {
            deliverySign = true;
        }
        else
        {
            deliverySign = false;
        }
        
        setupAmounts(0, false);

        _config.AppSettings.Settings["signOnDelivery"].Value = Convert.ToInt32(deliverySign).ToString();
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
    }
    
    private void DeliveryExpressSign_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!((CheckBox)sender).IsInitialized) return;

        if (deliveryExpressSign != null && deliveryExpressSign.IsChecked.Value)
        {
            deliverySign = true;
        }
        else
        {
            deliverySign = false;
        }
        
        setupAmounts(0, false);

        _config.AppSettings.Settings["signOnDelivery"].Value = Convert.ToInt32(deliverySign).ToString();
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
    }

    /// <summary>
    /// paymentCC is "1" while the card option is checked and "0" otherwise; when the card button is
    /// unchecked its own handler runs and writes "0".
    /// </summary>
    private void PaymentCreditCard_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsInitialized) return;
        bool cc = false;
        if (paymentCreditCard != null && paymentCreditCard.IsChecked.Value)
        {
            cc = true;
        } else
        {
            cc = false;
        }

        _config.AppSettings.Settings["paymentCC"].Value = Convert.ToInt32(cc).ToString();
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
        
        setupCardFees();
    }

    /// <summary>
    /// Beyond the initialization guard this handler does nothing; the card handler covers the
    /// setting.
    /// </summary>
    private void PaymentDirectDeposit_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsInitialized) return;
    }
    
    /// <summary>
    /// Being async void, callers cannot await it: the quote arrives later through shippingTotal and
    /// setupAmounts, and an earlier result can still be on screen meanwhile.
    /// </summary>
    private async void getPostage(double totalVolume, int boxCount, double weight, bool AusPost, bool express)
    {
        // Treats totalVolume as one cube and takes its edge (cube root), then divides that edge by
        // the cube root of the box count, so the boxes share the volume evenly. Example: 1,000,000
        // with 2 boxes gives 100 / 100 = 1, then 1 / 1.26 = 0.794 per side for each package.
        double len = Math.Pow(totalVolume, 0.3333333333);
        len = len / 100;
        len = len / Math.Pow(boxCount, 0.3333333333);
        // Weight is shared evenly too, e.g. 10 over 2 boxes gives 5 per package.
        weight = weight / boxCount;

        string packages = "";
        for (int i = 0; i < boxCount; i++)
        {
            // A comma goes before every package but the first, giving "{...},{...}" inside the
            // packages array.
            if (i > 0) packages += ",";
            // Builds the package objects as raw JSON text, the numbers in the invariant culture so
            // that a culture with a decimal comma still gives valid JSON numbers.
            packages +=
                "{\r\n            \"weight\": " + weight.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\r\n            \"height\": " + len.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                ",\r\n            \"width\": " + len.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\r\n            \"length\": " + len.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\r\n            \"package_name\": \"Package\"\r\n        }\r\n";
        }

        // The destination is the dropshipping address when one is set, else the account shipping
        // address; city is sent empty and country as AU.
        var destination = "";
        if (_config.AppSettings.Settings["dropShippingAddressLine1"].Value != "")
        {
            // The config values are escaped as they go into the JSON, so a quote or backslash in
            // an address field stays inside its string.
            destination =
                "\"street\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["dropShippingAddressLine1"].Value) + " " +
                System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["dropShippingAddressLine2"].Value) +
                "\",\"suburb\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["dropShippingAddressSuburb"].Value) +
                "\",\"city\":\"\",\"state\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["dropShippingAddressState"].Value) +
                "\",\"post_code\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["dropShippingAddressPostcode"].Value) +
                "\",\"country_code\":\"AU\"";
        }
        else
        {
            destination =
                "\"street\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["shippingAddressLine1"].Value) + " " +
                System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["shippingAddressLine2"].Value) +
                "\",\"suburb\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["shippingAddressSuburb"].Value) +
                "\",\"city\":\"\",\"state\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["shippingAddressState"].Value) +
                "\",\"post_code\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(_config.AppSettings.Settings["shippingAddressPostcode"].Value) +
                "\",\"country_code\":\"AU\"";
        }

        // A new HttpClient is made for each quote.
        var client = new HttpClient();
        var request =
            new HttpRequestMessage(HttpMethod.Post, Functions.ServerUrl("https://api.starshipit.com/api/deliveryservices"));

        // The request carries two key headers that the delivery service needs to accept it.
        request.Headers.Add("StarShipIT-Api-Key", "YOUR_STARSHIPIT_API_KEY");
        request.Headers.Add("Ocp-Apim-Subscription-Key", "YOUR_SUBSCRIPTION_KEY");

        // bool.ToString gives "True" or "False"; lowercasing makes it the JSON literal true or
        // false.
        var sign = deliverySign.ToString().ToLower();

        // The sender address is fixed in the body; include_pricing asks for prices with each
        // service and no_cache asks for a fresh quote.
        var content =
            new StringContent(
                "{\"sender\":{\"street\":\"1 Sample Street\",\"suburb\":\"Sampleton\",\"city\":null,\"state\":\"QLD\",\"post_code\":\"4000\",\"country_code\":\"AU\"},\"destination\":{" +
                destination +
                "},\"packages\":[" +
                packages +
                "],\"declared_value\":0.00,\"return_order\":false,\"include_pricing\":true,\"no_cache\":true,\"signature_required\":" +
                sign +
                ",\"authority_to_leave\":null,\"insurance_value\":null,\"currency\":\"AUD\"}");

        request.Content = content;
        request.Content.Headers.ContentType =
            new MediaTypeHeaderValue("application/json");
        HttpResponseMessage response;
        try
        {
            // Exceptions from the send itself or from a non-success status both land in the catch
            // below.
            response = await client.SendAsync(request);
            // A non-success status or no network ends the quote here: shippingTotal keeps its
            // previous value, and the user is told the postage could not be quoted.
            response.EnsureSuccessStatusCode();
        }
        catch (Exception)
        {
            Functions.showAlertWarning("The postage could not be quoted. Please check your internet connection and try again.", this);
            return;
        }
        // Writes the raw reply to the console; the body is read a second time below for parsing.
        Console.WriteLine(await response.Content.ReadAsStringAsync());

        // The serializer reads from a stream, so the reply text is turned back into bytes, here
        // UTF-16.
        var unicode = System.Text.Encoding.Unicode;
        string jsonValue = await response.Content.ReadAsStringAsync();
        MemoryStream stream = new MemoryStream(unicode.GetBytes(jsonValue));
        

        using (stream)
        {
            var settings = new DataContractJsonSerializerSettings();
            // UseSimpleDictionaryFormat lets dictionaries in the reply be read as plain JSON
            // objects.
            settings.UseSimpleDictionaryFormat = true;
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ShippingPrices), settings);
            // The as cast yields null if the result is not a ShippingPrices, in which case the
            // loop below cannot run.
            var shippingPrices = ser.ReadObject(stream) as ShippingPrices;
            double postagePrice = 0.0;
            // When several services match, the last match in the response wins. If none match,
            // postagePrice stays 0 and the floors below apply.
            foreach (var service in shippingPrices.services)
            {
                // Service chosen per case: MyPostBusiness "Parcel Post" for standard AusPost,
                // MyPostBusiness "Express Post" for express AusPost, and any TollIPEC service
                // otherwise.
                if (AusPost && !express)
                {
                    if (service.carrier == "MyPostBusiness" && service.service_name == "Parcel Post")
                    {
                        postagePrice = service.total_price;
                    }
                }
                else if (AusPost & express)
                {
                    if (service.carrier == "MyPostBusiness" && service.service_name == "Express Post")
                    {
                        postagePrice = service.total_price;
                    }
                }
                else if (!(AusPost))
                {
                    if (service.carrier == "TollIPEC")
                    {
                        postagePrice = service.total_price;
                    }
                }

            }

            // Floors on the matched price: an AusPost price under 5, including no match, becomes
            // 20; a Toll price under 30 becomes 30.
            if (AusPost && postagePrice < 5) postagePrice = 20;
            if (!AusPost && postagePrice < 30) postagePrice = 30;

            // A handling amount is then added: AusPost under 17 gets 4 (12 becomes 16), AusPost
            // from 17 up gets 8 (no match: 20 becomes 28), and Toll gets 12 (25 becomes 30 then
            // 42).
            if (AusPost && postagePrice < 17) postagePrice += 4.0;
            else if (AusPost) postagePrice += 8.0;
            else postagePrice += 12;

            // Express by Toll adds 10 more, so a Toll express quote with no match ends at 30 + 12
            // + 10 = 52.
            if (!AusPost & express) postagePrice = postagePrice + 10.0;

            // A quote that arrives after the delivery choice changed (e.g. to pickup) is not the
            // price of the current choice, so it is dropped.
            if (!(deliveryStandardBool ? express == jump : deliveryExpressBool && express)) return;
            // This is the only place shown that passes true to setupAmounts, with the stored
            // discount instead of 0.
            shippingTotal = postagePrice;
            setupAmounts(totalDiscount, true);
            stream.Close();
        }
    }
}
