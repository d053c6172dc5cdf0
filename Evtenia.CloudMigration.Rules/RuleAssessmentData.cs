/*
 * Loads, verifies and updates the readiness rules XML kept in persistence, and gathers settings
 * that rule checks use: reboot options and supported update locations. Rule text passes through
 * Parse, which checks it against an embedded XSD, and through Checksum. ReadPersistedRules applies
 * both before it returns stored rules, and GetTheRules writes the embedded defaults when that read
 * fails. SyncWithDownloadedRules replaces the stored rules only when a downloaded set has a higher
 * version. The constructor calls Refresh, so DataPersistence and Sec are queried as soon as an
 * instance is built.
 */
using log4net;

using Evtenia.CloudMigration.Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Evtenia.CloudMigration.Rules
{
    public class RuleAssessmentData : IRuleAssessmentData
    {
        public RuleAssessmentData(ISystemEnvironment systemEnvironment,
                                  IDataPersistence dataPersistence,
                                  IConfigurationOptions configurationOptions,
                                  IResourceLoader resourceLoader,
                                  IEndpointDataProviderSec sec)
        {
            // The rule level and the AdSync flag are read once here and never change for this
            // instance.
            TheCidRuleLevel = configurationOptions.CidRuleLevel;

            SuppressAdSyncRuleAssessment = configurationOptions.SuppressAdSyncRuleAssessment;

            // Injected dependencies.
            ResourceLoader = resourceLoader;
            DataPersistence = dataPersistence;
            SystemEnvironment = systemEnvironment;
            Sec = sec;

            // Refresh reads through DataPersistence and Sec, so every injected dependency must be
            // assigned before this call.
            Refresh();
        }

        public CidRuleLevel TheCidRuleLevel { get; }

        public bool SuppressAdSyncRuleAssessment { get; }

        /// <summary>
        /// Filled by LoadSupportedUpdateLocations. It holds upper-cased UNC prefixes, is sorted,
        /// and is never left empty.
        /// </summary>
        public IList<string> SupportedUpdateLocations { get; private set; }

        public RebootOption ServerRebootOption { get; private set; }

        public RebootOption WorkstationRebootOption { get; private set; }

        /// <summary>
        /// Not assigned anywhere in this class; callers set it.
        /// </summary>
        public ICollection<EndpointFeature> AvailableCloudFeatures { get; set; }

        private IResourceLoader ResourceLoader { get; }

        private IDataPersistence DataPersistence { get; }

        private ISystemEnvironment SystemEnvironment { get; }

        private IEndpointDataProviderSec Sec { get; }

        /// <summary>
        /// The logger is named after the declaring type found by reflection, which here is
        /// RuleAssessmentData.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static CloudReadinessCriteria Parse(IResourceLoader resourceLoader, string xml)
        {
            Logger.Debug("Parsing rules xml...");

            string xsd = resourceLoader.LoadStringResource(CmtAssembly.Rules, StringResource.CriteriaSchemaXsd);

            // The xml, the criteria schema namespace and the XSD text loaded from the Rules
            // resources are handed to ParseHelpers.ParseXml. Any failure there propagates to the
            // caller unwrapped.
            return ParseHelpers.ParseXml<CloudReadinessCriteria>(xml, EndpointChecker.CriteriaSchemaNamespace, xsd);
        }

        public static string Checksum(string text)
        {
            // Produces a Base64 SHA-1 digest. ReadPersistedRules compares stored and recomputed
            // values of this digest, so both sides must use this same method.
            using (SHA1 sha = SHA1Managed.Create())
            {
                // Encoding.ASCII replaces each non-ASCII character with '?', so the digest is
                // taken over that replaced text.
                byte[] messageBytes = Encoding.ASCII.GetBytes(text);

                return Convert.ToBase64String(sha.ComputeHash(messageBytes));
            }
        }

        public static PersistedContents ReadDefaultRulesFromFile(IResourceLoader resourceLoader)
        {
            Logger.Debug("Retrieving the default rules...");

            // Loading the resource sits outside the try block, so a failure here is not wrapped in
            // CriteriaFileException.
            string rulesXml = resourceLoader.LoadStringResource(CmtAssembly.Rules, StringResource.DefaultCriteriaXml);

            try
            {
                CloudReadinessCriteria criteria = Parse(resourceLoader, rulesXml);

                // The version comes from the parsed criteria, while the stored content is the raw
                // xml string exactly as loaded.
                return new PersistedContents(rulesXml, criteria.criteriaVersion, Checksum(rulesXml));
            }
            catch (Exception e)
            {
                throw new CriteriaFileException("Failed to parse default rule content.", e);
            }
        }

        public static PersistedContents ReadPersistedRules(IResourceLoader resourceLoader, IDataPersistence dataProvider)
        {
            Logger.Debug("Retrieving persisted rules...");

            // The checks run in this order: the row must exist, its checksum must match, and then
            // the content must parse. Each failure raises CriteriaFileException, which lets
            // GetTheRules fall back to the defaults.
            PersistedContents storedRules = dataProvider.LoadPersistedData(PersistedDataType.RulesXml);

            if (storedRules == null)
            {
                throw new CriteriaFileException("Could not find persisted rule content in the database.");
            }

            string computedChecksum = Checksum(storedRules.Content);

            if (storedRules.Checksum != computedChecksum)
            {
                Logger.ErrorFormat("Checksum verification error. Expected: {0}, Actual: {1}.",
                                   storedRules.Checksum,
                                   computedChecksum);

                throw new CriteriaFileException("Checksum verification error.");
            }

            try
            {
                // Just to verify that the contents are parsed correctly.
                Parse(resourceLoader, storedRules.Content);
            }
            catch (Exception e)
            {
                throw new CriteriaFileException("Failed to parse rule content retrieved from the database: " +
                                                e.Message,
                                                e);
            }

            return storedRules;
        }

        /// <summary>
        /// Only a CriteriaFileException from the first read triggers the fallback. When that
        /// happens, the embedded defaults overwrite the stored rules and the rules are read back,
        /// which runs the checks again. An error in that second read reaches the caller.
        /// </summary>
        public PersistedContents GetTheRules()
        {
            try
            {
                return ReadPersistedRules(ResourceLoader, DataPersistence);
            }
            catch (CriteriaFileException e)
            {
                Logger.WarnFormat("Failed to retrieve rules from the database: {0}", e.Message);
            }

            LoadAndPersistDefaultRules();

            return ReadPersistedRules(ResourceLoader, DataPersistence);
        }

        public PersistedContents GetTheDefaultRules()
        {
            return ReadDefaultRulesFromFile(ResourceLoader);
        }

        /// <summary>
        /// Returns true only when the downloaded rules were saved. An invalid xml or an unparsable
        /// version string throws before anything is saved.
        /// </summary>
        public bool SyncWithDownloadedRules(string rulesXml)
        {
            Logger.Debug("Synchronizing with downloaded rules...");

            CloudReadinessCriteria downloadedRules = Parse(ResourceLoader, rulesXml);
            string downloadedRulesVersion = downloadedRules.criteriaVersion;
            // Version compares each component as a number. For example, downloaded "1.2" against
            // current "1.10" compares 2 with 10, so the downloaded set counts as older and no
            // update happens.
            Version downloadedVersion = new Version(downloadedRules.criteriaVersion);

            Logger.DebugFormat("Downloaded rule version: {0}", downloadedVersion);

            // This call may write the default rules first when the stored rules are missing or
            // fail verification.
            PersistedContents currentRules = GetTheRules();
            Version currentVersion = new Version(currentRules.Version);

            Logger.DebugFormat("Current rule version: {0}", currentVersion);

            // An equal version also counts as up to date, so re-downloading the same version never
            // rewrites storage.
            if (downloadedVersion <= currentVersion)
            {
                Logger.Debug("There is no need to update rules.");
                return false;
            }

            Logger.Debug("Persisting the new update rules.");


            // The raw downloaded xml is stored together with its own checksum, so a later
            // ReadPersistedRules verifies it.
            DataPersistence.SavePersistedData(PersistedDataType.RulesXml,
                                              new PersistedContents(rulesXml,
                                                                    downloadedRulesVersion,
                                                                    Checksum(rulesXml)));
            return true;
        }

        public void Refresh()
        {
            LoadPersistedRebootOptions();

            LoadSupportedUpdateLocations();
        }

        /// <summary>
        /// Builds the list of update share prefixes that the current CID rule level allows. Each
        /// prefix is stored both in its host form and in its IP form, so that UpdateLocationChecker
        /// can match either one.
        /// </summary>
        internal void LoadSupportedUpdateLocations()
        {
            Logger.Debug("Loading supported update locations...");

            IList<UpdateLocation> updateLocations = Sec.GetSumDownstreamLocations();

            string localComputerName = SystemEnvironment.ComputerName.ToUpperInvariant();
            var locations = new List<string>();

            foreach (var location in updateLocations)
            {
                string shareHost = location.SumHostName.ToUpperInvariant();

                // This host filter is skipped only at AllLocations. At that level the two stricter
                // levels below also do not apply.
                if (!localComputerName.Equals(shareHost) && TheCidRuleLevel != CidRuleLevel.AllLocations)
                {
                    Logger.DebugFormat("Share not managed by the local SUM. Share: {0}, SUM host name: {1}",
                                       location.Path,
                                       location.SumHostName);
                    continue;
                }

                // Build a list of remote shares by IP address and hostname.

                string remoteUpdateShareIp = @"\\" + location.SumIpAddress + @"\";
                string remoteUpdateShare = @"\\" + shareHost + @"\";
                // This is the host share followed by the default share folder name. It is used
                // only at the DefaultLocalShareOnLocalHost level.
                string localUpdateShare = remoteUpdateShare + "SOPHOSUPDATE";

                string updateShare = location.Path.ToUpperInvariant();

                // Both paths and host names are upper-cased with the invariant culture, so ordinal
                // comparison matches regardless of case. The IP prefix is not upper-cased, so it
                // matches only when it contains no letters.
                bool pathStartsWithRemoteUpdateShare = updateShare.StartsWith(remoteUpdateShare, StringComparison.Ordinal);
                bool pathStartsWithRemoteIpUpdateShare = updateShare.StartsWith(remoteUpdateShareIp, StringComparison.Ordinal);

                bool alternativeLocation = pathStartsWithRemoteUpdateShare || pathStartsWithRemoteIpUpdateShare;

                if (TheCidRuleLevel == CidRuleLevel.LocalLocationsOnLocalHost && !alternativeLocation)
                {
                    Logger.DebugFormat("The share is not from the local host. Share: {0}, SUM host name: {1}, Sum IP address: {2}",
                                       location.Path,
                                       location.SumHostName,
                                       location.SumIpAddress);
                    continue;
                }

                if (TheCidRuleLevel == CidRuleLevel.DefaultLocalShareOnLocalHost &&
                    !updateShare.StartsWith(localUpdateShare, StringComparison.Ordinal))
                {
                    Logger.DebugFormat("The share is not the default local share. Share: {0}, SUM host name: {1}, Sum IP address: {2}",
                                       location.Path,
                                       location.SumHostName,
                                       location.SumIpAddress);
                    continue;
                }

                Logger.DebugFormat("Adding update location {0}", updateShare);

                if (!locations.Contains(updateShare))
                {
                    locations.Add(updateShare);
                }

                // Example: the host is SRV1, the IP is A, and the path is \\SRV1\SHARE\X. The host
                // prefix \\SRV1\ is cut off and replaced by \\A\, which adds \\A\SHARE\X as well.
                if (alternativeLocation)
                {
                    string alternativePath = pathStartsWithRemoteUpdateShare ? remoteUpdateShareIp : remoteUpdateShare;
                    alternativePath += updateShare.Substring(pathStartsWithRemoteUpdateShare
                                                                 ? remoteUpdateShare.Length
                                                                 : remoteUpdateShareIp.Length);

                    Logger.DebugFormat("Adding an alternative update location {0}", alternativePath);

                    if (!locations.Contains(alternativePath))
                    {
                        locations.Add(alternativePath);
                    }
                }
            }

            // When nothing passes the filters, the local computer's default share is added. This
            // keeps the list from being empty, which would otherwise fail every endpoint in
            // UpdateLocationChecker.
            if (!locations.Any())
            {
                Logger.Warn("The list of valid locations retrieved from the database was empty. Adding the default local share...");

                locations.Add(@"\\" + localComputerName + @"\SOPHOSUPDATE");
            }

            // The list is sorted with the default string comparer. Duplicates were already skipped
            // by the Contains checks above.
            SupportedUpdateLocations = locations.OrderBy(s => s).ToList();
        }

        internal void LoadAndPersistDefaultRules()
        {
            PersistedContents data = ReadDefaultRulesFromFile(ResourceLoader);

            // Overwrites whatever rules are currently stored with the embedded defaults.
            DataPersistence.SavePersistedData(PersistedDataType.RulesXml, data);
        }

        internal void LoadPersistedRebootOptions()
        {
            Logger.Debug("Loading reboot options (obsolete)...");

            PersistedContents workstationRebootOption = DataPersistence.
                                                        LoadPersistedData(PersistedDataType.
                                                                              ForceWorkstationReboot);
            // A missing stored value means Force. A stored value that names no RebootOption member
            // makes Enum.Parse throw, and so does the constructor that calls it.
            WorkstationRebootOption = workstationRebootOption != null?
                                      (RebootOption) Enum.Parse(typeof(RebootOption),
                                                                workstationRebootOption.Content):
                                      RebootOption.Force;

            PersistedContents serverRebootOption = DataPersistence.
                                                   LoadPersistedData(PersistedDataType.
                                                                         ForceServerReboot);
            ServerRebootOption = serverRebootOption != null?
                                 (RebootOption) Enum.Parse(typeof(RebootOption), serverRebootOption.Content):
                                 RebootOption.Force;
        }
    }
}
