# Stand-in for the Active Directory PowerShell module (RSAT): written from this project's callers; serves its own data file.
$script:Forest = Get-Content -Raw -Path (Join-Path $PSScriptRoot 'ActiveDirectory.json') | ConvertFrom-Json

function Get-Domain([string]$Server)
{
    if (-not $Server) { return $script:Forest.Domains[0] }
    $domain = $script:Forest.Domains | Where-Object { $_.DNSRoot -eq $Server -or $_.NetBIOSName -eq $Server }
    if (-not $domain) { throw "Unable to contact the server. This may be because this server does not exist, it is currently down, or it does not have the Active Directory Web Services running." }
    $domain
}

function Get-UserObject($Domain, $User, [string[]]$Properties)
{
    $object = [ordered]@{
        DistinguishedName = "CN=$($User.Name),CN=Users,$($Domain.DistinguishedName)"
        Enabled = $User.Enabled; Name = $User.Name; ObjectClass = 'user'
        SamAccountName = $User.SamAccountName; UserPrincipalName = $User.UserPrincipalName
    }
    foreach ($property in $User.PSObject.Properties)
    {
        if ($object.Contains($property.Name) -or -not ($Properties | Where-Object { $property.Name -like $_ })) { continue }
        $object[$property.Name] = if ($property.Name -in 'PasswordLastSet', 'WhenCreated', 'WhenChanged') { [datetime]$property.Value } else { $property.Value }
    }
    [pscustomobject]$object
}

function Get-ADForest
{
    [CmdletBinding()]
    param([Parameter(Position = 0)][string]$Identity, [string]$Server)
    $null = Get-Domain $Server
    if ($Identity -and $Identity -ne $script:Forest.Name -and $Identity -notin $script:Forest.Domains.DNSRoot) { throw "Cannot find an object with identity: '$Identity'." }
    [pscustomobject]@{ Name = $script:Forest.Name; Domains = [string[]]$script:Forest.Domains.DNSRoot }
}

function Get-ADUser
{
    [CmdletBinding(DefaultParameterSetName = 'Filter')]
    param(
        [Parameter(Mandatory, ParameterSetName = 'Filter')][string]$Filter,
        [Parameter(Mandatory, ParameterSetName = 'Identity', Position = 0)][string]$Identity,
        [string]$Server,
        [string[]]$Properties)
    $domain = Get-Domain $Server
    if ($PSCmdlet.ParameterSetName -eq 'Filter')
    {
        if ($Filter -ne '*') { throw "The Active Directory stand-in supports only -Filter *, not: '$Filter'." }
        $users = $domain.Users
    }
    else
    {
        $users = $domain.Users | Where-Object { $Identity -in $_.SamAccountName, "CN=$($_.Name),CN=Users,$($domain.DistinguishedName)" }
        if (-not $users) { throw "Cannot find an object with identity: '$Identity' under: '$($domain.DistinguishedName)'." }
    }
    foreach ($user in $users) { Get-UserObject $domain $user $Properties }
}

function Get-ADGroupMember
{
    [CmdletBinding()]
    param([Parameter(Mandatory, Position = 0)][string]$Identity, [string]$Server, [switch]$Recursive)
    $domain = Get-Domain $Server
    $group = $domain.Groups | Where-Object { $Identity -in $_.Name, "CN=$($_.Name),CN=Users,$($domain.DistinguishedName)" }
    if (-not $group) { throw "Cannot find an object with identity: '$Identity' under: '$($domain.DistinguishedName)'." }
    $members = foreach ($name in $group.Members)
    {
        $nested = $domain.Groups | Where-Object Name -eq $name
        if ($nested -and $Recursive) { Get-ADGroupMember -Identity $name -Server $domain.DNSRoot -Recursive; continue }
        $entry = if ($nested) { $nested } else { $domain.Users | Where-Object SamAccountName -eq $name }
        [pscustomobject]@{
            Name = $entry.Name; SamAccountName = $name; DistinguishedName = "CN=$($entry.Name),CN=Users,$($domain.DistinguishedName)"
            objectClass = if ($nested) { 'group' } else { 'user' }
        }
    }
    $members | Sort-Object -Property SamAccountName -Unique
}
