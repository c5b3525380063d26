using System;

namespace Jalsavo.Sdk.Devices.Id.Business.Attributes
{
    /// <summary>
    /// Attribute to store data about table and column(s) for a particular property of a class.
    /// E.g. if a DbInfo attribute with table name "Customer"
    /// and column name "Name" was attached to a string property called Name
    /// before being used in the save method, then the value supplied in those two fields
    /// would get bound to a query like "insert into Customer (Name) values ('My Name')".
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class DbInfo : Attribute
    {
        #region Properties

        public string DbLocationId { get { return _dbLocationId; } }

        public string DbLocationName { get { return _dbLocationName; } }

        public bool IsMetaData { get { return _isMetaData; } }

        /// <summary>
        /// Null for the two-argument constructor, because a two-argument call binds to it rather
        /// than to the params overload.
        /// </summary>
        public string[] HierarchicalContainers { get { return _hierarchicalContainers; } }

        #endregion Properties

        #region Constructors

        public DbInfo(string dbLocationId, string dbLocationName)
        {
            _dbLocationId = dbLocationId;
            _dbLocationName = dbLocationName;
        }

        public DbInfo(string dbLocationId, string dbLocationName, params string[] hierarchicalContainers)
        {
            _dbLocationId = dbLocationId;
            _dbLocationName = dbLocationName;
            _hierarchicalContainers = hierarchicalContainers;
        }

        /// <summary>
        /// The only constructor that can set IsMetaData to true; the others leave it false.
        /// </summary>
        public DbInfo(string dbLocationId, string dbLocationName, bool isMetaData, params string[] hierarchicalContainers)
        {
            _dbLocationId = dbLocationId;
            _dbLocationName = dbLocationName;
            _isMetaData = isMetaData;
            _hierarchicalContainers = hierarchicalContainers;
        }

        #endregion Constructors

        #region Fields

        private readonly string _dbLocationId;
        private readonly string _dbLocationName;
        private readonly bool _isMetaData = false;
        private readonly string[] _hierarchicalContainers;

        #endregion Fields
    }
}
