/*
 * A serializable class of service with a title, policy, icon and color.
 */
using System;

namespace JalvaLix.Core.Domain
{
    [Serializable]
    public class ClassOfService
    {
        public ClassOfService()
        {
        }

        public long Id { get; set; }

        public string Title { get; set; }

        public string Policy { get; set; }

        public string IconPath { get; set; }

        public string ColorHex { get; set; }

        /// <summary>
        /// UseColor always returns false, whatever ColorHex holds.
        /// </summary>
        public bool UseColor { get { return false; } }
    }
}
