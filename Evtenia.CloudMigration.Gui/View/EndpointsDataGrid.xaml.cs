using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Evtenia.CloudMigration.Gui.ViewModel;
using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

namespace Evtenia.CloudMigration.Gui.View
{
    /// <summary>
    /// The endpoint grid of the main window. Its columns are built by the view model from the
    /// column metadata once the grid is loaded; the grid reports selection and focus to the view
    /// model through the commands of IEndpointsDataGrid.
    /// </summary>
    public partial class EndpointsDataGrid : DataGrid
    {
        public EndpointsDataGrid()
        {
            InitializeComponent();
        }

        private void EndpointsDataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded rather than Initialized, because the data context is only set after the main
            // window has been built.
            (DataContext as ICustomization)?.DataGridInitializedCommand.Execute(this);
        }

        private void EndpointsDataGrid_OnGotFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as IEndpointsDataGrid)?.EndpointGridGotFocusCommand.Execute(null);
        }

        private void EndpointsDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as IEndpointsDataGrid)?.SelectionChangedCommand.Execute(SelectedItems.OfType<ObservableEndpoint>().ToList());
        }
    }
}
