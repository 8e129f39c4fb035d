using System;
using System.Linq;

/// <summary>
/// Represents flags used in calling AssocQueryString.
/// </summary>
[Flags()]
internal enum AssocF {
    /// <summary>
    /// Instructs not to map CLSID values to ProgID values.
    /// </summary>
    Init_NoRemapCLSID = 0x00000001,

    /// <summary>
    /// Specifies that the pszAssoc string is the executable 
    /// (including the .exe extension) 
    /// </summary>
    Init_ByExeName = 0x00000002,

    /// <summary>
    /// Identical to Init_ByExeName.
    /// </summary>
    Open_ByExeName = 0x00000002,

    /// <summary>
    /// Indicates that * is used if no association can be found.
    /// </summary>
    Init_DefaultToStar = 0x00000004,

    /// <summary>
    /// Indicates that the Folder subkey is used if no association can be found.
    /// </summary>
    Init_DefaultToFolder = 0x00000008,

    /// <summary>
    /// Indicates that there are no user settings to check.
    /// </summary>
    NoUserSettings = 0x00000010,

    /// <summary>
    /// True, if the data returned should not be truncated
    /// </summary>
    NoTruncate = 0x00000020,

    /// <summary>
    /// Instructs to verify that the returned data is accurate.
    /// </summary>
    Verify = 0x00000040,

    /// <summary>
    /// Instructs to ignore Rundll.exe and return information about its target.
    /// </summary>
    RemapRunDll = 0x00000080,

    /// <summary>
    /// Instructs not to fix errors in the registry.
    /// </summary>
    NoFixUps = 0x00000100,

    /// <summary>
    /// Specifies that the BaseClass value is ignored.
    /// </summary>
    IgnoreBaseClass = 0x00000200,

    /// <summary>
    /// Specifies that the "Unknown" ProgID is ignored.
    /// </summary>
    IgnoreUnknown = 0x00000400
}

/// <summary>
/// Represents the kinds of string returned by AssocQueryString.
/// </summary>
internal enum AssocStr {
    /// <summary>
    /// Specifies a command string associated with a verb.
    /// </summary>
    Command = 1,

    /// <summary>
    /// Specifies an executable from a shell verb command string.
    /// </summary>
    Executable = 2,

    /// <summary>
    /// Specifies the friendly name of a document type.
    /// </summary>
    FriendlyDocName,

    /// <summary>
    /// Specifies the friendly name of an executable file.
    /// </summary>
    FriendlyAppName,

    /// <summary>
    /// Specifies that the open verb is ignored.
    /// </summary>
    NoOpen,

    /// <summary> 
    /// Specifies the data string containing the contents 
    /// of the ShellNew subkey. 
    /// </summary>
    ShellNewValue,
    /// <summary>
    /// Specifies the default DDE command string.
    /// </summary>
    DDECommand,

    /// <summary> 
    /// Specifies the data string for the DDEIfExec subkey. 
    /// This is the DDE command that will be carried 
    /// out only if a previously declared application 
    /// is running. 
    /// </summary>
    DDEIfExec,

    /// <summary>
    /// Specifies the DDE application string
    /// </summary>
    DDEApplication,

    /// <summary> 
    /// Specifies the topic name in the context of DDE. 
    /// </summary>
    DDETopic
}
