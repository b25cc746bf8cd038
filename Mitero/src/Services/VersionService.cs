namespace Mitero.Services;

using Mitero.Helpers;
using Microsoft.Office.Interop.Outlook;
using System;

/// <summary>
/// Provides access to version information for the current environment.
/// </summary>
public class VersionService : IVersionService
{
    private readonly Application outlookApp;

    /// <summary>
    /// These properties read VersionHelper state that the constructor sets up first. Reading them
    /// before construction would bypass that setup.
    /// </summary>
    private readonly System.Lazy<OutlookVersion> lazyOutlookVersion = new(() => VersionHelper.OutlookVersion);

    private readonly System.Lazy<string> lazyOutlookVersionString = new(() => VersionHelper.OutlookVersionString);

    private readonly System.Lazy<string> lazyRawOutlookVersion = new(() => VersionHelper.RawOutlookVersion);

    private readonly System.Lazy<string> lazyWindowsOsVersion = new(VersionHelper.GetWindowsOsVersionString);

    private readonly System.Lazy<VersionHelper.DotNetVersion> lazyDotNetVersion = new(VersionHelper.GetDotNetVersion);

    /// <summary>
    /// Initializes a new instance of the <see cref="VersionService"/> class.
    /// </summary>
    /// <param name="outlookApp">The running Outlook Application instance.</param>
    public VersionService(Application outlookApp)
    {
        // outlookApp must be non-null, because its Version is read immediately.
        this.outlookApp = outlookApp;

        // Initialize so the lazy-loaded OutlookVersion properties are accurate.
        VersionHelper.InitializeOutlookVersion(this.outlookApp.Version);
    }

    /// <inheritdoc/>
    public OutlookVersion OutlookVersion => this.lazyOutlookVersion.Value;

    /// <inheritdoc/>
    public string OutlookVersionString => this.lazyOutlookVersionString.Value;

    /// <inheritdoc/>
    public string RawOutlookVersion => this.lazyRawOutlookVersion.Value;

    /// <inheritdoc/>
    public string WindowsOsVersion => this.lazyWindowsOsVersion.Value;

    /// <inheritdoc/>
    public VersionHelper.DotNetVersion DotNetVersion => this.lazyDotNetVersion.Value;
}
