using Avalonia.Controls;

namespace ZalraFen.ProductAdd
{
    public partial class MultiItemView : UserControl
    {
        /// <summary>
        /// The compiled bindings require a MultiItemViewModel as DataContext.
        /// </summary>
        public MultiItemView()
        {
            // Loads the markup; passing true attaches dev tools in debug builds.
            InitializeComponent(true);
        }
    }
}
