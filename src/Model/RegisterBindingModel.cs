namespace TrashAnalyzer.Model
{
    /// <summary>
    /// Body of the account registration request.
    /// </summary>
    public class RegisterBindingModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
