/*
 * Abstract base that each card property map fills in. A subclass supplies layout ids and assigns
 * the InflateRow, InflateEditor, SaveCardProperty and unsubscribe delegates, and callers invoke
 * those delegates. The constructor creates a logger named for the concrete subclass, resolves the
 * shared message service from the TinyIoC container, and fixes the permission and tappable flags,
 * which cannot change afterwards.
 */
using System;
using Android.OS;
using Android.Views;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Droid.Application
{
	public abstract class CardPropertyMap : IUserPermission
	{
		protected readonly IMessageService _messageService;
		public const string HINT_TEXT_TEMPLATE = "Enter a {0}";
		public const string HINT_TEXT_OVERRIDE_TEMPLATE = "{0}";
		protected readonly ILog log;

	    /// <summary>
	    /// isTappable defaults to true when a subclass does not pass it.
	    /// </summary>
	    protected CardPropertyMap(bool hasEditPermission, bool isTappable = true)
		{
			log = LogManager.GetLogger(GetType());
			_messageService = TinyIoC.TinyIoCContainer.Current.Resolve<IMessageService>();
            HasEditPermission = hasEditPermission;
            IsTappable = isTappable;
		}

		public bool IsDirty { get; set; }
        public string Title { get; set; }

		/// <summary>
		/// Virtual so a subclass can override it with a fixed layout instead of setting it.
		/// </summary>
		public virtual int DetailsViewResourceId { get; set; }
		public LayoutInflater LayoutInflater { get; set; }
		public Func<View> InflateRow { get; set; }

		public virtual int EditorViewResourceId { get; set; }
		public Func<ViewGroup, Bundle, View> InflateEditor { get; set; }

		public Action<View, ICardPropertyViewModel> SaveCardProperty { get; set; }

		public System.Action UnSubscribeDetail { get; set; }
        public System.Action UnSubscribeEditor { get; set; }

		public bool HasEditPermission { get; private set; }
		public bool IsTappable { get; private set; }
	}
}
