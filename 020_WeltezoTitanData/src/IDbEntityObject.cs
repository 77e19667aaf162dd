using Weltezo.Acw.Titan.Entities;
using Weltezo.Data.SqlCommand;

namespace Weltezo.Titan.Data
{
    /// <summary>
    /// Defines the interface overrides for AcwObject types created so they can be acted upon
    /// by an instance of <see cref="DbEntityGenerator"/>.
    /// </summary>
    public interface IDbEntityObject : ITitanEntity
    {
        /// <summary>
        /// Gets a <see cref="ITitanEntity"/> derived instance that houses the object data so
        /// it can be serialized to the database.
        /// </summary>
        /// <returns>A <see cref="ITitanEntity"/> instance with the data (values) to be inserted to the database.</returns>
        ITitanEntity GetInfo();

        /// <summary>
        /// Syncs the object instance with the database generated data and/or values.
        /// </summary>
        void LoadInfo(ITitanEntity info, InsertCommand insert);
    }
}
