namespace Evtenia.CloudMigration.Gui.ViewModel
{
    using System.ComponentModel;

    /// <summary>
    /// Represents a view model for the endpoint severity summary view
    /// </summary>
    public class EndpointSeveritySummary
    {
        /// <summary>
        /// Gets or sets the endpoint count
        /// </summary>
        [Description("")]
        public int EndpointsCount { get; set; }

        /// <summary>
        /// Gets or sets the migration descriptions
        /// </summary>
        [Description("")]
        public string MigrationDescription { get; set; }
    }
}
