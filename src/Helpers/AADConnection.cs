/*
 * Gets a client-credentials token for a tenant and then reads tenant data from Microsoft Graph,
 * running each HTTP request as a PowerShell script through Invoke-RestMethod. TestConnectionToAAD
 * is the only entry point. It requests the token and stores it in accessToken. On success it calls
 * GetTenantName and then GetAppPermissions, which reuse that token. All three share the
 * _powershell field, and their results are exposed through TenantName and PermissionsList.
 * Failures are logged rather than thrown, so callers see them only as a false result or null
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Text;
using DevExpress.Mvvm;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.ConfigManager;
using Solbetec;

namespace SecurityAssessmentTool.Helpers
{
    public class AADConnection
    {
        #region Private Members

        private bool isConnected;
        private string tenantAppId;
        private string tenantAppSecret;
        private string tenantId;
        private string tenantName;
        private string accessToken;
        private PowerShell _powershell;
        private List<string> permissionsList;
        /// <summary>
        /// Resolved from the default service container when each instance is built. Its
        /// AADLoginBaseUrl and GraphBaseUrl are pasted into the script text as URL prefixes.
        /// </summary>
        private readonly ISettings settings = ServiceContainer.Default.GetService<IConfigurationService>().GetSettings();

        #endregion

        #region ctor

        /// <summary>
        /// Only stores the credentials. No network call happens until TestConnectionToAAD, so
        /// TenantName and PermissionsList stay null until then.
        /// </summary>
        public AADConnection(string tenantId, string tenantAppId, string tenantAppSecret)
        {
            this.tenantId = tenantId;
            this.tenantAppSecret = tenantAppSecret;
            this.tenantAppId = tenantAppId;
            tenantName = null;
            accessToken = null;
            isConnected = false;
        }

        #endregion

        #region API

        public string TenantName
        {
            get
            {
                return tenantName;
            }
            private set
            {
                tenantName = value;
            }
        }

        /// <summary>
        /// Null until GetAppPermissions succeeds at least once; a later failed fetch leaves the
        /// previous list in place.
        /// </summary>
        public List<string> PermissionsList
        {
            get
            {
                return permissionsList;
            }
            private set
            {
                permissionsList = value;
            }
        }

        /// <summary>
        /// Returns false without any network call when any credential is null or empty. Otherwise
        /// it posts the token request and treats any record in the PowerShell error stream as
        /// failure. Failures of the follow-up name and permission queries do not change the
        /// returned value.
        /// </summary>
        public bool TestConnectionToAAD()
        {
            if (string.IsNullOrEmpty(tenantId) || string.IsNullOrEmpty(tenantAppId) || string.IsNullOrEmpty(tenantAppSecret))
            {
                Logger.TraceError("Invalid tenant id or tenant app info");
                isConnected = false;
            }
            else
            {
                try
                {
                    // Cleared first so that a failed attempt cannot leave a token from an earlier
                    // call for the follow-up queries.
                    accessToken = null;
                    StringBuilder psCmdScript = new StringBuilder();
                    psCmdScript.AppendLine("param($TenantId, $TenantAppId, $TenantAppSecret)");
                    psCmdScript.AppendLine("$Scope = 'https://graph.microsoft.com/.default'");
                    // The tenant id stays a script variable expanded inside the double-quoted URL,
                    // so tenant T gives the address AADLoginBaseUrl/T/oauth2/v2.0/token.
                    psCmdScript.AppendLine("$Url = \"" + settings.AADLoginBaseUrl + "/$TenantId/oauth2/v2.0/token\"");
                    psCmdScript.AppendLine("$Body = @{");
                    psCmdScript.AppendLine("client_id = $TenantAppId");
                    psCmdScript.AppendLine("client_secret = $TenantAppSecret");
                    psCmdScript.AppendLine("scope = $Scope");
                    psCmdScript.AppendLine("grant_type = 'client_credentials'}");
                    psCmdScript.AppendLine("$getToken = @{");
                    psCmdScript.AppendLine("ContentType = 'application/x-www-form-urlencoded'");
                    psCmdScript.AppendLine("Method = 'POST'");
                    psCmdScript.AppendLine("Body = $Body");
                    psCmdScript.AppendLine("Uri = $Url }");
                    psCmdScript.AppendLine("$tokenResult = Invoke-RestMethod @getToken");
                    psCmdScript.AppendLine("return $tokenResult.access_token");
                    // The credentials are bound to the param block as parameters rather than
                    // concatenated into the script, so their characters are not parsed as
                    // PowerShell.
                    _powershell = PowerShell.Create().AddScript(psCmdScript.ToString())
                        .AddParameter("TenantId", tenantId)
                        .AddParameter("TenantAppId", tenantAppId)
                        .AddParameter("TenantAppSecret", tenantAppSecret);
                    Collection<PSObject> values = _powershell.Invoke();
                    // A failed REST call can land in the error stream instead of throwing, so the
                    // stream is checked explicitly here.
                    if (_powershell.Streams.Error.Count > 0)
                    {
                        foreach (var error in _powershell.Streams.Error)
                        {
                            Logger.TraceError("TenantId=" + tenantId + ", TenantAppId=" + tenantAppId + ", " + error);
                        }
                        isConnected = false;
                    }
                    else
                    {
                        // Set before the token is read because GetTenantName and GetAppPermissions
                        // refuse to run unless isConnected is true.
                        isConnected = true;
                        Logger.TraceInfo("Successfully connected to AAD TenantId=" + tenantId + ", TenantAppId=" + tenantAppId);
                        // If the script produced no output, indexing throws and the catch block
                        // sets the connection back to false. If the first output is not a string,
                        // the token becomes null and both follow-up queries just log and return.
                        accessToken = values[0]?.BaseObject as string;
                        GetTenantName();
                        GetAppPermissions();
                    }
                }
                catch (Exception e)
                {
                    // Reached by any exception in the try block, even after isConnected was
                    // already set to true, and reports the connection as failed.
                    Logger.TraceError(e);
                    isConnected = false;
                    return isConnected;
                }
                finally
                {
                    // Releases the PowerShell instance of the last query, on every path.
                    _powershell?.Dispose();
                }
            }
            return isConnected;
        }
        #endregion

        #region private

        /// <summary>
        /// Reads the organization's display name using the stored bearer token. It depends on
        /// TestConnectionToAAD having set isConnected and accessToken first.
        /// </summary>
        private void GetTenantName()
        {
            if (!isConnected || string.IsNullOrEmpty(accessToken))
            {
                Logger.TraceError("Not connected to AAD or invalid token. Please re-connect before getting the tenant's name");
                return;
            }

            try
            {
                // Reset first, so any failure below leaves TenantName null instead of a name from
                // an earlier connection.
                tenantName = null;
                StringBuilder psCmdScript = new StringBuilder();
                psCmdScript.AppendLine("param($AccessToken)");
                psCmdScript.AppendLine("$headers = @{");
                psCmdScript.AppendLine("Authorization = \"Bearer $AccessToken\"}");
                psCmdScript.AppendLine("$Url = \"" + settings.GraphBaseUrl + "/v1.0/organization\"");
                psCmdScript.AppendLine("$res = Invoke-RestMethod -Method Get -Uri $Url -Headers $headers -ContentType \"application / json\"");
                psCmdScript.AppendLine("return $res.value.displayName");
                // Disposes the token query's instance before replacing it, because the caller's
                // finally block disposes only the instance held at the end.
                _powershell?.Dispose();
                _powershell = PowerShell.Create().AddScript(psCmdScript.ToString())
                    .AddParameter("AccessToken", accessToken);
                Collection<PSObject> values = _powershell.Invoke();

                if (_powershell.Streams.Error.Count > 0)
                {
                    foreach (var error in _powershell.Streams.Error)
                    {
                        Logger.TraceError("TenantId=" + tenantId + ", TenantAppId=" + tenantAppId + ", " + error);
                    }
                }
                else
                {
                    tenantName = values[0]?.BaseObject as string;
                    Logger.TraceInfo("Successfully retrieved TenantName=" + tenantName + " for TenantId=" + tenantId);
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Lists the Graph application roles granted to this app's service principal. The script
        /// loads the service principal for $graphAppId and its roles (id and value), and finds this
        /// app's service principal by app id. It then reads that principal's role assignments and
        /// keeps the roles whose id equals an assignment's appRoleId, returning their values
        /// sorted.
        /// </summary>
        private void GetAppPermissions()
        {
            if (!isConnected || string.IsNullOrEmpty(accessToken))
            {
                Logger.TraceError("Not connected to AAD or invalid token. Please re-connect before getting the app permissions");
                return;
            }

            try
            {
                StringBuilder psCmdScript = new StringBuilder();
                psCmdScript.AppendLine("param($TenantAppId, $AccessToken)");
                psCmdScript.AppendLine("$headers = @{");
                psCmdScript.AppendLine("Authorization = \"Bearer $AccessToken\"}");
                psCmdScript.AppendLine("$graphAppId = \"00000003-0000-0000-c000-000000000000\"");
                psCmdScript.AppendLine("$filterApp = \"filter=(appid eq '$graphAppId')\"");
                // The double-quoted fragment ends in a literal dollar sign, so joining it with
                // $filterApp gives a query of the form servicePrincipals/?$filter=(appid eq 'X').
                psCmdScript.AppendLine("$thisURL = \"" + settings.GraphBaseUrl + "/v1.0/servicePrincipals/?$\" + $filterApp");
                psCmdScript.AppendLine("$servicePrincipalsResult = Invoke-RestMethod -Method Get -Uri $thisURL -Headers $headers -ContentType \"application/json\"");
                psCmdScript.AppendLine("$graphdetails = $servicePrincipalsResult.value | Where-Object {$_.appId -eq $graphAppId}");
                psCmdScript.AppendLine("$graphScopes = $graphdetails.appRoles | Select id,value | Sort-Object -Property value");
                psCmdScript.AppendLine("$filterTenant = \"filter=(appid eq '$TenantAppId')\"");
                psCmdScript.AppendLine("$thisURL = \"" + settings.GraphBaseUrl + "/v1.0/servicePrincipals/?$\" + $filterTenant");
                psCmdScript.AppendLine("$appIDResult = Invoke-RestMethod -Method Get -Uri $thisURL -Headers $headers -ContentType \"application/json\"");
                psCmdScript.AppendLine("$servicePrincipalID = $appIDResult.value.id");
                psCmdScript.AppendLine("$thisURL = \"" + settings.GraphBaseUrl + "/v1.0/servicePrincipals/$servicePrincipalID/appRoleAssignments\"");
                psCmdScript.AppendLine("$appIDRoleResult = Invoke-RestMethod -Method Get -Uri $thisURL -Headers $headers -ContentType \"application/json\"");
                psCmdScript.AppendLine("$servicePrincipalAppRoles = @()");
                psCmdScript.AppendLine("$servicePrincipalAppRoles += $appIDRoleResult.value");
                psCmdScript.AppendLine("$appRoleResults = @()");
                // An assignment whose appRoleId matches none of the $graphScopes ids adds nothing
                // to the results.
                psCmdScript.AppendLine("forEach($servicePrincipalAppRole in $servicePrincipalAppRoles){");
                psCmdScript.AppendLine("$thisRole = $servicePrincipalAppRole.appRoleId");
                psCmdScript.AppendLine("$appRoleResults += $graphScopes | Where-Object {$_.id -eq $thisRole}}");
                psCmdScript.AppendLine("$returnResult = $appRoleResults | Sort-Object -Property Value | Select value");
                psCmdScript.AppendLine("return $returnResult");
                _powershell?.Dispose();
                _powershell = PowerShell.Create().AddScript(psCmdScript.ToString())
                    .AddParameter("TenantAppId", tenantAppId)
                    .AddParameter("AccessToken", accessToken);
                Collection<PSObject> values = _powershell.Invoke();

                if (_powershell.Streams.Error.Count > 0)
                {
                    foreach (var error in _powershell.Streams.Error)
                    {
                        Logger.TraceError("TenantId=" + tenantId + ", TenantAppId=" + tenantAppId + ", " + error);
                    }
                }
                else
                {
                    // A new list is built only on success. When the error stream is non-empty or
                    // an exception occurs, the earlier list, or null, is kept.
                    permissionsList = new List<string>();
                    foreach (PSObject v in values)
                    {
                        permissionsList.Add(v.Properties["Value"].Value as string);
                    }
                    Logger.TraceInfo($"Successfully retrieved permissions list for TenantAppId = {tenantAppId}. Count = {permissionsList.Count}");
                    if (permissionsList.Count > 0)
                    {
                        Logger.TraceDebug("Permissions list: = " + String.Join("; ", permissionsList));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }
        #endregion
    }
}
