/*
 * Wraps one Revit family type as a row in a selectable list. It holds the type itself, its name, a
 * preview bitmap taken from GetElementImage, a diameter that starts at 20 with 20 and 25 as
 * choices, and a check flag that starts set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace elletor.core;

public class AddBushingsModel : INotifyPropertyChanged
{
    private double _Dn;
    private bool _IsChecked;

    public AddBushingsModel(FamilySymbol element)
    {
        Element = element;
        ElementName = element.Name;
        Thumbnail = element.GetElementImage();
        Dn = 20.0;
        IsChecked = true;
        PossibleValues = new List<double>
        {
            20.0,
            25.0
        };
    }

    public FamilySymbol Element { get; set; }
    public string ElementName { get; set; }
    public Bitmap Thumbnail { get; set; }
    public List<double> PossibleValues { get; set; }

    public double Dn
    {
        get => _Dn;
        // The value is stored without raising PropertyChanged, so a bound view sees a new Dn only
        // when it reads the property again.
        set => _Dn = value;
    }

    public bool IsChecked
    {
        get => _IsChecked;
        set
        {
            _IsChecked = value;
            // CallerMemberName passes "IsChecked" as the changed property's name.
            OnNotifyPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
}
