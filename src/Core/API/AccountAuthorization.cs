/*
 * Describes how requests reach an account and which Authorization header they carry. The base
 * class holds the shared host parts and the Authenticate switch, and each subclass builds its own
 * header or none. Callers read Url for the address and call GetAuthenticationHeaderValue for each
 * request.
 */
using System;
using System.Net.Http.Headers;
using System.Text;

namespace JalvaLix.Core.API
{
    public abstract class AccountAuthorization
    {
        protected AccountAuthorization()
        {
            Authenticate = true;
        }

        public string Username { get; set; }
        public string Hostname { get; set; }
        public string Url { get { return String.Format("{0}://{1}.{2}", Protocol, Hostname, Domain); } }
        public bool Authenticate { get; set; }
        public string Domain { get; set; }
        public string Protocol { get; set; }
        public abstract AuthenticationHeaderValue GetAuthenticationHeaderValue();
    }

    public class NoAuthorization : AccountAuthorization
    {
        public NoAuthorization()
        {
        }

        public override AuthenticationHeaderValue GetAuthenticationHeaderValue()
        {
            return null;
        }
    }

    public class BasicAccountAuthorization : AccountAuthorization
    {
        public BasicAccountAuthorization()
        {
        }

        public string Password { get; set; }

        public override AuthenticationHeaderValue GetAuthenticationHeaderValue()
        {
            // The value is Base64 of the ASCII bytes of "Username:Password". When Authenticate is
            // false, no header is returned.
            return Authenticate ? new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(String.Format("{0}:{1}", Username, Password)))) : null;
        }
    }

    public class TokenAccountAuthorization : AccountAuthorization
    {
        public TokenAccountAuthorization() { }

        public string Token { get; set; }

        public override AuthenticationHeaderValue GetAuthenticationHeaderValue()
        {
            return Authenticate ? new AuthenticationHeaderValue("Token", Token) : null;
        }
    }
}
