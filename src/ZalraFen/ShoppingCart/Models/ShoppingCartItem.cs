using Avalonia.Media.Imaging;

namespace ZalraFen.ShoppingCart.Models;

/// <summary>
/// One row of the cart list, built by populateCartList and drawn by ShoppingCartItemView.
/// </summary>
public class ShoppingCartItem
{
    public Bitmap FinalImage { get; set; }
    public double Price { get; set; }
    public string Description { get; set; }
    public int Qty { get; set; }
    public bool ShowPlaceholder { get; set; }
    public string Path { get; set; }
}
