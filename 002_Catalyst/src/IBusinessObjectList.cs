/*
 * Declares what a list of related business objects offers: a row count, loading from a table or
 * reader, and the Save overloads that BusinessObject.Save calls for related lists.
 */
using System;
using System.Data;
using SubSonic;
using SubSonic.Schema;

namespace Catalyst
{
    public interface IBusinessObjectList : IAbstractList
    {
        #region collection stuff
        /// <summary>
        /// BusinessObject flags a list relation as loaded only when this is above zero.
        /// </summary>
        int Count
        {
            get;
        }

        void Load(DataTable DataTable);
        void Load(TableSchema.Table TableSchema, IDataReader Reader);
        void LoadAndCloseReader(TableSchema.Table TableSchema, IDataReader Reader);




        void Save();
        void Save(int userID);
        void Save(Guid userID);
        void Save(string userName);
        #endregion
    }
}
