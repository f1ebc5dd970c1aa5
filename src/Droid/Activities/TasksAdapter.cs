/*
 * Supplies a ViewPager with fragments and tab titles kept in two parallel lists. AddFrag fills
 * both lists, and pages and tab labels are read back by position.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Java.Lang;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using JalvaLix.Droid.Interfaces;

namespace JalvaLix.Droid.Activities
{
    public class TasksAdapter : FragmentPagerAdapter, ITextTabsCollection
    {
        /// <summary>
        /// Index i here pairs with index i in _fragmentTitleList. Only AddFrag appends, and it
        /// appends to both, so the two lists stay the same length.
        /// </summary>
        private readonly List<Fragment> _fragmentList = new List<Fragment>();
        private readonly List<string> _fragmentTitleList = new List<string>();

        public TasksAdapter(FragmentManager manager) : base(manager)
        {
            // Empties the manager's Fragments list, when it exists, before any page is added.
            if (manager.Fragments != null)
                manager.Fragments.Clear();
        }

        public override int Count
        {
            get { return _fragmentList.Count; }
        }

        public override Fragment GetItem(int position)
        {
            // ElementAt on a List throws for a position outside 0..Count-1.
            return _fragmentList.ElementAt(position);
        }

        public void AddFrag(Fragment fragment, string title)
        {
            _fragmentList.Add(fragment);
            _fragmentTitleList.Add(title);
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new String(_fragmentTitleList.ElementAt(position));
        }

        public string GetTabText(int key)
        {
           // Returns the page title, converted back from the Java string to a .NET string.
           return GetPageTitleFormatted(key).ToString();
        }
    }
}
