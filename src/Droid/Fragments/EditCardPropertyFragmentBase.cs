/*
 * Base for fragments that edit a card property. It keeps the property map passed in by the
 * subclass and resolves the message service from the container.
 */
using Android.OS;
using Android.Views;
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Droid.Fragments
{
	public class EditCardPropertyFragmentBase : Android.Support.V4.App.Fragment
	{
	    protected Application.CardPropertyMap _map;
		protected readonly IMessageService _messageService;

		protected EditCardPropertyFragmentBase(Application.CardPropertyMap map)
		{
			_messageService = TinyIoC.TinyIoCContainer.Current.Resolve<IMessageService>();

			_map = map;
		}
		
	}
}
