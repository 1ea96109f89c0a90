# Checks whether members of Domain Admins (nested groups included) were changed during the attack window.
param([string[]]$DomainNames, [Nullable[datetime]]$StartAttackWindow, [Nullable[datetime]]$EndAttackWindow)
try
{
    if (-not ($StartAttackWindow -and $EndAttackWindow))
    {
        return [pscustomobject]@{ Status = 'NotRelevant'; Score = 100; ResultMessage = 'No attack window was given.'; Remediation = 'Set an attack window to check changes to privileged accounts.'; ResultObjects = @() }
    }
    $members = @(foreach ($domain in $DomainNames)
    {
        foreach ($member in Get-ADGroupMember -Identity 'Domain Admins' -Server $domain -Recursive)
        {
            $changed = (Get-ADUser -Identity $member.SamAccountName -Server $domain -Properties WhenChanged).WhenChanged
            [pscustomobject]@{ Domain = $domain; SamAccountName = $member.SamAccountName; EventTimestamp = $changed; InAttackWindow = $changed -ge $StartAttackWindow -and $changed -le $EndAttackWindow }
        }
    })
    $count = @($members | Where-Object InAttackWindow).Count
    [pscustomobject]@{
        Status = if ($count) { 'Failed' } else { 'Pass' }
        Score = [math]::Max(0, 100 - 10 * $count)
        ResultMessage = "$count of $($members.Count) Domain Admins member(s) were changed during the attack window."
        Remediation = 'Review the changes made to these accounts during the attack window. Reset their passwords if a change was not authorized.'
        ResultObjects = $members
    }
}
catch
{
    [pscustomobject]@{ Status = 'Error'; Score = 0; ResultMessage = $_.Exception.Message; Remediation = 'Check that the domains can be reached and run the indicator again.'; ResultObjects = @() }
}
