/*
 * Shows a selected pump's head, NPSH and efficiency curves in three LiveCharts charts, and exports
 * them with the pump's data to a two-page PDF built with iText. The constructor first builds the
 * shared flow list from the pump's maximum flow. It then fills one series collection per chart by
 * evaluating the pump's cubic coefficients at each flow. Last, it makes the window its own
 * DataContext so the XAML bindings pick the collections up. Toggle buttons bring one chart to the
 * front by raising its Z-index, and SavePdf renders each chart to a PNG at double resolution, lays
 * out header, model, data and signature tables, writes the file and opens it.
 */
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Action;
using iText.Layout;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Kernel.Font;
using iText.Layout.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Windows.Forms;

using LiveCharts.Wpf;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;

using Color = iText.Kernel.Colors.Color;
using HorizontalAlignment = iText.Layout.Properties.HorizontalAlignment;
using VerticalAlignment = iText.Layout.Properties.VerticalAlignment;
using TextAlignment = iText.Layout.Properties.TextAlignment;
using Panel = System.Windows.Controls.Panel;

namespace elletor.core
{
    /// <summary>
    /// Lógica interna para GraphWindow.xaml
    /// </summary>
    public partial class GraphWindow : Window, IDisposable
    {
        /// <summary>
        /// Flow values shared by every curve builder. They are filled once in the constructor from
        /// the pump's maximum flow, then read by the Hm, hydrant, NPSH and efficiency methods,
        /// which index them in step with their own arrays of computed values.
        /// </summary>
        private readonly List<double> flows;

        /// <summary>
        /// Source of the pump's polynomial coefficients and of the operating values (Q, Hm, Hg,
        /// rounded results) used both by the charts and by the PDF tables.
        /// </summary>
        public PumpItem pumpItem;

        /// <summary>
        /// type selects the head chart: 0 builds it from pumpItem's own system data, and any other
        /// value builds it from pumpItem.hydrantGraphInfo. The NPSH and efficiency charts are built
        /// in both cases.
        /// </summary>
        public GraphWindow(PumpItem pumpItem, int type)
        {
            // This must run first, because pumpName, the three charts and the toggle buttons used
            // below are created by the XAML load.
            InitializeComponent();

            this.pumpItem = pumpItem;
            // Passes the pump's ID to UseInfo.AddPumpUseInfo each time this window is constructed
            // for a pump.
            UseInfo.AddPumpUseInfo(pumpItem.Pump.ID);

            this.pumpName.Text = pumpItem.Pump.Name;

            // Animations are turned off on all three charts, so each one draws its final state
            // straight away. That final state is also what GetPngUsingEncoder snapshots for the
            // PDF.
            this.Chart.DisableAnimations = true;
            this.ChartNPSH.DisableAnimations = true;
            this.ChartR.DisableAnimations = true;

            // The test is an exact, case-sensitive string match. SavePdf uses the same test to
            // leave the NPSH chart out of the PDF for this pump type.
            if (pumpItem.Pump.PumpType == "Bomba Submersa")
                this.NPSHButton.IsEnabled = false;

            // This has to come before the Update calls below, since every one of them iterates
            // this list.
            this.flows = FluidMechanics.Get50FlowSteps(pumpItem.Pump.maxFlow);

            // Step is picked from maxFlow bands tested in order, for example 8 gives 0.5, 12 gives
            // 1, 20 gives 2, 45 gives 5, 100 gives 10, 300 gives 50 and 601 falls to the else
            // branch with 100.
            var maxFlow = pumpItem.Pump.maxFlow;

            if (maxFlow <= 8)
                this.Step = 0.5;
            else if (maxFlow > 8 && maxFlow <= 15)
                this.Step = 1;
            else if (maxFlow > 5 && maxFlow <= 30)
                this.Step = 2;
            else if (maxFlow > 30 && maxFlow <= 60)
                this.Step = 5;
            else if (maxFlow > 60 && maxFlow <= 120)
                this.Step = 10; 
            else if (maxFlow > 120 && maxFlow <= 600)
                this.Step = 50;
            else
                this.Step = 100;

            // Each of these methods replaces SeriesCollection as a whole, so only the chosen head
            // chart content is kept.
            if (type == 0)
                this.UpdateChartHm(pumpItem);
            else
                this.UpdateChartHmHydrant(pumpItem.hydrantGraphInfo);

            this.UpdateChartNPSH(pumpItem);

            this.UpdateChartR(pumpItem);

            // Labels show at most three decimals with a dot separator whatever the user's culture,
            // e.g. 12.34567 becomes "12.346".
            this.Formatter = (value) => Math.Round(value, 3).ToString(CultureInfo.InvariantCulture);
            // The series collections and Formatter are assigned before this line, so bindings read
            // their values when the context is attached.
            this.DataContext = this;
        }

        /// <summary>
        /// Maps each ObservablePoint's X and Y directly to the chart's horizontal and vertical
        /// coordinates.
        /// </summary>
        CartesianMapper<ObservablePoint> mapper = Mappers.Xy<ObservablePoint>()
            .X(point => point.X)
            .Y(point => point.Y);

        /// <summary>
        /// Head-versus-flow chart content, built by either UpdateChartHm or UpdateChartHmHydrant.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }

        /// <summary>
        /// NPSH-versus-flow chart content, built by UpdateChartNPSH.
        /// </summary>
        public SeriesCollection SeriesCollectionNpsh { get; set; }

        /// <summary>
        /// Efficiency-versus-flow chart content, built by UpdateChartR.
        /// </summary>
        public SeriesCollection SeriesCollectionR { get; set; }

        /// <summary>
        /// Label formatter exposed through the DataContext, set in the constructor.
        /// </summary>
        public Func<double, string> Formatter { get; set; }

        /// <summary>
        /// Flow increment chosen from the pump's maximum flow in the constructor and exposed
        /// through the DataContext.
        /// </summary>
        public double Step { get; set; }

        /// <summary>
        /// Disposing the window simply closes it, so a using block around the window closes it on
        /// exit.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Builds the head chart for the hydrant case. Only the pump curve is computed here; every
        /// system curve and the working point are taken ready-made from graphInfo and plotted
        /// without filtering.
        /// </summary>
        private void UpdateChartHmHydrant(HydrantGraphInfo graphInfo)
        {
            // A fresh collection is used so that each call replaces the previous curve rather than
            // appending to it.
            var pumpCurve = new LiveCharts.ChartValues<ObservablePoint>();

            foreach (var flow in this.flows)
            {
                // The pump head is a cubic in flow, aH·Q³ + bH·Q² + cH·Q + dH. For example, with
                // aH = 0, bH = -0.1, cH = 0 and dH = 50, a flow of 10 gives a head of 40.
                var height = pumpItem.Pump.aH * Math.Pow(flow, 3) + pumpItem.Pump.bH * Math.Pow(flow, 2) + pumpItem.Pump.cH * flow + pumpItem.Pump.dH;

                pumpCurve.Add(new ObservablePoint(flow, height));
            }

            // Styling separates the roles of the series. The pump curve is thick and uses the
            // default colour, the base system curves are thin coral, the XF curve is thin blue,
            // and the updated H2 and H1H2 curves are thick red. Only the working point draws a
            // 15-pixel circle; the lines have PointGeometry null, so no markers appear.
            this.SeriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "Curva da Bomba",
                    Values = pumpCurve,
                    PointGeometry= null,
                    StrokeThickness = 4,
                    Fill= Brushes.Transparent,
                },
                new LineSeries
                {
                    Title = "Curva do Sistema H1",
                    Values = graphInfo.systemCurveH1,
                    PointGeometry= null,
                    StrokeThickness = 1,
                    Fill= Brushes.Transparent,
                    Stroke = Brushes.Coral,
                },
                new LineSeries
                {
                    Title = "Curva do Sistema H2",
                    Values = graphInfo.systemCurveH2Before,
                    PointGeometry= null,
                    StrokeThickness = 1,
                    Fill= Brushes.Transparent,
                    Stroke = Brushes.Coral,
                },
                new LineSeries
                {
                    Title = "Curva do Sistema H1H2",
                    Values = graphInfo.systemCurveH1H2,
                    PointGeometry= null,
                    StrokeThickness = 1,
                    Fill= Brushes.Transparent,
                    Stroke = Brushes.Coral,
                }
                ,new LineSeries
                {
                    Title = "Curva do XF H1H2",
                    Values = graphInfo.systemCurveXH1H2,
                    PointGeometry= null,
                    StrokeThickness = 1,
                    Fill= Brushes.Transparent,
                    Stroke = Brushes.Blue,

                }        
    ,
                new LineSeries
                {
                    Title = "Curva do sistema H2",
                    Values = graphInfo.systemCurveH2Update,
                    PointGeometry= null,
                    StrokeThickness = 3,
                    Fill= Brushes.Transparent,
                    Stroke = Brushes.Red,
                }        
                ,
                new LineSeries
                {
                    Title = "Curva do sistema H1 H2",
                    Values = graphInfo.systemCurveH1H2Update,
                    PointGeometry= null,
                    StrokeThickness = 3,
                    Fill= Brushes.Transparent,
                    Stroke = Brushes.Red,
                }        
                ,
                new LineSeries
                {
                    Title = "Ponto de trabalho",
                    Values = graphInfo.intersectionPoint,
                    PointGeometry= DefaultGeometries.Circle,
                    PointGeometrySize=15
                }
            };
        }

        /// <summary>
        /// Builds the head chart for the ordinary case: the pump curve and a parabolic system curve
        /// over the shared flows, plus the working point taken from pumpItem.
        /// </summary>
        private void UpdateChartHm(PumpItem pumpItem)
        {
            // The result of FluidMechanics.GetDHSum at the working flow is divided by 3600 squared
            // (12,960,000) to give the coefficient that multiplies flow squared in the system
            // curve below.
            var coef = FluidMechanics.GetDHSum(pumpItem.Q, pumpItem.roughness, pumpItem.diameter,
                pumpItem.lTotal, pumpItem.TemperatureInput) / (3600d * 3600d);

            // arrHm holds pump head and arrH holds system head. Both are filled in the same loop,
            // so index i in either array matches flows[i].
            var arrHm = new List<double>();
            var arrH = new List<double>();

            foreach (var flow in this.flows)
            {
                arrHm.Add(pumpItem.Pump.aH * Math.Pow(flow, 3) + pumpItem.Pump.bH * Math.Pow(flow, 2) + pumpItem.Pump.cH * flow + pumpItem.Pump.dH);
                // The system head is coef·Q² + Hg, so at zero flow it equals the geometric height.
                // For example, coef 0.01, flow 10 and Hg 5 give 6.
                arrH.Add(coef * Math.Pow(flow, 2) + pumpItem.Hg);
            }

            var pumpCurve = new LiveCharts.ChartValues<ObservablePoint>();
            var systemCurve = new LiveCharts.ChartValues<ObservablePoint>();
            // Every flow gets a pump-curve point, but a system point only when it passes the
            // cutoff below.
            for (int i = 0; i < flows.Count; i++)
            {
                if (pumpCurve.Count() > 1 && i == 0)
                {
                    break;
                }

                pumpCurve.Add(new ObservablePoint(flows[i], arrHm[i]));

                // System points are kept only below the pump head at the first flow plus 10, so
                // the parabola does not stretch the vertical axis far above the pump curve. For
                // example, if arrHm[0] is 40, only system heads under 50 are plotted.
                if (arrH[i] < arrHm[0] + 10)
                    systemCurve.Add(new ObservablePoint(flows[i], arrH[i]));
            }

            var workPoint = new LiveCharts.ChartValues<ObservablePoint>();

            // The working point is pumpItem's own (Q, Hm) pair rather than a value found from the
            // two curves here.
            workPoint.Add(new ObservablePoint(pumpItem.Q, pumpItem.Hm));

            this.SeriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "Curva da Bomba",
                    Values = pumpCurve,
                    PointGeometry= null,
                    StrokeThickness = 4,
                    Fill= Brushes.Transparent,
                },
                new LineSeries
                {
                    Title = "Curva do Sistema",
                    Values = systemCurve,
                    PointGeometry= null,
                    StrokeThickness = 4,
                    Fill= Brushes.Transparent,
                    Stroke = Brushes.Coral,
                },
                new LineSeries
                {
                    Title = "Ponto de trabalho",
                    Values = workPoint,
                    PointGeometry= DefaultGeometries.Circle,
                    PointGeometrySize=15
                }
            };
        }
        /// <summary>
        /// Builds the NPSH chart from the pump's NPSH cubic over the shared flows, plus a marker at
        /// the working flow.
        /// </summary>
        private void UpdateChartNPSH(PumpItem pumpItem)
        {
            var arrNpsh = new List<double>();

            // This is the same cubic form as the head curve, using the NPSH coefficients aNPSH to
            // dNPSH.
            foreach (var flow in this.flows)
                arrNpsh.Add(pumpItem.Pump.aNPSH * Math.Pow(flow, 3) + pumpItem.Pump.bNPSH * Math.Pow(flow, 2) + pumpItem.Pump.cNPSH * flow + pumpItem.Pump.dNPSH);

            var npshCurve = new LiveCharts.ChartValues<ObservablePoint>();

            for (int i = 0; i < flows.Count; i++)
            {
                if (npshCurve.Count() > 1 && i == 0)
                {
                    break;
                }

                npshCurve.Add(new ObservablePoint(flows[i], arrNpsh[i]));
            }

            var workPoint = new LiveCharts.ChartValues<ObservablePoint>();

            // The NPSH required at the working flow Q is rounded to four decimals for the marker,
            // e.g. 3.14159265 becomes 3.1416.
            var NPSH = Math.Round(pumpItem.Pump.aNPSH * Math.Pow(pumpItem.Q, 3) + pumpItem.Pump.bNPSH * Math.Pow(pumpItem.Q, 2) + pumpItem.Pump.cNPSH * pumpItem.Q + pumpItem.Pump.dNPSH, 4);

            workPoint.Add(new ObservablePoint(pumpItem.Q, NPSH));

            // This line uses the default stroke without points, and the working point is shown as
            // a 15-pixel circle, in the same way as the head chart.
            this.SeriesCollectionNpsh = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "NPSH (mca)",
                    Values = npshCurve,
                    PointGeometry= null,
                    StrokeThickness = 4,
                    Fill= Brushes.Transparent,
                },
                new LineSeries
                {
                    Title = "Ponto de trabalho",
                    Values = workPoint,
                    PointGeometry= DefaultGeometries.Circle,
                    PointGeometrySize=15
                }
            };
        }

        /// <summary>
        /// Builds the efficiency chart from the pump's efficiency cubic over the shared flows, plus
        /// a marker at the working flow.
        /// </summary>
        private void UpdateChartR(PumpItem pumpItem)
        {
            var arrR = new List<double>();

            // This is the same cubic form, using the efficiency coefficients aR to dR.
            foreach (var flow in this.flows)
                arrR.Add(pumpItem.Pump.aR * Math.Pow(flow, 3) + pumpItem.Pump.bR * Math.Pow(flow, 2) + pumpItem.Pump.cR * flow + pumpItem.Pump.dR);

            var efficiencyCurve = new LiveCharts.ChartValues<ObservablePoint>();

            for (int i = 0; i < flows.Count; i++)
            {
                if (efficiencyCurve.Count() > 1 && i == 0)
                {
                    break;
                }

                efficiencyCurve.Add(new ObservablePoint(flows[i], arrR[i]));
            }

            var workPoint = new LiveCharts.ChartValues<ObservablePoint>();

            // The efficiency at the working flow Q is rounded to four decimals in the same way as
            // the NPSH marker.
            var R = Math.Round(pumpItem.Pump.aR * Math.Pow(pumpItem.Q, 3) + pumpItem.Pump.bR * Math.Pow(pumpItem.Q, 2) + pumpItem.Pump.cR * pumpItem.Q + pumpItem.Pump.dR, 4);

            workPoint.Add(new ObservablePoint(pumpItem.Q, R));

            this.SeriesCollectionR = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "Rendimento (%)",
                    Values = efficiencyCurve,
                    PointGeometry= null,
                    StrokeThickness = 4,
                    Fill= Brushes.Transparent,
                },
                new LineSeries
                {
                    Title = "Ponto de trabalho",
                    Values = workPoint,
                    PointGeometry= DefaultGeometries.Circle,
                    PointGeometrySize=15
                }
            };
        }

        /// <summary>
        /// Shared Click handler for the three chart toggles. It makes them act as a single-choice
        /// group by unchecking the other two and raising the matching chart.
        /// </summary>
        private void UpdateChart(object sender, RoutedEventArgs e)
        {
            // The handler expects its sender to be one of the ToggleButtons, since it reads the
            // Name right after.
            ToggleButton tb = sender as ToggleButton;

            // The toggles are told apart by their XAML Name. Any name other than HmButton or
            // NPSHButton falls to the last branch and shows the efficiency chart.
            if (tb.Name == "HmButton")
            {
                this.NPSHButton.IsChecked = false;
                this.RButton.IsChecked = false;

                // The charts share one Panel, so showing one means placing it above its siblings
                // rather than hiding the others.
                this.BringToFront(this.Chart);
            }
            else if (tb.Name == "NPSHButton")
            {
                this.HmButton.IsChecked = false;
                this.RButton.IsChecked = false;

                this.BringToFront(this.ChartNPSH);
            }
            else
            {
                this.HmButton.IsChecked = false;
                this.NPSHButton.IsChecked = false;

                this.BringToFront(this.ChartR);
            }

        }

        /// <summary>
        /// Pressing the left button on the window's surface starts DragMove, so the user can move
        /// the window by dragging it. Other mouse buttons are ignored.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Closes the window when the exit button is clicked, the same thing Dispose does.
        /// </summary>
        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Raises element above every sibling in its parent Panel by giving it a Z-index one higher
        /// than the highest of the others.
        /// </summary>
        private void BringToFront(FrameworkElement element)
        {
            // A null element, or one whose parent is not a Panel, leaves the Z-order unchanged.
            if (element == null) return;

            var panel = element.Parent as Panel;

            if (panel == null) return;

            // The element's own Z-index is left out, so calling this again on the top chart does
            // not keep raising it. For example, with the other two charts at 0 and 3, the element
            // gets 4.
            var currentMaxZ = panel.Children
                             .OfType<UIElement>()
                             .Where(x => x != element)
                             .Select(x => Panel.GetZIndex(x))
                             .Max();

            Panel.SetZIndex(element, currentMaxZ + 1);
        }

        /// <summary>
        /// Asks the user for a folder, then writes a two-page PDF named after the pump into it.
        /// Page one holds the header, model block, data table and head chart; page two holds the
        /// second header, the NPSH chart when it applies, the efficiency chart and the signature
        /// line. The finished file is then opened.
        /// </summary>
        private void SavePdf(object sender, RoutedEventArgs e)
        {

            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.ShowNewFolderButton = true;

                // If the user cancels, nothing is built or written.
                DialogResult result = dlg.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The file name is the pump name passed through
                    // StringUtils.MakeValidFileNameLmt with ".pdf" added, placed inside the chosen
                    // folder.
                    string dest = dlg.SelectedPath + "\\" + elletor.core.Utils.StringUtils.MakeValidFileNameLmt(pumpItem.Pump.Name) + ".pdf";

                    // The writer, the PdfDocument and the layout Document are chained together.
                    // Closing the Document at the end flushes and closes all three.
                    PdfWriter writer = new PdfWriter(dest);
                    PdfDocument pdf = new PdfDocument(writer);
                    iText.Layout.Document document = new iText.Layout.Document(pdf);

                    // iText takes the margins in the order top, right, bottom, left, so the top
                    // margin is 10 points and the other three are 20.
                    document.SetMargins(10, 20, 20, 20);

                    // Light gray is the background of the data cells and dark gray the colour of
                    // their text.
                    Color gray = new DeviceRgb(247, 247, 247);
                    Color darkgray = new DeviceRgb(84, 84, 84);

                    // The fonts are read from embedded resources, and the code blocks on each
                    // task's Result. Bold is used for titles, regular for labels and semi for
                    // values.
                    var fontBytes = Utils.ExtractResources.ExtractResource("Montserrat-Bold").Result;
                    PdfFont font = PdfFontFactory.CreateFont(fontBytes, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED);

                    var fontBytesRegular = Utils.ExtractResources.ExtractResource("Montserrat-Regular").Result;
                    PdfFont regular = PdfFontFactory.CreateFont(fontBytesRegular, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED);

                    var fontBytesSemi = Utils.ExtractResources.ExtractResource("Montserrat-Semi").Result;
                    PdfFont semi = PdfFontFactory.CreateFont(fontBytesSemi, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED);

                    // All three charts are captured before layout starts, even when the NPSH image
                    // will not be placed in the document.
                    Image png = GetPngUsingEncoder(Chart);
                    Image pngNpsh = GetPngUsingEncoder(ChartNPSH);
                    Image pngR = GetPngUsingEncoder(ChartR);

                    // These stay null when loading fails, and the layout below then adds an empty
                    // logo cell or the "(click)" text alone.
                    Image logo = null, logotipo = null;

                    // Both logos come from the assetsUrl setting, and any exception inside this
                    // block is swallowed. If only the second download fails, the first logo is
                    // still kept.
                    try
                    {
                        var imageData = ImageDataFactory.Create(new Uri(Properties.Settings.Default.assetsUrl + "logo.png"));
                        logo = new Image(imageData);

                        var imageDataLogotipo = ImageDataFactory.Create(new Uri(Properties.Settings.Default.assetsUrl + "webIcon-8.png"));
                        logotipo = new Image(imageDataLogotipo);

                        // Clicking the small icon in the PDF opens the pump's catalog URL.
                        logotipo.SetAction(iText.Kernel.Pdf.Action.PdfAction.CreateURI(pumpItem.Pump.URL_Catalog));
                    }
                    catch { }
                    Image image = null;

                    // The manufacturer image is added only when its URL is set and it can be
                    // fetched, like the logos above, and clicking it opens the manufacturer's site.
                    if (pumpItem.Pump.Manufacturer.URL_IMG_L != null)
                    {
                        try
                        {
                            var imageDataManufacturer = ImageDataFactory.Create(new Uri(pumpItem.Pump.Manufacturer.URL_IMG_L));
                            image = new Image(imageDataManufacturer);
                            image.SetAction(iText.Kernel.Pdf.Action.PdfAction.CreateURI(pumpItem.Pump.Manufacturer.URL_Site));
                        }
                        catch { }
                    }

                    // Header layout: logo, title, then issue date with page number. secondHeaderTable uses
                    // the same column ratios so both pages have matching headers.
                    Table headerTable = new Table(UnitValue.CreatePercentArray(new float[] { 1.3f, 3, 1.10f })).UseAllAvailableWidth();

                    Cell cell;

                    // The logo cell spans two rows and about 24% of the width (1.3 of 5.4). It is
                    // kept in logoCell so that the same Cell object is also placed in
                    // secondHeaderTable, and without a logo it stays empty but keeps its 60-point
                    // height.
                    cell = logo != null ? new Cell(2, 1).Add(logo.SetAutoScale(true)) : new Cell(2, 1);
                    cell.SetBorder(Border.NO_BORDER).SetPaddingRight((float)10).SetHeight(60).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE);
                    headerTable.AddCell(cell);
                    Cell logoCell = cell;

                    // A fixed leading of 14 at font size 13 keeps the two title lines close
                    // together.
                    cell = new Cell().Add(new Paragraph(new Text("MEMORIAL DESCRITIVO\nDE BOMBA").SetFont(font).SetFontSize(13f)).SetFixedLeading(14).SetTextAlignment(TextAlignment.CENTER));
                    cell.SetBorder(Border.NO_BORDER).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE).SetHeight(60);
                    headerTable.AddCell(cell);

                    Paragraph dataEmissao = new Paragraph();
                    // The issue date is taken when the PDF is built and formatted as
                    // day/month/four-digit year.
                    dataEmissao.Add(new Text("Data de emissão: " + DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) + "\n").SetFont(regular).SetFontSize(6.5f)).SetMultipliedLeading((float)1.1).SetMarginBottom((float)0).SetTextAlignment(TextAlignment.LEFT);
                    cell = new Cell().Add(dataEmissao);

                    Paragraph pageNumber = new Paragraph();
                    // The page labels are fixed text, 01/02 here and 02/02 in the second header,
                    // matching the single AreaBreak added below.
                    pageNumber.Add(new Text("Página: 01/02\n").SetFont(regular).SetFontSize(6.5f)).SetMultipliedLeading((float)1.1).SetMarginBottom((float)0).SetTextAlignment(TextAlignment.LEFT);
                    cell.Add(pageNumber);

                    Paragraph infoElletor = new Paragraph();
                    // The small justified credit line sits under the date and page number in the
                    // same cell.
                    infoElletor.Add(new Text("Memorial de dados de seleção de bombas gerado com tecnologia ElleTor.").SetFont(regular).SetFontSize(5)).SetFixedLeading((float)6).SetMarginTop((float)2).SetTextAlignment(TextAlignment.JUSTIFIED);
                    cell.Add(infoElletor);
                    cell.SetBorder(Border.NO_BORDER).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE).SetHeight(60);
                    headerTable.AddCell(cell);

                    // Every cell of the second header is built anew except the logo cell, which is
                    // shared with the first header.
                    Table secondHeaderTable = new Table(UnitValue.CreatePercentArray(new float[] { 1.3f, 3, 1.10f })).UseAllAvailableWidth();

                    secondHeaderTable.AddCell(logoCell);

                    cell = new Cell().Add(new Paragraph(new Text("MEMORIAL DESCRITIVO\nDE BOMBA").SetFont(font).SetFontSize(13f)).SetFixedLeading(14).SetTextAlignment(TextAlignment.CENTER));
                    cell.SetBorder(Border.NO_BORDER).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE).SetHeight(60);
                    secondHeaderTable.AddCell(cell);

                    dataEmissao = new Paragraph();
                    dataEmissao.Add(new Text("Data de emissão: " + DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) + "\n").SetFont(regular).SetFontSize(6.5f)).SetMultipliedLeading((float)1.1).SetMarginBottom((float)0).SetTextAlignment(TextAlignment.LEFT);
                    cell = new Cell().Add(dataEmissao);

                    pageNumber = new Paragraph();
                    pageNumber.Add(new Text("Página: 02/02\n").SetFont(regular).SetFontSize(6.5f)).SetMultipliedLeading((float)1.1).SetMarginBottom((float)0).SetTextAlignment(TextAlignment.LEFT);
                    cell.Add(pageNumber);

                    infoElletor = new Paragraph();
                    infoElletor.Add(new Text("Memorial de dados de seleção de bombas gerado com tecnologia ElleTor.").SetFont(regular).SetFontSize(5)).SetFixedLeading((float)6).SetMarginTop((float)2).SetTextAlignment(TextAlignment.JUSTIFIED);
                    cell.Add(infoElletor);

                    cell.SetBorder(Border.NO_BORDER).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE).SetHeight(60);
                    secondHeaderTable.AddCell(cell);

                    // The model block has four columns in the ratio 2 : 3 : 2.7 : 0.8 of 8.5,
                    // about 24%, 35%, 32% and 9% of the width. It is filled row by row: a top
                    // rule, a label row, a value row and a bottom rule.
                    Table tableWorks = new Table(UnitValue.CreatePercentArray(new float[] { 2f, 3, 2.7f, 0.80f })).UseAllAvailableWidth();

                    // Four empty 5-point cells with only a top border make a full-width rule above
                    // the block.
                    for (int i = 0; i < 4; i++)
                    {
                        cell = new Cell();
                        cell.SetBorder(Border.NO_BORDER).SetBorderTop(new SolidBorder(0.5f)).SetHeight(5);
                        tableWorks.AddCell(cell);
                    }
                    // The manufacturer image spans the label row and the value row in the first
                    // column. It is scaled to 100 points wide with its height capped at 100.
                    if (image != null)
                    {
                        cell = new Cell(2, 1).Add(image.SetWidth((float)100));
                        cell.SetBorder(Border.NO_BORDER).SetBorderRight(new SolidBorder(0.5f)).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE).SetPaddingLeft((float)20).SetMaxHeight((float)100);
                        tableWorks.AddCell(cell);
                    }
                    else
                    {
                        // An empty cell keeps the four columns of both rows in place.
                        cell = new Cell(2, 1);
                        cell.SetBorder(Border.NO_BORDER).SetBorderRight(new SolidBorder(0.5f));
                        tableWorks.AddCell(cell);
                    }

                    // Row two holds the labels above the pump model, description and catalog
                    // columns. The first column of this row is taken by the image cell.
                    cell = new Cell().Add(new Paragraph(new Text("Modelo da Bomba").SetFont(regular).SetFontSize(9)).SetPaddingLeft((float)5));
                    cell.SetBorder(Border.NO_BORDER).SetBorderRight(new SolidBorder(0.5f)).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.BOTTOM).SetMaxHeight(20);
                    tableWorks.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Descrição").SetFont(regular).SetFontSize(9)).SetPaddingLeft((float)5));
                    cell.SetBorder(Border.NO_BORDER).SetBorderRight(new SolidBorder(0.5f)).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.BOTTOM).SetMaxHeight(20);
                    tableWorks.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Catálogo").SetFont(regular).SetFontSize(9)).SetPaddingLeft((float)5));
                    cell.SetBorder(Border.NO_BORDER).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.BOTTOM).SetMaxHeight(20);
                    tableWorks.AddCell(cell);

                    // Row three holds the values: the pump name in large bold, the description in
                    // small text, and the catalog icon.
                    cell = new Cell().Add(new Paragraph(new Text(pumpItem.Pump.Name).SetFont(font).SetFontSize(13)).SetFixedLeading((float)14).SetPaddingLeft((float)5));
                    cell.SetBorder(Border.NO_BORDER).SetBorderRight(new SolidBorder(0.5f)).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE);
                    tableWorks.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text(pumpItem.Pump.Description).SetFont(regular).SetFontSize(7f)).SetFixedLeading((float)8)).SetPaddingLeft((float)6).SetPaddingRight((float)6);
                    cell.SetBorder(Border.NO_BORDER).SetBorderRight(new SolidBorder(0.5f)).SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.MIDDLE);
                    tableWorks.AddCell(cell);

                    // The catalog cell holds the clickable icon when it loaded, followed by a
                    // "(click)" caption, both centred.
                    cell = new Cell();
                    Paragraph click = new Paragraph();

                    if (logotipo != null)
                    {
                        logotipo.SetWidth(15);
                        logotipo.SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER);

                        click.Add(logotipo);
                    }
                    click.Add(new Text("\n(click)").SetFont(regular).SetFontSize(5).SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER));
                    click.SetTextAlignment(TextAlignment.CENTER);

                    cell.Add(click);
                    cell.SetBorder(Border.NO_BORDER);
                    tableWorks.AddCell(cell);

                    // Four empty cells with only a bottom border close the block with a rule that
                    // matches the one at the top.
                    for (int i = 0; i < 4; i++)
                    {
                        cell = new Cell();
                        cell.SetBorder(Border.NO_BORDER).SetBorderBottom(new SolidBorder(0.5f)).SetHeight(5);
                        tableWorks.AddCell(cell);
                    }

                    // A single-column table: an empty cell whose bottom border forms the signature
                    // line, with the "RESPONSÁVEL" label beneath it.
                    Table signatureTable = new Table(UnitValue.CreatePercentArray(new float[] { 1f })).UseAllAvailableWidth();

                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetBorderBottom(new SolidBorder(0.5f));
                    signatureTable.AddCell(cell);

                    cell = new Cell()
                        .Add(new Paragraph(new Text("RESPONSÁVEL").SetFont(font).SetFontSize(7f)).SetTextAlignment(TextAlignment.LEFT))
                        .SetVerticalAlignment(iText.Layout.Properties.VerticalAlignment.BOTTOM);

                    cell.SetBorder(Border.NO_BORDER);
                    signatureTable.AddCell(cell);


                    // The data table has seven columns: a label and value for operating conditions
                    // on the left, a narrow empty gap, then two label/value pairs of pump data on
                    // the right. Every row below adds exactly seven cells in that order.
                    Table dataTable = new Table(UnitValue.CreatePercentArray(new float[] { 2f, 1.2f, 0.4f, 1.4f,
                        1.8f, 1.8f, 1f})).UseAllAvailableWidth();


                    // The title row is "Condição de operação" spanning two columns, a gap cell,
                    // then "Dados da bomba" spanning the four right columns.
                    cell = new Cell(1, 2).Add(new Paragraph(new Text("Condição de operação").SetFont(font).SetFontSize(9f)));
                    cell.SetBorder(Border.NO_BORDER).SetHeight(20).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);
                    cell = new Cell(1, 4).Add(new Paragraph(new Text("Dados da bomba").SetFont(font).SetFontSize(9f)));
                    cell.SetBorder(Border.NO_BORDER).SetHeight(20).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);



                    // This row puts the geometric height on the left and pump type and rotor
                    // diameter on the right. Later rows repeat the same pattern.
                    cell = new Cell().Add(new Paragraph(new Text("Altura Geométrica").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);

                    // Hg is rounded to two decimals before printing, e.g. 12.3456 is printed as
                    // 12.35 m.
                    var hg = Math.Round(pumpItem.Hg, 2);

                    cell = new Cell().Add(new Paragraph(new Text($"{hg} m").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);





                    cell = new Cell().Add(new Paragraph(new Text("Tipo de bomba").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    // A null pump type prints as an empty value cell instead of leaving a hole in
                    // the row.
                    cell = new Cell().Add(new Paragraph(new Text(pumpItem.Pump.PumpType ?? "").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Diâmetro do Rotor").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.rotorDiameter} mm").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    // Head loss pairs with maximum flow and suction diameter in this row. The
                    // value is printed as stored, without rounding here.
                    cell = new Cell().Add(new Paragraph(new Text("Perda de Carga").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.perdaCarga} m").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);


                    cell = new Cell().Add(new Paragraph(new Text("Vazão Máxima").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.maxFlow} m³/h").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);

                    cell = new Cell().Add(new Paragraph(new Text("Diâmetro de Sucção").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.suctionDiameter} mm").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);

                    // Manometric head uses the HmRound value prepared by pumpItem, pairing with
                    // maximum pressure and discharge diameter.
                    cell = new Cell().Add(new Paragraph(new Text("Altura manométrica").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.HmRound} m").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Pressão Máxima").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.maxPressure} mca").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Diâmetro Descarga").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.dischargeDiameter} mm").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);

                    // Working flow uses QRound and pairs with maximum temperature and weight on
                    // the right.
                    cell = new Cell().Add(new Paragraph(new Text("Vazão de trabalho").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.QRound} m³/h").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Temp. Máxima").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.maxTemperature} ºC").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Peso").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.weight} kg").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    // The liquid row puts Application on the left; its gap cell comes after it,
                    // followed by voltage and stage on the right.
                    cell = new Cell().Add(new Paragraph(new Text("Líquido").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text(pumpItem.Pump.Application ?? "").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);

                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Tensão").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text(pumpItem.Pump.tension ?? "").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Estágio").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.stage}").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    // The row with the user's input temperature pairs it with the reference and
                    // pole count.
                    cell = new Cell().Add(new Paragraph(new Text("Temperatura").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.TemperatureInput} °C").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);


                    cell = new Cell().Add(new Paragraph(new Text("Referência").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text(pumpItem.Pump.reference ?? "").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Polos").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.poles}").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    // This label uses size 7 instead of 8, since its text is longer than the
                    // others. The value shows required NPSH and available NPSH separated by a
                    // slash.
                    cell = new Cell().Add(new Paragraph(new Text("NPSH requerido/disponível").SetFont(regular).SetFontSize(7f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.NPSHrRound} / {pumpItem.NPSHInput}").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);


                    // The rotation and frequency cells complete the NPSH row on the right.
                    cell = new Cell().Add(new Paragraph(new Text("Rotação").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.rotation} rpm").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text("Frequência").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.Pump.frequency} Hz").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    // Efficiency has no pump-data pair in its row, so four empty gray cells fill
                    // the right block to keep the seven-column rhythm.
                    cell = new Cell().Add(new Paragraph(new Text("Rendimento da bomba").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.efficiencyRound} %").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    // Working power, in CV, ends the table, again padded on the right by four
                    // empty gray cells.
                    cell = new Cell().Add(new Paragraph(new Text("Potência de trabalho").SetFont(regular).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell().Add(new Paragraph(new Text($"{pumpItem.powerRound} CV").SetFont(semi).SetFontSize(8f)));
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft((float)5).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);
                    cell = new Cell();
                    cell.SetBorder(Border.NO_BORDER).SetFontColor(darkgray).SetPaddingLeft(10f).SetBackgroundColor(gray);
                    dataTable.AddCell(cell);


                    // Page one is added in this order: header, model block, a blank line, then the
                    // data table.
                    document.Add(headerTable);
                    document.Add(tableWorks);
                    document.Add(new Paragraph(new Text($"\n")));
                    document.Add(dataTable);

                    // The leading blank lines put space between the data table and the head chart
                    // title. Auto-scaling fits the chart image to the page width.
                    Paragraph nextpage = new Paragraph();
                    nextpage.Add(new Text("\n\n\nALTURA MANOMÉTRICA\n").SetFont(font).SetFontSize(11f)).SetFixedLeading((float)14).SetPaddingLeft(5);
                    nextpage.Add(png.SetAutoScale(true));

                    document.Add(nextpage);

                    // Page two starts here, and everything added after this comes below the second
                    // header.
                    document.Add(new AreaBreak());

                    document.Add(secondHeaderTable);

                    // The NPSH section is left out for the same pump type that disables the NPSH
                    // toggle in the constructor.
                    if (pumpItem.Pump.PumpType != "Bomba Submersa")
                    {
                        Paragraph nextpageNPSH = new Paragraph();

                        nextpageNPSH.Add(new Text("\nNPSH\n").SetFont(font).SetFontSize(11f)).SetFixedLeading((float)14).SetPaddingLeft(5);
                        nextpageNPSH.Add(pngNpsh.SetAutoScale(true));

                        document.Add(nextpageNPSH);
                    }

                    Paragraph nextpageR = new Paragraph();

                    nextpageR.Add(new Text("RENDIMENTO\n").SetFont(font).SetFontSize(11f)).SetFixedLeading((float)14).SetPaddingLeft(5);
                    nextpageR.Add(pngR.SetAutoScale(true));
                    // Two blank lines separate the efficiency chart from the signature line added
                    // next.
                    nextpageR.Add(new Text($"\n\n"));

                    document.Add(nextpageR);

                    document.Add(signatureTable);

                    // Closing writes the file to disk and releases it. It has to happen before
                    // Process.Start, so the opened PDF is complete.
                    document.Close();

                    // The finished PDF is opened with Process.Start using its path.
                    Process.Start(dest);
                }
            }
        }

        /// <summary>
        /// Writes visual to fileName as a PNG through SaveUsingEncoder.
        /// </summary>
        private void SaveToPng(FrameworkElement visual, string fileName)
        {
            var encoder = new PngBitmapEncoder();
            SaveUsingEncoder(visual, fileName, encoder);
        }

        /// <summary>
        /// Writes visual to fileName as a BMP through SaveUsingEncoder.
        /// </summary>
        private void SaveToBmp(FrameworkElement visual, string fileName)
        {
            var encoder = new BmpBitmapEncoder();
            SaveUsingEncoder(visual, fileName, encoder);
        }

        /// <summary>
        /// Renders visual at twice its on-screen size and at 192 DPI, so the image has the same
        /// physical size at double the detail. It then writes the image with the given encoder.
        /// </summary>
        private void SaveUsingEncoder(FrameworkElement visual, string fileName, BitmapEncoder encoder)
        {
            // The width is cast to int before it is doubled, so a 400.7 by 300.2 element gives an
            // 800 by 600 bitmap.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)visual.ActualWidth * 2, (int)visual.ActualHeight * 2, 96 * 2, 96 * 2, PixelFormats.Default);
            bitmap.Render(visual);
            BitmapFrame frame = BitmapFrame.Create(bitmap);
            encoder.Frames.Add(frame);

            // File.Create creates the file, or overwrites it if it already exists, and the using
            // block closes it after the save.
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Renders a chart to a PNG in memory at double resolution and wraps the bytes as an iText
        /// Image for the PDF. The chart must already have been laid out, since its ActualWidth and
        /// ActualHeight give the pixel size.
        /// </summary>
        private Image GetPngUsingEncoder(FrameworkElement visual)
        {

            PngBitmapEncoder encoder = new PngBitmapEncoder();

            // This uses the same 2× size and 192 DPI as SaveUsingEncoder, but with the Pbgra32
            // pixel format.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)visual.ActualWidth * 2, (int)visual.ActualHeight * 2, 96 * 2, 96 * 2, PixelFormats.Pbgra32);

            bitmap.Render(visual);

            BitmapFrame frame = BitmapFrame.Create(bitmap);
            encoder.Frames.Add(frame);
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                // ToArray copies the encoded bytes, so the image data stays valid after the stream
                // is disposed when the method returns.
                byte[] byteArray = stream.ToArray();

                return new iText.Layout.Element.Image(ImageDataFactory.Create(byteArray));
            }

        }
    }
}
