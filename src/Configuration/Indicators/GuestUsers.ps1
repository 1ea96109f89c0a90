# Checks the Azure AD tenant for guest (external) user accounts.
param([Nullable[datetime]]$StartAttackWindow, [Nullable[datetime]]$EndAttackWindow, [string]$TenantId, [string]$TenantAppId, [string]$TenantAppSecret,
    [string]$AADLoginBaseUrl = 'https://login.microsoftonline.com', [string]$GraphBaseUrl = 'https://graph.microsoft.com')
try
{
    $body = @{ client_id = $TenantAppId; client_secret = $TenantAppSecret; scope = "$GraphBaseUrl/.default"; grant_type = 'client_credentials' }
    $token = (Invoke-RestMethod -Method Post -Uri "$AADLoginBaseUrl/$TenantId/oauth2/v2.0/token" -ContentType 'application/x-www-form-urlencoded' -Body $body).access_token
    $uri = "$GraphBaseUrl/v1.0/users?`$select=id,displayName,userPrincipalName,userType,createdDateTime"
    $users = @(while ($uri)
    {
        $page = Invoke-RestMethod -Uri $uri -Headers @{ Authorization = "Bearer $token" }
        $page.value
        $uri = $page.'@odata.nextLink'
    })
    $findings = @(foreach ($user in $users | Where-Object userType -eq 'Guest')
    {
        $created = [datetime]$user.createdDateTime
        [pscustomobject]@{ DisplayName = $user.displayName; UserPrincipalName = $user.userPrincipalName; EventTimestamp = $created
            InAttackWindow = [bool]($StartAttackWindow -and $EndAttackWindow -and $created -ge $StartAttackWindow -and $created -le $EndAttackWindow) }
    })
    [pscustomobject]@{
        Status = if ($findings) { 'Failed' } else { 'Pass' }
        Score = [math]::Max(0, 100 - 10 * $findings.Count)
        ResultMessage = "$($findings.Count) guest user(s) were found in the tenant."
        Remediation = 'Review the guest accounts and remove those that are no longer needed. Use access reviews to keep guest access current.'
        ResultObjects = $findings
    }
}
catch
{
    [pscustomobject]@{ Status = 'Error'; Score = 0; ResultMessage = $_.Exception.Message; Remediation = 'Check the tenant connection and the application permissions (User.Read.All), then run the indicator again.'; ResultObjects = @() }
}
