# Stand-in for the Active Directory PowerShell module (RSAT): written from this project's callers; serves its own data file.
@{
    RootModule = 'ActiveDirectory.psm1'
    ModuleVersion = '1.0.0'
    GUID = '5b0e3c7a-2f4d-4c1e-9a6b-8d7f1e2c3a4b'
    FunctionsToExport = @('Get-ADForest', 'Get-ADUser', 'Get-ADGroupMember')
    CmdletsToExport = @()
    VariablesToExport = @()
    AliasesToExport = @()
}
