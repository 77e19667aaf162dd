/*
 * An undo record for one row that carries an operation id and a string-keyed bag of values.
 * Because it implements IEnumerable and has an Add method, it can be filled with
 * collection-initializer syntax; enumerating it yields the Data entries.
 */
using Weltezo.Data.DbProperties;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
	[DataContract]
    public class UndoGenericCustomOperation : UndoDatabaseOperation, IEnumerable
    {
        /// <summary>
        /// Runs before the type is first used, registering it with UndoOperation.
        /// </summary>
        static UndoGenericCustomOperation()
        {
            RegisterType(typeof(UndoGenericCustomOperation));
        }

		[DataMember]
		public string OperationId { get; set; }

		[DataMember]
		public Dictionary<string, object> Data { get; set; }

        public UndoGenericCustomOperation(string tableName, object id) : base(tableName, id)
        {
			this.Data = new Dictionary<string, object>();
        }

        public UndoGenericCustomOperation(IDbObject target) : base(target.TableId, target.GetKey())
        {
			this.Data = new Dictionary<string, object>();
        }

		/// <summary>
		/// Dictionary.Add throws on a repeated key.
		/// </summary>
		public void Add(string key, object value)
		{
			this.Data.Add(key, value);
		}

		public IEnumerator GetEnumerator()
		{
			return this.Data.GetEnumerator();
		}
	}
}
