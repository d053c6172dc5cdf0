using System.Windows;
using System.Windows.Navigation;
using Evtenia.CloudMigration.Gui.ViewModel.Interfaces;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Lists the migration agents' deployment status for each computer that reported one.
    /// </summary>
    public partial class AgentDeploymentStatusWindow
    {
        public AgentDeploymentStatusWindow()
        {
            InitializeComponent();
            DataContextChanged += AgentDeploymentStatusWindow_DataContextChanged;
        }

        private void AgentDeploymentStatusWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Grid columns are not part of the visual tree and do not inherit the data context,
            // so their headers are copied from the view model here.
            var agentStatus = e.NewValue as IAgentStatusWindow;
            if (agentStatus == null)
            {
                return;
            }

            NameColumn.Header = agentStatus.NameHeader;
            DomainColumn.Header = agentStatus.DomainHeader;
            StatusColumn.Header = agentStatus.StatusHeader;
            DetailsColumn.Header = agentStatus.DetailsHeader;
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Browser.Launch(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
