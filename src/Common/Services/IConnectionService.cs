/*
 * Contract holding connection choices as get/update pairs: forest name, domain list, tenant id and
 * name, tenant app id and secret, and app permissions. GetMissingPermissions takes the permission
 * names that indicators require and returns a list of names. GetConfiguredAdType reports an
 * IndicatorsADType.
 */
using System.Collections.Generic;

namespace SecurityAssessmentTool.Common.Services
{
    public interface IConnectionService
    {
        string GetSelectedForestName();
        void UpdateSelectedForestName(string forestName);

        List<string> GetSelectedDomains();
        void UpdateSelectedDomains(List<string> domainsList);

        string GetTenantId();
        string GetTenantName();
        void UpdateTenantId(string tenantId);
        void UpdateTenantName(string tenantName);

        string GetTenantAppId();
        void UpdateTenantAppId(string tenantAppId);

        string GetTenantAppSecret();
        void UpdateTenantAppSecret(string tenantAppSecret);

        List<string> GetAppPermissions();
        void UpdateAppPermissions(List<string> permissions);

        List<string> GetMissingPermissions(List<string> indicatorsRequiredPermissions);

        IndicatorsADType GetConfiguredAdType();

        void ReadTenantDataIfExists();
    }
}
