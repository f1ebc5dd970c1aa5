/*
 * Abstract base for card views. Each constructor runs Init, which gives the view a generated Id
 * and resolves the message service from TinyIoC. Subclasses override Subscribe to register
 * handlers, and Unsubscribe hands this view to the service's Unsubscribe.
 */
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.App;
using TinyIoC;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Messages;
using JalvaLix.Droid.Utility;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Droid.Views
{
	public abstract class CardViewBase : RelativeLayout, IMessageHandler
	{	
		protected IMessageService _messageService;
		#region constructors

		protected CardViewBase (Activity activity) : base (activity)
		{
			Init();
		}
		
		protected CardViewBase (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Init();
		}
		
		protected CardViewBase (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			Init();
		}
		
		#endregion
			
		/// <summary>
		/// Returns null if no parameters are set, and throws InvalidCastException if the parent
		/// assigned a different LayoutParams type.
		/// </summary>
		public RelativeLayout.LayoutParams RelativeLayout { get { return (RelativeLayout.LayoutParams) this.LayoutParameters; } }
		
		public Card Card { get; set; }
			
		/// <summary>
		/// Runs from the base constructors, so an override runs before the subclass constructor
		/// body has set its own fields.
		/// </summary>
		protected virtual void Init ()
		{
			Id = ViewIdGenerator.Next ();
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService> ();
		}
		
		public virtual void Subscribe() 
		{
		}
		
		public virtual void Unsubscribe() 
		{
			_messageService.Unsubscribe( this  );
		}
		
	}
}
