/*
 * Holds the numbering settings per category and persists them as JSON in a file next to the plugin
 * assembly. LoadCategories builds the fitting, accessory and fixture models from a document.
 * SaveToJson writes the whole context except Doc to ConfigPath, and FromJson reads it back;
 * NumberParts uses that to restore prefixes and choices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;

namespace elletor.core
{
    public class NumerablePartsDataContext
    {
        /// <summary>
        /// Excluded from JSON so the Revit document is never serialized.
        /// </summary>
        [JsonIgnore] public Document? Doc { get; set; }
        
        public List<NumerablePartsCategory>? NumerablePartCategories { get; set; } 

        /// <summary>
        /// numberingConfig.json next to the plugin assembly; saved and read from this one path.
        /// </summary>
        public static string ConfigPath { get; set; } =
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "numberingConfig.json");

        public NumerablePartsDataContext(Document? doc)
        {
            Doc = doc;
        }

        /// <summary>
        /// Uses the doc argument, not the Doc property, and always returns the three categories in
        /// this fixed order.
        /// </summary>
        public List<NumerablePartsCategory> LoadCategories(Document? doc)
        {
            var categories = new List<BuiltInCategory>() { BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_PipeAccessory, BuiltInCategory.OST_PlumbingFixtures };
            var result = new List<NumerablePartsCategory>();
            foreach (var category in categories)
            {
                result.Add(NumberParts.GetNumerablePartsPerCategory(category, doc));
            }
            return result;
        }

        /// <summary>
        /// Returns the written JSON on success, or null after showing the error.
        /// </summary>
        public string? SaveToJson()
        {
            var path = ConfigPath;
            try
            {
                var json = JsonConvert.SerializeObject(this);
                File.WriteAllText(path, json);
                TaskDialog.Show("Sucesso", "Preferências salvas com sucesso!");
                return json;
            }
            catch (Exception e)
            {
                TaskDialog.Show("Erro", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be deserialized.
        /// </summary>
        public static NumerablePartsDataContext? FromJson()
        {
            var path = ConfigPath;
            if (File.Exists(path))
            {
                var read = File.ReadAllText(path);
                try
                {
                    // Ignore skips self-referencing loops in the JSON instead of throwing.
                    var settings =
                        JsonConvert.DeserializeObject<NumerablePartsDataContext?>(read,
                            new JsonSerializerSettings
                            {
                                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                            });
                    return settings;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            return null;
        }
    }
}
