/*
 * Wraps a BoardLite under a long identity and copies its role and last-viewed time onto the blob
 * during Initialize.
 */
using System.Globalization;

using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
    public class BoardLiteBlob : IdentityBlob<long, BoardLite>
    {
        public BoardLiteBlob ()
        {
        }

        public RoleType BoardRole { get; set; }

        public string LastViewedUtc { get; set; }

        public override void Initialize(BoardLite value)
        {
            base.Initialize(value);

            this.BoardRole = value.BoardRole;
            // Uses the invariant culture, so the stored text follows Strings.SqlDateFormat
            // whatever the device's locale is.
            this.LastViewedUtc = value.LastViewedUtc.ToString(Strings.SqlDateFormat, CultureInfo.InvariantCulture);
        }
    }
}
