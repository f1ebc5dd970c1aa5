using System;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// A view model whose card is edited property by property.
	/// </summary>
	public interface ICardPropertyViewModel
	{
		Card Card { get; }

		bool IsDirty { get; set; }

		void ShowCardDirtyMessage(Action dirtyAction, Action cleanAction);
	}
}
