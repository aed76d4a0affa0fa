# Stand-in for the Windows Appx provisioning cmdlets. A provisioned package is a file in the folder
# named by the environment variable APPX_STORE, named by its PackageName
# (Name_Version_ProcessorArchitecture from the package's AppxManifest.xml) and holding the licence
# and dependencies it was provisioned with. Found through PSModulePath.
$ErrorActionPreference = 'Stop'

function Get-AppProvisionedPackage {
    param([switch]$Online)
    foreach ($file in Get-ChildItem -LiteralPath (Get-AppxStore) -File) {
        [pscustomobject]@{ DisplayName = $file.Name.Split('_')[0]; PackageName = $file.Name }
    }
}

function Add-AppxProvisionedPackage {
    param([switch]$Online, [Parameter(Mandatory)][string]$PackagePath, [string[]]$DependencyPackagePath = @(), [string]$LicensePath, [switch]$SkipLicense)
    foreach ($path in @($PackagePath, $LicensePath) + $DependencyPackagePath) {
        if ($path -and -not (Test-Path -LiteralPath $path -PathType Leaf)) {
            throw "The file $path was not found."
        }
    }
    if (-not $LicensePath -and -not $SkipLicense) {
        throw 'A licence is required: give -LicensePath or -SkipLicense.'
    }
    $identity = Get-AppxIdentity $PackagePath
    if (-not $identity) {
        # A bad package is a non-terminating error: the pipeline still completes.
        Write-Error "$PackagePath holds no AppxManifest.xml." -ErrorAction Continue
        return
    }
    $packageName = $identity.Name + '_' + $identity.Version + '_' + $identity.ProcessorArchitecture
    Set-Content -LiteralPath (Join-Path (Get-AppxStore) $packageName) -Value @("LicensePath=$LicensePath", ('DependencyPackagePath=' + ($DependencyPackagePath -join ',')))
}

function Remove-AppxProvisionedPackage {
    param([switch]$Online, [Parameter(Mandatory)][string]$PackageName)
    $path = Join-Path (Get-AppxStore) $PackageName
    if (-not (Test-Path -LiteralPath $path -PathType Leaf)) {
        throw "The package $PackageName is not provisioned."
    }
    Remove-Item -LiteralPath $path
}

function Get-AppxStore {
    if (-not $env:APPX_STORE) {
        throw 'APPX_STORE does not name the folder of provisioned packages.'
    }
    (New-Item -ItemType Directory -Force -Path $env:APPX_STORE).FullName
}

function Get-AppxIdentity([string]$packagePath) {
    $zip = [System.IO.Compression.ZipFile]::OpenRead($packagePath)
    try {
        $entry = $zip.GetEntry('AppxManifest.xml')
        if (-not $entry) {
            return
        }
        $reader = New-Object System.IO.StreamReader($entry.Open())
        try { ([xml]$reader.ReadToEnd()).Package.Identity } finally { $reader.Dispose() }
    } finally {
        $zip.Dispose()
    }
}

Export-ModuleMember -Function Get-AppProvisionedPackage, Add-AppxProvisionedPackage, Remove-AppxProvisionedPackage
