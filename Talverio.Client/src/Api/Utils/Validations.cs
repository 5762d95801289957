using System;

namespace Talverio.Api.Utils
{
    public class Validations
    {
        public static bool IsValidLink(string link)
        {
            return (link != null && (link.StartsWith("http://") || link.StartsWith("https://")));
        }
    }
}
