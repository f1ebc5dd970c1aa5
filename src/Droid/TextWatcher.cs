/*
 * Adapts a delegate to Android's ITextWatcher, calling it with the whole current text on every
 * OnTextChanged. The before-change and after-change callbacks do nothing.
 */
using Android.Text;
using Java.Lang;
using System;
using Object = Java.Lang.Object;

namespace JalvaLix.Droid
{
    public class TextWatcher : Object, ITextWatcher
    {
        private Action<ICharSequence> _callback;

        public TextWatcher(Action<ICharSequence> callback)
        {
            _callback = callback;
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            // The delegate receives the entire sequence, not just the changed range given by
            // start, before and count.
            _callback(s);
        }
    }
}
