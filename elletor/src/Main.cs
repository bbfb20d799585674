/*
 * Runs as a Revit external application that builds the plugin's ribbon, starts login and update
 * checks at startup, and reacts to document and application events. OnStartup builds the interface
 * first, then runs the connection check, the family-page command and the update steps, and
 * subscribes the handlers last. The document handlers share static state: RevitInfo.currentPath
 * and ProjectInfo.ProjectId are rewritten whenever a document is opened, created or saved, so they
 * follow the latest of those events. LoginResponse decides what happens next: its User drives the
 * account notices on open and create, and its RefreshToken gates the usage posts sent on save.
 * Closing any document empties the res folder beside the plugin assembly, and closing Revit runs
 * one more update check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using elletor.core;
using elletor.res;
using Autodesk.Revit.DB.Events;

namespace elletor
{
    /// <summary>
    /// Revit creates this class and calls OnStartup once per session. The handlers below are
    /// instance methods, so they run on the same instance that OnStartup subscribes.
    /// </summary>
    public class Main : IExternalApplication
    {

        /// <summary>
        /// Runs the update check with true, where OnStartup passes false. Any exception from
        /// creating the updater or from the check is discarded here, so none reaches Revit while it
        /// closes.
        /// </summary>
        private void OnApplicationClosing(object sender, EventArgs args)
        {
            try
            {
                UpdatePlugin dataUpdater = new UpdatePlugin();
                dataUpdater.CheckForUpdate(true);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Hides the register page, stores the opened document's path and project id in static
        /// state, and then shows account notices for a signed-in user when there is a connection.
        /// </summary>
        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs args)
        {

            HidePanelCommand hideRegisterPage = new HidePanelCommand();
            // The code treats sender as the database-level Application, because these are
            // ControlledApplication events. Wrapping it in a UIApplication gives the command the
            // UI-level object it runs against.
            hideRegisterPage.Execute(new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application));
            Document doc = args.Document;
            // This static is shared with OnDocumentCreated and OnDocumentSaved, so it holds the
            // path of whichever document was handled last, which is not always the active one.
            RevitInfo.currentPath = doc.PathName;
            ProjectInfo.ProjectId = ProjectInfo.GetProjectId(doc);
            // Because of the ?. operator, a null User yields a null Username and the condition
            // fails without throwing. A user with no username therefore gets no notices here.
            if (Api.HasInternetConnection && LoginResponse.User?.Username != null)
            {
                // The inactive-account notice does not depend on the trial and premium checks
                // below, so an inactive user can also get those notices.
                if (!LoginResponse.User.IsActive)
                {
                    NotificationManager.NotifyNotActiveAccount();
                }

                if (LoginResponse.User.FreeTrial)
                {
                    NotificationManager.NotifyTrialDaysLeft();
                }
                // Trace: a trial user who is not premium gets the trial-days notice at FreeTrial
                // and then the not-premium notice here. A premium user gets the premium-days
                // notice, plus the trial notice above if FreeTrial is also true.
                if(LoginResponse.User.IsPremium) 
                {
                    NotificationManager.NotifyPremiumDaysLeft();
                }
                else if(LoginResponse.User.FreeTrial)
                {
                    NotificationManager.NotifyNotPremiumAccount();
                }
            }

        }
        /// <summary>
        /// Mirrors OnDocumentOpened for new documents. Here the path falls back to the Desktop
        /// folder while the new document has no path, and the notices require only that a user
        /// object exists.
        /// </summary>
        private void OnDocumentCreated(object sender, DocumentCreatedEventArgs args)
        {
            HidePanelCommand hideRegisterPage = new HidePanelCommand();
            hideRegisterPage.Execute(new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application));
            Document doc = args.Document;
            // A new document that has never been saved has no path, so the Desktop folder is used
            // instead. After the first save, OnDocumentSaved replaces it with the real path.
            RevitInfo.currentPath = string.IsNullOrEmpty(doc.PathName) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : doc.PathName;
            ProjectInfo.ProjectId = ProjectInfo.GetProjectId(doc);
            if (Api.HasInternetConnection && LoginResponse.User != null)
            {
                if (!LoginResponse.User.IsActive)
                {
                    NotificationManager.NotifyNotActiveAccount();
                }

                if (LoginResponse.User.FreeTrial)
                {
                    NotificationManager.NotifyTrialDaysLeft();
                }
                if (LoginResponse.User.IsPremium)
                {
                    NotificationManager.NotifyPremiumDaysLeft();
                }
                else if (LoginResponse.User.FreeTrial)
                {
                    NotificationManager.NotifyNotPremiumAccount();
                }
            }
        }

        /// <summary>
        /// Skips family documents. For other documents it refreshes the path and project id and,
        /// when there is a login token, posts favourites and usage data. The nested try blocks
        /// decide how far a failure reaches: a failing path update does not stop the posts, and a
        /// failing favourites post does not stop the usage posts.
        /// </summary>
        private void OnDocumentSaved(object sender, DocumentSavedEventArgs args)
        {
            Document doc = args.Document;
            try
            {
                // Family documents leave the shared path, the project id and all posts untouched.
                if (!doc.IsFamilyDocument)
                {
                    try
                    {
                        RevitInfo.currentPath = doc.PathName;
                        ProjectInfo.ProjectId = ProjectInfo.GetProjectId(doc);
                    }
                    catch
                    {

                    }

                    // A null RefreshToken is read as being signed out, and nothing is posted then.
                    if (LoginResponse.RefreshToken != null)
                    {
                        try
                        {
                            FamilyFavorites fav = new FamilyFavorites();
                            // This inner try lets the three usage posts below run even when the
                            // favourites update throws.
                            try
                            {
                                fav.PostUserFavoritesUpdate();
                            }
                            catch { }
                            // The three posts share one try block and run in order. If
                            // PostToolItemsUse throws, for example, ProjectInfo.PostItemsUse is
                            // skipped for this save.
                            UseInfo.PostItemsUse(doc);
                            UseInfo.PostToolItemsUse(doc);
                            ProjectInfo.PostItemsUse(doc);
                        }
                        catch
                        {
                        }
                    }
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Empties the res folder next to the plugin assembly every time any document closes. Files
        /// go first, then each subfolder with its contents, and the res folder itself is kept.
        /// </summary>
        private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
        {
            try
            {
                // The folder path is built by adding "\res" to the directory of the assembly. If
                // that folder does not exist, GetFiles throws DirectoryNotFoundException, the
                // catch swallows it, and nothing is deleted.
                DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(CoreAssembly.GetAssemblyLocation()) + @"\res");

                // The first file that cannot be deleted throws. The rest of the loop and the
                // subfolder loop are then skipped, so the folder is left partly emptied.
                foreach (FileInfo file in di.GetFiles()) file.Delete();
                // Passing true deletes each subfolder together with everything inside it.
                foreach (DirectoryInfo subDirectory in di.GetDirectories()) subDirectory.Delete(true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds the interface first, then runs the connection and login step, the family-page
        /// command, the version capture and the update steps, and subscribes the event handlers
        /// last. Startup returns Succeeded even when there is no connection, so the ribbon stays
        /// available.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            SetupInterface setupInterface = new SetupInterface();
            setupInterface.Initialize(application);

            // Only with a working connection is the refresh-token login started. Otherwise a
            // dialog asks the user to check the connection and reopen Revit, and startup goes on
            // without a login.
            if (Api.CheckInternetConnection())
                GetRefreshToken.Init();
            else
                TaskDialog.Show("Erro de conexão", "Verifique sua conexão e abra o Revit novamente para utilizar o plugin ElleTor.");

            // Gets the UIControlledApplication directly, before any document or UIApplication
            // exists.
            RegisterFamilyPageCommand familyPageCommand = new RegisterFamilyPageCommand();
            familyPageCommand.Execute(application);
            RevitInfo.versionName = application.ControlledApplication.VersionName;
            // VersionNumber is a string. int.Parse throws if it is not a whole number, and that
            // would end OnStartup before the handlers below are subscribed.
            RevitInfo.versionNum = int.Parse(application.ControlledApplication.VersionNumber);
            // Both change-log calls are static and run before the startup update check.
            UpdatePlugin.ShowUpdateChangeLog();
            UpdatePlugin.DeleteChangeLog();

            // Passes false here and true in OnApplicationClosing. These are the only two update
            // checks this class makes.
            UpdatePlugin dataUpdater = new UpdatePlugin(); 
            dataUpdater.CheckForUpdate(false);

            // The handlers are attached only after everything above has run, so events raised
            // earlier are not handled. OnShutdown detaches none of them.
            application.ControlledApplication.DocumentCreated += OnDocumentCreated;
            application.ControlledApplication.DocumentOpened += OnDocumentOpened;
            application.ControlledApplication.DocumentSaved += OnDocumentSaved;
            application.ControlledApplication.DocumentClosing += OnDocumentClosing;
            application.ApplicationClosing += OnApplicationClosing;



            // The instance is created and thrown away, so only the work done by its constructor
            // has any effect.
            new FailureTypes();

            return Result.Succeeded;
        }

        /// <summary>
        /// Does no cleanup and always reports success.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Builds the ElleTor ribbon tab: a user panel, then the calculation, productivity,
    /// documentation and modelling panels, then the support panel. The panels appear in the order
    /// they are created.
    /// </summary>
    public class SetupInterface
    {

        /// <summary>
        /// Runs the panels in the order listed and must run only once per session, since a second
        /// call would create the same tab and panels again. Buttons made with
        /// RevitPushButton.Create are not passed to any panel call here. Items made with
        /// CreatePushButtonData, CreateDropDownItem or CreatePullDownBtnData are placed later
        /// through a pulldown or AddStackedItems.
        /// </summary>
        public void Initialize(UIControlledApplication app)
        {

            string tabName = "ElleTor";
            app.CreateRibbonTab(tabName);
            // Panel names must be unique within a tab. The untitled panels here and at configPanel
            // differ only in how many space and blank characters they contain, so changing those
            // counts can make two names collide.
            RibbonPanel userPanel = app.CreateRibbonPanel(tabName, "              ⠀               ");
            // The four buttons on this panel are the only ones that use the premium availability
            // class on a top-level button.
            RibbonPanel calcPanel = app.CreateRibbonPanel(tabName, "                     Cálculos                     ");
            RibbonPanel prodPanel = app.CreateRibbonPanel(tabName, "                     Produtividade                     ");
            RibbonPanel docsPanel = app.CreateRibbonPanel(tabName, "Documentação");
            RibbonPanel modPanel = app.CreateRibbonPanel(tabName, "                     Modelagem                     ");
            RibbonPanel configPanel = app.CreateRibbonPanel(tabName, "⠀⠀⠀");

            // ! LOGIN BUTTON
            RevitPushButtonDataModel loginBtnData = new RevitPushButtonDataModel()
            {
                Label = "    Usuário    ",
                Panel = userPanel,
                Tooltip = "Área do usuário",
                CommandNamespacePath = "elletor.core.ShowLoginPage",
                IconImageName = "32_mainLogoButton.png"
            };

            // Unlike the other buttons, this one gets no availability class and no help link.
            var loginBtn = RevitPushButton.Create(loginBtnData);



            // ! PRESSAO NOS TUBOS
            RevitPushButtonDataModel pressaoPushButtonDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Pressões    \n    em tubos    ",
                Panel = calcPanel,
                Tooltip = "Calcule a pressão em todos os tubos do seu projeto.\nFerramenta Premium.",
                CommandNamespacePath = "elletor.core.PressaoTubos",
                IconImageName = "32_PressaoTubos.png",

            };

            var pressaoBtn = RevitPushButton.Create(pressaoPushButtonDataModel);
            // Revit asks the named availability class whether the button is enabled. All four
            // calculation tools use the premium class.
            pressaoBtn.AvailabilityClassName = "elletor.core.CommandAvailabilityPremium";
            pressaoBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/pressao-tubos"));


            // ! PRESSÃO POR PONTO
            RevitPushButtonDataModel pressaoPontoDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Pressão por    \nponto",
                Panel = calcPanel,
                Tooltip = "Calcule a pressão em todos os tubos a montante dos ponto de utilização selecionados.\nFerramenta Premium.",
                CommandNamespacePath = "elletor.core.PressaoPontoUtilizacao",
                IconImageName = "32_PressaoPonto.png",
            };

            var pressaoPontoBtn = RevitPushButton.Create(pressaoPontoDataModel);
            pressaoPontoBtn.AvailabilityClassName = "elletor.core.CommandAvailabilityPremium";
            pressaoPontoBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/pressao-por-ponto"));


            // ! BOMBA
            RevitPushButtonDataModel bombaDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Seleção    \n    de bombas    ",
                Panel = calcPanel,
                Tooltip = "Calcule a bomba ideal para seu projeto.\nFerramenta Premium.",
                CommandNamespacePath = "elletor.core.ShowPumpWindow",
                IconImageName = "32_Bomba.png"
            };

            var bombaBtn = RevitPushButton.Create(bombaDataModel);
            bombaBtn.AvailabilityClassName = "elletor.core.CommandAvailabilityPremium";
            bombaBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/selecao-de-bombas"));


            // ! RELATORIO
            RevitPushButtonDataModel relatorioDataModel = new RevitPushButtonDataModel()
            {
                Label = "Memorial\n   descritivo   ",
                Panel = calcPanel,
                Tooltip = "Gere automaticamente memorial descritivo do seu projeto hidrossanitário.\nFerramenta Premium.",
                CommandNamespacePath = "elletor.core.ExportarRelatorio",
                IconImageName = "32_Relatorio.png"
            };

            var relatorioBtn = RevitPushButton.Create(relatorioDataModel);
            relatorioBtn.AvailabilityClassName = "elletor.core.CommandAvailabilityPremium";
            relatorioBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/memorial-descritivo"));


            // ! CORTAR TUBOS
            RevitPushButtonDataModel cutPipeDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Cortar    \n    tubos    ",
                Panel = prodPanel,
                Tooltip = "Cortar automaticamente todos os tubos do seu projeto para o tamanho comercial.",
                CommandNamespacePath = "elletor.core.ShowTrimPipesWindow",
                IconImageName = "32_CortarTubos.png"
            };

            var cutPipesBtn = RevitPushButton.Create(cutPipeDataModel);
            // The productivity buttons use the plain availability class rather than the premium
            // one.
            cutPipesBtn.AvailabilityClassName = "elletor.core.CommandAvailability";
            cutPipesBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/cortar-tubos"));

            // ! INVERTER LUVAS
            RevitPushButtonDataModel inverterLuvasDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Inverter    \n    luvas    ",
                Panel = prodPanel,
                Tooltip = "Inverter luvas do projeto de acordo com sentido do fluxo.",
                CommandNamespacePath = "elletor.core.InverterLuvas",
                IconImageName = "32_InverterLuvas.png"
            };

            var inverterLuvasBtn = RevitPushButton.Create(inverterLuvasDataModel);
            inverterLuvasBtn.AvailabilityClassName = "elletor.core.CommandAvailability";
            inverterLuvasBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/inverter-luvas"));



            // ! INSERIR BUCHAS
            RevitPushButtonDataModel insertBushDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Bucha    \n    latão    ",
                Panel = prodPanel,
                Tooltip = "Adicionar buchas de latão nos conectores dos pontos de utilização.",
                CommandNamespacePath = "elletor.core.AddBushingsCommand",
                IconImageName = "32_BuchaLatao.png"
            };

            var insertBushBtn = RevitPushButton.Create(insertBushDataModel);
            insertBushBtn.AvailabilityClassName = "elletor.core.CommandAvailability";
            insertBushBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/bucha-de-latao"));


            // ! Exportar Tabelas para Excel
            RevitPushButtonDataModel exportExcelDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Exportar    \n    tabelas    ",
                Panel = docsPanel,
                Tooltip = "Ferramenta para exportar tabelas do revit para excel.",
                CommandNamespacePath = "elletor.core.ShowSchedulesPage",
                IconImageName = "32_ExcelButton.png"
            };

            var exportExcelBtn = RevitPushButton.Create(exportExcelDataModel);
            exportExcelBtn.AvailabilityClassName = "elletor.core.CommandAvailability";
            exportExcelBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/exportar-tabelas"));

            // ! GERAR POR AMBIENTE

            RevitPushButtonDataModel genRoomCommandDataModel = new RevitPushButtonDataModel()
            {
                Label = "Vistas por ambiente",
                Panel = docsPanel,
                Tooltip = "Ferramenta para gerar automaticamente isométricos, plantas e cortes por ambiente.",
                CommandNamespacePath = "elletor.core.ShowViewPerRoomWindow",
                IconImageName = "32_RoomUtils.png",

            };

            // Only button data is made here, not a button on the panel. It becomes a menu item
            // once it is added to the pulldown below.
            PushButtonData genRoomCommandPushButtonData = RevitPushButton.CreatePushButtonData(genRoomCommandDataModel);
            genRoomCommandPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailabilityPremium";
            genRoomCommandPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/gerar-por-ambiente"));

            // ! QUANTIFICAR POR AMBIENTE

            RevitPushButtonDataModel genQuantitativeCommandDataModel = new RevitPushButtonDataModel()
            {
                Label = "Quantitativos por ambiente",
                Panel = docsPanel,
                Tooltip = "Ferramenta para gerar automaticamente tabelas de quantitativos por ambiente.",
                CommandNamespacePath = "elletor.core.ShowRoomWindow",
                IconImageName = "32_QuantitativePerRoom.png",

            };
            PushButtonData genQuantitativeCommandPushButtonData = RevitPushButton.CreatePushButtonData(genQuantitativeCommandDataModel);
            genQuantitativeCommandPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailabilityPremium";
            genQuantitativeCommandPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/gerar-por-ambiente"));


            // ! PULLDOWN GERAR POR AMBIENTE
            RevitPullButtonDataModel pulldownGenRoomCommandDataModel = new RevitPullButtonDataModel()
            {
                Label = "Gerar por\nambiente",
                Panel = docsPanel,
                Tooltip = "Ferramentas para gerar automaticamente isométricos, plantas, cortes e quantitativos  por ambiente.",
                IconImageName = "32_RoomUtils.png",
            };
            // This pulldown is placed on the panel directly, so the two data items can be added to
            // it at once. Their AddPushButton order sets the menu order: views first, then
            // quantities.
            PulldownButton pulldownGenRoomCommand = RevitPushButton.CreatePullDownBtn(pulldownGenRoomCommandDataModel);
            pulldownGenRoomCommand.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/gerar-por-ambiente"));

            pulldownGenRoomCommand.AddPushButton(genRoomCommandPushButtonData);
            pulldownGenRoomCommand.AddPushButton(genQuantitativeCommandPushButtonData);


            // ! UNIFICAR PARÂMETROS
            RevitPushButtonDataModel unifyParametersCommandDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Unificar    \nparâmetros",
                Panel = docsPanel,
                Tooltip = "Unificar parâmetros",
                CommandNamespacePath = "elletor.core.ShowUnifyParametersWindow",
                IconImageName = "32_UnificarParametros.png"
            };

            var unifyParametersCommandBtn = RevitPushButton.Create(unifyParametersCommandDataModel);
            unifyParametersCommandBtn.AvailabilityClassName = "elletor.core.CommandAvailability";

            // Everything added to this panel after the separator appears past a divider line.
            docsPanel.AddSeparator();

            // ! CAIXAS E POÇOS
            RevitPushButtonDataModel numberBoxesCommandDataModel = new RevitPushButtonDataModel()
            {
                Label = "Caixas e poços",
                Panel = docsPanel,
                Tooltip = "Numerar, especificar cotas e quantificar materiais de caixas de inspeção e poços.\n\nFunciona para as famílias que começam com o prefixo 'CX_' do Plug-in ElleTor",
                CommandNamespacePath = "elletor.core.NumberStackedBoxes",
                IconImageName = "16_NumberRings.png",

            };

            // Stacked items show the small Image rather than a large one, which is why each
            // stacked item is given a 16-pixel icon here.
            PushButtonData numberBoxesCommandPushButtonData = RevitPushButton.CreateDropDownItem(numberBoxesCommandDataModel);
            numberBoxesCommandPushButtonData.Image = ResourceImage.GetIcon("16_NumberRings.png");
            numberBoxesCommandPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailability";
            numberBoxesCommandPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/caixas-e-pocos"));


            // ! IMAGENS EM TABELAS
            RevitPushButtonDataModel connectionImagesDataModel = new RevitPushButtonDataModel()
            {
                Label = "Imagens em tabelas   ",
                Panel = docsPanel,
                Tooltip = "Adicionar imagens de conexões às tabelas.",
                CommandNamespacePath = "elletor.core.AddConnectionImages",
                IconImageName = "16_ImageTable.png"
            };

            PushButtonData connectionImagesPushButtonData = RevitPushButton.CreateDropDownItem(connectionImagesDataModel);
            connectionImagesPushButtonData.Image = ResourceImage.GetIcon("16_ImageTable.png");
            connectionImagesPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailability";
            connectionImagesPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/imagens-em-tabelas"));
            // ! TRACEJAR TUBOS
            RevitPushButtonDataModel dashPipesDataModel = new RevitPushButtonDataModel()
            {
                Label = "Tracejar Tubos   ",
                Panel = docsPanel,
                Tooltip = "Tracejar tubos na vista atual.",
                CommandNamespacePath = "elletor.core.ShowDashPipesWindow",
                IconImageName = "16_ImageTable.png"
            };

            PushButtonData dashPipesPushButtonData = RevitPushButton.CreateDropDownItem(dashPipesDataModel);
            dashPipesPushButtonData.Image = ResourceImage.GetIcon("16_DashPipes.png");
            dashPipesPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailabilityPremium";
            dashPipesPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/imagens-em-tabelas"));

            // Places the three items in one vertical column. Revit accepts stacks of only two or
            // three items.
            docsPanel.AddStackedItems(numberBoxesCommandPushButtonData, connectionImagesPushButtonData, dashPipesPushButtonData);

            // ! NUMERAR CONEXÕES
            RevitPushButtonDataModel numerarConexoesDataModel = new RevitPushButtonDataModel()
            {
                Label = "Antigo numerar conexões",
                Panel = docsPanel,
                Tooltip = "Numerar todas as conexões do projeto",
                CommandNamespacePath = "elletor.core.NumberPartsOld",
                IconImageName = "16_NumerarConexaoButton.png",

            };

            // This data and the one below are added later as entries of the numbering pulldown,
            // not as standalone buttons.
            PushButtonData numberConnectionsPushButtonData = RevitPushButton.CreatePushButtonData(numerarConexoesDataModel);
            numberConnectionsPushButtonData.Image = ResourceImage.GetIcon("16_NumerarConexaoButton.png");
            numberConnectionsPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailability";
            numberConnectionsPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/numerar-conexoes"));

            // ! NUMERAR PEÇAS
            RevitPushButtonDataModel numberPartsDataModel = new RevitPushButtonDataModel()
            {
                Label = "Novo numerar peças",
                Panel = docsPanel,
                Tooltip = "Numerar todas as conexões do projeto",
                CommandNamespacePath = "elletor.core.ShowNumberPartWindow",
                IconImageName = "16_NumerarConexaoButton.png",

            };
            PushButtonData numberPartsPushButtonData = RevitPushButton.CreatePushButtonData(numberPartsDataModel);
            numberPartsPushButtonData.Image = ResourceImage.GetIcon("16_NumerarConexaoButton.png");
            numberPartsPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailability";
            numberPartsPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/numerar-conexoes"));

            // ! PULLDOWN NUMERAR CONEXOES
            RevitPullButtonDataModel pulldownNumerarConexoesDataModel = new RevitPullButtonDataModel()
            {
                Label = "Numerar peças",
                Panel = docsPanel,
                Tooltip = "Numerar peças",
                IconImageName = "16_NumerarConexaoButton.png",
            };
            // Only data is made here, because the pulldown has to be created inside the stack. Its
            // entries can only be added after the stack returns the real PulldownButton.
            PulldownButtonData pulldownNumerarConexoesCommand = RevitPushButton.CreatePullDownBtnData(pulldownNumerarConexoesDataModel);
            pulldownNumerarConexoesCommand.Image = ResourceImage.GetIcon("16_NumerarConexaoButton.png");
            pulldownNumerarConexoesCommand.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/numerar-conexoes"));

            // ! NUMERAR COLUNAS
            RevitPushButtonDataModel numerarColunasDataModel = new RevitPushButtonDataModel()
            {
                Label = "Numerar colunas    ",
                Panel = docsPanel,
                Tooltip = "Numerar Colunas",
                CommandNamespacePath = "elletor.core.NumberColumns",
                IconImageName = "16_NumerarColunasButton.png",

            };

            PushButtonData numberColumnsPushButtonData = RevitPushButton.CreateDropDownItem(numerarColunasDataModel);
            numberColumnsPushButtonData.Image = ResourceImage.GetIcon("16_NumerarColunasButton.png");
            numberColumnsPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailability";
            numberColumnsPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/numerar-colunas"));

            // ! TAGS FLUXO
            RevitPushButtonDataModel tagFluxoDataModel = new RevitPushButtonDataModel()
            {
                Label = "Tags em tubos    ",
                Panel = docsPanel,
                Tooltip = "Adicione automaticamente tags em todos os tubos do seu projeto.",
                CommandNamespacePath = "elletor.core.ShowTagWindow",
                IconImageName = "16_TagFluxoButton.png"
            };

            PushButtonData tagFluxoPushButtonData = RevitPushButton.CreateDropDownItem(tagFluxoDataModel);
            tagFluxoPushButtonData.Image = ResourceImage.GetIcon("16_TagFluxoButton.png");
            tagFluxoPushButtonData.AvailabilityClassName = "elletor.core.CommandAvailability";
            tagFluxoPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/tag-sentido-fluxo"));
            // ! STACKBUTTON CONEXOES
            IList<RibbonItem> numberConnectionsStack = docsPanel.AddStackedItems(pulldownNumerarConexoesCommand, numberColumnsPushButtonData, tagFluxoPushButtonData);
            // AddStackedItems returns the items in argument order, so index 0 is the pulldown.
            // Reordering the arguments would make this cast return null, and AddPushButton would
            // then throw.
            PulldownButton numberConnectionsPulldown = numberConnectionsStack[0] as PulldownButton;
            // The menu lists the new numbering tool first and the old one second.
            numberConnectionsPulldown.AddPushButton(numberPartsPushButtonData);
            numberConnectionsPulldown.AddPushButton(numberConnectionsPushButtonData);


            // ! IMPORT FAMILY PAGE
            RevitPushButtonDataModel importFamPageDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Importar    \n    famílias    ",
                Panel = modPanel,
                Tooltip = "Importar famílias",
                CommandNamespacePath = "elletor.core.ShowFamilyPageCommand",
                IconImageName = "32_ImportarFamilias.png"
            };

            // The two import buttons are the only items on the modelling panel.
            var importFamPageBtn = RevitPushButton.Create(importFamPageDataModel);
            importFamPageBtn.AvailabilityClassName = "elletor.core.CommandAvailability";
            importFamPageBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/importar-familias"));


            // ! IMPORT TEMPLATE PAGE
            RevitPushButtonDataModel importTemplatePageDataModel = new RevitPushButtonDataModel()
            {
                Label = "    Importar    \n    sistemas    ",
                Panel = modPanel,
                Tooltip = "Importar templates e configurações",
                CommandNamespacePath = "elletor.core.ShowTemplateWindow",
                IconImageName = "32_ImportarSistemas.png"
            };

            var importTemplatePageBtn = RevitPushButton.Create(importTemplatePageDataModel);
            importTemplatePageBtn.AvailabilityClassName = "elletor.core.CommandAvailability";
            importTemplatePageBtn.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "https://www.elletor.example/plugin/importar-sistemas"));

            // ! SUPORTE
            RevitPushButtonDataModel supportDataModel = new RevitPushButtonDataModel()
            {
                Label = " suporte ",
                Panel = configPanel,
                Tooltip = "Documentação de como utilizar o plugin e fórum.",
                CommandNamespacePath = "elletor.core.ShowSupportWindow",
                IconImageName = "32_Config.png"
            };

            // The support button is the only item on the last panel and has no help link.
            var supportBtn = RevitPushButton.Create(supportDataModel);
            supportBtn.AvailabilityClassName = "elletor.core.CommandAvailability";
              

        }
    }
}
