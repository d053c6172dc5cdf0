namespace Evtenia.CloudMigration.Common
{
    /// <summary>
    /// Provide interface to the Migration SEC state data layer
    /// </summary>
    public interface IMigrationDataProvider
    {
        /// <summary>
        /// Load migration status data. 
        /// </summary>
        void LoadMigrationData();

        /// <summary>
        /// Save migration status data.
        /// </summary>
        void SaveMigrationData();

        /// <summary>
        /// Obtain the migration status of an endpoint.
        /// </summary>
        /// <param name="name">Endpoint name.</param>
        /// <returns>Endpoint migration state.</returns>
        EndpointMigrationState GetMigrationEndpointState(string name);

        /// <summary>
        /// Update an endpoint migration status.
        /// </summary>
        /// <param name="name">Endpoint name.</param>
        /// <param name="migrationState">Endpoint migration state.</param>
        void SetMigrationEndpointState(string name, EndpointMigrationState migrationState);
    }
}
