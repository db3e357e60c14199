/*
 * Checks the address form in the shopping cart's popup and fills its suburb drop-down from a
 * postcode look-up. When the postcode reaches four characters, an HTTP request is sent and its
 * JSON reply is read into Suburbs and Location objects, which are listed in addressSuburb. Save
 * runs each field check in turn and stops at the first failure with a warning. Only when every
 * check passes does it call the cart's addressSaved and hide the popup, which Cancel hides without
 * saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MsBox.Avalonia;

namespace ZalraFen.ShoppingCart;

public partial class AddressPopup : UserControl
{
    public AddressPopup()
    {
        InitializeComponent();
    }

    private void CancelButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Only hides the popup border on the shared cart view; the entered fields keep their
        // values.
        Variables.ShoppingCart.addressPopupBorder.IsVisible = false;
    }

    private void SaveButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Each check returns on failure, so only one warning shows at a time, in the order the
        // checks appear.
        if (addressName.Text == "")
        {
            Functions.showAlertWarning("Please add a name", this);
            return;
        }

        if (addressLine1.Text == "")
        {
            Functions.showAlertWarning("Please add an address", this);
            return;
        }

        if (addressPostcode.Text == "")
        {
            Functions.showAlertWarning("Please add a postcode", this);
            return;
        }

        if (addressSuburb.SelectedItem == null)
        {
            Functions.showAlertWarning("Please choose a suburb", this);
            return;
        }

        if (addressPhone.Text == "")
        {
            Functions.showAlertWarning("Please add a phone number", this);
            return;
        }
        
        if (addressEmail.Text == "")
        {
            Functions.showAlertWarning("Please add an email", this);
            return;
        }

        // MailAddress can parse an address ending in a dot, so that case is rejected first.
        if (addressEmail.Text.EndsWith("."))
        {
            Functions.showAlertWarning("Please add a valid email", this);
            return;
        }
        try
        {
            // The object is not used; the constructor throws on a badly formed address, and the
            // catch turns that into a warning.
            MailAddress m = new MailAddress(addressEmail.Text);
        }
        catch
        {
            Functions.showAlertWarning("Please add a valid email", this);
            return;
        }

        if (!ValidatePhoneNumber(addressPhone.Text, true))
        {
            Functions.showAlertWarning("Please add a valid phone number", this);
            return;
        }
        // The cart is told about the save before the popup is hidden.
        Variables.ShoppingCart.addressSaved();
        Variables.ShoppingCart.addressPopupBorder.IsVisible = false;
    }

    /// <summary>
    /// Strips spaces and writes the result back into the phone box. The required length comes from
    /// the prefix: "+6" needs 12 characters, "61" needs 11, and anything else needs 10. For
    /// example, "+61 412 345 678" becomes "+61412345678" (12 characters, so valid), and
    /// "0412345678" is valid at 10.
    /// </summary>
    public bool ValidatePhoneNumber(string phone, bool IsRequired)
    {
        phone = phone.Replace(" ", string.Empty);
        addressPhone.Text = phone;

        if (string.IsNullOrEmpty(phone) & !IsRequired)
        {
            return true;
        }

        if (string.IsNullOrEmpty(phone) & IsRequired)
        {
            return false;
        }

        int phone_length = 10;
        var start = phone.Length >= 2 ? phone.Substring(0, 2) : phone;

        switch (start)
        {
            case "+6":
                phone_length = 12;
                break;
            case "61":
                phone_length = 11;
                break;
        }

        var length = phone.Length;
        // When the number is optional, an empty value passes, 1 to 9 characters fail, and longer
        // values must match the prefix length.
        if (!IsRequired)
        {
            switch (length)
            {
                case 0:
                    return true;
                case > 0 and < 10:
                    return false;
                default:
                    return length == phone_length;
            }
        }

        return length == phone_length;
    }

    private async void getSuburbs(string postcode)
    {
        HttpClient client = new HttpClient();
        // The postcode is added to the path, and the reply is a JSON object with Status and
        // Locations.
        var request = new HttpRequestMessage(HttpMethod.Get, Functions.ServerUrl("https://data.handyapi.com/au-postcodes/" + postcode));
        request.Headers.Add("x-api-key", "YOUR_HANDYAPI_KEY");
        HttpResponseMessage response;
        try
        {
            response = await client.SendAsync(request);
            // A non-success status or no network ends the look-up here, so the suburb list keeps
            // its previous items.
            response.EnsureSuccessStatusCode();
        }
        catch (Exception)
        {
            return;
        }
        var encoding = System.Text.Encoding.Unicode;
        var responseString =  await response.Content.ReadAsStringAsync();
        // The text is turned into UTF-16 bytes so the serializer can read it from a stream.
        var stream = new MemoryStream(encoding.GetBytes(responseString));
        
        try
        {
            var serialiserSettings = new DataContractJsonSerializerSettings
            {
                UseSimpleDictionaryFormat = true
            };
            var ser = new DataContractJsonSerializer(typeof(Suburbs), serialiserSettings);
            var mySuburbs = (Suburbs)ser.ReadObject(stream);


            // The old suburbs are removed only after the reply parses, so each postcode shows only
            // its own suburbs.
            addressSuburb.Items.Clear();
            foreach (var streetLocation in mySuburbs.Locations)
            {
                addressSuburb.Items.Add(streetLocation);
            }
            
            // The drop-down shows each Location's Name.
            addressSuburb.DisplayMemberBinding = new Avalonia.Data.Binding("Name");
            addressSuburb.IsDropDownOpen = true;
        }
        finally
        {
            stream?.Dispose();
        }
    }

    /// <summary>
    /// DataContractJsonSerializer matches these public property names to the JSON keys.
    /// </summary>
    public class Suburbs
    {
        public string? Status { get; set; }
        public List<Location>? Locations{ get; set; }
    }
    
    public class Location
    {
        public string? Name { get; set; }
        public string? Postcode { get; set; }
        public string? State { get; set; }
        public string? StateShort { get; set; }
        public string? Type { get; set; }
    }

    private void AddressPostcode_OnValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        // Australian postcodes have four digits, so the look-up runs only once the text is that
        // long.
        if (addressPostcode.Text.Length == 4)
        {
            getSuburbs(addressPostcode.Text);
        }
    }
}
