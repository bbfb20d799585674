/*
 * Numbers plumbing parts in a Revit model by writing generated labels into element parameters.
 * GetNumerablePartsPerCategory collects one category's elements and groups them by system (or by
 * family and type for plumbing fixtures), then by description, restoring prefixes and checked
 * states from the saved settings. Execute takes that model back and binds the chosen text
 * parameter to categories in a first transaction. It then writes labels through SetNumbering in a
 * second transaction and reports the outcome through ShowResult. NumberPartsOld is a standalone
 * command that writes a system abbreviation plus an ordinal into the Mark parameter of pipe
 * fittings, grouping them by the system type and description parameters it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Utils;

namespace elletor.core
{
    public class NumberParts
    {
        /// <summary>
        /// Returns without any dialog when the list is null or empty. Otherwise it shows the number
        /// of result entries and the element total, and the command link prints every entry.
        /// </summary>
        private static void ShowResult(List<string?> myResult, int totalCount)
        {
            if (myResult is null || !myResult.Any()) return;

            var td = new TaskDialog("Numerar Peças")
            {
                MainInstruction = myResult is not null && myResult.Any()
                    ? $"{myResult.Count} tipos de peças numerados. Total de peças numeradas: {totalCount}."
                    : "Nenhuma peça numerada"
            };

            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Exibir peças numeradas.");
            td.CommonButtons = TaskDialogCommonButtons.Ok;

            if (td.Show() == TaskDialogResult.CommandLink1)
            {
                if (myResult is not null && myResult.Any())
                {
                    DebugUtils.PrintListSNoNumbering(myResult, "Resultado Numerar Peças");
                }
            }
        }

        /// <summary>
        /// Plumbing fixtures: the counter restarts at 1 per group and elements are sorted
        /// spatially, so each element gets its own label in paramName and its own result line.
        /// Other parts: every element of a group shares one label, written to Mark, and the counter
        /// advances per group. Example with prefix "AF" and groups of 3 and 2 elements: fixtures
        /// get AF1–AF3 and AF1–AF2, other parts get AF1 and AF2. With numbering disabled the label
        /// is just the prefix. Parameters are set here, so the caller must have a transaction
        /// started.
        /// </summary>
        private static List<string?> SetNumbering(List<Grouping<string, Element>> groups, string prefix,
            string paramName, bool numberingEnabled, bool isPlumbingFixture, bool isVertical = true)
        {
            var i = 1;
            List<string?> myResult = new();

            foreach (var group in groups)
            {
                try
                {
                    if (isPlumbingFixture)
                    {
                        // Reset per group so every fixture family and type is numbered from 1.
                        i = 1;
                        var items = group.ToList();

                        // isVertical picks the XYZ sort; otherwise only X and Y decide the order.
                        var sorted = isVertical
                            ? MathUtils.SortElementsXYZ(items)
                            : MathUtils.SortElementsXY(items);

                        foreach (var elem in sorted)
                        {
                            var val = numberingEnabled
                                ? $"{prefix}{i}"
                                : prefix;
                            i++;
                            // Elements without the named parameter are skipped by the
                            // null-conditional but still appear in the result list.
                            elem.LookupParameter(paramName)?.Set(val);
                            myResult.Add($"{val} - {group.Key}");
                        }
                    }
                    else
                    {
                        var val = numberingEnabled
                            ? $"{prefix}{i}"
                            : prefix;

                        foreach (var elem in group)
                        {
                            // This branch writes the built-in Mark parameter, not paramName.
                            elem.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set(val);
                        }

                        myResult.Add($"{val} - {group.Key}");
                        i++;
                    }
                }
                catch (Exception ex)
                {
                    // A failing group shows its message and the loop moves on; values already set
                    // in that group stay in the open transaction.
                    TaskDialog.Show("Something expectedly unexpected happened", ex.Message);
                }
            }

            return myResult;
        }

        public static void Execute(NumerablePartsCategory numerableParts)
        {
            List<string?> result = new();
            var totalCount = 0;

            // Uses the null-conditional so this runs before the null check below without throwing.
            var isPlumbingFixture = numerableParts?.Category == BuiltInCategory.OST_PlumbingFixtures;

            if (numerableParts == null) return;
            // The shared text parameter named by ParamName must exist before it can be bound and
            // filled.
            var paramDef = ParametersUtils.GetOrCreateSharedParameter(numerableParts.Doc, numerableParts.ParamName, new ParamType("Text"));
            var categories = CategoryUtils.PrepareCategorySet(numerableParts.Doc);

            // The binding is committed in its own transaction so the parameter exists on the
            // elements before numbering starts.
            using (var t = new Transaction(numerableParts.Doc, "Adicionar parâmetro a todas as categorias"))
            {
                t.Start();

                // Inserts the binding only when the definition is not already bound, so repeated
                // runs leave an existing binding alone.
                if (!numerableParts.Doc!.ParameterBindings.Contains(paramDef))
                {
                    var instanceBinding = numerableParts.Doc.Application.Create.NewInstanceBinding(categories);
                    numerableParts!.Doc.ParameterBindings.Insert(paramDef, instanceBinding,
                        BuiltInParameterGroup.PG_DATA);
                }

                t.Commit();
            }

            // Started only when there is work, and committed at the end only if started. The
            // warning path therefore changes nothing.
            var t2 = new Transaction(numerableParts.Doc, "Numerar peças");

            // General-prefix mode merges same-named groups across all systems into one group,
            // ordered by name. For example, one description found in two systems becomes a single
            // group holding both sets of elements. It is numbered with one prefix and the plumbing
            // flag set to false, so one Mark label is written per name.
            if (numerableParts.GeneralPrefix?.IsChecked ?? false)
            {
                var groups = numerableParts.NumerablePartsPerSystem
                    .SelectMany(x => x.ElementsGroupedByName)
                    .GroupBy(item => item.Key)
                    .Select(group => new Grouping<string, Element>(group.Key, group.SelectMany(item => item).ToList()))
                    .OrderBy(x => x.Key)
                    .ToList();

                if (!t2.HasStarted()) t2.Start();
                // Total is the element count across all merged groups.
                totalCount = groups.Sum(x => x.Count);
                result = SetNumbering(groups, numerableParts.GeneralPrefix.Prefix, numerableParts.ParamName,
                    numerableParts.NumberingIsEnabled, false);
            }
            else
            {
                if (numerableParts.NumerablePartsPerSystem.Any(x => x.IsChecked))
                {
                    if (!t2.HasStarted()) t2.Start();
                    // Checked systems with an empty prefix are dropped. Systems sharing a prefix
                    // are merged so they form one numbering sequence; each prefix starts again at
                    // 1 because every SetNumbering call starts its counter at 1.
                    var groupsByPrefix = numerableParts.NumerablePartsPerSystem.Where(
                            x => x.IsChecked && !string.IsNullOrEmpty(x.Prefix))
                        .GroupBy(x => x.Prefix)
                        .ToList();

                    groupsByPrefix!.ForEach(group =>
                    {
                        result.AddRange(SetNumbering(
                            group.SelectMany(y => y.ElementsGroupedByName).ToList(),
                            group.Key, numerableParts.ParamName, numerableParts.NumberingIsEnabled,
                            isPlumbingFixture,
                            group.FirstOrDefault().ShouldNumberVertically));
                    });

                    // Counts elements only in the prefix groups actually numbered, matching what
                    // SetNumbering received.
                    totalCount = groupsByPrefix.Sum(x => x.SelectMany(y => y.ElementsGroupedByName).Sum(g => g.Count));
                }
                else
                {
                    // When no system is checked, t2 never starts and nothing is written.
                    TaskDialog.Show("Numerar partes", "`Selecione pelo menos um sistema para numeração.");
                }
            }

            if (t2.HasStarted()) t2.Commit();

            ShowResult(result, totalCount);
        }

        /// <summary>
        /// Builds the dialog model for one category. Groups come from the model; the prefixes,
        /// checked states, parameter name and numbering switch are restored from the saved settings.
        /// </summary>
        public static NumerablePartsCategory GetNumerablePartsPerCategory(BuiltInCategory category,
            Document doc)
        {
            // Unknown categories fall back to the plumbing-fixtures name. That name is also the
            // key used to find the saved settings below.
            var categoryName = category switch
            {
                BuiltInCategory.OST_PipeFitting => "Conexões",
                BuiltInCategory.OST_PipeAccessory => "Acessórios",
                BuiltInCategory.OST_PlumbingFixtures => "Peças Hidrossanitárias",
                _ => "Peças Hidrossanitárias",
            };

            var result = new NumerablePartsCategory();
            result.Category = category;
            result.Name = categoryName;
            result.Doc = doc;
            var savedData =
                NumerablePartsDataContext.FromJson();
            // Saved settings are matched by display name; when there is no match, an empty
            // category makes every lookup below fall back to its default.
            var selectedCategory = savedData?.NumerablePartCategories?.FirstOrDefault(x =>
                    x.Name == categoryName) ??
                new NumerablePartsCategory();

            var filter = new ElementCategoryFilter(category);
            var pipeConnectors = new FilteredElementCollector(doc)
                .WherePasses(filter)
                .WhereElementIsNotElementType().ToList();

            // Only a warning: processing continues and the model ends up with no groups.
            if (pipeConnectors.Count <= 0)
            {
                TaskDialog.Show("Aviso", "Nenhum conector de tubo encontrado no projeto");
            }
            
            var isPlumbingFixture = category == BuiltInCategory.OST_PlumbingFixtures;
            // Fixtures are grouped by family and type; fittings and accessories are grouped by the
            // name of their connected system.
            var groups = isPlumbingFixture
                ? pipeConnectors
                    .GroupBy(ElementUtils.GetFamilyNameAndType)
                    .OrderBy(x => x.Key)
                    .ToList()
                : pipeConnectors.GroupBy(PipeSystemUtils.GetConnectionSystemName)
                    .OrderBy(x => x.Key)
                    .ToList();

            var partsPerSystem = new List<NumerableParts>();

            foreach (var system in groups)
            {
                // Prefix and checked state are matched by group name, so a system not seen before
                // starts with a null prefix and unchecked.
                var prefix = selectedCategory?.NumerablePartsPerSystem?.FirstOrDefault(x => x.Name == system.Key)
                    ?.Prefix;
                var isChecked = selectedCategory?.NumerablePartsPerSystem?.FirstOrDefault(x => x.Name == system.Key)
                    ?.IsChecked ?? false;
                // Within a group, elements are split by the description parameter, falling back to
                // the element name when it is missing.
                var list = system.Select(conn => new
                {
                    Name = conn.LookupParameter("ElleTor: Descrição")?.AsString() ?? conn.Name,
                    Connector = conn
                }).GroupBy(x => x.Name).Select(x => new Grouping<string, Element>(x.Key, x.Select(y => y.Connector)))
                    .OrderBy(x => x.Key).ToList();
                partsPerSystem.Add(new NumerableParts
                {
                    Name = system.Key,
                    ElementsGroupedByName = list,
                    Prefix = prefix,
                    IsChecked = isChecked,
                    IsPlumbingFixture = isPlumbingFixture
                });
            }

            result.NumerablePartsPerSystem = partsPerSystem;
            // Without a saved value, the general prefix starts checked only for plumbing fixtures.
            result.GeneralPrefix.IsChecked = selectedCategory?.GeneralPrefix?.IsChecked ?? category == BuiltInCategory.OST_PlumbingFixtures;
            result.GeneralPrefix.Prefix = selectedCategory?.GeneralPrefix?.Prefix;
            result.ParamName = selectedCategory?.ParamName;
            // Numbering stays on unless the saved settings turn it off.
            result.NumberingIsEnabled = selectedCategory?.NumberingIsEnabled ?? true;
            return result;
        }
    }

    /// <summary>
    /// Manual mode, because the command opens its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class NumberPartsOld : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uiDocument = commandData.Application.ActiveUIDocument;
            var doc = uiDocument.Document;
            var collector = new FilteredElementCollector(doc);

            var filter = new ElementCategoryFilter(BuiltInCategory.OST_PipeFitting);
            var elementsList = collector.WherePasses(filter).WhereElementIsNotElementType().ToList();

            var multiFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>
            {
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_PlumbingFixtures
            });
            var accessoriesList = new FilteredElementCollector(doc).WherePasses(multiFilter)
                .WhereElementIsNotElementType().ToList();

            // Only a warning; the command continues and ends with the no-parts message.
            if (elementsList.Count <= 0)
                TaskDialog.Show("Aviso", "Nenhum conector de tubo encontrado no projeto");

            List<string> systemTypes = new();
            List<string> descriptions = new();


            for (var i = 0; i < elementsList.Count; i++)
            {
                var type = doc.GetElement(elementsList[i].GetTypeId());
                string? systemType;
                // The system type is tried in order: the type parameter, then the instance
                // parameter, then the built-in piping system type text. A missing parameter or
                // null value throws and moves on to the next source; "-" is used when the last
                // source is null.
                try
                {
                    systemType = type.LookupParameter("ElleTor: Tipo de sistema").AsString();
                    if (systemType != null)
                        systemTypes.Add(systemType);
                    else
                        throw new ApplicationException("Something expectedly unexpected happened.");
                }
                catch
                {
                    try
                    {
                        systemType = elementsList[i].LookupParameter("ElleTor: Tipo de sistema").AsString();
                        if (systemType != null)
                            systemTypes.Add(systemType);
                        else
                            throw new ApplicationException("Something expectedly unexpected happened.");
                    }
                    catch
                    {
                        systemType = elementsList[i].get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)
                            .AsValueString();
                        systemTypes.Add(systemType ?? "-");
                    }
                }

                string? description;
                // The description is tried in order: the instance parameter, then the type
                // parameter, then the family name.
                try
                {
                    description = elementsList[i].LookupParameter("ElleTor: Descrição").AsString();
                    if (description != null)
                        descriptions.Add(description);
                    else
                        throw new ApplicationException("Parâmetro Descrição não pode ser vazio.");
                }
                catch
                {
                    try
                    {
                        description = type.LookupParameter("ElleTor: Descrição").AsString();
                        if (description != null)
                            descriptions.Add(description);
                        else
                            throw new ApplicationException("Parâmetro Descrição não pode ser vazio.");
                    }
                    catch
                    {
                        description = ElementUtils.GetFamilyName(elementsList[i]);
                        if (description != null)
                            descriptions.Add(description);
                    }
                }
            }

            var systems = new List<string> { "Água Fria", "Água quente", "Esgoto", "Pluvial", "Aço" };
            var systemIndices = new List<List<int>>();

            foreach (var s in systems)
            {
                // Collects the index of every element whose system type contains the name as a
                // substring. Names with no match add no list, so systemIndices positions do not
                // follow the order of systems.
                var res = systemTypes.Select((b, i) => b.Contains(s) ? i : -1).Where(i => i != -1);
                if (res.Any())
                    systemIndices.Add(res.ToList());
            }

            var systDescriptions = new List<List<string>>();
            var systSortedDescWithoutDuplicates = new List<List<string>>();
            var systAbbreviations = new List<List<string>>();

            foreach (var systemIndexList in systemIndices)
            {
                var items = new List<string>();
                var abbreviations = new List<string>();
                foreach (var index in systemIndexList)
                {
                    items.Add(descriptions[index]);
                    // The abbreviation needs an exact match. A type that only contains a system
                    // name gets "-".
                    switch (systemTypes[index])
                    {
                        case "Água Fria":
                            abbreviations.Add("F");
                            break;
                        case "Água quente":
                            abbreviations.Add("Q");
                            break;
                        case "Esgoto":
                            abbreviations.Add("E");
                            break;
                        case "Pluvial":
                            abbreviations.Add("P");
                            break;
                        case "Aço":
                            abbreviations.Add("A");
                            break;
                        default:
                            abbreviations.Add("-");
                            break;
                    }
                }

                // Distinct descriptions are sorted by a normalized key built from the extension
                // helpers; a description's position in this list becomes its ordinal.
                systSortedDescWithoutDuplicates.Add(items.Distinct().OrderBy(x =>
                    x.RemoveDiacriticsConn().PadNumbers().RemoveWhitespace().ToLower()).ToList());

                    // Keeps duplicates in the same order as systemIndices[k] and the
                    // abbreviations, so index i addresses all three lists.
                    systDescriptions.Add(items);
                systAbbreviations.Add(abbreviations);
            }

            var counter = 0;
            try
            {
                using (var t = new Transaction(doc, "Set Parameter"))
                {
                    t.Start();
                    // For each system and each distinct description, every element with that
                    // description gets abbreviation plus position. Example: descriptions [Tee,
                    // Elbow, Tee] in cold water sort to [Elbow, Tee], so the elbow gets F1 and
                    // both tees get F2. counter counts the elements written.
                    for (var k = 0; k < systSortedDescWithoutDuplicates.Count; k++)
                    {
                        for (var j = 0; j < systSortedDescWithoutDuplicates[k].Count; j++)
                        {
                            for (var i = 0; i < systDescriptions[k].Count; i++)
                            {
                                if (systDescriptions[k][i] != systSortedDescWithoutDuplicates[k][j]) continue;

                                var parameter = elementsList[systemIndices[k][i]]
                                    .get_Parameter(BuiltInParameter.ALL_MODEL_MARK);

                                parameter.Set(systAbbreviations[k][i] + (j + 1));
                                counter++;
                            }
                        }
                    }
                    

                    t.Commit();
                }

                if (counter == 0)
                    TaskDialog.Show("Aviso", "Nenhuma conexão de tubo numerada.");
                else
                    TaskDialog.Show("Conexões de tubo", $"{counter} conexões de tubo numeradas com sucesso.");
                // Usage is recorded only when the numbering succeeded.
                UseInfo.AddToolUseInfo(ToolsCode.NumerarConexoes.ToString());
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // The exception text goes back to Revit through message.
                message = e.Message;
                return Result.Failed;
            }
        }
    }
}
