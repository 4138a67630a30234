/*
 * A LINQ to SQL entity for one row of the layout table that raises change notifications, holds a
 * background image as binary data and links to child item and text rows through two entity sets.
 * Every mapped property setter skips unchanged values and otherwise raises PropertyChanging before
 * the write and PropertyChanged after it, which the data context's change tracking and data
 * binding rely on. Validate checks the current values and fills Errors; Valid only reports the
 * result of the last Validate call. DeepCopy round-trips the data members through
 * DataContractSerializer and then rebuilds the members the serializer leaves unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;


namespace LayoutManager
{
    /// <summary>
    /// the entity class which will be mapped by the LINQ framework.
    /// note in the class declaration that it implements INotifyPropertyChanging and INotifyPropertyChanged.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Layout")]
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.MM_C_Layout")]
    public class LayoutClass : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name is sent for every PropertyChanging
        /// event, so handlers cannot tell which property is about to change.
        /// </summary>
        private static readonly PropertyChangingEventArgs EmptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Data members sit on the private fields, so DataContractSerializer reads and writes the
        /// fields directly and bypasses the setters: no events, no trimming of the name and no
        /// title update happen during DeepCopy.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "Id")]
        private int _id;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "Name")]
        private string _name = "";

        [System.Runtime.Serialization.DataMemberAttribute(Name = "Image")]
        private global::System.Data.Linq.Binary _layout = new Binary(new byte[0]);

        [System.Runtime.Serialization.DataMemberAttribute(Name = "Description")]
        private string _description = "";

        [System.Runtime.Serialization.DataMemberAttribute(Name = "OnlineWidth")]
        private int _onlineWidth;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "OnlineHeight")]
        private int _onlineHeight;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "DateFrom")]
        private global::System.Nullable<System.DateTime> _dateFrom;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "DateTo")]
        private global::System.Nullable<System.DateTime> _dateTo;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "IsWebLayout")]
        private bool? _isWebLayout = false;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "InsUser")]
        private string _insUser = System.Environment.UserName;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "InsDate")]
        private global::System.Nullable<System.DateTime> _insDate;

        [NonSerialized]
        bool _valid = false;

        [NonSerialized]
        public List<ErrorItem> Errors = new List<ErrorItem>();

        [NonSerialized]
        private EntitySet<LayoutItem> _MM_C_LayoutItems;

        [NonSerialized]
        private EntitySet<LayoutTexts> _MM_C_LayoutTexts;

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Extensibility Method Definitions

        /// <summary>
        /// Sets a date window from today to one year later through the setters, then creates both
        /// entity sets with callbacks that keep each child's back-reference pointing at this
        /// layout.
        /// </summary>
        public LayoutClass()
        {
            this.DateFrom = DateTime.Today;
            this.DateTo = DateTime.Today.AddYears(1);
            this._MM_C_LayoutItems = new EntitySet<LayoutItem>(new Action<LayoutItem>(this.attach_MM_C_LayoutItems), new Action<LayoutItem>(this.detach_MM_C_LayoutItems));
            this._MM_C_LayoutTexts = new EntitySet<LayoutTexts>(new Action<LayoutTexts>(this.attach_MM_C_LayoutTexts), new Action<LayoutTexts>(this.detach_MM_C_LayoutTexts));
        }

        /// <summary>
        /// Copies the scalar columns and the image through the setters, but not the child items,
        /// the texts, Errors or the validation flag; the copy starts with empty entity sets and
        /// Valid false. A null name on the source throws, because the LayoutName setter trims it.
        /// </summary>
        public LayoutClass(LayoutClass tar)
        {
            this._MM_C_LayoutItems = new EntitySet<LayoutItem>(new Action<LayoutItem>(this.attach_MM_C_LayoutItems), new Action<LayoutItem>(this.detach_MM_C_LayoutItems));
            this._MM_C_LayoutTexts = new EntitySet<LayoutTexts>(new Action<LayoutTexts>(this.attach_MM_C_LayoutTexts), new Action<LayoutTexts>(this.detach_MM_C_LayoutTexts));
            this.Id = tar.Id;
            this.LayoutName = tar.LayoutName;
            this.Description = tar.Description;
            this.OnlineWidth = tar.OnlineWidth;
            this.OnlineHeight = tar.OnlineHeight;
            this.DateFrom = tar.DateFrom;
            this.DateTo = tar.DateTo;
            this.Layout = tar.Layout;
            this.InsDate = tar.InsDate;
            this.InsUser = tar.InsUser;
            this.IsWebLayout = tar.IsWebLayout;
        }

        /// <summary>
        /// Errors is cleared first so repeated calls do not pile up messages. The non-short-circuit
        /// &amp; and | evaluate every check. A missing description adds a warning but does not make
        /// Valid false. Example: a name of two spaces trims to length 0, and DateFrom equal to
        /// DateTo fails the strict less-than, so Valid is false and Errors gets the name and date
        /// warnings, in that order after any description warning.
        /// </summary>
        public void Validate()
        {
            this.Errors.Clear();
            bool nameOk = _name.Trim().Length > 0;
            bool descriptionOk = false;
            if (!string.IsNullOrEmpty(_description)) descriptionOk = true;
            bool dateOk = (_dateFrom.HasValue && _dateTo.HasValue && _dateFrom.Value < _dateTo);
            bool layoutOk = this.Layout != null && this.Layout.Length > 0;
            _valid = nameOk & dateOk & layoutOk;
            if (!_valid | !descriptionOk)
            {
                if (!nameOk) this.Errors.Add(new ErrorItem(global::LayoutManager.Properties.Texts.Warning_LayoutName));
                if (!descriptionOk) this.Errors.Add(new ErrorItem(global::LayoutManager.Properties.Texts.Warning_LayoutDescription));
                if (!dateOk) this.Errors.Add(new ErrorItem(global::LayoutManager.Properties.Texts.Warning_LayoutDate));
                if (!layoutOk) this.Errors.Add(new ErrorItem(global::LayoutManager.Properties.Texts.Warning_LayoutBackground));
            }
        }

        /// <summary>
        /// The serializer does not run a constructor or field initializers, so members without a
        /// data member attribute (Errors, both entity sets, the validation flag and the event
        /// handlers) come back null or default.
        /// </summary>
        public LayoutClass DeepCopy()
        {
            LayoutClass result;
            using (MemoryStream ms = new MemoryStream())
            {
                System.Runtime.Serialization.DataContractSerializer ser = new System.Runtime.Serialization.DataContractSerializer(typeof(LayoutClass));
                ser.WriteObject(ms, this);
                // The stream must be rewound after writing, or ReadObject would start reading at
                // its end.
                ms.Position = 0;
                result = (LayoutClass)ser.ReadObject(ms);
            }
            // These are rebuilt with the copy's own callbacks so its children point at the copy
            // and not at this instance; the copy therefore has no child items or texts.
            result.Errors = new List<ErrorItem>();
            result._MM_C_LayoutItems = new EntitySet<LayoutItem>(new Action<LayoutItem>(result.attach_MM_C_LayoutItems), new Action<LayoutItem>(result.detach_MM_C_LayoutItems));
            result._MM_C_LayoutTexts = new EntitySet<LayoutTexts>(new Action<LayoutTexts>(result.attach_MM_C_LayoutTexts), new Action<LayoutTexts>(result.detach_MM_C_LayoutTexts));
            return result;
        }

        #endregion


        /// <summary>
        /// Generated by the database as an identity; AutoSync.OnInsert makes LINQ to SQL write the
        /// new key back into this property after an insert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "Id", DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get
            {
                return this._id;
            }
            set
            {
                // Raising PropertyChanging before the write lets the change tracker record the old
                // value; the equality guard stops a no-op assignment from marking the entity as
                // changed.
                if ((this._id != value))
                {
                    this.SendPropertyChanging();
                    this._id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "Name", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string LayoutName
        {
            get
            {
                return this._name;
            }
            set
            {
                // The comparison uses the untrimmed value, so assigning "A " over "A" still raises
                // both events and refreshes the title even though the stored name stays "A".
                // Assigning null throws, because Trim is called on it.
                if ((this._name != value))
                {
                    this.SendPropertyChanging();
                    this._name = value.Trim();
                    this.SendPropertyChanged("LayoutName");
                    // Called after every real change to the name, after PropertyChanged has been
                    // raised.
                    DataSourceClass.SetApplicationTitle();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "InsUser", DbType = "NVarChar(20) NULL", CanBeNull = true)]
        public string InsUser
        {
            get
            {
                return this._insUser;
            }
            set
            {
                if ((this._insUser != value))
                {
                    this.SendPropertyChanging();
                    this._insUser = value;
                    this.SendPropertyChanged("InsUser");
                }
            }
        }

        /// <summary>
        /// UpdateCheck.Never keeps this image column out of the optimistic concurrency check when
        /// an update is sent.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "Layout", DbType = "Image NULL", CanBeNull = true, UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never)]
        public global::System.Data.Linq.Binary Layout
        {
            get
            {
                return this._layout;
            }
            set
            {
                if ((this._layout != value))
                {
                    this.SendPropertyChanging();
                    this._layout = value;
                    this.SendPropertyChanged("Layout");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "Description", DbType = "NVarChar(250) NULL", CanBeNull = true)]
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if ((this._description != value))
                {
                    this.SendPropertyChanging();
                    this._description = value;
                    this.SendPropertyChanged("Description");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "OnlineWidth", DbType = "Int NOT NULL")]
        public int OnlineWidth
        {
            get
            {
                return this._onlineWidth;
            }
            set
            {
                if ((this._onlineWidth != value))
                {
                    this.SendPropertyChanging();
                    this._onlineWidth = value;
                    this.SendPropertyChanged("OnlineWidth");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "OnlineHeight", DbType = "Int NOT NULL")]
        public int OnlineHeight
        {
            get
            {
                return this._onlineHeight;
            }
            set
            {
                if ((this._onlineHeight != value))
                {
                    this.SendPropertyChanging();
                    this._onlineHeight = value;
                    this.SendPropertyChanged("OnlineHeight");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "DateFrom", DbType = "Date NOT NULL")]
        public global::System.Nullable<System.DateTime> DateFrom
        {
            get
            {
                return this._dateFrom;
            }
            set
            {
                global::System.Nullable<System.DateTime> current = this._dateFrom;
                // Null and a value count as different, two nulls count as equal, and two values
                // are compared by date and time; the same rule is used for DateTo and InsDate.
                if ((current.HasValue != value.HasValue) ||
                    (current.HasValue && value.HasValue && current.GetValueOrDefault() != value.GetValueOrDefault()))
                {
                    this.SendPropertyChanging();
                    this._dateFrom = value;
                    this.SendPropertyChanged("DateFrom");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "DateTo", DbType = "Date")]
        public global::System.Nullable<System.DateTime> DateTo
        {
            get
            {
                return this._dateTo;
            }
            set
            {
                global::System.Nullable<System.DateTime> current = this._dateTo;
                if ((current.HasValue != value.HasValue) ||
                    (current.HasValue && value.HasValue && current.GetValueOrDefault() != value.GetValueOrDefault()))
                {
                    this.SendPropertyChanging();
                    this._dateTo = value;
                    this.SendPropertyChanged("DateTo");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "InsDate", DbType = "Date NULL")]
        public global::System.Nullable<System.DateTime> InsDate
        {
            get
            {
                return this._insDate;
            }
            set
            {
                global::System.Nullable<System.DateTime> current = this._insDate;
                if ((current.HasValue != value.HasValue) ||
                    (current.HasValue && value.HasValue && current.GetValueOrDefault() != value.GetValueOrDefault()))
                {
                    this.SendPropertyChanging();
                    this._insDate = value;
                    this.SendPropertyChanged("InsDate");
                }
            }
        }

        /// <summary>
        /// Children are matched on their LayoutId against this Id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "MM_C_Layout_MM_C_LayoutItem", Storage = "_MM_C_LayoutItems", ThisKey = "Id", OtherKey = "LayoutId")]
        public EntitySet<LayoutItem> MM_C_LayoutItems
        {
            get
            {
                return this._MM_C_LayoutItems;
            }
            set
            {
                // Assign replaces the contents of the existing set rather than the set itself, so
                // the attach and detach callbacks stay connected.
                this._MM_C_LayoutItems.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "MM_C_Layout_MM_C_LayoutTexts", Storage = "_MM_C_LayoutTexts", ThisKey = "Id", OtherKey = "LayoutId")]
        public EntitySet<LayoutTexts> MM_C_LayoutTexts
        {
            get
            {
                return this._MM_C_LayoutTexts;
            }
            set
            {
                this._MM_C_LayoutTexts.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "IsWebLayout", DbType = "bit NULL")]
        public bool? IsWebLayout
        {
            get
            {
                return this._isWebLayout;
            }
            set
            {
                if ((this._isWebLayout != value))
                {
                    this.SendPropertyChanging();
                    this._isWebLayout = value;
                    this.SendPropertyChanged("IsWebLayout");
                }
            }
        }

        /// <summary>
        /// Each read decodes a new bitmap from a fresh copy of the bytes, so the image is not
        /// cached between reads.
        /// </summary>
        public BitmapImage LayoutBitmap
        {
            get
            {
                if (this.Layout != null && this.Layout.Length > 0)
                {
                    BitmapImage layoutBitmap = new BitmapImage();
                    layoutBitmap.BeginInit();
                    layoutBitmap.StreamSource = new MemoryStream(this.Layout.ToArray());
                    layoutBitmap.EndInit();
                    // A frozen bitmap cannot be modified and can be used from threads other than
                    // the one that created it.
                    layoutBitmap.Freeze();
                    return layoutBitmap;
                }
                else
                    return null;
            }
        }

        public bool Valid
        {
            // Reflects the values as they were when Validate last ran, not any later edits.
            get { return this._valid; }
        }

        /// <summary>
        /// Sends the shared empty-name arguments and does nothing when nobody has subscribed.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, EmptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Run by the entity set when an item is added: this layout signals a change first, then
        /// becomes the item's MainLayout.
        /// </summary>
        private void attach_MM_C_LayoutItems(LayoutItem entity)
        {
            this.SendPropertyChanging();
            entity.MainLayout = this;
        }

        /// <summary>
        /// Run when an item is removed from the set; the item's back-reference is cleared.
        /// </summary>
        private void detach_MM_C_LayoutItems(LayoutItem entity)
        {
            this.SendPropertyChanging();
            entity.MainLayout = null;
        }

        /// <summary>
        /// Same pattern for texts, which point back through their Layout property.
        /// </summary>
        private void attach_MM_C_LayoutTexts(LayoutTexts entity)
        {
            this.SendPropertyChanging();
            entity.Layout = this;
        }

        /// <summary>
        /// Clears the text's back-reference when it leaves the set.
        /// </summary>
        private void detach_MM_C_LayoutTexts(LayoutTexts entity)
        {
            this.SendPropertyChanging();
            entity.Layout = null;
        }
    }
}
