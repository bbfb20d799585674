/*
 * Checks the disconnected-pipe error: constructing FailureTypes registers the failure definitions,
 * then ShowDisconnectedTubeError posts one failure per element to the document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elletor.core;
using Xunit;

namespace Elletor.Tests
{
    public class FailureTests
    {
        [Fact]
        public void DisconnectedElementsArePostedAsTheErrorRegisteredAtStart()
        {
            // The constructor's registration must come before the posting and before the registry
            // lookup below.
            new FailureTypes();
            var doc = new Document();
            var first = new Element(doc) { Name = "Tubo 1" };
            var second = new Element(doc) { Name = "Tubo 2" };

            FailureHandling.ShowDisconnectedTubeError(new List<Element> { first, second }, doc);

            IList<FailureMessage> posted = doc.GetWarnings();
            Assert.Equal(2, posted.Count);
            Assert.All(posted, m => Assert.Equal(FailureTypes.tuboDesconectado_idWarning, m.GetFailureDefinitionId()));
            // Each message names a single element, in the order the list gave them.
            Assert.Equal(new[] { first.Id, second.Id }, posted.SelectMany(m => m.GetFailingElements()));
            FailureDefinition definition = FailureDefinitionRegistry.Lookup(FailureTypes.tuboDesconectado_idWarning);
            Assert.Equal(FailureSeverity.Error, definition.GetSeverity());
            Assert.StartsWith("ELEMENTO DESCONECTADO", definition.GetDescriptionText());
            Assert.Equal(typeof(DeleteElements), definition.GetResolutionClass(FailureResolutionType.DeleteElements));
        }
    }
}
