/*
 * Static extension helpers shared by Android views: unit conversion, text and drawable styling,
 * relative-layout rules and animation, plus attaching and detaching the click, long-click and
 * message handlers that views opt into through interfaces. Apart from the logger, the helpers keep
 * no state and act only on the view, context or drawable passed in. Several log and return instead
 * of throwing when given null or unsuitable input.
 */
namespace JalvaLix.Droid.Utility {
    using System;
    using System.Net.NetworkInformation;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Util;
    using Android.Views;
    using Android.Views.Animations;
    using Android.Widget;
    using JalvaLix.Core.Domain;
    using JalvaLix.Droid.Interfaces;
    using JalvaLix.Core.Extensions;
    using JalvaLix.Core.Interfaces;
    using JalvaLix.Core.Logging;

    public static class ViewUtility {
        private static readonly ILog log = LogManager.GetLogger(typeof (ViewUtility));

        /// <summary>
        /// Applies a font asset while keeping the view's current style, such as bold, or Normal
        /// when it has no typeface. If loading throws, it logs the error and leaves the font
        /// unchanged; a null typeface is also ignored.
        /// </summary>
        public static void SetCustomFont(this TextView textView, string asset) {
            Typeface tf;
            try {
                tf = Typefaces.GetTypeface(textView.Context, asset);
            } catch (Exception ex) {
                log.Error(ex);
                return;
            }
            if (tf == null) {
                return;
            }
            var style = TypefaceStyle.Normal;
            if(textView.Typeface != null) {
                style = textView.Typeface.Style;
            }
            textView.SetTypeface(tf, style);
        }
        /// <summary>
        /// Converts a dp value to whole pixels using the display density, truncating the fraction.
        /// For example, 16 at density 2.0 gives 32.
        /// </summary>
        public static int ConvertToDIPs(this View view, int value) {
            return (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, value, view.Context.Resources.DisplayMetrics);
        }

        public static int ConvertToDIPs(this View view, float value) {
            return (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, value, view.Context.Resources.DisplayMetrics);
        }

        public static int ConvertToDIPs(this Context context, int value) {
            return (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, value, context.Resources.DisplayMetrics);
        }

        public static int ConvertToDIPs(this Context context, float value) {
            return (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, value, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Divides by density before applying sp scaling, which multiplies by density times the
        /// font scale. The net result is the value times the font scale, truncated: 20 at density 3
        /// and font scale 1.0 gives 20.
        /// </summary>
        public static int ConvertToSPs(this View view, int value) {
            DisplayMetrics displayMetrics = view.Context.Resources.DisplayMetrics;
            return (int) TypedValue.ApplyDimension(ComplexUnitType.Sp, value/displayMetrics.Density, displayMetrics);
        }

        /// <summary>
        /// Treats a null list as not at top and an empty list as at top. Otherwise it checks only
        /// whether the first attached child's top edge is at or below the list's top.
        /// </summary>
        public static bool IsAtTop(this AbsListView lv) {
            if (lv == null) {
                return false;
            }
            int top = (lv.ChildCount == 0) ? 0 : lv.GetChildAt(0).Top;
            return (lv.ChildCount == 0) || (top >= 0);
        }

        /// <summary>
        /// Returns null when there is no view or no drawable; otherwise rounds the view's current
        /// drawable.
        /// </summary>
        public static Drawable GetRoundedDrawable(this ImageView imageView, int width, int height) {
            if (imageView == null || imageView.Drawable == null) {
                return null;
            }

            Drawable drawable = imageView.Drawable;
            return GetRoundedDrawable(drawable, width, height);
        }

        /// <summary>
        /// Renders the drawable into a new width-by-height ARGB bitmap and wraps it with a corner
        /// radius of half the width. This gives a circle when width equals height. It also changes
        /// the passed drawable's Bounds as a side effect.
        /// </summary>
        public static Drawable GetRoundedDrawable(this Drawable drawable, int width, int height) {
            // Round image view.
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);

            drawable.Bounds = new Rect(0, 0, width, height);
            drawable.Draw(canvas);

            Android.Support.V4.Graphics.Drawable.RoundedBitmapDrawable roundedBitmapDrawable = Android.Support.V4.Graphics.Drawable.RoundedBitmapDrawableFactory.Create(Android.App.Application.Context.Resources, bitmap);
            roundedBitmapDrawable.CornerRadius = width*0.5f;
            roundedBitmapDrawable.SetAntiAlias(true);

            return roundedBitmapDrawable;
        }

        /// <summary>
        /// Walks up the parent chain and notifies only the nearest ancestor implementing
        /// IViewInvalidator; if none exists, nothing happens.
        /// </summary>
        public static void NotifyParentViewInvalidator(this View view) {
            IViewParent parent = view.Parent;
            while (parent != null) {
                IViewInvalidator viewInvalidator = parent as IViewInvalidator;
                if (viewInvalidator != null) {
                    viewInvalidator.RequestInvalidate();
                    break;
                }
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Works only when the view's layout params are RelativeLayout.LayoutParams. Otherwise it
        /// logs a warning naming the view type and the params type, or "null", and leaves the view
        /// unchanged.
        /// </summary>
        public static void AddRelativeLayoutRule(this View view, LayoutRules rule) {
            if (view == null) {
                log.Warn("Cannot add relative layout rule to null view.");
                return;
            }

            RelativeLayout.LayoutParams ll = view.LayoutParameters as RelativeLayout.LayoutParams;
            if (ll == null) {
                log.Warn(string.Format("Cannot add relative layout rule to view {0} with {1} layout parameters.", view.GetType().Name, view.LayoutParameters == null ? "null" : view.LayoutParameters.GetType().Name));
                return;
            }

            ll.AddRule(rule);
        }

        /// <summary>
        /// Same checks as the overload above; this one adds a rule anchored to another view's id.
        /// </summary>
        public static void AddRelativeLayoutRule(this View view, LayoutRules rule, int id) {
            if (view == null) {
                log.Warn("Cannot add relative layout rule to null view.");
                return;
            }

            RelativeLayout.LayoutParams ll = view.LayoutParameters as RelativeLayout.LayoutParams;
            if (ll == null) {
                log.Warn(string.Format("Cannot add relative layout rule to view {0} with {1} layout parameters.", view.GetType().Name, view.LayoutParameters == null ? "null" : view.LayoutParameters.GetType().Name));
                return;
            }

            ll.AddRule(rule, id);
        }

        /// <summary>
        /// A view may implement any combination of the three handler interfaces, and each one it
        /// implements is wired up. RemoveEventHandlers is the matching teardown.
        /// </summary>
        public static void AddEventHandlers(View view) {
            IBoardClickHandler boardClickHandler = view as IBoardClickHandler;
            if (boardClickHandler != null) {
                boardClickHandler.AddClick();
            }
            IBoardLongClickHandler boardLongClickHandler = view as IBoardLongClickHandler;
            if (boardLongClickHandler != null) {
                boardLongClickHandler.AddLongClick();
            }
            IMessageHandler messageHandler = view as IMessageHandler;
            if (messageHandler != null) {
                messageHandler.Subscribe();
            }
        }

        /// <summary>
        /// Undoes AddEventHandlers. With includeChildren it recurses depth-first through every
        /// descendant ViewGroup, handling each parent before its children.
        /// </summary>
        public static void RemoveEventHandlers(View view, bool includeChildren = false) {
            IBoardClickHandler boardClickHandler = view as IBoardClickHandler;
            if (boardClickHandler != null) {
                boardClickHandler.RemoveClick();
            }
            IBoardLongClickHandler boardLongClickHandler = view as IBoardLongClickHandler;
            if (boardLongClickHandler != null) {
                boardLongClickHandler.RemoveLongClick();
            }
            IMessageHandler messageHandler = view as IMessageHandler;
            if (messageHandler != null) {
                messageHandler.Unsubscribe();
            }
            if (includeChildren) {
                ViewGroup viewGroup = view as ViewGroup;
                if (viewGroup != null) {
                    var childCount = viewGroup.ChildCount;
                    for (int i = 0; i < childCount; i++) {
                        View viewGroupChild = viewGroup.GetChildAt(i);
                        RemoveEventHandlers(viewGroupChild, includeChildren);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the width from 0 to full with height unchanged. With the default pivot at the
        /// left edge, the view grows rightward, and FillAfter keeps the final state after the
        /// animation ends.
        /// </summary>
        public static void AnimateWidth(this View view, long duration) {
            if (view != null) {
                ScaleAnimation animation = new ScaleAnimation(0, 1, 1, 1);
                animation.FillAfter = true;
                animation.Duration = duration;
                view.StartAnimation(animation);
            }
        }

        /// <summary>
        /// resourceId is a color resource. SrcIn recolors each non-null compound drawable to that
        /// color while keeping its alpha shape, and empty drawable slots are skipped.
        /// </summary>
        public static void SetCompoundDrawableTint(this TextView view, int resourceId) {
            Drawable[] compoundDrawables = view.GetCompoundDrawables();
            if (compoundDrawables != null) {
                for (int index = 0; index < compoundDrawables.Length; index++) {
                    Drawable compoundDrawable = compoundDrawables[index];
                    if (compoundDrawable != null) {
                        compoundDrawable.SetColorFilter(ColorUtility.GetColor(view.Context, resourceId), PorterDuff.Mode.SrcIn);
                    }
                }
            }
        }
    }
}
