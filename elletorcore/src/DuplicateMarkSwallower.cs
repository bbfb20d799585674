/*
 * Acts as a Revit failures preprocessor: when a transaction it is attached to reports failures,
 * every duplicate-value warning is deleted before Revit shows it, and processing continues with
 * all other failures left as they are.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace elletor.core
{
    public class DuplicateMarkSwallower : IFailuresPreprocessor
    {
        public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
        {
            IList<FailureMessageAccessor> failures = a.GetFailureMessages();

            foreach (FailureMessageAccessor f in failures)
            {
                FailureDefinitionId id = f.GetFailureDefinitionId();

                if (BuiltInFailures.GeneralFailures.DuplicateValue == id)
                {
                    a.DeleteWarning(f);
                }
            }
            return FailureProcessingResult.Continue;
        }
    }
}
