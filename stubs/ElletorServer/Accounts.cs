// Stand-in for the product's web API: sign-in, account and billing. Any e-mail and password sign in
// an account that is active, not premium and not on trial; only a test's own call on the server
// object (SetPremium, SetFreeTrial) changes that. The refresh token of a sign-in is the bearer token
// of the account's later calls.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elletor.Server
{
    public partial class ElletorServer
    {
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> passwordCodes = new Dictionary<string, Account>();
        private readonly Random random = new Random();

        private class Account
        {
            public string Email;
            public string Phone = "";
            public bool IsPremium;
            public bool SubscriptionCancelled;
            public DateTime PremiumEnd;
            public bool FreeTrial;
            public DateTime FreeTrialEnd;
            public SortedSet<int> Favorites = new SortedSet<int>();
            public string PasswordCode;
        }

        /// <summary>Billing: a paid premium subscription (or none) until the given date.</summary>
        public void SetPremium(string email, bool premium, DateTime endDate)
        {
            lock (accounts)
            {
                var account = AccountFor(email);
                account.IsPremium = premium;
                account.SubscriptionCancelled = false;
                account.PremiumEnd = endDate;
            }
        }

        /// <summary>Billing: a free trial (or none) until the given date.</summary>
        public void SetFreeTrial(string email, bool trial, DateTime endDate)
        {
            lock (accounts)
            {
                var account = AccountFor(email);
                account.FreeTrial = trial;
                account.FreeTrialEnd = endDate;
            }
        }

        /// <summary>The code the last password request sent to the e-mail, or null.</summary>
        public string PasswordResetCode(string email)
        {
            lock (accounts)
                return accounts.TryGetValue(email, out var account) ? account.PasswordCode : null;
        }

        private Account AccountFor(string email)
        {
            if (!accounts.TryGetValue(email, out var account))
                accounts[email] = account = new Account { Email = email };
            return account;
        }

        private Account AccountOf(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ")) return null;
            lock (accounts)
                return tokens.TryGetValue(authorization.Substring(7), out var account) ? account : null;
        }

        private static string Text(JToken body, string name) => (body as JObject)?[name]?.Type == JTokenType.String ? (string)body[name] : null;

        private static JObject UserJson(Account account) => new JObject
        {
            ["username"] = account.Email,
            ["phone"] = account.Phone,
            ["isActive"] = true,
            ["isPremium"] = account.IsPremium,
            ["freeTrial"] = account.FreeTrial,
            ["freeTrialEndDate"] = account.FreeTrialEnd,
            ["premiumEndDate"] = account.PremiumEnd,
            ["favorites"] = FavoritesJson(account),
        };

        private static JArray FavoritesJson(Account account) => new JArray(account.Favorites.Select(id => new JObject { ["id"] = id }));

        private Reply Login(JToken body, Account _)
        {
            string email = Text(body, "email"), password = Text(body, "password");
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
                return Message(400, "Preencha o email e a senha.");
            var account = AccountFor(email.Trim());
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = account;
            return Json(200, new JObject { ["user"] = UserJson(account), ["refreshToken"] = token });
        }

        private Reply Refresh(JToken body, Account _)
        {
            var token = Text(body, "refreshToken");
            if (token == null || !tokens.TryGetValue(token, out var account))
                return Unauthorized();
            return Json(200, new JObject { ["user"] = UserJson(account), ["refreshToken"] = token });
        }

        private Reply Logout(JToken body, Account _)
        {
            var token = Text(body, "refreshToken");
            return token != null && tokens.Remove(token) ? Message(200, "Sessão encerrada.") : Unauthorized();
        }

        private Reply RequestPasswordCode(JToken body, Account _)
        {
            var email = Text(body, "email");
            if (string.IsNullOrWhiteSpace(email))
                return Message(400, "Preencha o email.");
            var account = AccountFor(email.Trim());
            if (account.PasswordCode != null) passwordCodes.Remove(account.PasswordCode);
            account.PasswordCode = random.Next(100000, 1000000).ToString();
            passwordCodes[account.PasswordCode] = account;
            return Message(200, "Código enviado para o email.");
        }

        private Reply ChangePassword(JToken body, Account _)
        {
            string code = Text(body, "code"), password = Text(body, "password");
            if (code == null || string.IsNullOrWhiteSpace(password) || !passwordCodes.TryGetValue(code, out var account))
                return Message(400, "Código inválido.");
            passwordCodes.Remove(code);
            account.PasswordCode = null;
            return Json(200, new JObject { ["message"] = "Senha alterada.", ["email"] = account.Email });
        }

        private Reply ChangePhone(JToken body, Account account)
        {
            if (account == null) return Unauthorized();
            var phone = Text(body, "phone");
            if (string.IsNullOrWhiteSpace(phone))
                return Message(400, "Telefone inválido.");
            account.Phone = phone;
            return Message(200, "Telefone alterado.");
        }

        private Reply UpdateFavorites(JToken body, Account account)
        {
            if (account == null) return Unauthorized();
            foreach (var id in body["added"]?.Values<int>() ?? Enumerable.Empty<int>()) account.Favorites.Add(id);
            foreach (var id in body["removed"]?.Values<int>() ?? Enumerable.Empty<int>()) account.Favorites.Remove(id);
            return Json(200, FavoritesJson(account));
        }

        /// <summary>Refused unless the account has a paid subscription that was not cancelled yet.</summary>
        private Reply CancelSubscription(JToken body, Account _)
        {
            string email = Text(body, "email"), password = Text(body, "password");
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
                return Message(400, "Preencha o email e a senha.");
            if (!accounts.TryGetValue(email.Trim(), out var account) || !account.IsPremium || account.SubscriptionCancelled)
                return Message(400, "Não há assinatura paga para cancelar.");
            account.SubscriptionCancelled = true;
            return Message(200, "Assinatura cancelada.");
        }
    }
}
