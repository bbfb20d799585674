/*
 * Identifies the project and reports which tracked accessories, fittings, fixtures and pipes the
 * model uses. GetProjectId reads a GUID stored under a fixed key in the document and, if that read
 * fails, reads again with an extra flag set. PostItemsUse rebuilds the shared static list through
 * GetFamiliesAndPipeUse, fills blank types with "std" and sends the list to "itemuses/list".
 * Exceptions in either stage are swallowed, so if collection throws, whatever entries were
 * gathered before the exception are sent.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Policy;

namespace elletor.core
{
    public class ProjectInfo
    {
        /// <summary>
        /// Starts as "semID"; UseInfoPost reports this value as its projectId and uses "NO ID" only
        /// when it is null.
        /// </summary>
        public static string ProjectId { get; set; } = "semID";

        public static string GetProjectId(Document doc)
        {
            var got = ProjectGuidStorage.Get(doc, "ElleTor_project_identifier", out Guid id);

            if (got) return id.ToString();
            got = ProjectGuidStorage.Get(doc, "ElleTor_project_identifier", out id, true);
            // Returns the text "erro" when neither read finds a GUID, so callers always receive a
            // string.
            return got ? id.ToString() : "erro";
        }

        /// <summary>
        /// Shared between collection and posting; a new list replaces it on each rebuild and after
        /// each successful post.
        /// </summary>
        public static List<ElementInfoPost> DownloadedPipesAndFamilies = new List<ElementInfoPost>();

        /// <summary>
        /// Callers cannot await this async void method. Control returns to them at the first await
        /// that does not finish at once.
        /// </summary>
        public static async void PostItemsUse (Document doc)
        {
            try
            {
                GetFamiliesAndPipeUse(doc);
            }
            catch
            {
                //pass
            }
            if (DownloadedPipesAndFamilies.Count > 0)
            {
                // Entries whose DOOR_NUMBER value was null or empty get the placeholder type "std"
                // before sending.
                DownloadedPipesAndFamilies.ForEach(x => x.Type = string.IsNullOrEmpty(x.Type) ? "std" : x.Type);
                try
                {
                    await Api.PostNoWarning<HttpResponseMessage>("itemuses/list", new ItemsUse { items = DownloadedPipesAndFamilies } );
                    // The list is replaced only after the await succeeds; if the post throws, the
                    // entries stay until the next call rebuilds the list.
                    DownloadedPipesAndFamilies = new List<ElementInfoPost>();
                }
                catch 
                {
                    //pass
                }
            }
        }

        /// <summary>
        /// Runs three passes: accessories and fittings, then plumbing fixtures, both counted in
        /// units, then pipe lengths in metres for each pipe type with "ElleTor: Tipo de sistema" set.
        /// </summary>
        public static void GetFamiliesAndPipeUse(Document doc)
        {
            // Starts empty so that repeated calls do not add counts on top of earlier runs.
            DownloadedPipesAndFamilies = new List<ElementInfoPost>();

            var collector = new FilteredElementCollector(doc);
            var categories = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_PipeFitting
            };
            var multiCategoryFilter = new ElementMulticategoryFilter(categories);
            // The first two passes count only elements to which the shared parameter "ElleTor:
            // Descrição" applies.
            var parameterFilter = new ElementParameterFilter(new SharedParameterApplicableRule("ElleTor: Descrição"));
            var instancesInModel = collector.WherePasses(multiCategoryFilter)
                .WhereElementIsNotElementType()
                .WherePasses(parameterFilter);

            // Groups instances by the type's model description, the instance's DOOR_NUMBER value
            // and the type's manufacturer, with one entry per group counted in units. The
            // FamilyInstance casts throw for other element kinds, and a missing parameter throws
            // on AsString. Either exception ends collection, and PostItemsUse catches it.
            var instancesGroupedByTypeId = instancesInModel.ToList()
                .GroupBy(x => new 
                {
                    name = ((FamilyInstance)x).Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString(),
                    type = x.get_Parameter(BuiltInParameter.DOOR_NUMBER).AsString(),
                    manufacturer = ((FamilyInstance)x).Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString()
                })
                .Select(g => new 
                { 
                    g, 
                    count = g.Count() 
                })
                .Select(a => new ElementInfoPost
                {
                    Name = a.g.Key.name,
                    Type = a.g.Key.type,
                    Quantity = a.count,
                    Unity = "un",
                    Manufacturer = a.g.Key.manufacturer
                });
            // ToList runs the query here, fixing the first-pass entries before the fixture pass
            // appends to the same list.
            DownloadedPipesAndFamilies = instancesGroupedByTypeId.Where(x => x.Quantity > 0).ToList();

            // 2nd LOOP (Plumbing fixtures)
            collector = new FilteredElementCollector(doc);
            // Reuses the "ElleTor: Descrição" filter. Unlike the first pass, it names each group
            // by the element's Name instead of the type's model description.
            var equipments = collector.OfCategory(BuiltInCategory.OST_PlumbingFixtures)
                .WhereElementIsNotElementType()
                .WherePasses(parameterFilter);

            var equipmentsGroupedByTypeId = equipments.ToList()
                .GroupBy(x => new
                {
                    name = x.Name,
                    type = x.get_Parameter(BuiltInParameter.DOOR_NUMBER).AsString(),
                    manufacturer = ((FamilyInstance)x).Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString()
                })
                .Select(g => new
                {
                    g,
                    count = g.Count()
                })
                .Select(a => new ElementInfoPost
                {
                    Name = a.g.Key.name,
                    Type = a.g.Key.type,
                    Quantity = a.count,
                    Unity = "un",
                    Manufacturer = a.g.Key.manufacturer
                });
            // AddRange runs the grouping query and appends one unit-count entry per fixture group
            // after the accessory entries.
            DownloadedPipesAndFamilies.AddRange(equipmentsGroupedByTypeId);

            // 3th LOOP (Pipes)
            collector = new FilteredElementCollector(doc);
            var classFilter = new ElementClassFilter(typeof(PipeType));
            var pipeTypes = collector.WherePasses(classFilter).ToList();
            // A missing parameter makes LookupParameter return null, and the ?. comparison then
            // yields false, so only types that have the parameter with a value are measured.
            pipeTypes = pipeTypes.Where(x => x.LookupParameter("ElleTor: Tipo de sistema")?.HasValue == true).ToList();
            foreach (ElementType elementType in pipeTypes.Cast<ElementType>())
            {
                collector = new FilteredElementCollector(doc);
                // Scans every Pipe in the document once for each qualifying type and keeps those
                // whose integer type id matches.
                var pipes = collector.OfClass(typeof(Pipe)).Where(e =>
                {
                    var typeId = e.GetTypeId().IntegerValue;
                    return typeId.Equals(elementType?.Id.IntegerValue);
                })
                .ToList();

                // Within one pipe type, groups pipes by system abbreviation and sums their
                // CURVE_ELEM_LENGTH values in feet. Each sum is divided by 3.281 and rounded by
                // Convert.ToInt32 to the nearest whole metre, with ties going to even. For
                // example, 100 ft gives 30.48, which is posted as 30 m.
                var pipesGroupedByTypeId = pipes
                .GroupBy(x => new
                {
                    name = elementType.Name,
                    type = x.get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM).AsString(),
                    manufacturer = elementType.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString()
                })
                .Select(g => new
                {
                    g,
                    length = g.Sum(x => x.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble()) // feet
                })
                .Select(a => new ElementInfoPost
                {
                    Name = a.g.Key.name,
                    Type = a.g.Key.type,
                    Quantity = Convert.ToInt32(a.length / 3.281), //metro
                    Unity = "m",
                    Manufacturer = a.g.Key.manufacturer
                });
                foreach (var item in pipesGroupedByTypeId)
                {
                    // Groups that round to 0 m are left out; a 1 ft total, for example, gives 0.30
                    // m, which rounds to 0.
                    if (item.Quantity > 0) 
                        DownloadedPipesAndFamilies.Add(item);
                }
            }
         }
    }
}
