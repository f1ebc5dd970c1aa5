/*
 * Validates URL strings and tries converting them to absolute Uri values.
 */
using System;

namespace JalvaLix.Core.ApplicationServices
{
	public interface IUrlValidationService
	{
		bool UrlIsValid (string url);
		bool TryGetAbsoluteUri (string url, out Uri uri);
	}
}
