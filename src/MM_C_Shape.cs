/*
 * Maps the dbo.MM_C_Shape table for LINQ to SQL. Each column property writes its private field
 * only when the new value differs, raising PropertyChanging before the write and PropertyChanged
 * after it, which lets a DataContext track edits. A shape owns a one-to-many set of LayoutItem
 * rows joined by its id and their ShapeId. DateTo is nullable, so a shape's date range may have no
 * end.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

#pragma warning disable 1591

namespace LayoutManager
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.MM_C_Shape")]
	public class MM_C_Shape : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared args instance with an empty property name is reused for every
		/// PropertyChanging event, so handlers of that event cannot tell which property is about to
		/// change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _id;
		
		private string _Name;
		
		private string _Decription;
		
		private System.DateTime _DateFrom;
		
		private System.Nullable<System.DateTime> _DateTo;
		
		private EntitySet<LayoutItem> _MM_C_LayoutItems;
		
		public MM_C_Shape()
		{
			// The set is created in the constructor so MM_C_LayoutItems is never null, even for a
			// shape not yet loaded or saved.
			this._MM_C_LayoutItems = new EntitySet<LayoutItem>();
		}
		
		/// <summary>
		/// The database generates the identity on insert and AutoSync.OnInsert copies it back into
		/// _id after the insert, so a new shape's id keeps its default until then.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int id
		{
			get
			{
				return this._id;
			}
			set
			{
				// Assigning the current value raises neither event, so repeated identical writes
				// are not recorded as changes.
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Decription", DbType="NVarChar(250)")]
		public string Decription
		{
			get
			{
				return this._Decription;
			}
			set
			{
				if ((this._Decription != value))
				{
					this.SendPropertyChanging();
					this._Decription = value;
					this.SendPropertyChanged("Decription");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateFrom", DbType="Date NOT NULL")]
		public System.DateTime DateFrom
		{
			get
			{
				return this._DateFrom;
			}
			set
			{
				if ((this._DateFrom != value))
				{
					this.SendPropertyChanging();
					this._DateFrom = value;
					this.SendPropertyChanged("DateFrom");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateTo", DbType="Date")]
		public System.Nullable<System.DateTime> DateTo
		{
			get
			{
				return this._DateTo;
			}
			set
			{
				if ((this._DateTo != value))
				{
					this.SendPropertyChanging();
					this._DateTo = value;
					this.SendPropertyChanged("DateTo");
				}
			}
		}
		
		/// <summary>
		/// A LayoutItem belongs to this shape when its ShapeId equals this shape's id.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="MM_C_Shape_MM_C_LayoutItem", Storage="_MM_C_LayoutItems", ThisKey="id", OtherKey="ShapeId")]
		public EntitySet<LayoutItem> MM_C_LayoutItems
		{
			get
			{
				return this._MM_C_LayoutItems;
			}
			set
			{
				// Assign replaces the set's contents with the given items instead of swapping the
				// collection instance, so references to the existing set stay in use.
				this._MM_C_LayoutItems.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Runs before each field write; with no handler attached it does nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
