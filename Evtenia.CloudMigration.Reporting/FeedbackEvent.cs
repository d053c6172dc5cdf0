/*
 * Names the report events that can be sent, from execution begin and end to status snapshots.
 */
namespace Evtenia.CloudMigration.Reporting
{
    public enum FeedbackEvent
    {
        BlockedEndpointsStatus,
        CloudLicenseChange,
        EndpointStatus,
        ExecutionBegin,
        ExecutionEnd,
        MigrationFailureStatus,
        OperatingSystemStatus
    }
}
