# Checks for on-premises Domain Admins members (nested groups included) that are synchronized to Azure AD.
param([string[]]$DomainNames, [string]$TenantId, [string]$TenantAppId, [string]$TenantAppSecret,
    [string]$AADLoginBaseUrl = 'https://login.microsoftonline.com', [string]$GraphBaseUrl = 'https://graph.microsoft.com')
try
{
    $body = @{ client_id = $TenantAppId; client_secret = $TenantAppSecret; scope = "$GraphBaseUrl/.default"; grant_type = 'client_credentials' }
    $token = (Invoke-RestMethod -Method Post -Uri "$AADLoginBaseUrl/$TenantId/oauth2/v2.0/token" -ContentType 'application/x-www-form-urlencoded' -Body $body).access_token
    $uri = "$GraphBaseUrl/v1.0/users?`$select=id,userPrincipalName,onPremisesSamAccountName,onPremisesSyncEnabled"
    $synced = @{}
    while ($uri)
    {
        $page = Invoke-RestMethod -Uri $uri -Headers @{ Authorization = "Bearer $token" }
        foreach ($user in $page.value | Where-Object { $_.onPremisesSyncEnabled -and $_.onPremisesSamAccountName }) { $synced[$user.onPremisesSamAccountName] = $user.userPrincipalName }
        $uri = $page.'@odata.nextLink'
    }
    $findings = @(foreach ($domain in $DomainNames)
    {
        Get-ADGroupMember -Identity 'Domain Admins' -Server $domain -Recursive | Where-Object { $synced.ContainsKey($_.SamAccountName) } |
            ForEach-Object { [pscustomobject]@{ Domain = $domain; SamAccountName = $_.SamAccountName; UserPrincipalName = $synced[$_.SamAccountName] } }
    })
    [pscustomobject]@{
        Status = if ($findings) { 'Failed' } else { 'Pass' }
        Score = [math]::Max(0, 100 - 10 * $findings.Count)
        ResultMessage = "$($findings.Count) on-premises Domain Admins member(s) are synchronized to Azure AD."
        Remediation = 'Exclude privileged on-premises accounts from synchronization. Use separate cloud-only accounts for cloud administration.'
        ResultObjects = $findings
    }
}
catch
{
    [pscustomobject]@{ Status = 'Error'; Score = 0; ResultMessage = $_.Exception.Message; Remediation = 'Check that the domains and the tenant can be reached, then run the indicator again.'; ResultObjects = @() }
}
