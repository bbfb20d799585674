/*
 * Holds pipe trim distances for a default case and for PVC, copper, CPVC and PPR, each kept twice:
 * as the text the user edits and as a parsed double. Each public string setter parses the text
 * with the current culture and updates both copies together before raising PropertyChanged.
 * Document and the paired backing values carry JsonIgnore, so a JSON copy holds only the five
 * strings.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace elletor.core;

public class TrimPipesDataContext : INotifyPropertyChanged
{
    [JsonIgnore] public Document Document { get; set; }

    /// <summary>
    /// Starts from a TrimPipes constant instead of a literal, and is replaced whenever
    /// DefaultTrimDistance accepts new text.
    /// </summary>
    [JsonIgnore] public double DefaultTrimDistanceD { get; set; } = TrimPipes.DEFAULT_CUT_DISTANCE_IN_METERS;

    [JsonIgnore] private string DefaultTrimDistanceP { get; set; } = "6";

    [JsonIgnore] public double PVC_TrimDistanceD { get; set; } = 6;

    [JsonIgnore] private string PVC_TrimDistanceP { get; set; } = "6";

    [JsonIgnore] public double Copper_TrimDistanceD { get; set; } = 5;

    [JsonIgnore] private string Copper_TrimDistanceP { get; set; } = "5";

    [JsonIgnore] public double CPVC_TrimDistanceD { get; set; } = 3;

    [JsonIgnore] private string CPVC_TrimDistanceP { get; set; } = "3";

    [JsonIgnore] public double PPR_TrimDistanceD { get; set; } = 3;

    [JsonIgnore] private string PPR_TrimDistanceP { get; set; } = "3";

    /// <summary>
    /// The distances keep their initial values until a setter accepts new text.
    /// </summary>
    public TrimPipesDataContext(Document document)
    {
        Document = document;
    }

    public string DefaultTrimDistance
    {
        get => DefaultTrimDistanceP;
        set
        {
            // Returning early on equal text means no event is raised when nothing changes.
            if (DefaultTrimDistanceP == value) return;
            double temp;
            // Text that fails to parse is dropped silently, leaving both copies and listeners
            // unchanged. NumberStyles.Number allows thousands separators, so under en-US "1,000.5"
            // gives 1000.5, while "abc" is rejected.
            if (!double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out temp)) return;
            DefaultTrimDistanceP = value;
            DefaultTrimDistanceD = temp;

            // Listeners get the name of the string property, not the name of either backing
            // member.
            OnNotifyPropertyChanged();
        }
    }

    public string PVC_TrimDistance
    {
        get => PVC_TrimDistanceP;
        set
        {
            if (PVC_TrimDistanceP == value) return;
            double temp;
            // Follows the same parse-then-store rule as DefaultTrimDistance, and the copper, CPVC
            // and PPR setters repeat it.
            if (!double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out temp)) return;
            PVC_TrimDistanceP = value;
            PVC_TrimDistanceD = temp;

            OnNotifyPropertyChanged();
        }
    }

    public string Copper_TrimDistance
    {
        get => Copper_TrimDistanceP;
        set
        {
            if (Copper_TrimDistanceP == value) return;
            double temp;
            if (!double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out temp)) return;
            Copper_TrimDistanceP = value;
            Copper_TrimDistanceD = temp;

            OnNotifyPropertyChanged();
        }
    }

    public string CPVC_TrimDistance
    {
        get => CPVC_TrimDistanceP;
        set
        {
            if (CPVC_TrimDistanceP == value) return;
            double temp;
            if (!double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out temp)) return;
            CPVC_TrimDistanceP = value;
            CPVC_TrimDistanceD = temp;

            OnNotifyPropertyChanged();
        }
    }

    public string PPR_TrimDistance
    {
        get => PPR_TrimDistanceP;
        set
        {
            if (PPR_TrimDistanceP == value) return;
            double temp;
            if (!double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out temp)) return;
            PPR_TrimDistanceP = value;
            PPR_TrimDistanceD = temp;

            OnNotifyPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
    {
        // With no subscribers, the null-conditional operator skips the call.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
}
