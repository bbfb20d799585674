/*
 * Checks two helpers on small models built in code. PipeSystemUtils reads a pipe's flow direction
 * from the flow of the connector it joins and finds the outer ends of a set of connected elements.
 * ProjectInfo.GetProjectId keeps one GUID per document. Neither class is in the Revit collection,
 * since no server or shared login state is involved.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using elletor.core;
using Xunit;

namespace Elletor.Tests
{
    public class PipeSystemUtilsTests
    {
        /// <summary>
        /// Builds a 10-foot pipe along +X whose end at x = 10 joins a fixture connector with the
        /// given flow direction; the pipe's start stays free.
        /// </summary>
        private static (Document doc, Pipe pipe, FamilyInstance fixture) PipeIntoFixture(FlowDirectionType fixtureFlow)
        {
            var doc = new Document();
            var system = new PipingSystemType(doc, "Água Fria");
            var type = new PipeType(doc, "PVC");
            var pipe = Pipe.Create(doc, system.Id, type.Id, ElementId.InvalidElementId, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            var symbol = new FamilySymbol(doc, new Family(doc, "UT_Lavatorio"), "Padrão");
            var fixture = new FamilyInstance(doc, symbol) { Location = new LocationPoint(new XYZ(10, 0, 0)) };
            var inlet = fixture.AddConnector(new XYZ(10, 0, 0), new XYZ(-1, 0, 0), fixtureFlow);
            pipe.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Origin.X > 5).ConnectTo(inlet);
            return (doc, pipe, fixture);
        }

        [Fact]
        public void FlowDirectionFollowsTheConnectorsFromInletToOutlet()
        {
            var (_, intoFixture, _) = PipeIntoFixture(FlowDirectionType.In);
            // When the fixture's connector takes flow in, the pipe flows toward it, along +X.
            Assert.True(new XYZ(1, 0, 0).IsAlmostEqualTo(PipeSystemUtils.GetFlowDirection(intoFixture)));

            var (_, fromSource, source) = PipeIntoFixture(FlowDirectionType.Out);
            // When the fixture sends flow out, the direction reverses to -X.
            Assert.True(new XYZ(-1, 0, 0).IsAlmostEqualTo(PipeSystemUtils.GetFlowDirection(fromSource)));

            // An element with no connectors gives null.
            Assert.Null(PipeSystemUtils.GetFlowDirection(new Element(source.Document)));
        }

        [Fact]
        public void OuterMostConnectorsAreTheFreeEndsOfTheRunInListOrder()
        {
            var (doc, pipe, fixture) = PipeIntoFixture(FlowDirectionType.In);
            var system = doc.Elements.OfType<PipingSystemType>().First();
            // A riser from z = 5 down to the origin, joined at its bottom to the pipe's free
            // start.
            var riser = Pipe.Create(doc, system.Id, pipe.PipeType.Id, ElementId.InvalidElementId, new XYZ(0, 0, 5), new XYZ(0, 0, 0));
            riser.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Origin.Z < 1)
                .ConnectTo(pipe.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Origin.X < 1));

            // Ends count as outer when they join nothing in the list: the riser's top, and the
            // pipe's far end, whose joint to the fixture does not count because the fixture is not
            // in the list; they come back in list order.
            var ends = PipeSystemUtils.OuterMostConnectors(new System.Collections.Generic.List<Element> { riser, pipe }, null);

            Assert.Equal(2, ends.Count);
            Assert.True(new XYZ(0, 0, 5).IsAlmostEqualTo(ends[0]));
            Assert.True(new XYZ(10, 0, 0).IsAlmostEqualTo(ends[1]));
        }
    }

    public class ProjectIdTests
    {
        [Fact]
        public void TheProjectIdIsKeptInTheDocumentAndDiffersBetweenDocuments()
        {
            var first = new Document();
            var second = new Document();

            string id = ProjectInfo.GetProjectId(first);

            // The id is a GUID string, returned unchanged on a second call and different for
            // another document.
            Assert.True(System.Guid.TryParse(id, out _));
            Assert.Equal(id, ProjectInfo.GetProjectId(first));
            Assert.NotEqual(id, ProjectInfo.GetProjectId(second));
        }
    }
}
