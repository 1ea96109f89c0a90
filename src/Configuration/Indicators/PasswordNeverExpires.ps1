# Checks each selected domain for enabled user accounts whose password never expires.
param([string[]]$DomainNames)
try
{
    $findings = @(foreach ($domain in $DomainNames)
    {
        Get-ADUser -Filter * -Server $domain -Properties PasswordNeverExpires, PasswordLastSet | Where-Object { $_.Enabled -and $_.PasswordNeverExpires } |
            ForEach-Object { [pscustomobject]@{ Domain = $domain; SamAccountName = $_.SamAccountName; UserPrincipalName = $_.UserPrincipalName; PasswordLastSet = $_.PasswordLastSet } }
    })
    [pscustomobject]@{
        Status = if ($findings) { 'Failed' } else { 'Pass' }
        Score = [math]::Max(0, 100 - 10 * $findings.Count)
        ResultMessage = "$($findings.Count) enabled account(s) have a password that never expires."
        Remediation = 'Clear "Password never expires" on these accounts and rotate their passwords. Use group managed service accounts for services.'
        ResultObjects = $findings
    }
}
catch
{
    [pscustomobject]@{ Status = 'Error'; Score = 0; ResultMessage = $_.Exception.Message; Remediation = 'Check that the domains can be reached and run the indicator again.'; ResultObjects = @() }
}
