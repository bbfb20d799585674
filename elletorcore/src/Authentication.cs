using System.Net.Http;
using System.Threading.Tasks;

namespace elletor.core
{
    /// <summary>
    /// Login and account calls. Each answers false when the API refuses or can't be reached.
    /// </summary>
    public static class Authentication
    {
        /// <summary>
        /// Logs in and keeps the refresh token in the user settings, so the next start logs in
        /// again through Refresh.
        /// </summary>
        public static async Task<bool> Login(string email, string password)
        {
            LoginResponse reply;
            try
            {
                reply = await Api.PostNoWarning<LoginResponse>("auth/login", new { email, password });
            }
            catch
            {
                return false;
            }
            Properties.Settings.Default.refreshToken = reply.refreshToken;
            Properties.Settings.Default.Save();
            reply.Apply();
            return true;
        }

        /// <summary>
        /// Restores the login of a saved refresh token; a refused token leaves nobody logged in.
        /// </summary>
        public static async Task<bool> Refresh(string refreshToken)
        {
            LoginResponse reply;
            try
            {
                reply = await Api.PostNoWarning<LoginResponse>("auth/refresh", new { refreshToken });
            }
            catch
            {
                return false;
            }
            reply.Apply();
            return true;
        }

        /// <summary>
        /// Ends the login here and on the server, and forgets the saved token.
        /// </summary>
        public static async Task Logout()
        {
            try
            {
                await Api.PostNoWarning<HttpResponseMessage>("auth/logout", new { refreshToken = LoginResponse.RefreshToken });
            }
            catch
            {
                //pass
            }
            Properties.Settings.Default.refreshToken = "";
            Properties.Settings.Default.Save();
            new LoginResponse().Apply();
        }

        public static Task<bool> ChangePhoneNumber(string phone) =>
            Succeeds(Api.PostNoWarning<ServerMessage>("users/phone", new { phone }));

        /// <summary>
        /// Asks for the code that ChangePassword takes; the API sends it to the e-mail.
        /// </summary>
        public static Task<bool> RequestChangePassword(string email) =>
            Succeeds(Api.PostNoWarning<ServerMessage>("auth/password/request", new { email }));

        public static Task<bool> ChangePassword(string code, string newPassword) =>
            Succeeds(Api.PostNoWarning<ChangePasswordMessage>("auth/password/change", new { code, password = newPassword }));

        /// <summary>
        /// Cancels the premium subscription of the account; the API refuses when none was paid.
        /// </summary>
        public static Task<bool> CancelSubscription(string email, string password) =>
            Succeeds(Api.PostNoWarning<ServerMessage>("subscription/cancel", new { email, password }));

        private static async Task<bool> Succeeds<T>(Task<T> call)
        {
            try
            {
                await call;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
