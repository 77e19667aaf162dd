/*
 * Undo record for one changed property, holding its old value.
 */
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
	[DataContract]
	public class UndoUpdateOperation : UndoDatabaseOperation
	{
		static UndoUpdateOperation()
		{
			UndoOperation.RegisterType(typeof(UndoUpdateOperation));
		}

		/// <summary>
		/// The zone segments are table, id text and property id, e.g. "/System/items/42/name", so
		/// PropertyId reads back the last segment.
		/// </summary>
		public UndoUpdateOperation(string tableName, object id, string propertyId)
			: base(new UndoZone(tableName, id.ToString(), propertyId), id)
		{
		}

		public string PropertyId { get { return base.Zone.PropertyId; } }

		[DataMember]
		public object OldValue { get; set; }

		public override string ToString()
		{
			return string.Format("{0}:{1}", Zone, OldValue);
		}
	}
}
