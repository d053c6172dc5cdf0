using System;
using System.Collections.Generic;
using System.Linq;
using Evtenia.CloudMigration.Common;

namespace Evtenia.CloudMigration.Coordinator
{
    public partial class MigrationCoordinator
    {
        /// <summary>
        ///     Matches the SEC endpoints with the cloud endpoints, by identity tag first and then by name and
        ///     domain, and moves the matched ones to migrating, in cloud or cloud error.
        /// </summary>
        /// <param name="secEndpoints">SEC endpoints to update</param>
        /// <param name="cloudEndpoints">Endpoints retrieved from the cloud</param>
        /// <returns>false when some computers migrated with errors</returns>
        internal bool UpdateMigrationStatusFromCloud(IEnumerable<SecEndpoint> secEndpoints, List<CloudEndpoint> cloudEndpoints)
        {
            var migrating = new List<(int computerId, EndpointMatchingRule rule)>();
            var inCloud = new List<(int computerId, EndpointMatchingRule rule)>();
            var cloudError = new List<(int computerId, EndpointMatchingRule rule)>();
            EndpointMatchingRule[] rules = (EndpointMatchingRule[])Enum.GetValues(typeof(EndpointMatchingRule));
            // The cloud reports a new attempt with some delay, so a computer that has just become
            // pending is not judged failed from an older cloud record.
            TimeSpan latencyAllowance = TimeSpan.FromMinutes(configurationOptions.CloudErrorLatencyAllowanceInMinutes);

            foreach (SecEndpoint ep in secEndpoints)
            {
                foreach (EndpointMatchingRule rule in rules)
                {
                    CloudEndpoint cep = cloudEndpoints.FirstOrDefault(x => MatchBy(ep, x, rule));
                    if (cep == null)
                    {
                        continue;
                    }

                    if (IsCloudMigrationComplete(cep))
                    {
                        inCloud.Add((ep.ComputerId, rule));
                    }
                    else if (IsCloudMigrationInProgress(cep))
                    {
                        migrating.Add((ep.ComputerId, rule));
                    }
                    else if (IsMigrationFailed(cep)
                             && (ep.MigrationState != EndpointMigrationState.Pending || IsPendingSince(ep, latencyAllowance)))
                    {
                        cloudError.Add((ep.ComputerId, rule));
                    }

                    break;
                }
            }

            SetState(migrating, secDataProvider.SetMigratingState);
            SetState(inCloud, secDataProvider.SetInCloudState);
            SetState(cloudError, secDataProvider.SetCloudErrorState);
            secDataProvider.RefreshInCloudStates(configurationOptions.CriticalErrorTimeoutInMinutes);

            return cloudError.Count == 0;
        }
    }
}
