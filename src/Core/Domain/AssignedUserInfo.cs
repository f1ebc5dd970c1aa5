/*
 * Data for one user assigned to a card, where paired properties alias the same storage so either
 * name reads and writes one value.
 */
namespace JalvaLix.Core.Domain
{
    public sealed class AssignedUserInfo
    {
        private string fullName;

        public AssignedUserInfo(long id)
        {
            Id = id;
        }

        public long Id { get; set; }
        public string GravatarLink { get; set; }
        public string SmallGravatarLink { get; set; }
        public string EmailAddress { get; set; }

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        /// <summary>
        /// Shares the backing field with FullName: setting AssignedUserName to x makes FullName x
        /// too.
        /// </summary>
        public string AssignedUserName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        /// <summary>
        /// Alias of Id; setting either changes both.
        /// </summary>
        public long AssignedUserId
        {
            get { return Id; }
            set { Id = value; }
        }
    }
}
