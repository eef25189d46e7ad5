namespace TrashAnalyzer.Model
{
    /// <summary>
    /// Class that model the response from the login api
    /// </summary>
    public class LoginResponseModel
    {
        /// <summary>
        /// Stored in Settings.AccessToken and sent with image quality checks.
        /// </summary>
        public string AccessToken { get; set; }
        public bool IsSuccess { get; set; }
    }

    /// <summary>
    /// Class that model our login user ui
    /// </summary>
    public class LoginUserModel
    {
        /// <summary>
        /// Credentials entered on the login screen.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
