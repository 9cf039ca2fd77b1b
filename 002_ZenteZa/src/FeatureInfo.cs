/*
 * Stores one feature's name, version, install count and three dates, all fixed at construction,
 * and renders them as a single pipe-separated table row with fixed-width columns. A missing
 * install count or expiry date still fills its column, so rows stay aligned.
 */
using System;
using System.Text;

namespace ZenteZa;

public class FeatureInfo
{
    /// <summary>
    /// The constructor is internal, so only code in the same assembly creates instances; values are
    /// stored as given, unchecked.
    /// </summary>
    internal FeatureInfo(
        string name,
        string version,
        int? installed,
        DateTime createDate,
        DateTime installationDate,
        DateTime? expireDate)
    {
        _FeatureName = name;
        _FeatureVersion = version;
        _InstallCount = installed;
        _CreationDate = createDate;
        _InstallDate = installationDate;
        _ExpirationDate = expireDate;
    }

    public string FeatureName => _FeatureName;

    public string FeatureVersion => _FeatureVersion;

    public int? InstallCount => _InstallCount;

    public DateTime CreationDate => _CreationDate;

    public DateTime InstallDate => _InstallDate;

    public DateTime? ExpirationDate => _ExpirationDate;

    public override string ToString()
    {
        StringBuilder sb = new();
        // PadRight only widens: a 35-character name stays 35 characters and shifts every later
        // column right.
        sb.Append(FeatureName.PadRight(30));
        sb.Append("| ");
        sb.Append(FeatureVersion.PadRight(6));
        sb.Append("| ");
        if (InstallCount is null)
        {
            // An asterisk plus ten spaces is 11 characters, the same width as the padded count
            // column.
            sb.Append("*          ");
        }
        else
        {
            sb.Append(InstallCount.ToString().PadRight(11));
        }
        sb.Append("| ");
        // ToShortDateString follows the current culture, so the row's date text and lengths vary
        // with it.
        sb.Append(CreationDate.ToShortDateString().PadRight(11));
        sb.Append("| ");
        sb.Append(InstallDate.ToShortDateString().PadRight(11));
        sb.Append("| ");
        if (ExpirationDate is null)
        {
            // A null expiry becomes an 11-space blank cell.
            sb.Append(string.Empty.PadRight(11));
        }
        else
        {
            sb.Append(ExpirationDate.Value.ToShortDateString().PadRight(11));
        }
        sb.Append("|");
        return sb.ToString();
    }

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string _FeatureName;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string _FeatureVersion;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int? _InstallCount;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private DateTime _CreationDate;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private DateTime _InstallDate;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private DateTime? _ExpirationDate;
}
