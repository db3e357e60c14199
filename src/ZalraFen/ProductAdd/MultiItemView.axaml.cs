using Avalonia.Controls;

namespace ZalraFen.ProductAdd
{
    public partial class MultiItemView : UserControl
    {
        /// <summary>
        /// The compiled bindings require a MultiItems entry as DataContext.
        /// </summary>
        public MultiItemView()
        {
            // Passing true (loadXaml) loads the markup.
            InitializeComponent(true);
        }
    }
}
