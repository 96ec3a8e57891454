using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Selmedex
{
    /// <summary>
    /// This class overrides the datagrid class to ensure the selected elements in the grid are bound
    /// to the Model.
    /// </summary>
    public class CustomDataGrid : DataGrid
    {

        // using a DependencyProperty as the backing store for SelectedItemsList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(CustomDataGrid), new PropertyMetadata(null));

        public CustomDataGrid()
        {
            this.SelectionChanged += CustomDataGrid_SelectionChanged;
        }


        public IList SelectedItemsList
        {
            get => (IList)GetValue(SelectedItemsListProperty);
            set => SetValue(SelectedItemsListProperty, value);
        }

        /// <summary>
        /// SelectedItems cannot be bound directly, so every selection change pushes the current
        /// list into the bindable property.
        /// </summary>
        private void CustomDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItemsList = this.SelectedItems;
        }
    }
}
