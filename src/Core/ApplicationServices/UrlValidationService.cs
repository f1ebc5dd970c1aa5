/*
 * Checks absolute URLs: UrlIsValid is a strict well-formedness test, while TryGetAbsoluteUri also
 * accepts input that lacks a scheme.
 */
using System;

namespace JalvaLix.Core.ApplicationServices
{
	public class UrlValidationService : IUrlValidationService
	{
        public UrlValidationService()
        {
        }

		public bool UrlIsValid(string url)
		{
			return Uri.IsWellFormedUriString(url, UriKind.Absolute);
		}

		public bool TryGetAbsoluteUri(string url, out Uri uri)
		{
            uri = null;
            
            if(string.IsNullOrWhiteSpace(url))
                return false;

            if(Uri.TryCreate(url, UriKind.Absolute, out uri))
                return true;
            
		    try
		    {
		        // A host and path with no scheme fails TryCreate but builds here with http
		        // prepended; parse errors fall to the catch and yield false.
		        var builder = new UriBuilder(url) { Scheme = "http" };
		        uri = builder.Uri;
		        return builder.Uri.IsAbsoluteUri;
		    }
		    catch (Exception) {}

            return false;
		}
	}
}
