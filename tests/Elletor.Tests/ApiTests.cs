/*
 * Drives the plugin's server calls end to end against a ServerFixture. It covers login and the
 * start-up token restore, premium coming from billing, the uploads made when a document is saved,
 * catalogue fetching and file downloads, behaviour on refused calls and without a connection, and
 * the plugin update check. Tests build Revit Application, UIApplication and Document objects
 * directly and check command availability on them. Login state lives in the static LoginResponse
 * and Settings.Default, which the tests share, so each test logs in again or sets the token it
 * needs, and the class is in the Revit collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core;
using elletor.core.Properties;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class ApiTests
    {
        /// <summary>
        /// Builds a UIApplication whose Application has an active document, so availability checks
        /// see an open project and ActiveUIDocument.Document can be read.
        /// </summary>
        private static UIApplication ProjectOpen()
        {
            var app = new Application { ActiveDocument = new Document() };
            return new UIApplication(app);
        }

        [Fact]
        public async Task LoginGivesAFreeUserThatTheSavedTokenRestoresAtStart()
        {
            using var fx = new ServerFixture();
            var heard = new List<User>();
            var recipient = new object();
            // Counts the LoggedInUserChangedMessage broadcasts; the handler is unregistered in
            // finally so it does not outlive the test on the shared Messenger.Default.
            Messenger.Default.Register<LoggedInUserChangedMessage>(recipient, m => heard.Add(m.user));
            try
            {
                Assert.True(await Authentication.Login("ana@example.com", "qualquer"));
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
            // Login broadcasts exactly once, and the message carries the very User object stored
            // in LoginResponse.
            Assert.Same(LoginResponse.User, Assert.Single(heard));
            Assert.Equal(LoginResponse.RefreshToken, Settings.Default.refreshToken);
            Assert.False(string.IsNullOrEmpty(Settings.Default.refreshToken));

            // The next start: nothing in memory, only the saved token.
            LoginResponse.User = null;
            LoginResponse.RefreshToken = null;
            // Init finishes in the background, so the test waits until LoginResponse.User is set
            // again from the saved token alone.
            Assert.True(Api.CheckInternetConnection());
            GetRefreshToken.Init();
            Assert.True(ServerFixture.Until(() => LoginResponse.User != null));

            var user = LoginResponse.User;
            Assert.Equal("ana@example.com", user.Username);
            Assert.True(user.IsActive);
            Assert.False(user.IsPremium);
            Assert.False(user.FreeTrial);
            // The refresh leaves LoginResponse.RefreshToken equal to the saved setting again.
            Assert.Equal(Settings.Default.refreshToken, LoginResponse.RefreshToken);
            var uiapp = ProjectOpen();
            // A logged-in free user gets the normal commands but not the premium ones.
            Assert.True(new CommandAvailability().IsCommandAvailable(uiapp, null));
            Assert.False(new CommandAvailabilityPremium().IsCommandAvailable(uiapp, null));
        }

        [Fact]
        public async Task PremiumComesOnlyFromBillingAndOnlyAPaidSubscriptionCancels()
        {
            using var fx = new ServerFixture();
            Assert.True(await Authentication.Login("bia@example.com", "senha"));
            // Cancelling before any paid subscription is refused.
            Assert.False(await Authentication.CancelSubscription("bia@example.com", "senha"));

            // Premium is switched on at the server's billing side; the client only sees it after
            // Refresh reloads the user.
            fx.Server.SetPremium("bia@example.com", true, new DateTime(2030, 1, 31));
            Assert.True(await Authentication.Refresh(LoginResponse.RefreshToken));
            Assert.True(LoginResponse.User.IsPremium);
            // PremiumEndDateS renders the end date as day/month/year, with the day and month in
            // two digits.
            Assert.Equal("31/01/2030", LoginResponse.User.PremiumEndDateS);
            Assert.True(new CommandAvailabilityPremium().IsCommandAvailable(ProjectOpen(), null));

            // The first cancellation of the paid subscription succeeds; a second one has nothing
            // left to cancel and returns false.
            Assert.True(await Authentication.CancelSubscription("bia@example.com", "senha"));
            Assert.False(await Authentication.CancelSubscription("bia@example.com", "senha"));
        }

        [Fact]
        public async Task SavedDocumentPostsFavouritesUsesAndItemsCountedInTheModel()
        {
            using var fx = new ServerFixture();
            Assert.True(await Authentication.Login("caio@example.com", "senha"));
            var doc = new Document();
            // Four elbow instances are placed but only three carry "ElleTor: Descrição", and the
            // expected quantity of 3 shows that instances without it are not counted; DOOR_NUMBER
            // "25 mm" becomes the item type.
            var fittings = new Family(doc, "Joelho 90") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PipeFitting) };
            var elbow = new FamilySymbol(doc, fittings, "DN25");
            elbow.AddParameter(BuiltInParameter.ALL_MODEL_DESCRIPTION, "Joelho 90° soldável");
            elbow.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Hidrobombas");
            for (int i = 0; i < 3; i++)
                new FamilyInstance(doc, elbow).AddParameter(BuiltInParameter.DOOR_NUMBER, "25 mm").Element.AddParameter("ElleTor: Descrição", "Joelho");
            new FamilyInstance(doc, elbow).AddParameter(BuiltInParameter.DOOR_NUMBER, "25 mm");
            var basins = new Family(doc, "Lavatório") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PlumbingFixtures) };
            var basin = new FamilySymbol(doc, basins, "Lavatório de coluna");
            basin.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Fortbomb");
            // The basins have an empty DOOR_NUMBER, which the items post reports as type "std".
            for (int i = 0; i < 2; i++)
                new FamilyInstance(doc, basin).AddParameter(BuiltInParameter.DOOR_NUMBER, "").Element.AddParameter("ElleTor: Descrição", "Lavatório");
            var pvc = new PipeType(doc, "PVC soldável");
            pvc.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Tubos BR");
            // The PVC type's "ElleTor: Tipo de sistema" value becomes the item type "AF".
            pvc.AddParameter("ElleTor: Tipo de sistema", "AF");
            var cold = new PipingSystemType(doc, "Água fria", MEPSystemClassification.DomesticColdWater, "AF");
            // Lengths are in feet, about 3.281 per metre: 20 m plus 5 m of this PVC make the
            // expected quantity of 25 m, and the 8 m generic pipe adds nothing.
            Pipe.Create(doc, cold.Id, pvc.Id, ElementId.InvalidElementId, new XYZ(0, 0, 0), new XYZ(20 * 3.281, 0, 0));
            Pipe.Create(doc, cold.Id, pvc.Id, ElementId.InvalidElementId, new XYZ(0, 0, 0), new XYZ(0, 5 * 3.281, 0));
            // A pipe type that is not from the catalogue is not counted.
            var generic = new PipeType(doc, "Genérico");
            generic.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Genérica");
            Pipe.Create(doc, cold.Id, generic.Id, ElementId.InvalidElementId, new XYZ(0, 0, 0), new XYZ(0, 0, 8 * 3.281));

            // The static pending lists are reset so that only this test's one favourite and two
            // uses are posted.
            FamilyFavorites.AddedItems = new List<int> { 2 };
            FamilyFavorites.RemovedItems = new List<int>();
            UseInfo.UseInfoList = new List<UseInfoPost>();
            UseInfo.ToolUseInfoList = new List<UseInfoPost>();
            UseInfo.AddFamilyUseInfo(1);
            UseInfo.AddToolUseInfo(ToolsCode.CortarTubos.ToString());

            // As the document-saved handler does it.
            ProjectInfo.ProjectId = ProjectInfo.GetProjectId(doc);
            new FamilyFavorites().PostUserFavoritesUpdate();
            UseInfo.PostItemsUse(doc);
            UseInfo.PostToolItemsUse(doc);
            ProjectInfo.PostItemsUse(doc);

            // The posts complete in the background, so the test waits for both uses/list posts and
            // the itemuses/list post.
            Assert.True(ServerFixture.Until(() => fx.Server.Posts.Count(p => p.Path == "uses/list") == 2 && fx.Server.Posts.Any(p => p.Path == "itemuses/list")));
            // Every post after the login is made on behalf of the logged-in account.
            Assert.All(fx.Server.Posts.Where(p => p.Path != "auth/login"), p => Assert.Equal("caio@example.com", p.Account));
            var uses = fx.Server.Posts.Where(p => p.Path == "uses/list").SelectMany(p => JArray.Parse(p.Body))
                .Select(u => $"{u["type"]}|{u["resourceId"]}|{u["code"]}|{u["projectId"]}").OrderBy(s => s);
            // A family use carries its resource id and no code; a tool use carries resource id 0
            // and the tool's name as its code.
            Assert.Equal(new[] { $"family|1||{ProjectInfo.ProjectId}", $"tool|0|CortarTubos|{ProjectInfo.ProjectId}" }, uses);

            var itemUses = JObject.Parse(fx.WaitForPost("itemuses/list").Body);
            Assert.Equal(ProjectInfo.ProjectId, (string)itemUses["projectId"]);
            Assert.Equal(new[]
            {
                "Joelho 90° soldável|25 mm|3|un|Hidrobombas",
                "Lavatório de coluna|std|2|un|Fortbomb",
                "PVC soldável|AF|25|m|Tubos BR",
            }, itemUses["items"].Select(i => $"{i["name"]}|{i["type"]}|{i["quantity"]}|{i["unity"]}|{i["manufacturer"]}"));

            // The favourites post lists the added id 2 under "added".
            Assert.Equal(new[] { 2 }, JObject.Parse(fx.WaitForPost("users/favorites").Body)["added"].Values<int>());
            // Once the server accepts the favourite, it appears in the user's list and AddedItems
            // is emptied; both use lists are emptied as well.
            Assert.True(ServerFixture.Until(() => LoginResponse.User.Favorites.Any(f => f.Id == 2) && FamilyFavorites.AddedItems.Count == 0));
            Assert.Empty(UseInfo.UseInfoList);
            Assert.Empty(UseInfo.ToolUseInfoList);
        }

        [Fact]
        public async Task CataloguesAndTheirDownloadsComeFromTheServerData()
        {
            using var fx = new ServerFixture();
            // Fetch returns the server's JSON array for each catalogue path.
            var templates = await Api.Fetch<JArray>("templates");
            var groups = await Api.Fetch<JArray>("groups");
            var pumps = await Api.Fetch<JArray>("pumps");
            Assert.Equal(new[] { "Esgoto PVC série normal", "Água quente PPR" }, templates.Select(t => (string)t["name"]));
            Assert.Equal(new[] { false, true }, templates.Select(t => (bool)t["isPremium"]));
            Assert.Equal(new[] { "Kit cavalete", "Barrilete" }, groups.Select(g => (string)g["name"]));
            Assert.Contains(pumps, p => ((string)p["application"]).Contains("Piscina"));
            // dH is read as a number: 40 for the first pump.
            Assert.Equal(40.0, (double)pumps[0]["dH"]);

            // Download links point at the fixture's own server, so the file comes back through it.
            var link = (string)templates[0]["downloadLinks"][0]["urlDownload"];
            Assert.StartsWith(fx.Server.BaseUrl, link);
            // A fresh temp folder named from a Guid; DownloadFile is expected to create the "res"
            // subfolder itself.
            var folder = Path.Combine(Path.GetTempPath(), "elletor-" + Guid.NewGuid().ToString("N"));
            Assert.True(Api.DownloadFile(link, Path.Combine(folder, "res", "Esgoto.rvt")));
            // The downloaded text matches the server's copy of the file.
            Assert.Equal(File.ReadAllText(Path.Combine(fx.Server.DataFolder, "files", "templates", "Esgoto.rvt")), File.ReadAllText(Path.Combine(folder, "res", "Esgoto.rvt")));

            // A missing file returns false and leaves no partial file behind.
            Assert.False(Api.DownloadFile(fx.Server.BaseUrl + "files/families/Inexistente.rfa", Path.Combine(folder, "Inexistente.rfa")));
            Assert.False(File.Exists(Path.Combine(folder, "Inexistente.rfa")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task FailedCallsLeaveNobodyLoggedInAndKeepTheUsesForTheNextSave()
        {
            using var fx = new ServerFixture();
            var uiapp = ProjectOpen();

            // A saved token the server doesn't know: online, nobody logged in, normal tools off.
            Settings.Default.refreshToken = "desconhecido";
            Assert.True(Api.CheckInternetConnection());
            GetRefreshToken.Init();
            // The server answers the refresh of the unknown token with 401, and no user is set.
            Assert.Equal(401, fx.WaitForPost("auth/refresh").Status);
            Assert.Null(LoginResponse.User);
            // Online with nobody logged in, the normal commands are unavailable.
            Assert.False(new CommandAvailability().IsCommandAvailable(uiapp, null));

            // A refused post keeps the records.
            LoginResponse.RefreshToken = "desconhecido";
            UseInfo.ToolUseInfoList = new List<UseInfoPost>();
            UseInfo.AddToolUseInfo(ToolsCode.NumerarConexoes.ToString());
            UseInfo.PostToolItemsUse(uiapp.ActiveUIDocument.Document);
            Assert.Equal(401, fx.WaitForPost("uses/list").Status);
            // The short delay gives the refused post's handling time to run before the test checks
            // that the record was kept.
            await Task.Delay(200);
            Assert.Single(UseInfo.ToolUseInfoList);

            // No connection: offline, normal tools on, calls refused.
            fx.Server.Stop();
            LoginResponse.RefreshToken = null;
            Assert.False(Api.CheckInternetConnection());
            // Without a connection the normal commands stay available, although nobody is logged
            // in.
            Assert.True(new CommandAvailability().IsCommandAvailable(uiapp, null));
            Assert.False(await Authentication.Login("ana@example.com", "senha"));
            // Fetch does not swallow the connection failure; it surfaces as HttpRequestException.
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => Api.Fetch<JArray>("templates"));
            // CheckForUpdate reports the failure through the static updateMsg instead of throwing.
            new UpdatePlugin().CheckForUpdate(false);
            Assert.Equal("Não foi possível verificar se há atualizações do plugin.", UpdatePlugin.updateMsg);
        }

        [Fact]
        public void UpdateCheckAnnouncesANewerReleaseAndInstallsItWhenRevitCloses()
        {
            // The default data serves version 1.6.2, the installed version, so the check reports
            // that the plugin is up to date.
            using (new ServerFixture())
            {
                new UpdatePlugin().CheckForUpdate(false);
                Assert.Equal("O plugin está atualizado (versão 1.6.2).", UpdatePlugin.updateMsg);
            }

            // CopyOfData gives a folder that the test edits and deletes at the end; a fixture
            // started on it serves the newer version.json.
            var data = ServerFixture.CopyOfData();
            File.WriteAllText(Path.Combine(data, "plugin", "version.json"),
                "{ \"version\": \"1.7.0\", \"changeLog\": [\"Nova ferramenta de colunas\"], \"exeDownload\": \"{server}files/plugin/ElleTor-1.7.0.exe\"," +
                " \"downloadLinks\": [ { \"pluginVersionId\": \"1.7.0\", \"version\": 2022, \"urlDownload\": \"{server}files/plugin/ElleTor-1.7.0-2022.exe\" } ] }");
            // Only the Revit 2022 installer is created, so the downloaded content shows that the
            // matching downloadLinks entry is used rather than exeDownload.
            Directory.CreateDirectory(Path.Combine(data, "files", "plugin"));
            File.WriteAllText(Path.Combine(data, "files", "plugin", "ElleTor-1.7.0-2022.exe"), "instalador 2022");
            var installer = Path.Combine(Path.GetTempPath(), "ElleTor", "ElleTor-1.7.0-2022.exe");
            var changeLog = Path.Combine(Path.GetTempPath(), "ElleTor", "changelog.txt");
            using (new ServerFixture(data))
            {
                // RevitInfo.versionNum selects which downloadLinks entry applies.
                RevitInfo.versionNum = 2022;
                new UpdatePlugin().CheckForUpdate(false);
                Assert.Equal("Nova versão do plugin disponível: 1.7.0 (instalada: 1.6.2).", UpdatePlugin.updateMsg);
                // A check called with false only reports; the changelog appears only after the
                // call with true.
                Assert.False(File.Exists(changeLog));

                // As the application-closing handler calls it; running the installer is all that
                // can't happen here.
                try
                {
                    new UpdatePlugin().CheckForUpdate(true);
                }
                catch
                {
                }
            }
            // The call with true saved the 2022 installer and a changelog holding the release
            // notes in the temp ElleTor folder.
            Assert.Equal("instalador 2022", File.ReadAllText(installer));
            Assert.Contains("Nova ferramenta de colunas", File.ReadAllText(changeLog));
            // DeleteChangeLog removes that changelog; the installer and the data copy are deleted
            // by hand.
            UpdatePlugin.DeleteChangeLog();
            Assert.False(File.Exists(changeLog));
            File.Delete(installer);
            Directory.Delete(data, true);
        }
    }
}
