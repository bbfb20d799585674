/*
 * Runs the numbering commands on small models built in code and checks the marks they write and
 * the summaries they print. Columns, stacked boxes and the older part numbering run through
 * Execute with the ExternalCommandData that Session builds. NumberParts instead runs on a category
 * taken from a NumerablePartsDataContext after LoadCategories. FittingsModel supplies a common set
 * of four fittings on Água Fria and Esgoto pipes, and each fitting test hands it a fresh temp
 * folder for the shared parameter file. The static ConfigPath is pointed into that folder before
 * any data context is built, so numbering preferences saved by another test are not picked up.
 * Command output is read from the console through Output.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core;
using Xunit;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class NumberingTests
    {
        /// <summary>
        /// The commands find the document through the UIApplication's active document, so this is
        /// all the session they need.
        /// </summary>
        private static ExternalCommandData Session(Document doc)
        {
            var app = new Application();
            app.ActiveDocument = doc;
            return new ExternalCommandData(new UIApplication(app));
        }

        /// <summary>What the job writes to standard output (its TaskDialogs).</summary>
        private static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        /// <summary>
        /// The level is InvalidElementId; the empty Mark parameter gives the commands a parameter
        /// to write into and gives Mark something to read.
        /// </summary>
        private static Pipe NewPipe(Document doc, PipingSystemType system, PipeType type, XYZ start, XYZ end)
        {
            var pipe = Pipe.Create(doc, system.Id, type.Id, ElementId.InvalidElementId, start, end);
            pipe.AddParameter(BuiltInParameter.ALL_MODEL_MARK, "");
            return pipe;
        }

        private static string Mark(Element element) => element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString();

        [Fact]
        public void NumberColumnsMarksEachColumnOfASystemInPlanOrderWithItsAbbreviation()
        {
            var doc = new Document();
            var pipeType = new PipeType(doc, "PVC");
            var coldWater = new PipingSystemType(doc, "Água Fria", MEPSystemClassification.DomesticColdWater, "AF");
            var sewer = new PipingSystemType(doc, "Esgoto", MEPSystemClassification.Sanitary, "ES");
            // This pipe and the next stand on the same plan point, x 10 and y 0, one above the
            // other, and both are expected to get the same mark, AF2.
            var southLower = NewPipe(doc, coldWater, pipeType, new XYZ(10, 0, 0), new XYZ(10, 0, 10));
            var southUpper = NewPipe(doc, coldWater, pipeType, new XYZ(10, 0, 10), new XYZ(10, 0, 20));
            // At x 0 and y 5, this pipe is expected to come first in plan order, ahead of the pair
            // at x 10 and y 0.
            var north = NewPipe(doc, coldWater, pipeType, new XYZ(0, 5, 0), new XYZ(0, 5, 10));
            // Horizontal at height 3, the branch is not a column and keeps its empty mark.
            var branch = NewPipe(doc, coldWater, pipeType, new XYZ(0, 0, 3), new XYZ(5, 0, 3));
            // Drawn downwards and in another system, the riser still counts and starts its own
            // sequence under that system's abbreviation, ES1.
            var sewerRiser = NewPipe(doc, sewer, pipeType, new XYZ(3, 3, 20), new XYZ(3, 3, 0));
            string message = "";

            var text = Output(() => Assert.Equal(Result.Succeeded, new NumberColumns().Execute(Session(doc), ref message, new ElementSet())));

            Assert.Equal("AF1", Mark(north));
            Assert.Equal("AF2", Mark(southLower));
            Assert.Equal("AF2", Mark(southUpper));
            Assert.Equal("ES1", Mark(sewerRiser));
            Assert.Equal("", Mark(branch));
            // Three columns, AF1, AF2 and ES1, made from four pipes, since AF2 covers two of them.
            Assert.Contains("3 colunas numeradas (4 tubos)", text);
        }

        [Fact]
        public void NumberStackedBoxesNumbersTheBoxesInPlanOrderGivesTheirLevelsAndCountsEachType()
        {
            var doc = new Document();
            var boxFamily = new Family(doc, "CX_Caixa de inspeção");
            var small = new FamilySymbol(doc, boxFamily, "60x60");
            var large = new FamilySymbol(doc, boxFamily, "80x80");
            var drain = new FamilySymbol(doc, new Family(doc, "Ralo"), "100");
            // Heights are given in metres and converted to internal units, which is why the Cota
            // values are later read back in metres to six places.
            FamilyInstance NewInstance(FamilySymbol symbol, double x, double y, double metres)
            {
                var instance = new FamilyInstance(doc, symbol)
                {
                    Location = new LocationPoint(new XYZ(x, y, UnitUtils.ConvertToInternalUnits(metres, UnitTypeId.Meters)))
                };
                instance.AddParameter(BuiltInParameter.ALL_MODEL_MARK, "");
                return instance;
            }
            // Expected order: north, at y 10, gets 1; of the two at y 0, the one at x 5 gets 2 and
            // the one at x 0 gets 3.
            var north = NewInstance(small, 0, 10, -0.5);
            var southEast = NewInstance(large, 5, 0, -1.2);
            var southWest = NewInstance(small, 0, 0, -0.8);
            // The Ralo instance is expected to keep an empty mark, so only the CX_Caixa de
            // inspeção types are numbered.
            var other = NewInstance(drain, 20, 20, 0);
            // Only these two carry the Cota parameter and should receive their heights, -0.5 and
            // -0.8; southEast is expected to stay without it.
            north.AddParameter("ElleTor: Cota", 0.0);
            southWest.AddParameter("ElleTor: Cota", 0.0);
            string message = "";

            var text = Output(() => Assert.Equal(Result.Succeeded, new NumberStackedBoxes().Execute(Session(doc), ref message, new ElementSet())));

            Assert.Equal(new[] { "1", "2", "3", "" }, new[] { north, southEast, southWest, other }.Select(Mark));
            Assert.Equal(-0.5, north.LookupParameter("ElleTor: Cota").AsDouble(), 6);
            Assert.Equal(-0.8, southWest.LookupParameter("ElleTor: Cota").AsDouble(), 6);
            Assert.Null(southEast.LookupParameter("ElleTor: Cota"));
            // The summary counts instances per family and type: two of 60x60 and one of 80x80.
            Assert.Contains("CX_Caixa de inspeção: 60x60 - 2", text);
            Assert.Contains("CX_Caixa de inspeção: 80x80 - 1", text);
        }

        /// <summary>
        /// Fittings of two descriptions along one "Água Fria" run and one on an "Esgoto" pipe; the
        /// document is active in a session whose shared parameter file is a new temp file.
        /// </summary>
        private static (Document doc, ExternalCommandData data, FamilyInstance[] fittings) FittingsModel(string folder)
        {
            var doc = new Document();
            var app = new Application();
            app.ActiveDocument = doc;
            var data = new ExternalCommandData(new UIApplication(app));
            // An empty shared parameter file in the test's own folder, so parameters the commands
            // create land there and not in a file another test also uses.
            var sharedFile = Path.Combine(folder, "shared.txt");
            File.WriteAllText(sharedFile, "");
            app.SharedParametersFilename = sharedFile;
            var pipeType = new PipeType(doc, "PVC");
            var coldWater = new PipingSystemType(doc, "Água Fria", MEPSystemClassification.DomesticColdWater, "AF");
            var sewer = new PipingSystemType(doc, "Esgoto", MEPSystemClassification.Sanitary, "ES");
            var family = new Family(doc, "Conexão") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PipeFitting) };
            var symbol = new FamilySymbol(doc, family, "Padrão");
            Pipe Run(PipingSystemType system, double x) =>
                Pipe.Create(doc, system.Id, pipeType.Id, ElementId.InvalidElementId, new XYZ(x, 0, 0), new XYZ(x + 5, 0, 0));
            // For each pipe, the end lying at the point becomes the joint, and the fitting's new
            // connector faces the pipe's far end and is joined to it. First throws if no end of
            // the pipe lies at that x.
            FamilyInstance Fitting(string systemType, string description, double x, params Pipe[] pipes)
            {
                var point = new XYZ(x, 0, 0);
                var fitting = new FamilyInstance(doc, symbol) { Location = new LocationPoint(point) };
                foreach (var pipe in pipes)
                {
                    var end = pipe.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Origin.IsAlmostEqualTo(point));
                    var other = pipe.ConnectorManager.Connectors.Cast<Connector>().First(c => c != end);
                    fitting.AddConnector(point, (other.Origin - point).Normalize()).ConnectTo(end);
                }
                fitting.AddParameter("ElleTor: Descrição", description);
                // A null system type leaves the parameter off; the last fitting uses this.
                if (systemType != null) fitting.AddParameter("ElleTor: Tipo de sistema", systemType);
                fitting.AddParameter(BuiltInParameter.ALL_MODEL_MARK, "");
                return fitting;
            }
            // The runs cover x 0 to 5, 5 to 10 and 10 to 15, so the fittings at 5 and 10 each join
            // two runs, while the one at 15 sits on the open end of the third. The Esgoto pipe
            // covers 30 to 35.
            var first = Run(coldWater, 0);
            var second = Run(coldWater, 5);
            var third = Run(coldWater, 10);
            var sewerPipe = Run(sewer, 30);
            return (doc, data, new[]
            {
                Fitting("Água Fria", "Tê 25 mm", 5, first, second),
                Fitting("Água Fria", "Joelho 90 25 mm", 10, second, third),
                Fitting("Água Fria", "Tê 25 mm", 15, third),
                // Without the named parameter, the fitting takes the system type of its pipe.
                Fitting(null, "Joelho 90 100 mm", 35, sewerPipe),
            });
        }

        /// <summary>
        /// A random name under the temp path; the folder is created and left in place.
        /// </summary>
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void NumberPartsGivesEachDescriptionOfTheTickedSystemsOneMarkWithTheSystemsPrefix()
        {
            var folder = NewFolder();
            NumerablePartsDataContext.ConfigPath = Path.Combine(folder, "numberingConfig.json");
            var (doc, _, fittings) = FittingsModel(folder);
            var dataContext = new NumerablePartsDataContext(doc);
            dataContext.NumerablePartCategories = dataContext.LoadCategories(doc);
            // First throws if LoadCategories offers no pipe fitting category.
            var category = dataContext.NumerablePartCategories.First(x => x.Category == BuiltInCategory.OST_PipeFitting);
            category.ParamName = "ElleTor: Número";
            foreach (var (system, prefix) in new[] { ("Água Fria", "AF-"), ("Esgoto", "ES-") })
            {
                // Entries are matched by the start of their names; Single throws if none or more
                // than one matches.
                var parts = category.NumerablePartsPerSystem.Single(x => x.Name.StartsWith(system));
                parts.IsChecked = true;
                parts.Prefix = prefix;
            }

            var text = Output(() => NumberParts.Execute(category));

            // One mark per description within each system: the Joelho 90 25 mm fitting gets AF-1
            // and both Tê 25 mm fittings share AF-2. The Esgoto fitting, which takes its system
            // from its pipe, gets ES-1.
            Assert.Equal(new[] { "AF-2", "AF-1", "AF-2", "ES-1" }, fittings.Select(Mark));
            // The named parameter is expected on the fitting after the run, although the marks
            // above are read from Mark.
            Assert.NotNull(fittings[0].LookupParameter("ElleTor: Número"));
            // Three descriptions are numbered, two in Água Fria and one in Esgoto, across four
            // fittings.
            Assert.Contains("3 tipos de peças numerados. Total de peças numeradas: 4.", text);
        }

        [Fact]
        public void NumberingPreferencesSavedAreRestoredWhenTheCategoriesAreLoadedAgain()
        {
            var folder = NewFolder();
            NumerablePartsDataContext.ConfigPath = Path.Combine(folder, "numberingConfig.json");
            // Only the document is kept; its pipes and fittings give the loaded categories their
            // systems.
            var (doc, _, _) = FittingsModel(folder);
            var saved = new NumerablePartsDataContext(doc);
            saved.NumerablePartCategories = saved.LoadCategories(doc);
            var fittings = saved.NumerablePartCategories.First(x => x.Category == BuiltInCategory.OST_PipeFitting);
            fittings.ParamName = "ElleTor: Número";
            fittings.NumberingIsEnabled = false;
            fittings.GeneralPrefix.IsChecked = true;
            fittings.GeneralPrefix.Prefix = "C";
            var savedSewer = fittings.NumerablePartsPerSystem.Single(x => x.Name.StartsWith("Esgoto"));
            savedSewer.IsChecked = true;
            savedSewer.Prefix = "ES";

            // SaveToJson writes to ConfigPath; its console text is captured and dropped.
            Output(() => saved.SaveToJson());
            // A second data context on the same document reads the saved file back while it loads
            // the categories.
            var restored = new NumerablePartsDataContext(doc).LoadCategories(doc).First(x => x.Category == BuiltInCategory.OST_PipeFitting);

            Assert.Equal("ElleTor: Número", restored.ParamName);
            Assert.False(restored.NumberingIsEnabled);
            Assert.True(restored.GeneralPrefix.IsChecked);
            Assert.Equal("C", restored.GeneralPrefix.Prefix);
            var sewer = restored.NumerablePartsPerSystem.Single(x => x.Name.StartsWith("Esgoto"));
            Assert.True(sewer.IsChecked);
            Assert.Equal("ES", sewer.Prefix);
            // Água Fria was not changed before saving, so it is expected back with its defaults:
            // unchecked and with no prefix.
            var coldWater = restored.NumerablePartsPerSystem.Single(x => x.Name.StartsWith("Água Fria"));
            Assert.False(coldWater.IsChecked);
            Assert.Null(coldWater.Prefix);
        }

        [Fact]
        public void NumberPartsOldMarksFittingsWithTheSystemLetterAndTheRankOfTheirDescription()
        {
            var folder = NewFolder();
            var (_, data, fittings) = FittingsModel(folder);
            // The use-info list is static and shared across tests; clearing it lets the check at
            // the end see this run's own entry.
            UseInfo.ToolUseInfoList.Clear();
            string message = "";

            var text = Output(() => Assert.Equal(Result.Succeeded,
                new NumberPartsOld().Execute(data, ref message, new ElementSet())));

            // The grouping is the same as in NumberParts, but a system letter takes the place of
            // the prefix: F for the Água Fria fittings and E for the Esgoto one. The Joelho
            // description still ranks before Tê.
            Assert.Equal(new[] { "F2", "F1", "F2", "E1" }, fittings.Select(Mark));
            Assert.Contains("4 conexões de tubo numeradas com sucesso.", text);
            Assert.Contains(UseInfo.ToolUseInfoList, x => x.Code == "NumerarConexoes");
        }

        [Fact]
        public void NumberPartsNumbersEachFixtureOfATypeInSpatialOrderIntoTheNamedParameter()
        {
            var folder = NewFolder();
            NumerablePartsDataContext.ConfigPath = Path.Combine(folder, "numberingConfig.json");
            var (doc, _, _) = FittingsModel(folder);
            var family = new Family(doc, "UT_Lavatório") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PlumbingFixtures) };
            var symbol = new FamilySymbol(doc, family, "Padrão");
            // These instances get neither a Mark nor an ElleTor: Número parameter; the test
            // expects the named parameter to exist after the run.
            FamilyInstance Fixture(double x, double y, double z) => new FamilyInstance(doc, symbol) { Location = new LocationPoint(new XYZ(x, y, z)) };
            var south = Fixture(0, -5, 0);
            var northEast = Fixture(3, 5, 0);
            // Expected order: the one at height 10 comes first; at height 0, the two at y 5 come
            // before the one at y -5, and of those two the one at x 0 comes before the one at x 3.
            var upstairs = Fixture(0, 0, 10);
            var northWest = Fixture(0, 5, 0);
            var dataContext = new NumerablePartsDataContext(doc);
            dataContext.NumerablePartCategories = dataContext.LoadCategories(doc);
            var category = dataContext.NumerablePartCategories.First(x => x.Category == BuiltInCategory.OST_PlumbingFixtures);
            category.ParamName = "ElleTor: Número";
            // With the general prefix off, only the type's own prefix, L, is applied.
            category.GeneralPrefix.IsChecked = false;
            // The fixture category is expected to offer exactly one entry, for the single
            // UT_Lavatório type.
            var lavatories = category.NumerablePartsPerSystem.Single();
            lavatories.IsChecked = true;
            lavatories.Prefix = "L";

            var text = Output(() => NumberParts.Execute(category));

            Assert.Equal(new[] { "L1", "L2", "L3", "L4" },
                new[] { upstairs, northWest, northEast, south }.Select(x => x.LookupParameter("ElleTor: Número").AsString()));
            // The expected summary text reports four for both counts.
            Assert.Contains("4 tipos de peças numerados. Total de peças numeradas: 4.", text);
        }
    }
}
