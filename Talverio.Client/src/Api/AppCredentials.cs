namespace Talverio.Api
{
    //Contains application Public and Private Key information for authenticating Talverio API calls.
    public class AppCredentials
    {
        public string PublicKey {get;set;}
        public string PrivateKey {get;set;}   

        public AppCredentials(string publicKey, string privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }

        /// <summary>
        /// Both keys must be non-null and non-empty. Whitespace-only keys still count as valid.
        /// </summary>
        public bool isValid()
        {
            return (!string.IsNullOrEmpty(PublicKey) && !string.IsNullOrEmpty(PrivateKey));
        }      

    }
}
