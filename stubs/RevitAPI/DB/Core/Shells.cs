// Stand-in for Revit's API: base classes that more than one part of the stand-in builds on. Each
// is completed (partial) in the file of its own area.
namespace Autodesk.Revit.DB
{
    public partial class View : Element
    {
        public View(Document document) : base(document) { }
    }

    

    
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application { }
}
