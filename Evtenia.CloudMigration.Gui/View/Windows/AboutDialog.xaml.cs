using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Evtenia.CloudMigration.Common;
using Evtenia.CloudMigration.Coordinator;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    /// <summary>
    /// Shows the product, version and copyright, and the licence and account details the
    /// coordinator holds.
    /// </summary>
    public partial class AboutDialog
    {
        public AboutDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills in the licence and account details from the coordinator, then shows the dialog
        /// modally.
        /// </summary>
        /// <param name="coordinator">The coordinator the details are read from.</param>
        public bool? ShowDialog(IMigrationCoordinator coordinator)
        {
            ApiTokenValue.Text = GetApiKey(coordinator.LastUsedTokenAccount);

            List<CentralLicense> licenses = coordinator.GetCentralLicenseInformation();
            CentralLicenseValue.Text = licenses == null || licenses.Count == 0
                ? Properties.Resources.notAvailableText
                : string.Join(Environment.NewLine, licenses.Select(license => string.Format(
                    "{0} {1}  {2} {3}  {4} {5}  {6} {7}",
                    Properties.Resources.cloudInformationLicenseIdText,
                    license.Id,
                    Properties.Resources.cloudInformationLicenseTypeText,
                    license.LicenseType,
                    Properties.Resources.cloudInformationLicenseLimitText,
                    license.Quota,
                    Properties.Resources.cloudInformationExpiresOnText,
                    license.ExpiresOn.ToLocalTime().ToShortDateString())));

            // Only the account name is shown; the list holds the name first.
            CredentialsValue.Text = coordinator.GetSumUpdateCredentials()?.FirstOrDefault() ?? Properties.Resources.notAvailableText;

            string licenseFamily = coordinator.GetSecLicenseFamily();
            OnPremiseLicenseValue.Text = string.IsNullOrEmpty(licenseFamily) ? Properties.Resources.notAvailableText : licenseFamily;

            return ShowDialog();
        }

        /// <summary>
        /// The API key of the last token used, or the not-available text when there is none or it
        /// cannot be parsed. The passcode part of the token is never shown.
        /// </summary>
        private static string GetApiKey(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return Properties.Resources.notAvailableText;
            }

            try
            {
                return TokenInfo.ParseToken(token, false).ApiKey;
            }
            catch (ArgumentException)
            {
                return Properties.Resources.notAvailableText;
            }
            catch (UriFormatException)
            {
                return Properties.Resources.notAvailableText;
            }
        }
    }
}
