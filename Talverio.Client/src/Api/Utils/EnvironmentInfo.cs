/*
 * Bundles an app key, app secret and endpoint, set once by the constructor with no checks and
 * fixed afterwards by the private setters.
 */
namespace Talverio.Api.Utils
{
    public sealed class EnvironmentInfo
    {
        public EnvironmentInfo(string appKey, string appSecret, string endpoint)
        {
            AppKey = appKey;
            AppSecret = appSecret;
            Endpoint = endpoint;
        }

        public string Endpoint { get; private set; }

        public string AppKey { get; private set; }
        
        public string AppSecret { get; private set; }
    }
}
