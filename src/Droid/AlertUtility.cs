/*
 * Builds and shows Android alert dialogs titled with the app name, working from a weak reference
 * to an activity. Each public show method resolves IApplicationSettings from the TinyIoC container
 * on the caller's thread. It then passes a dialog-building lambda to the private ShowAlert, which
 * runs it through RunOnUiThread only if the activity can still be resolved, and logs instead of
 * rethrowing anything raised inside its try block. GetConfirmCancelAlert differs: it builds on the
 * caller's thread and returns the builder without showing it, leaving Show to the caller.
 */
namespace JalvaLix.Droid {
    using System;
    using Android.App;
    using Android.Content;
    using Android.Support.V4.Util;
    using Android.Support.V7.App;
    using Android.Util;
    using Android.Widget;
    using JalvaLix.Core;
    using JalvaLix.Core.Logging;
    using JalvaLix.Core.Models;
    using JalvaLix.Droid.Fragments;
    using MonoCross.Navigation;
    using TinyIoC;
    using AlertDialog = Android.Support.V7.App.AlertDialog;

    public static class AlertUtility {
        /// <summary>
        /// One logger shared by every method; the private ShowAlert uses it to record failures
        /// instead of letting them reach the caller.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof (AlertUtility));

        public static void ShowUnsavedChangesAlert (WeakReference<Activity> activityRef, Action positiveAction, Action negativeAction)
        {
            // The settings are read here, before the lambda is posted, so the UI-thread work only
            // touches the activity and the builder.
            var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            ShowAlert(activityRef, activity =>
            {
                var builder = new AlertDialog.Builder(activity);

                builder.SetTitle(applicationSettings.AppName);
                // With a cancelable dialog, the back key dismisses it without running either
                // positiveAction or negativeAction, so callers must not rely on one of them always
                // firing.
                builder.SetCancelable(true);
                builder.SetMessage(activity.Resources.GetString(Resource.String.alert_dialog_unsaved_changes));
                builder.SetPositiveButton(activity.Resources.GetString(Resource.String.alert_dialog_unsaved_changes_positive), (sender, args) =>
                {
                    positiveAction();
                });
                builder.SetNegativeButton(activity.Resources.GetString(Resource.String.alert_dialog_unsaved_changes_negative), (sender, args) =>
                {
                    negativeAction();
                });

                builder.Show();
            });
        }

        /// <summary>
        /// The confirm-delete text comes from a resource string used as a string.Format pattern, so
        /// the pattern's placeholders decide where deletedItemName appears. The buttons reuse the
        /// unsaved-changes labels.
        /// </summary>
        public static void ShowConfirmDeleteAlert(WeakReference<Activity> activityRef, string deletedItemName, Action positiveAction, Action negativeAction)
        {
            var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            ShowAlert(activityRef, activity =>
            {
                var builder = new AlertDialog.Builder(activity);

                builder.SetTitle(applicationSettings.AppName);
                builder.SetCancelable(true);
                builder.SetMessage(string.Format(activity.Resources.GetString(Resource.String.alert_dialog_confirm_delete), deletedItemName));
                builder.SetPositiveButton(activity.Resources.GetString(Resource.String.alert_dialog_unsaved_changes_positive), (sender, args) =>
                {
                    positiveAction();
                });
                builder.SetNegativeButton(activity.Resources.GetString(Resource.String.alert_dialog_unsaved_changes_negative), (sender, args) =>
                {
                    negativeAction();
                });

                builder.Show();
            });
        }

		/// <summary>
		/// Shows a message with a single neutral button whose handler is empty, so tapping it only
		/// closes the dialog.
		/// </summary>
		public static void ShowAttachmentValidationAlert(WeakReference<Activity> activityRef, string message)
		{
			var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
			ShowAlert(activityRef, activity =>
				{
					var builder = new AlertDialog.Builder(activity);

					builder.SetTitle(applicationSettings.AppName);
					builder.SetCancelable(true);
					builder.SetMessage(message);
					builder.SetNeutralButton(Resource.String.attachment_validation_alert_dialog_positive, (sender, e) => { });

					builder.Show ();
				});
		}

        /// <summary>
        /// Builds the same dialog as ShowAttachmentValidationAlert, including that method's button
        /// label, but is meant for a general message.
        /// </summary>
        public static void ShowAlert(WeakReference<Activity> activityRef, string message)
        {
            var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            ShowAlert(activityRef, activity =>
                {
                    var builder = new AlertDialog.Builder(activity);

                    builder.SetTitle(applicationSettings.AppName);
                    builder.SetCancelable(true);
                    builder.SetMessage(message);
                    builder.SetNeutralButton(Resource.String.attachment_validation_alert_dialog_positive, (sender, e) => { });

                    builder.Show();
                });
        }

        /// <summary>
        /// All show methods funnel through here: if the weak reference no longer resolves, nothing
        /// is shown and nothing is logged.
        /// </summary>
        static void ShowAlert(WeakReference<Activity> activityRef, Action<Activity> alertAction)
        {
            try
            {
                Activity activity;
                if (activityRef.TryGetTarget(out activity))
                {
                    // The activity is captured here, so the dialog is built against the same
                    // instance that was checked.
                    activity.RunOnUiThread(() => alertAction(activity));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

		/// <summary>
		/// Unlike the show methods, this does not post to the UI thread or call Show. It returns
		/// null when the activity can no longer be resolved, so callers must check for null before
		/// showing.
		/// </summary>
		public static AlertDialog.Builder GetConfirmCancelAlert(WeakReference<Activity> activityRef, string message, Action positiveAction, Action negativeAction)
		{
            Activity activity;
            var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            if (activityRef.TryGetTarget(out activity))
            {
                var builder = new AlertDialog.Builder(activity);

                builder.SetTitle(applicationSettings.AppName);
                builder.SetCancelable(true);
                builder.SetMessage(message);
                builder.SetPositiveButton(activity.Resources.GetString(Resource.String.alert_dialog_unsaved_changes_positive), (sender, args) =>
                {
                    positiveAction();
                });
                builder.SetNegativeButton(activity.Resources.GetString(Resource.String.alert_dialog_unsaved_changes_negative), (sender, args) =>
                {
                    negativeAction();
                });

                return builder;
            }
            return null;
		}
    }
}
