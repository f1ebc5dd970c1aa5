/*
 * Describes card fields for a details view through delegates: GetValue reads a card's value as
 * text and SetValue writes an object back. The text subclass adds editor settings and a validator,
 * and the graphic subclass adds icon and color lookups.
 */
using System;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core.Domain
{
    public class CardDetailsProperty
    {
        public enum PropertyNames { CardType, ClassOfService, Priority }

        public CardDetailsProperty()
        {
        }

        public string Title { get; set; }
        public string Hint { get; set; }
        public Func<Card, string> GetValue { get; set; }
        public Action<Card, object> SetValue { get; set; }
        
        public bool IsRequired { get; set; }
    }
    
    public class CardDetailsTextProperty : CardDetailsProperty
    {
        public enum DataType { Any, Numeric, Html }
        
        /// <summary>
        /// The defaults are lambdas that read Title and GetValue when called rather than now, so
        /// values set after construction still apply; calling GetEditorValue while GetValue is
        /// unset throws NullReferenceException.
        /// </summary>
        public CardDetailsTextProperty()
        {
            EditorTitle = card => Title;
            GetEditorValue = card => GetValue(card);
        }
        
        public Func<Card, string> EditorTitle { get; set; }
        public int TitleResourceId { get; set; }
        public int EditTextResourceId { get; set; }
        public DataType Type { get; set; }
        public int? Length { get; set; }
        public ICardPropertyValidator<string> CardPropertyValidator { get; set; }
        public Func<Card, string> GetEditorValue { get; set; }
    }
    
    public class GraphicCardDetailsProperty : CardDetailsProperty
	{
		public GraphicCardDetailsProperty()
		{
		}

		public Func<Card, string> IconPath { get; set; }
		public Func<Card, string> ColorHex { get; set; }
		public System.Collections.Generic.Dictionary<string, int?> LocalIconMap { get; set; }
	}
}
