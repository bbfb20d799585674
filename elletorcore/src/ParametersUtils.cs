/*
 * Adds parameters to Revit families and projects, and builds simple filter rules.
 * CreateFamilyParameters opens a family document, passes each parameter to CreateFamilyParameter
 * or CreateSharedFamilyParameter, commits, and loads the family back into the project. Shared
 * definitions come from SetAndOpenSharedParametersFile, which may change the application-wide
 * shared parameter file path. CreateProjectParameter also changes that path for a while and
 * restores it on success. Definitions go into the group "Parâmetros ElleTor", except in
 * CreateProjectParameter, which writes to a temporary file under a group the caller names.
 */
using Autodesk.Revit.DB;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace elletor.core
{
    /// <summary>
    /// Holds only static helpers and keeps no state; each call works on the Revit objects passed
    /// in.
    /// </summary>
    internal class ParametersUtils
    {
        /// <summary>
        /// Opens the family for editing, adds or replaces each parameter, then loads the family
        /// back into the project. Returns false if the family cannot be edited or reloaded.
        /// </summary>
        public static bool CreateFamilyParameters(Family family, List<CreateParameterData> familyParameters)
        {
            // The project that owns the family; the edited family is loaded back into it at the
            // end.
            Document doc = family.Document;
            // A family that cannot be edited ends the call here, before any family document is
            // opened.
            if (family.IsEditable == false) return false;
            // EditFamily returns a separate family document; anything other than a family document
            // ends the call with false and nothing changed.
            Document familyDoc = doc.EditFamily(family);
            if (familyDoc is null || !familyDoc.IsFamilyDocument) return false;


            // Opened once and shared by every shared parameter; when it is null,
            // CreateSharedFamilyParameter returns false for each one, so those are skipped while
            // plain parameters are still added.
            DefinitionFile sharedParamsFile = SetAndOpenSharedParametersFile(family.Document.Application);


            FamilyManager familyManager = familyDoc.FamilyManager;
            // Stays true unless the commit or the reload throws; the results returned by the
            // create methods do not change it.
            bool loaded = true;
            using (Transaction ts = new Transaction(familyDoc, "Create Parameters"))
            {
                ts.Start();
                // Parameters are handled in list order, and each create method first removes a
                // same-named parameter, so a later entry with a repeated name replaces an earlier
                // one.
                foreach (CreateParameterData familyParameter in familyParameters)
                {
                    if (familyParameter.IsShared)
                        CreateSharedFamilyParameter(familyManager, familyParameter, sharedParamsFile);
                    else
                        CreateFamilyParameter(familyManager, familyParameter);
                }

                try
                {
                    // The parameters are committed first, as reloading the edited family into the
                    // project through FamilyOption needs. An error here is shown in a message, and
                    // false is returned.
                    ts.Commit();
                    familyDoc.LoadFamily(doc, new FamilyOption());

                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    loaded = false;
                }
            }

            // The family document is closed without saving, so the edits reach the project only
            // through LoadFamily; if the commit or reload failed, they are discarded.
            familyDoc.Close(false);
            familyDoc.Dispose();

            return loaded;
        }
        /// <summary>
        /// Adds one non-shared family parameter after removing any parameter with the same name, so
        /// calling it twice with one name leaves a single parameter. Returns true on every path
        /// that does not throw, including when the formula is refused.
        /// </summary>
        public static bool CreateFamilyParameter(FamilyManager familyManager, CreateParameterData newParameter)
        {

            foreach (FamilyParameter otherParameter in familyManager.Parameters)
            {
                if (otherParameter.Definition.Name == newParameter.Name)
                {
                    familyManager.RemoveParameter(otherParameter);
                }
            }

            // Plain parameters always go under ParamGroup("Text") whatever Group the data carries,
            // while the shared path below uses newParameter.Group.
            FamilyParameter parameter = familyManager.AddParameter(newParameter.Name, new ParamGroup("Text"), newParameter.Type, newParameter.IsInstance);

            // Description and formula are optional; a null value is left unset.
            if (!(newParameter.Description is null)) familyManager.SetDescription(parameter, newParameter.Description);
            if (!(newParameter.Formula is null))
            {
                // A formula Revit rejects is reported in a Portuguese message box, and the
                // parameter is kept without a formula.
                try
                {
                    familyManager.SetFormula(parameter, newParameter.Formula);
                }
                catch
                {
                    MessageBox.Show("Não foi possível adicionar a fórmula " + newParameter.Formula + " no parâmetro " + newParameter.Name + " da família");

                }
            }

            return true;
        }
        /// <summary>
        /// Adds one shared family parameter from the given definition file; returns false only when
        /// no file is open, before anything in the family is changed.
        /// </summary>
        public static bool CreateSharedFamilyParameter(FamilyManager familyManager, CreateParameterData newParameter, DefinitionFile sharedParamsFile)
        {

            if (sharedParamsFile is null) return false;


            // As in CreateFamilyParameter, any same-named family parameter is removed first,
            // whether or not it was shared.
            foreach (FamilyParameter otherParameter in familyManager.Parameters)
            {
                if (otherParameter.Definition.Name == newParameter.Name)
                {
                    familyManager.RemoveParameter(otherParameter);
                }
            }

            DefinitionGroups sharedParametersGroups = sharedParamsFile.Groups;
            // Definitions live in the "Parâmetros ElleTor" group, which is created in the file on
            // first use.
            DefinitionGroup sharedFileGroup = sharedParamsFile.Groups["Parâmetros ElleTor"];
            if (sharedFileGroup is null)
                sharedFileGroup = sharedParametersGroups.Create("Parâmetros ElleTor");

            Definitions sharedFileParameters = sharedFileGroup.Definitions;

            // An existing definition with this name is reused as is, so its stored type wins over
            // newParameter.Type; only a missing name gets a new definition of newParameter.Type.
            ExternalDefinition externalDef = sharedFileParameters[newParameter.Name] as ExternalDefinition;

            if (externalDef == null)
            {
                externalDef = sharedFileParameters.Create(new ExternalDefinitionCreationOptions(newParameter.Name, newParameter.Type)) as ExternalDefinition;
            }


            FamilyParameter parameter = familyManager.AddParameter(externalDef, newParameter.Group, newParameter.IsInstance);
            if (!(newParameter.Description is null)) familyManager.SetDescription(parameter, newParameter.Description);
            // Formula handling matches CreateFamilyParameter: a rejected formula is only reported.
            if (!(newParameter.Formula is null)) {
                try
                {
                    familyManager.SetFormula(parameter, newParameter.Formula);
                }
                catch
                {
                    MessageBox.Show("Não foi possível adicionar a fórmula " + newParameter.Formula + " no parâmetro " + newParameter.Name + " da família");

                }
            }

            return true;
        }
        /// <summary>
        /// Uses the shared parameter file Revit already has when it is set and opens. Otherwise it
        /// switches to res\ElleTorParameters.txt beside the add-in assembly, creating it empty if
        /// it is missing.
        /// </summary>
        public static DefinitionFile SetAndOpenSharedParametersFile(Autodesk.Revit.ApplicationServices.Application app)
        {

            // Only the file is created below, so the res folder must already exist or
            // File.CreateText throws.
            string sharedParametersFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\res\ElleTorParameters.txt";
            string existingFileName = app.SharedParametersFilename;

            // The file is switched when no path is set (an empty string) or when the set path
            // cannot be opened as a shared parameter file.
            if (existingFileName.Length == 0 || app.OpenSharedParameterFile() == null)
            {
                // if revit doesn't already have shared parameters file set, override it
                if (!File.Exists(sharedParametersFileName))
                {
                    using (File.CreateText(sharedParametersFileName))
                    {
                    }
                }

                // The new path is stored on the application, so every later read of shared
                // parameters in this session uses this file.
                app.SharedParametersFilename = sharedParametersFileName;
            }

            return app.OpenSharedParameterFile();
        }
        /// <summary>
        /// Creates a shared definition in a throwaway file and binds it to the project for the
        /// given categories: a type binding when isInstance is false, an instance binding
        /// otherwise. Any exception makes it return false.
        /// </summary>
        public static bool CreateProjectParameter(Document document, string parameterName, ParamGroup paramGroup, string groupName, bool isInstance, IEnumerable<Category> categoryList, ParamType paramType)
        {
            Autodesk.Revit.ApplicationServices.Application app = document.Application;

            try
            {
                string originalSharedParamsFileName = document.Application.SharedParametersFilename;
                // GetTempFileName already creates a file of its own; the ".txt" name is a separate
                // path that File.Create makes as an empty file, so Revit can open it as the shared
                // parameter file.
                string tempFileName = System.IO.Path.GetTempFileName() + ".txt";
                using (File.Create(tempFileName))
                { }

                // Revit creates definitions only through the current shared parameter file, so the
                // path points at the temp file while the definition is made.
                document.Application.SharedParametersFilename = tempFileName;

                CategorySet categorySet = app.Create.NewCategorySet();

                foreach (Category category in categoryList)
                    categorySet.Insert(category);
                // The temp file starts empty, so creating the group groupName cannot clash with an
                // existing one.
                ExternalDefinition externalDefinition = document.Application.OpenSharedParameterFile().Groups.Create(groupName)
                                                                .Definitions.Create(new ExternalDefinitionCreationOptions(parameterName, paramType)) as ExternalDefinition;
                Binding parameterBinding;
                if (!isInstance)
                    parameterBinding = document.Application.Create.NewTypeBinding(categorySet);
                else
                    parameterBinding = document.Application.Create.NewInstanceBinding(categorySet);

                document.ParameterBindings.Insert(externalDefinition, parameterBinding, BuiltInParameterGroup.INVALID);

                // The original path is put back and the temp file deleted, so the definition
                // survives only in the project through its binding.
                document.Application.SharedParametersFilename = originalSharedParamsFileName;
                System.IO.File.Delete(tempFileName);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Thin wrappers over ParameterFilterRuleFactory: a begins-with rule for paramId here, and
        /// its negation below.
        /// </summary>
        public static FilterRule CreateBeginsFilterRule(ElementId paramId, string value)
        {
            return ParameterFilterRuleFactory.CreateBeginsWithRule(paramId, value);
        }

        public static FilterRule CreateNotBeginsFilterRule(ElementId paramId, string value)
        {
            return ParameterFilterRuleFactory.CreateNotBeginsWithRule(paramId, value);
        }
        /// <summary>
        /// True when the definition maps to a BuiltInParameter other than INVALID, meaning a
        /// parameter that Revit itself defines.
        /// </summary>
        public static bool IsBuiltInParameter(Parameter parameter)
        {
            InternalDefinition internalDefinition = (InternalDefinition)parameter.Definition;
            return internalDefinition != null && !internalDefinition.BuiltInParameter.Equals(BuiltInParameter.INVALID);
        }
        /// <summary>
        /// Looks among the project's bound parameters first and returns the first one with this
        /// name, whatever its type. Only when none matches is a definition found or created in the
        /// shared parameter file, and that one is not bound to the project here.
        /// </summary>
        public static Definition GetOrCreateSharedParameter(Document document, string name, ParamType type)
        {
            Definition definition = GetDefinitionByName(document, name);
            if (!(definition is null))
            {
                return definition;
            }

            return CreateDefinition(document.Application, name, type);
        }
        private static Definition GetDefinitionByName(Document document, string name)
        {
            // Walks the project's definition-to-binding map; each key is a Definition, and names
            // must match exactly, case included.
            var iterator = document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                var key = iterator.Key;
                if (key.Name == name)
                    return key;
            }
            return null;
        }
        private static Definition CreateDefinition(Autodesk.Revit.ApplicationServices.Application application, string name, ParamType paramType)
        {
            // Goes through SetAndOpenSharedParametersFile, so this may switch the application to
            // the add-in's own file.
            DefinitionFile definitionFile = SetAndOpenSharedParametersFile(application);
            DefinitionGroup group = definitionFile.Groups["Parâmetros ElleTor"] ?? definitionFile.Groups.Create("Parâmetros ElleTor");

            Definitions definitions = group.Definitions;
            // A same-named definition already in the group is returned even if its type differs
            // from paramType.
            var definition = definitions.FirstOrDefault(existing => existing.Name == name);
            if (definition is null)
                definition = group.Definitions.Create(new ExternalDefinitionCreationOptions(name, paramType));

            return definition;
        }
    }
}
