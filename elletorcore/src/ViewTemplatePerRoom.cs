/*
 * Plain settings row for one view template choice: name, selection, chosen scale, prefix, suffix
 * and a default list of offered scales.
 */
using System.Collections.Generic;

namespace elletor.core
{
    public class ViewTemplatePerRoom
    {
        public string Name { get; set; }
        public bool IsChecked { get; set; }
        public double ViewScale { get; set; }
        public List<double> AvailableScales { get; set; } =
            new List<double> { 20, 25, 50, 75, 100, 200, 500, 1000 };
        public string Prefix { get; set; }
        public string Suffix { get; set; }
    }
}
