/*
 * Places pipe tags in the active view from an external event. It collects the view's pipe
 * instances whose system name is in the requested list, then inspects the chosen tag type's name.
 * A name with no direction marker tags every long-enough pipe at its midpoint with that type. A
 * name with a marker is paired with its opposite-direction tag. Each pipe's flow direction is then
 * projected onto the view plane: pipes running right or up get one tag and pipes running left or
 * down get the other, all created in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core.Utils;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    public class InsertTagsEvent : ExternalEventWrapper<TagEventArguments>
    {
        /// <summary>
        /// Maps each direction marker to its opposite. Only the keys are read here, to detect a
        /// directional tag name; the pairing itself is written out again in the if-chain below.
        /// </summary>
        private static readonly Dictionary<string, string> TAG_REPLACE_RULES = new Dictionary<string, string>
        {
            ["←↓"] = "↑→",
            ["↑→"] = "←↓",
            ["ZDC"] = "ZEB",
            ["ZEB"] = "ZDC"
        };

        public override void Execute(UIApplication app, TagEventArguments args)
        {
            Document doc = app.ActiveUIDocument.Document;
            View activeView = doc.ActiveView;
            TagMode tagMode = TagMode.TM_ADDBY_CATEGORY;
            TagOrientation tagOrientation = TagOrientation.Horizontal;
            // The view scale sets the minimum printed pipe length in IsTooShort.
            double scale = activeView.Scale;

            // The collector is scoped to the active view, so only pipes visible there are tagged.
            List<Element> pipesList = new FilteredElementCollector(doc, activeView.Id)
                .OfClass(typeof(Pipe))
                .WhereElementIsNotElementType()
                .Where(x => args.pipingSystemsNames.Contains(x.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM).AsString()))
                .ToList();

            Element selectedTag = doc.GetElement(new ElementId(args.tagId));
            if (selectedTag == null)
            {
                TaskDialog.Show("Erro", "Não foi possível encontrar a tag: " + args.tagName);
                return;
            }

            // A tag name with no direction marker takes the simple path: one tag type for every
            // pipe, and no flow analysis.
            if (!TAG_REPLACE_RULES.Any(x => selectedTag.Name.Contains(x.Key)))
            {
                try
                {
                    using (Transaction trans = new Transaction(doc, "Create pipe tags"))
                    {
                        trans.Start();
                        foreach (Element pipe in pipesList)
                        {
                            // Pipes shorter than the printed minimum are skipped and left out
                            // of the count shown below.
                            if (IsTooShort(pipe, scale)) continue;

                            Reference reference = new Reference(pipe);
                            XYZ midPoint = GetPipeMidpoint(pipe);
                            IndependentTag tag = IndependentTag.Create(doc, activeView.Id, reference, false, tagMode, tagOrientation, midPoint);
                            tag.ChangeTypeId(selectedTag.Id);
                        }
                        trans.Commit();
                    }
                    UseInfo.AddToolUseInfo(ToolsCode.TagSentidoFluxo.ToString());
                    // The count is recomputed by calling IsTooShort again, so it matches the
                    // number of tags created in the loop above.
                    TaskDialog.Show("Tags Adicionadas", String.Format("{0} tags adicionadas!", pipesList.Count(x => !IsTooShort(x, scale))));
                }
                catch (Exception exc)
                {
                    // An error whose message contains "not locked" gets an added hint telling the
                    // user to lock the view.
                    if (exc.Message.Contains("not locked"))
                    {
                        TaskDialog.Show("Erro", "A vista deve ser travada para adição de tags!\n\n " + exc.Message);
                    }
                    else
                    {
                        TaskDialog.Show("Erro", exc.Message);
                    }
                }
                return;
            }

            Element rightUpTag = null;
            Element leftDownTag = null;
            // Markers are tested in this order and the first match wins. The partner tag is found
            // by swapping the marker in the name; for example, "Seta ←↓" looks up "Seta ↑→" among
            // pipe tag types.
            if (selectedTag.Name.Contains("←↓"))
            {
                leftDownTag = selectedTag;
                rightUpTag = PublicMethods.FindFamilyByCategoryEquals(doc, typeof(FamilySymbol), selectedTag.Name.Replace("←↓", "↑→"), BuiltInCategory.OST_PipeTags);
            }
            else if (selectedTag.Name.Contains("ZEB"))
            {
                leftDownTag = selectedTag;
                rightUpTag = PublicMethods.FindFamilyByCategoryEquals(doc, typeof(FamilySymbol), selectedTag.Name.Replace("ZEB", "ZDC"), BuiltInCategory.OST_PipeTags);
            }
            else if (selectedTag.Name.Contains("↑→"))
            {
                rightUpTag = selectedTag;
                leftDownTag = PublicMethods.FindFamilyByCategoryEquals(doc, typeof(FamilySymbol), selectedTag.Name.Replace("↑→", "←↓"), BuiltInCategory.OST_PipeTags);
            }
            else if (selectedTag.Name.Contains("ZDC"))
            {
                rightUpTag = selectedTag;
                leftDownTag = PublicMethods.FindFamilyByCategoryEquals(doc, typeof(FamilySymbol), selectedTag.Name.Replace("ZDC", "ZEB"), BuiltInCategory.OST_PipeTags);
            }

            // Both tag types must exist before any pipe is split, or the event stops with no
            // changes.
            if (rightUpTag == null || leftDownTag == null)
            {
                TaskDialog.Show("Erro", "Não foi possível encontrar a tag correspondente a: " + args.tagName + ".\nImporte o sistema de configurações para utilizar as tags de fluxo.");
                return;
            }

            List<Element> pipesLeftDownTag = new List<Element>();
            List<XYZ> midPointLD = new List<XYZ>();
            List<Element> pipesRightUpTag = new List<Element>();
            List<XYZ> midPointRU = new List<XYZ>();
            // This list is index-aligned with pipesList, and both are pruned together below.
            List<XYZ> flowDirection = pipesList.Select(x => PipeSystemUtils.GetFlowDirection(x)).ToList();

            // Iterating backwards keeps the remaining indexes valid after RemoveAt, so the two
            // lists stay aligned. Pipes with no flow direction, or that are too short, are
            // dropped.
            for (int i = pipesList.Count - 1; i >= 0; i--)
            {
                if (flowDirection[i] == null || IsTooShort(pipesList[i], scale))
                {
                    flowDirection.RemoveAt(i);
                    pipesList.RemoveAt(i);
                }
            }

            switch (activeView.ViewType)
            {
                case ViewType.FloorPlan:
                    for (int i = pipesList.Count - 1; i >= 0; i--)
                    {
                        // In plan views, mostly vertical pipes are dropped. For example, a
                        // direction of (0.6, 0, 0.8) has a normalized Z of 0.8, which is above
                        // 0.6, so the pipe is removed.
                        if (Math.Abs(flowDirection[i].Normalize().Z) > 0.6)
                        {
                            flowDirection.RemoveAt(i);
                            pipesList.RemoveAt(i);
                        }
                    }
                    SplitByDirection(activeView, pipesList, flowDirection, pipesRightUpTag, midPointRU, pipesLeftDownTag, midPointLD);
                    break;
                case ViewType.Elevation:
                case ViewType.Section:
                    SplitByDirection(activeView, pipesList, flowDirection, pipesRightUpTag, midPointRU, pipesLeftDownTag, midPointLD);
                    break;
                case ViewType.ThreeD:
                    SplitByDirection(activeView, pipesList, flowDirection, pipesRightUpTag, midPointRU, pipesLeftDownTag, midPointLD);
                    break;
                // Unsupported view types are rejected before any transaction starts.
                default:
                    TaskDialog.Show("Erro", String.Format("A vista do tipo {0} não é suportada.", activeView.ViewType));
                    return;
            }

            try
            {
                using (Transaction trans = new Transaction(doc, "Create pipe tags"))
                {
                    trans.Start();
                    // midPointLD and midPointRU are filled alongside their pipe lists by
                    // SplitByDirection, so index i refers to the same pipe in both.
                    for (int i = 0; i < pipesLeftDownTag.Count; i++)
                    {
                        Reference reference = new Reference(pipesLeftDownTag[i]);
                        IndependentTag tag = IndependentTag.Create(doc, activeView.Id, reference, false, tagMode, tagOrientation, midPointLD[i]);
                        tag.ChangeTypeId(leftDownTag.Id);
                    }
                    for (int i = 0; i < pipesRightUpTag.Count; i++)
                    {
                        Reference reference = new Reference(pipesRightUpTag[i]);
                        IndependentTag tag = IndependentTag.Create(doc, activeView.Id, reference, false, tagMode, tagOrientation, midPointRU[i]);
                        tag.ChangeTypeId(rightUpTag.Id);
                    }
                    trans.Commit();
                }
                UseInfo.AddToolUseInfo(ToolsCode.TagSentidoFluxo.ToString());
                TaskDialog.Show("Tags Adicionadas", String.Format("{0} tags adicionadas!", pipesLeftDownTag.Count + pipesRightUpTag.Count));
            }
            catch (Exception exc)
            {
                TaskDialog.Show("Erro", exc.Message.Contains("not locked") ? "A vista deve ser travada para adição de tags!\n\n " + exc.Message : exc.Message);
            }
        }

        public static XYZ Midpoint(XYZ p, XYZ q)
        {
            // Returns the point halfway between p and q. For example, p (0, 0, 0) and q (2, 4, 0)
            // give (1, 2, 0).
            return p + 0.5 * (q - p);
        }

        private static bool IsTooShort(Element pipe, double scale)
        {
            double? length = pipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH)?.AsDouble();
            // The minimum length grows linearly with scale. For example, at scale 100 the minimum
            // is 100 × 0.0328 × 0.75 = 2.46, so a pipe of length 2.0 is skipped. A pipe with no
            // length parameter is never treated as too short.
            double minLength = scale * 0.0328 * 0.75;
            return length.HasValue && length.Value < minLength;
        }

        private static XYZ GetPipeMidpoint(Element pipe)
        {
            // Uses the origins of the first and last connectors in the pipe's connector set, and
            // places the tag halfway between them.
            IEnumerable<Connector> connectors = (pipe as Pipe)?.ConnectorManager.Connectors.Cast<Connector>();
            return Midpoint(connectors.First().Origin, connectors.Last().Origin);
        }

        private static void SplitByDirection(View view, List<Element> pipes, List<XYZ> flowDirection,
            List<Element> pipesRightUp, List<XYZ> midPointsRightUp, List<Element> pipesLeftDown, List<XYZ> midPointsLeftDown)
        {
            for (int i = 0; i < pipes.Count; i++)
            {
                // The flow direction is projected onto the view's right and up axes, so the angle
                // is measured in screen terms.
                XYZ direction = MathUtils.Get2DVectorProjectionOnViewPlane(flowDirection[i], view.RightDirection, view.UpDirection).Normalize();
                double angle = Math.Atan2(direction.Y, direction.X);

                bool rightUp;
                // Directions within 0.001 of vertical are split by the sign of the vertical
                // component: (0, 1) goes right-up and (0, −1) goes left-down. Every other
                // direction goes right-up when it has a rightward component; for example, (−1, 0)
                // has a cosine of −1 and goes left-down.
                if (Math.Abs(Math.Cos(angle)) < 0.001)
                {
                    rightUp = Math.Sin(angle) > 0d;
                }
                else
                {
                    rightUp = !(Math.Cos(angle) < 0d);
                }

                if (rightUp)
                {
                    pipesRightUp.Add(pipes[i]);
                    midPointsRightUp.Add(GetPipeMidpoint(pipes[i]));
                }
                else
                {
                    pipesLeftDown.Add(pipes[i]);
                    midPointsLeftDown.Add(GetPipeMidpoint(pipes[i]));
                }
            }
        }
    }

    /// <summary>
    /// The system names filter the pipes, tagId is turned into the tag type's ElementId, and
    /// tagName appears only in error messages.
    /// </summary>
    public class TagEventArguments
    {
        public List<string> pipingSystemsNames { get; set; }
        public int tagId { get; set; }
        public string tagName { get; set; }
    }
}
