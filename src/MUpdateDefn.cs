using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
[XmlRoot(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd", IsNullable = false)]
public partial class MUPDefinition
{
    public T_PackageInformation packageinformation { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_PackageInformation
{
    public Enum_Subsystem subsystem { get; set; }

    public int delay { get; set; }

    public bool infdirinstall { get; set; }

    [XmlIgnore]
    public bool infdirinstallSpecified { get; set; }

    [XmlElement("content")]
    public T_Content[] content { get; set; }

    public T_VendorInstaller PreInstall { get; set; }

    public T_VendorInstaller PostInstall { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_Content
{
    [XmlElement("devicegroup")]
    public T_DeviceGroup[] devicegroup { get; set; }

    [XmlAttribute]
    public string baseOSBuildNumber { get; set; }

    [XmlAttribute]
    public bool dchSupport { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_DeviceGroup
{
    [XmlElement("inf")]
    public T_INF[] inf { get; set; }

    public T_Appx appx { get; set; }

    [XmlAttribute]
    public ulong buildNumber { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_INF
{
    [XmlElement("ACPIID", typeof(string))]
    [XmlElement("PNPID", typeof(string))]
    [XmlChoiceIdentifier("ItemElementName")]
    public string Item { get; set; }

    [XmlIgnore]
    public ItemChoiceType ItemElementName { get; set; }

    [XmlAttribute]
    public Enum_INFTypes type { get; set; }

    [XmlAttribute]
    public string path { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_Appx
{
    [XmlElement("file")]
    public T_File[] file { get; set; }

    [XmlAttribute]
    public string Id { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_File
{
    [XmlAttribute]
    public Enum_FileType type { get; set; }

    [XmlText]
    public string Value { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_VendorInstaller
{
    public string executablename { get; set; }

    [XmlElement("requiredparameters")]
    public T_CommandLineParameter[] requiredparameters { get; set; }

    [XmlElement("returncodes")]
    public T_VendorReturnCodeMapping[] returncodes { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_CommandLineParameter
{
    [XmlText]
    public string Value { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public partial class T_VendorReturnCodeMapping
{
    [XmlElement("vendorreturncode")]
    public int[] vendorreturncode { get; set; }

    [XmlAttribute]
    public Enum_ReturnCodeNames name { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_Behaviors
{
    unattended,
    attended,
    extractdrivers,
    freshinstall,
    help,
    driveronly,
    applicationonly,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_CommandLineParameterNames
{
    force,
    logfile,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_FileType
{
    main_AppxInstaller,
    appx,
    dependency,
    license,
    msix,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_INFTypes
{
    @base,
    extension,
    component,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_InstallerTypes
{
    msi,
    custom,
    [XmlEnum("installshield installscript")]
    installshieldinstallscript,
    [XmlEnum("installshield installscript msi")]
    installshieldinstallscriptmsi,
    mupinstaller,
    vendorinstaller,
    vendorandmupinstaller,
    driverpackinstaller,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_OSArchitecture
{
    x86,
    x64,
    ia64,
    ia32,
    arm,
    arm64,
    amd64,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_PackageGroupingTypes
{
    single_package,
    pair_driver_and_application,
    pair_driver_reduced,
    dch_package,
    legacy_dch_package,
    disk_firmware_package,
    driverpack,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_PackagingTypes
{
    executable,
    zip,
    dch_inf_package,
    dch_app_package,
    dch_inf_app_package,
    legacy_and_dch_inf_package,
    legacy_and_dch_inf_app_package,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_ReleaseTypesProgrammatic
{
    BIOS,
    DRVR,
    APP,
    FRMW,
    APAC,
    UTIL,
    BSD,
    UEFICAPSULE,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_ReturnCodeNames
{
    SUCCESS,
    ERROR,
    REBOOT_REQUIRED,
    DEP_SOFT_ERROR,
    DEP_HARD_ERROR,
    ERROR_INSTALL_PLATFORM_UNSUPPORTED,
    REBOOTING_SYSTEM,
    PASSWORD_REQUIRED,
    NO_DOWNGRADE,
    REBOOT_UPDATE_PENDING,
    INVALID_CMDLINE_SPEC,
    UNKNOWN_OPTION,
    AUTHORIZATION_LEVEL,
    BITLOCKER_ERROR,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_Subsystem
{
    Application,
    Audio,
    Battery,
    BIOS,
    Camera,
    Chipset,
    Communications,
    [XmlEnum("Configuration Utilities")]
    ConfigurationUtilities,
    [XmlEnum("Torritix Data Protection")]
    TorritixDataProtection,
    [XmlEnum("Torritix Data Security")]
    TorritixDataSecurity,
    Diagnostics,
    Displays,
    [XmlEnum("Docks/Stands")]
    DocksStands,
    [XmlEnum("Drivers for OS Deployment")]
    DriversforOSDeployment,
    Firmware,
    Input,
    Network,
    [XmlEnum("Notebook LCD")]
    NotebookLCD,
    [XmlEnum("Removable Storage")]
    RemovableStorage,
    [XmlEnum("SAS Drive")]
    SASDrive,
    [XmlEnum("SAS Non-Raid")]
    SASNonRaid,
    [XmlEnum("SAS Raid")]
    SASRaid,
    Security,
    [XmlEnum("Security Encryption")]
    SecurityEncryption,
    [XmlEnum("Serial ATA")]
    SerialATA,
    Storage,
    [XmlEnum("Storage Controller")]
    StorageController,
    [XmlEnum("Systems Management")]
    SystemsManagement,
    [XmlEnum("Systems Utilities")]
    SystemsUtilities,
    [XmlEnum("Trusted Device Security")]
    TrustedDeviceSecurity,
    [XmlEnum("Tools and Utilities")]
    ToolsandUtilities,
    Video,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd")]
public enum Enum_inventorymethod
{
    registrykey,
    msiupgradecode,
    cimidentityinstance,
    cicmodule,
}

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd", IncludeInSchema = false)]
public enum ItemChoiceType
{
    ACPIID,
    PNPID,
}

namespace ObdaRel
{
    public enum BiosPasswordStatus
    {
        Unknown = 0,
        PasswordSet = 1,
        PasswordNotSet = 2,
        NotApplicable = 3,
    }

    public enum BitLockerProtectionStatus : uint
    {
        S_OK = 0x00000000,
        FVE_E_LOCKED_VOLUME = 0x80310000,
        FVE_E_SECURE_KEY_REQUIRED = 0x80310007,
        FVE_E_NOT_ACTIVATED = 0x80310008
    }

    public enum BitLockerConversionStatus : uint
    {
        FullyDecrypted = 0x00000000,
        FullyEncrypted = 0x00000001,
        EncryptionInProgress = 0x00000002,
        DecryptionInProgress = 0x00000003,
        EncryptionPaused = 0x00000004,
        DecryptionPaused = 0x00000005
    }

    public enum BitLockerStatus : uint
    {
        Off = 0x00000000,
        On = 0x00000001,
        Unknown = 0x00000002,
        Unavailable = 0x00000003
    }

    public enum BitLockerVolumeProtection : uint
    {
        BitLockerOff = 0x00000000,
        BitLockerOn = 0x00000001,
        BitLockerSuspended = 0x00000002
    }

    public enum BitLockerRebootCount : uint
    {
        RebootOneTime = 0x00000001
    }

    public enum BypassBiosAdminPwd
    {
        Unknown = 0,
        Disabled = 1,
        Enabled = 2
    }

    public enum BypassPassword
    {
        Unknown = 0,
        RebootBypass = 1,
        Disabled = 2,
        NotApplicable = 3,
    }

    public enum CapsuleUpdate
    {
        Unknown = 0,
        Enabled = 1,
        Disabled = 2,
        NotApplicable = 3,
    }
}
