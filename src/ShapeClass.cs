/*
 * Maps one row of the shape table to an object for LINQ to SQL and WPF binding. Each mapped setter
 * raises PropertyChanging before and PropertyChanged after storing a different value, which lets
 * the DataContext track edits and lets bound controls refresh. The stored image bytes are decoded
 * on demand into a frozen bitmap, falling back to a default image, and Valid checks the fields
 * that must be filled before saving.
 */
namespace LayoutManager
{
  using System;
  using System.Linq;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using System.ComponentModel;
  using System.Windows.Media.Imaging;
  using System.IO;
  using System.Windows.Media.Effects;

  using System.Windows.Controls;
  using System.Windows.Markup;
  [Table(Name = "dbo.MM_C_Shape")]
  public partial class ShapeClass : INotifyPropertyChanging, INotifyPropertyChanged
  {

    /// <summary>
    /// One shared instance is passed for every changing event, so handlers are not told which
    /// property is about to change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    private int _id;
    private string _Name = "";
    private string _Description = "";
    private DateTime _DateFrom;
    private DateTime? _DateTo;
    /// <summary>
    /// An empty, non-null image makes a new shape fail Valid until bytes are assigned.
    /// </summary>
    private Binary _Shape = new Binary(new byte[0]);
    /// <summary>
    /// New objects start with the current user name and today's date as their insert stamp.
    /// </summary>
    private string _InsUser = Environment.UserName;
    private DateTime? _InsDate = DateTime.Today;
    /// <summary>
    /// The database generates the identity value, and AutoSync copies it back into id after an
    /// insert.
    /// </summary>
    [Column(Storage = "_id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
    public int id
    {
      get
      {
        return this._id;
      }
      set
      {
        // Setters compare first, so assigning an equal value raises no events.
        if ((this._id != value))
        {
          this.SendPropertyChanging();
          this._id = value;
          this.SendPropertyChanged("id");
        }
      }
    }

    /// <summary>
    /// UpdateCheck.Never on this and the other columns leaves them out of the concurrency check
    /// that LINQ to SQL adds to updates.
    /// </summary>
    [Column(Storage = "_Name", DbType = "NVarChar(50) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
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

    [Column(Storage = "_Description", DbType = "NVarChar(250) NULL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
    public string Description
    {
      get
      {
        return this._Description;
      }
      set
      {
        if ((this._Description != value))
        {
          this.SendPropertyChanging();
          this._Description = value;
          this.SendPropertyChanged("Description");
        }
      }
    }

    [Column(Storage = "_DateFrom", DbType = "Date NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime DateFrom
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

    [Column(Storage = "_DateTo", DbType = "Date", UpdateCheck = UpdateCheck.Never)]
    public System.Nullable<DateTime> DateTo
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

    [Column(Name = "Shape", Storage = "_Shape", DbType = "Image NULL", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
    public Binary ShapeImage
    {
      get
      {
        // A null stored value is read as the default image from DataSourceClass instead.
        return (this._Shape == null ? DataSourceClass.DefaultByteImage : this._Shape);
      }
      set
      {
        if ((this._Shape != value))
        {
          this.SendPropertyChanging();
          this._Shape = value;
          this.SendPropertyChanged("ShapeImage");
          // ShapeBitmap is derived from these bytes, so its bindings are told to refresh too.
          this.SendPropertyChanged("ShapeBitmap");
        }
      }
    }

    [Column(Storage = "_InsDate", DbType = "Date NULL", UpdateCheck = UpdateCheck.Never)]
    public System.Nullable<DateTime> InsDate
    {
      get
      {
        return this._InsDate;
      }
      set
      {
        if ((this._InsDate != value))
        {
          this.SendPropertyChanging();
          this._InsDate = value;
          this.SendPropertyChanged("InsDate");
        }
      }
    }

    [Column(Name = "InsUser", DbType = "NVarChar(20) NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public string InsUser
    {
      get
      {
        return this._InsUser;
      }
      set
      {
        if ((this._InsUser != value))
        {
          this.SendPropertyChanging();
          this._InsUser = value;
          this.SendPropertyChanged("InsUser");
        }
      }
    }

    public BitmapImage ShapeBitmap
    {
      get
      {
        // Empty image data yields null rather than a bitmap.
        if ((this.ShapeImage != null) && (this.ShapeImage.Length > 0))
        {
          // A new bitmap is decoded on every read, and Freeze makes it read-only so it can be
          // shared across threads.
          BitmapImage temp = new BitmapImage();
          try
          {
            temp.BeginInit();
            temp.StreamSource = new MemoryStream(this.ShapeImage.ToArray());
            temp.EndInit();
            temp.Freeze();
          }
          catch
          {
            // Bytes that fail to decode are replaced by the default image, decoded the same way.
            temp = new BitmapImage();
            temp.BeginInit();
            temp.StreamSource = new MemoryStream(DataSourceClass.DefaultByteImage);
            temp.EndInit();
            temp.Freeze();
          }
          return temp;
        }
        else
        {
          return null;
        }
      }
    }

    public event PropertyChangingEventHandler PropertyChanging;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raising is skipped when no handler is attached.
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
    public bool Valid
    {
      get
      {
        // Valid needs a non-empty name, non-empty image bytes and, when DateTo is set, a DateFrom
        // strictly before it; for example, DateFrom and DateTo on the same day fails.
        return !(string.IsNullOrEmpty(Name) ||
          ShapeImage.Length == 0 ||
          (DateTo.HasValue && !(DateFrom < DateTo)));
      }

    }
  }
}
