/*
 * A RadioGroup that gives each child from its inflated layout the radio_text background.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace JalvaLix.Droid.Views
{
    public class SegmentedRadioGroup : RadioGroup
    {
        public SegmentedRadioGroup(Context context) : base(context)
        {
        }

        public SegmentedRadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // Runs once after inflation, so only children declared in the layout are styled;
            // buttons added later in code keep their own background.
            var count = ChildCount;
            for (var i = 0; i < count; i++)
            {
                var view = GetChildAt(i);
                view.SetBackgroundResource(Resource.Drawable.radio_text);
            }
        }
    }
}
