/*
 * Defines the row shapes that store domain objects as JSON bytes in SQLite. ValueBlob keys a row
 * by the value's runtime type name, IdentityBlob keys it by the value's Id, and AttachmentBlob
 * adds a CardId column so attachments can be found by card.
 */
using SQLite;
using System;
using ServiceStack.Text;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Data {
	[Serializable]
	public abstract class ValueBlob<TValue> : IBlobValue where TValue : new(){

		protected ValueBlob () {

		}

		public virtual void Initialize (TValue value) {
			Type = value.GetType().ToString();
			Value = value.SerializeObject();
		}
		/// <summary>
		/// With the type name as primary key, a table holds at most one row per concrete type.
		/// </summary>
		[PrimaryKey]
		public string Type { get; set; }
		public byte[] Value { get; set; }
	}

	[Serializable]
	public abstract class IdentityBlob<TId,TValue> : IBlobValue where TValue : IId<TId>, new(){
		protected IdentityBlob () {

		}
		public virtual void Initialize (TValue value) {
			Id = value.Id;
			Type = value.GetType().ToString();
			Value = value.SerializeObject();
			// Set to the current UTC time each time Initialize runs.
			LastUpdatedUtc = DateTime.UtcNow.ToString(Strings.SqlDateFormat, System.Globalization.CultureInfo.InvariantCulture);
		}
		[PrimaryKey]
		public virtual TId Id { get; set; }
		public string Type { get; set; }
		public byte[] Value { get; set; }
		public string LastUpdatedUtc { get; set; }
	}

	public class AttachmentBlob : IdentityBlob<long,Domain.Attachment>  {

		public AttachmentBlob () {

		}
		public long CardId { get; set; }
		public override void Initialize (JalvaLix.Core.Domain.Attachment value) {
			base.Initialize (value);
			CardId = value.CardId;
		}
	}
}
