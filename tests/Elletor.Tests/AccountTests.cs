/*
 * Exercises the account flows against a ServerFixture: login and logout, phone and password
 * changes, cancelling, the premium product list and the once-a-day subscription notices. Each test
 * opens its own fixture with using. The tests read and write shared static state (LoginResponse,
 * Settings.Default, Messenger.Default), and the class is in the Revit collection, whose tests
 * xUnit does not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using elletor.core;
using elletor.core.Properties;
using elletor.core.Utils;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class AccountTests
    {
        [Fact]
        public async Task UserAreaLogsInOnlyWithBothFieldsAndLogoutClearsTheLoginEverywhere()
        {
            using var fx = new ServerFixture();
            // Records the user carried by every LoggedInUserChangedMessage, so the test can count
            // the login and logout broadcasts and see which user each one carried.
            var heard = new List<User>();
            var recipient = new object();
            Messenger.Default.Register<LoggedInUserChangedMessage>(recipient, m => heard.Add(m.user));
            // The try/finally unregisters the recipient even when an assertion fails, so no
            // handler is left on the process-wide Messenger.Default for later tests.
            try
            {
                // As LoginPage's "Entrar" calls it.
                Assert.False(await Authentication.Login("", "senha"));
                Assert.False(await Authentication.Login("ana@example.com", ""));
                // Both refusals leave no user in memory, the saved token empty and no message
                // broadcast.
                Assert.Null(LoginResponse.User);
                Assert.Equal("", Settings.Default.refreshToken);
                Assert.Empty(heard);

                Assert.True(await Authentication.Login("ana@example.com", "senha"));
                // The token from the successful login is kept so the test can check that logout
                // posts it and that the server no longer accepts it.
                var token = LoginResponse.RefreshToken;
                Assert.Equal(token, Settings.Default.refreshToken);

                // "Sair".
                await Authentication.Logout();
                Assert.Null(LoginResponse.User);
                Assert.Null(LoginResponse.RefreshToken);
                Assert.Equal("", Settings.Default.refreshToken);
                // Two broadcasts in all: the login's user, then null for the logout.
                Assert.Equal(2, heard.Count);
                Assert.Null(heard[1]);
                Assert.Equal(token, (string)JObject.Parse(fx.WaitForPost("auth/logout").Body)["refreshToken"]);
                // Refreshing with the logged-out token fails, so logout ends the token on the
                // server as well as locally.
                Assert.False(await Authentication.Refresh(token));
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public async Task AccountWindowsChangePhoneAndPasswordAndCancelNoUnpaidSubscription()
        {
            using var fx = new ServerFixture();
            // Before any login there is no account to change, so the call returns false.
            Assert.False(await Authentication.ChangePhoneNumber("+5511987654321"));
            Assert.True(await Authentication.Login("caio@example.com", "senha"));

            // ChangePhoneNumber: the digits typed, behind one plus.
            Assert.True(await Authentication.ChangePhoneNumber("+" + "+55 (11) 98765-4321".GetNumbersFromString()));
            // The phone is read back through Refresh, which reloads LoginResponse.User from the
            // server; GetNumbersFromString turns "+55 (11) 98765-4321" into 5511987654321, and the
            // added plus gives the expected value.
            Assert.True(await Authentication.Refresh(LoginResponse.RefreshToken));
            Assert.Equal("+5511987654321", LoginResponse.User.Phone);

            // ForgotPassword: the code sent to the e-mail changes the password once.
            Assert.True(await Authentication.RequestChangePassword("caio@example.com"));
            // The code the server issued is read straight from the fixture's server.
            var code = fx.Server.PasswordResetCode("caio@example.com");
            // A code other than the issued one is refused before the real one is tried.
            Assert.False(await Authentication.ChangePassword("000000", "novasenha"));
            Assert.True(await Authentication.ChangePassword(code, "novasenha"));
            // The last password-change post carries the new password in its JSON body.
            Assert.Equal("novasenha", (string)JObject.Parse(fx.Server.Posts.Last(p => p.Path == "auth/password/change").Body)["password"]);
            // The spent code is refused on reuse.
            Assert.False(await Authentication.ChangePassword(code, "outrasenha"));

            // CancelSubscriptionWarning for an account that never paid.
            Assert.False(await Authentication.CancelSubscription("caio@example.com", "novasenha"));
            // The refused cancellation leaves the user not premium.
            Assert.False(LoginResponse.User.IsPremium);
        }

        [Fact]
        public async Task PremiumWindowListsThePlansOfTheApiAndLeavesTheUserUnpaid()
        {
            using var fx = new ServerFixture();
            Assert.True(await Authentication.Login("bia@example.com", "senha"));
            var products = new ProductList();
            // ProductList fills itself in the background, so the test waits until both plans have
            // arrived.
            Assert.True(ServerFixture.Until(() => products.Count == 2));
            Assert.Equal(new[] { "Premium mensal", "Premium anual" }, products.Select(p => p.Name));
            // ToString puts the plan name and price first, followed by a line break.
            Assert.StartsWith("Premium mensal: R$ 49,90\n", products[0].ToString());
            // After the plans are listed, the refreshed user is still not premium: loading
            // products does not subscribe.
            Assert.True(await Authentication.Refresh(LoginResponse.RefreshToken));
            Assert.False(LoginResponse.User.IsPremium);
        }

        [Fact]
        public async Task AccountNoticesShowOnceADayAndNeverAfterNaoMostrarNovamente()
        {
            using var fx = new ServerFixture();
            // The trial ends in three days, so a trial notice is due.
            fx.Server.SetFreeTrial("davi@example.com", true, DateTime.Now.AddDays(3));
            Assert.True(await Authentication.Login("davi@example.com", "senha"));
            var yesterday = DateTime.Today.AddDays(-1);

            // "Não mostrar novamente" silences a notice that is due.
            Settings.Default.stopNotification = true;
            Settings.Default.lastDayExhibited = yesterday;
            NotificationManager.NotifyTrialDaysLeft();
            // With stopNotification set, NotifyTrialDaysLeft returns without taking the day, and
            // lastDayExhibited keeps yesterday.
            Assert.Equal(yesterday, Settings.Default.lastDayExhibited);

            // The first notice of the day takes the day, then reaches its dialog (WPF, missing here).
            Settings.Default.stopNotification = false;
            // ThrowsAny catches whatever the dialog throws; the stamp read right after shows that
            // the day was recorded before that point.
            Assert.ThrowsAny<Exception>(() => NotificationManager.NotifyTrialDaysLeft());
            // This stamp is the value that every later notice on the same day must leave
            // unchanged.
            var shown = Settings.Default.lastDayExhibited;
            Assert.Equal(DateTime.Today, shown.Date);

            // Any other notice that day stays quiet.
            NotificationManager.NotifyTrialDaysLeft();
            // A premium renewal in two days would be due, but today is already taken, so
            // NotifyPremiumDaysLeft shows nothing.
            fx.Server.SetPremium("davi@example.com", true, DateTime.Now.AddDays(2));
            Assert.True(await Authentication.Refresh(LoginResponse.RefreshToken));
            NotificationManager.NotifyPremiumDaysLeft();
            Assert.Equal(shown, Settings.Default.lastDayExhibited);

            // A renewal more than three days away is no notice and leaves the day free.
            fx.Server.SetPremium("davi@example.com", true, DateTime.Now.AddDays(10));
            Assert.True(await Authentication.Refresh(LoginResponse.RefreshToken));
            // Resetting the stamp to yesterday frees the day, so only the ten-day distance can
            // explain why the stamp stays unchanged.
            Settings.Default.lastDayExhibited = yesterday;
            NotificationManager.NotifyPremiumDaysLeft();
            Assert.Equal(yesterday, Settings.Default.lastDayExhibited);
        }
    }
}
