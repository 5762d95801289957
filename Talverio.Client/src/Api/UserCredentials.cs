namespace Talverio.Api
{
    //Contains user credential contains email and password for authenticating Talverio API calls.
    public class UserCredentials
    {
        public string Email {get;set;}

        public string HashedPassword {get; set;}

        public UserCredentials(string email, string hashedPassword)
        {
            Email = email;
            HashedPassword = hashedPassword;
        }

        /// <summary>
        /// Both fields must be non-null and non-empty.
        /// </summary>
        public bool isValid() {
            return (!string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(HashedPassword));
        }
    }
}
