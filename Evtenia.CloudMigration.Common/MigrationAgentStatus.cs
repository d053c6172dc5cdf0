/*
 * Maps one row of the CloudMigration210.MigrationAgentStatus table to an object for LINQ to SQL,
 * with ComputerID as primary key and four more required int and DateTime columns. Each setter
 * compares the new value with its backing field, raises PropertyChanging, assigns, then raises
 * PropertyChanged with the property name. Assigning the value a property already holds raises no
 * event. These two events let a LINQ to SQL DataContext track edits to the entity before changes
 * are submitted.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;

namespace Evtenia.CloudMigration.Common
{
    [Table(Name = "CloudMigration210.MigrationAgentStatus")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    [ExcludeFromCodeCoverage]
    public class MigrationAgentStatus : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name serves every PropertyChanging event, so
        /// PropertyChanging listeners are not told which property is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

        /// <summary>
        /// The Column attributes name these fields as Storage, so LINQ to SQL fills them directly
        /// when loading rows, without going through the setters or raising their events.
        /// </summary>
        private int _ComputerID;

        private int _Status;

        private int _Rollout;

        private System.DateTime _LastUpdated;

        private System.DateTime _InsertedAt;

        public MigrationAgentStatus()
        {
        }

        [Column(Storage = "_ComputerID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int ComputerID
        {
            get
            {
                return this._ComputerID;
            }

            set
            {
                // Guards the notifications: setting a ComputerID of 7 to 7 again raises nothing
                // and leaves the entity looking unchanged to a tracker.
                if (this._ComputerID != value)
                {
                    // PropertyChanging must come before the assignment so a listener can still
                    // read the old value; PropertyChanged follows once the new value is stored.
                    this.SendPropertyChanging();
                    this._ComputerID = value;
                    this.SendPropertyChanged("ComputerID");
                }
            }
        }

        [Column(Storage = "_Status", DbType = "Int NOT NULL")]
        public int Status
        {
            get
            {
                return this._Status;
            }

            set
            {
                if (this._Status != value)
                {
                    this.SendPropertyChanging();
                    this._Status = value;
                    this.SendPropertyChanged("Status");
                }
            }
        }

        [Column(Storage = "_Rollout", DbType = "Int NOT NULL")]
        public int Rollout
        {
            get
            {
                return this._Rollout;
            }

            set
            {
                if (this._Rollout != value)
                {
                    this.SendPropertyChanging();
                    this._Rollout = value;
                    this.SendPropertyChanged("Rollout");
                }
            }
        }

        /// <summary>
        /// The SQL DateTime type starts at year 1753, so this value must be set within that range
        /// before the row is written.
        /// </summary>
        [Column(Storage = "_LastUpdated", DbType = "DateTime NOT NULL")]
        public System.DateTime LastUpdated
        {
            get
            {
                return this._LastUpdated;
            }

            set
            {
                if (this._LastUpdated != value)
                {
                    this.SendPropertyChanging();
                    this._LastUpdated = value;
                    this.SendPropertyChanged("LastUpdated");
                }
            }
        }

        [Column(Storage = "_InsertedAt", DbType = "DateTime NOT NULL")]
        public System.DateTime InsertedAt
        {
            get
            {
                return this._InsertedAt;
            }

            set
            {
                if (this._InsertedAt != value)
                {
                    this.SendPropertyChanging();
                    this._InsertedAt = value;
                    this.SendPropertyChanged("InsertedAt");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check keeps an entity with no subscribers, such as one not attached to a
        /// DataContext, from failing on the event call.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Unlike the changing event, this builds new event arguments for each call, carrying the
        /// name of the changed property.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
