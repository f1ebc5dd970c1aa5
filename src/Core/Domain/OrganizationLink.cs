/*
 * Describes an organization by its URL and derives a domain and host comparisons by parsing that
 * URL with System.Uri, so Link must be an absolute URI for those members. Equality and hash code
 * depend on Link alone.
 */
using System;

namespace JalvaLix.Core.Domain
{
    public class OrganizationLink
    {
        public OrganizationLink() { }

        /// <summary>
        /// The url to your JalvaLix Organization
        /// </summary>
        public string Link { get; set; }

        public string Text { get; set; }
        /// <summary>
        /// This is the left-part of your custom named Organization subdomain
        /// </summary>
        public string HostName { get; set; }

        public string Title { get; set; }

        public bool IsPasswordVerified { get; set; }

        public long? UserId { get; set; }

        public string Domain
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Link))
                {
                    string hostName = new Uri(Link).Host;
                    // Keeps the last two dot-separated host labels: host "team.example.com" gives
                    // "example.com", and a host with one dot such as "example.com" is returned
                    // whole.
                    string domain = hostName.Substring(hostName.LastIndexOf('.', hostName.LastIndexOf('.') - 1) + 1);
                    return domain;
                }
                return string.Empty;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // Requires the exact type, so a derived instance never equals an OrganizationLink; the
            // Link comparison is ordinal and case-sensitive.
            if (obj.GetType() != typeof(OrganizationLink)) { return false; }

            var other = (OrganizationLink)obj;
            return Link == other.Link;
        }

        public override int GetHashCode() { return Link.GetHashCode(); }

        /// <summary>
        /// Compares host and scheme ignoring case; port and path are not compared.
        /// </summary>
        public bool IsSameHost(OrganizationLink organization)
        {
            var first = new Uri(Link);
            var second = new Uri(organization.Link);

            return
                string.Equals(first.Host, second.Host, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(first.Scheme, second.Scheme, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Joins hostname and domain with a dot and compares that with Link's host ignoring case;
        /// the scheme is not checked.
        /// </summary>
        public bool IsSameHost(string hostname, string domain)
        {
            var first = new Uri(Link);
            var second = string.Format("{0}.{1}", hostname, domain);

            return string.Equals(first.Host, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}
