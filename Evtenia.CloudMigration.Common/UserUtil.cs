using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using log4net;

namespace Evtenia.CloudMigration.Common
{
    public class UserUtil : IUserUtil
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns a reference to the calling thread’s current Windows identity.
        /// </summary>
        /// <returns>current Windows identity.</returns>
        private WindowsIdentity CurrentUserIdentity
        {
            // SecurityException is turned into null, and every caller treats null as "no user" and
            // returns empty results.
            get
            {
                try
                {
                    return WindowsIdentity.GetCurrent();
                }
                catch (SecurityException se)
                {
                    Logger.Error("Exception when trying to get the user information. Exception message: " + se.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Get the current user details.
        /// </summary>
        /// <returns>current user name and SID, the user's groups and their SIDs; empty if the user is not found.</returns>
        public IEnumerable<string> GetCurrentUserAndMembership()
        {
            var currentUserCombinedDetails = new List<string>();
            // CurrentUserIdentity calls WindowsIdentity.GetCurrent on every read, so the helpers
            // below each get a fresh identity.
            if (this.CurrentUserIdentity == null)
            {
                return currentUserCombinedDetails;
            }

            try
            {
                // add the user
                currentUserCombinedDetails.Add(this.GetCurrentUsername());
                // The list order is username, SID, group names, then group SIDs, with no labels or
                // separators between them.
                currentUserCombinedDetails.Add(this.GetCurrentUserSID());
                currentUserCombinedDetails.AddRange(this.GetCurrentUserGroups());
                currentUserCombinedDetails.AddRange(this.GetCurrentUserGroupSIDs());
            }
            catch (ArgumentNullException e)
            {
                Logger.Error("Exception when trying to collect user membership data. Exception message: " + e.Message);
            }
            catch (ArgumentOutOfRangeException ae)
            {
                Logger.Error("Exception when trying to collect user membership data. Exception message: " + ae.Message);
            }
            catch (NotImplementedException ne)
            {
                // Mono has no SIDs or groups for WindowsIdentity; the user name collected so far is kept.
                Logger.Error("Exception when trying to collect user membership data. Exception message: " + ne.Message);
            }

            return currentUserCombinedDetails;
        }

        /// <summary>
        /// Returns user's all the groups the username belongs to
        /// </summary>
        /// <returns>string</returns>
        private IEnumerable<string> GetCurrentUserGroups()
        {
            var currentUserGroups = new List<string>();
            if (this.CurrentUserIdentity == null)
            {
                return currentUserGroups;
            }

            try
            {
                // A SID that maps to no account name, such as a deleted group, is left out.
                currentUserGroups = this.CurrentUserIdentity.Groups?.Translate(typeof(NTAccount), false).OfType<NTAccount>().Select(entity => entity.ToString()).ToList();

                // Local machine and BUILTIN prefixes are dropped, so "PC1\Users" becomes "Users",
                // while domain groups keep their "DOMAIN\" prefix.
                currentUserGroups = currentUserGroups.Select(x => x.StartsWith(Environment.MachineName + "\\", StringComparison.InvariantCultureIgnoreCase) || x.StartsWith("BUILTIN\\", StringComparison.InvariantCultureIgnoreCase) ? x.Substring(x.IndexOf("\\") + 1) : x).ToList();

                // A domain-qualified "DOM\Evtenia Full Administrators" also adds the bare name, so
                // callers can match the unqualified group name.
                if (currentUserGroups.Any(x => x.EndsWith("\\Evtenia Full Administrators") && x != "Evtenia Full Administrators"))
                {
                    currentUserGroups.Add("Evtenia Full Administrators");
                }

                return currentUserGroups;
            }
            catch (ArgumentNullException e)
            {
                Logger.Error("Exception when trying to collect user groups. Exception message: " + e.Message);
            }
            catch (ArgumentOutOfRangeException ae)
            {
                Logger.Error("Exception when trying to collect user groups. Exception message: " + ae.Message);
            }

            return new List<string>();
        }

        /// <summary>
        /// Returns Owner of current thread.
        /// </summary>
        /// <returns>string</returns>
        public string GetCurrentUsername()
        {
            if (this.CurrentUserIdentity == null)
            {
                return string.Empty;
            }

            var userName = this.CurrentUserIdentity.Name;
            // Uses the same prefix rule as the group names, so the user and group entries are
            // formatted alike.
            if (userName.StartsWith(Environment.MachineName + "\\", StringComparison.InvariantCultureIgnoreCase) || userName.StartsWith("BUILTIN\\", StringComparison.InvariantCultureIgnoreCase))
            {
                userName = userName.Substring(userName.IndexOf("\\") + 1);
            }

            return userName;
        }

        /// <summary>
        /// Gets the Security Identifier of a user.
        /// </summary>
        /// <returns>SID for the current user in string format if not found returns empty</returns>
        private string GetCurrentUserSID()
        {
            if (this.CurrentUserIdentity == null ||  this.CurrentUserIdentity.User == null)
            {
                return string.Empty;
            }

            return this.CurrentUserIdentity.User.Value;
        }

        /// <summary>
        /// Returns current user all the groups the SIDs.
        /// </summary>
        /// <returns>string.</returns>
        private IEnumerable<string> GetCurrentUserGroupSIDs()
        {
            var currentUserGroups = new List<string>();
            if (this.CurrentUserIdentity == null)
            {
                return currentUserGroups;
            }

            try
            {
                currentUserGroups = this.CurrentUserIdentity.Groups.Select(grp => grp.Value).ToList();
            }
            catch (ArgumentNullException e)
            {
                Logger.Error("Exception when trying to collect user groups. Exception message: " + e.Message);
            }

            return currentUserGroups;
        }
    }
}
