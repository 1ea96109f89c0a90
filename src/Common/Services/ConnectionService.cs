/*
 * Keeps the user's connection choices in memory: forest name, selected domains, tenant
 * credentials, tenant name and the permissions granted to the tenant app. GetConfiguredAdType
 * works out the assessment scope from which of these are set. GetMissingPermissions compares the
 * indicators' required Graph permissions with the granted ones. ReadTenantDataIfExists replaces
 * the credentials with those read from an AzureCredentials.xml file in the header folder.
 */
using DevExpress.Mvvm.UI;
using Solbetec;
using SecurityAssessmentTool.ConfigManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SecurityAssessmentTool.Common.Services
{
    public class ConnectionService : ServiceBase, IConnectionService
    {
        private string selectedForestName;
        private List<string> selectedDomainsList;
        private AADTenantCredentials tenantCredentials;
        private string tenantName;
        private List<string> appPermissions;

        public ConnectionService()
        {
            tenantCredentials = new AADTenantCredentials();
        }
        public List<string> GetAppPermissions()
        {
            return appPermissions;
        }

        public IndicatorsADType GetConfiguredAdType()
        {
            // A forest plus a tenant ID gives All, and a forest alone gives AD. With no forest the
            // result is AAD, even when no tenant ID is set either.
            if(selectedForestName != null)
            {
                if(tenantCredentials.TenantID != null)
                {
                    return IndicatorsADType.All;
                }
                return IndicatorsADType.AD;
            }
            return IndicatorsADType.AAD;
        }

        public List<String> GetMissingPermissions(List<string> indicatorsRequiredPermissions)
        {
            var indicatorsPermissions = new List<string>();
            List<String> result = new List<string>();
            // The offset is 13, the 12-character prefix plus one separator, so
            // "AAD.GraphAPI/User.Read.All" becomes "User.Read.All". The first 13 characters are
            // dropped without checking them, and an entry shorter than 13 characters makes
            // Substring throw.
            var graphAPIOffset = "AAD.GraphAPI".Length + 1;
            foreach (var requiredPermission in indicatorsRequiredPermissions)
            {
                // remove string "AAD.GraphAPI/" from the final permissions
                indicatorsPermissions.Add(requiredPermission.Substring(graphAPIOffset, requiredPermission.Length - graphAPIOffset));
            }

            // Null means the permissions were never retrieved, so every required permission is
            // reported missing. An empty list gives the same result through the filter below, but
            // without this log line.
            if (appPermissions == null)
            {
                Logger.TraceInfo("Permissions list for TenantAppId = " + tenantCredentials.AppID + " were not retrieved ");
                result = indicatorsPermissions;
            }
            else
            {
                // Contains compares case-sensitively, and duplicate required entries stay
                // duplicated in the result.
                result = indicatorsPermissions.Where(p => !appPermissions.Contains(p)).ToList();
            }

            return result;
        }

        public List<string> GetSelectedDomains()
        {
            // Returns a copy of the list. ToList throws ArgumentNullException if no domains were
            // ever set.
            return selectedDomainsList.ToList();
        }

        public string GetSelectedForestName()
        {
            return selectedForestName;
        }

        public string GetTenantAppId()
        {
            return tenantCredentials.AppID;
        }

        public string GetTenantAppSecret()
        {
            return tenantCredentials.AppSecret;
        }

        public string GetTenantId()
        {
            return tenantCredentials.TenantID;
        }

        public string GetTenantName()
        {
            return tenantName;
        }

        public void UpdateAppPermissions(List<String> permissions)
        {
            // Keeps the caller's list reference, so later changes to that list show up in
            // GetMissingPermissions.
            appPermissions = permissions;
        }

        public void UpdateSelectedDomains(List<string> domainsList)
        {
            selectedDomainsList = domainsList;
        }

        public void UpdateSelectedForestName(string forestName)
        {
            // Null is accepted and clears the forest, which turns the scope back to AAD, while an
            // empty string is rejected.
            if (forestName != null && forestName.Equals(String.Empty))
            {
                throw new InvalidOperationException("Cannot update selected forest to empty string.");
            }

            selectedForestName = forestName;
        }

        public void UpdateTenantAppId(string tenantAppId)
        {
            tenantCredentials.AppID = tenantAppId;
        }

        public void UpdateTenantAppSecret(string tenantAppSecret)
        {
            tenantCredentials.AppSecret = tenantAppSecret;
        }

        public void UpdateTenantId(string tenantId)
        {
            tenantCredentials.TenantID = tenantId;
        }

        public void UpdateTenantName(string tenantName)
        {
            this.tenantName = tenantName;
        }

        public void ReadTenantDataIfExists()
        {
            var filePath = Path.Combine(FileSystemHelper.GetFullFolderPath(SATConsts.HeaderFolderName, false), "AzureCredentials.xml");
            // Credentials are reset before reading, so a missing or unreadable file leaves empty
            // credentials rather than earlier ones.
            tenantCredentials = new AADTenantCredentials();
            if (File.Exists(filePath))
            {
                try
                {
                    var deserializer = new XmlDeserializer<AADTenantCredentials>();
                    // A deserialization failure is only logged as a warning, and the empty
                    // credentials set above remain.
                    tenantCredentials = deserializer.GetContentFromFile(filePath);
                    Logger.TraceInfo("Azure AD Tenant data file read successfully.");
                }
                catch (Exception exc)
                {
                    Logger.TraceWarning("Failed to read data from Azure AD Tenant data file.", exc);
                }
            }
            else
            {
                Logger.TraceWarning("Azure AD Tenant data file was not found.");
            }
        }
    }
}
