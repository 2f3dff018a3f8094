/*
 * Order data classes. Most keep backing fields and raise PropertyChanged from their setters, so
 * Xamarin.Forms bindings refresh. JsonIgnore keeps display-only members out of Newtonsoft JSON.
 * Order_D carries the cart arithmetic: setting Qty recomputes the line prices and then broadcasts
 * a "CalcSum" MessagingCenter message so a subscriber can re-total. Order_Post groups a header,
 * its lines and additional rows into one object. Several display classes pick one of two name
 * fields according to App.lang.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Newtonsoft.Json;
using CalneLor;

/// <summary>
/// One order line. ItemSPrice must be assigned before Qty, because Qty is the only setter that
/// derives ItemPrice and ItemPriceWithoutTax from it. Changing ItemSPrice later leaves those totals
/// as they were until Qty is set again.
/// </summary>
public class Order_D : INotifyPropertyChanged
{
    private Int64 _OrderID;
    private Int64 _OrderDID;
    private Int64 _ItemID;
    private Decimal _ItemPrice;
    private Decimal _ItemSPrice;
    private Int32 _Qty;
    private String _ItemName;
    private String _Note;

    private Decimal _TaxValue;
    private Decimal _TaxAmt;
    private Decimal _ItemPriceWithoutTax;

    private string _ImgObj;

    /// <summary>
    /// This public field backs OptionID. Writing it directly skips the PropertyChanged event that
    /// the OptionID setter raises.
    /// </summary>
    public long _OptionID = 0;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters call this with no
    /// argument. With no subscribers, ?.Invoke does nothing. Every setter in this class raises the
    /// event, even when the new value equals the old one.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public long OptionID
    {
        get
        {
            return _OptionID;
        }

        set
        {
            _OptionID = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read-only and left out of JSON. It is recomputed on every read, so each read builds a new
    /// ImageSource.
    /// </summary>
    [JsonIgnore]
    public ImageSource ImgSource
    {
        get
        {
                        
            // Null, empty and "0" all fall back to the bundled "username.png".
            if (!string.IsNullOrEmpty(_ImgObj) && _ImgObj != "0")
            {
                // Every "~" is removed before the path is joined to Utils.ImgServ; for example,
                // "~/img/5.png" becomes ImgServ + "/img/5.png". new Uri throws UriFormatException
                // if the joined text is not an absolute URI.
                return ImageSource.FromUri(new Uri(Utils.ImgServ + _ImgObj.Replace("~",""))); 
            }
            return ImageSource.FromFile("username.png");
        }

    }

    /// <summary>
    /// JsonIgnore applies both ways, so this image path is neither written when a line is
    /// serialized nor filled when one is deserialized.
    /// </summary>
    [JsonIgnore]
    public string ImgObj
    {
        get
        {
            return _ImgObj;
        }

        set
        {
            _ImgObj = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Formatted through Utils.Price from ItemPrice. It has no setter, so the ItemPrice setter
    /// raises its change.
    /// </summary>
    [JsonIgnore]
    public string TtlPrice
    {
        get
        {
            return Utils.Price(ItemPrice);
        }
    }

    public Int64 OrderID
    {
        get
        {
            return _OrderID;
        }

        set
        {
            _OrderID = value;
            OnPropertyChanged();
        }
    }

    public Int64 OrderDID
    {
        get
        {
            return _OrderDID;
        }

        set
        {
            _OrderDID = value;
            OnPropertyChanged();
        }
    }

    public Int64 ItemID
    {
        get
        {
            return _ItemID;
        }

        set
        {
            _ItemID = value;
            OnPropertyChanged();
        }
    }

    public Decimal ItemSPrice
    {
        get
        {
            return _ItemSPrice;
        }

        // Stores the unit price and notifies only for itself. Nothing is recalculated here.
        set
        {
            _ItemSPrice = value;
            OnPropertyChanged();

        }
    }

    public Decimal ItemPrice
    {
        get
        {
            return _ItemPrice;
        }

        set
        {
            _ItemPrice = value;
            OnPropertyChanged();
            // TtlPrice is derived from ItemPrice, so bindings to it are told to re-read whenever
            // ItemPrice changes.
            OnPropertyChanged("TtlPrice");


        }
    }

    public Decimal ItemPriceWithoutTax
    {
        get
        {
            return _ItemPriceWithoutTax;
        }

        set
        {
            _ItemPriceWithoutTax = value;
            OnPropertyChanged();
        }
    }
    public Decimal TaxAmt
    {
        get
        {
            return _TaxAmt;
        }

        set
        {
            _TaxAmt = value;
            OnPropertyChanged();
        }
    }
    public Decimal TaxValue
    {
        get
        {
            return _TaxValue;
        }

        set
        {
            _TaxValue = value;
            OnPropertyChanged();
        }
    }


    public Int32 Qty
    {
        get
        {
            return _Qty;
        }

        set
        {
            _Qty = value;
            OnPropertyChanged();

            // The line total is unit price times quantity, rounded to 3 decimals with midpoints
            // away from zero. For example, 1.2345 × 3 = 3.7035, which becomes 3.704. Qty 0 gives
            // 0, and a negative Qty gives a negative total, since nothing clamps it.
            ItemPrice = Math.Round(ItemSPrice * Qty, 3, MidpointRounding.AwayFromZero);
            
            // Receives the same rounded product as ItemPrice. TaxAmt and TaxValue are neither read
            // nor changed here.
            ItemPriceWithoutTax = Math.Round(ItemSPrice * Qty, 3, MidpointRounding.AwayFromZero);

            // Sent last, so a "CalcSum" subscriber sees both updated prices. The sender is this
            // line and the payload is "1". The message goes out on every Qty assignment, including
            // a repeat of the same value, and is simply dropped when nothing is subscribed.
            MessagingCenter.Send<Order_D, string>(this, "CalcSum", "1");

        }
    }

    public String ItemName
    {
        get
        {
            return _ItemName;
        }

        set
        {
            _ItemName = value;
            OnPropertyChanged();
        }
    }

    public String Note
    {
        get
        {
            return _Note;
        }

        set
        {
            _Note = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// A plain auto-property. It raises no PropertyChanged and is left out of JSON.
    /// </summary>
    [JsonIgnore]
    public string AdditionalName { get; set; }

}

/// <summary>
/// An additional row linked to an order line through OrderDID and ItemID, carrying Properties_HID,
/// Properties_DID and Additional_Price. Each setter raises PropertyChanged for its own name only,
/// and no value is derived from another.
/// </summary>
public class Order_D_Additional : INotifyPropertyChanged
{
    private Int64 _OrderDID;

    private Int64 _ItemID;
    private Int32 _Properties_HID;
    private Int32 _Properties_DID;
    private Decimal _Additional_Price;


    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Int64 OrderDID
    {
        get
        {
            return _OrderDID;
        }

        set
        {
            _OrderDID = value;
            OnPropertyChanged();
        }
    }

    public Int64 ItemID
    {
        get
        {
            return _ItemID;
        }

        set
        {
            _ItemID = value;
            OnPropertyChanged();
        }
    }

    public Int32 Properties_HID
    {
        get
        {
            return _Properties_HID;
        }

        set
        {
            _Properties_HID = value;
            OnPropertyChanged();
        }
    }

    public Int32 Properties_DID
    {
        get
        {
            return _Properties_DID;
        }

        set
        {
            _Properties_DID = value;
            OnPropertyChanged();
        }
    }

    public Decimal Additional_Price
    {
        get
        {
            return _Additional_Price;
        }

        set
        {
            _Additional_Price = value;
            OnPropertyChanged();
        }
    }
}

/// <summary>
/// A plain container with no change notification. It holds one Order_H with the collections of
/// Order_D lines and Order_D_Additional rows; each collection stays null until assigned.
/// </summary>
public class Order_Post
{
    public Order_H OderHObj { get; set; }
    public ObservableCollection<Order_D> OderDObj { get; set; }
    public ObservableCollection<Order_D_Additional> OderDAObj { get; set; }


}

/// <summary>
/// Order header. Every property with a backing field raises PropertyChanged for its own name, and
/// none derives another value.
/// </summary>
public class Order_H : INotifyPropertyChanged
{
    private Int64 _OrderID;
    private Int64 _ClientID;
    private String _OrderNo;
    private DateTime _OrderDate;
    private Int32 _StatusID;
    private DateTime _DeliveryDate;
    private Int32 _OrderType;
    private Int64 _ClientAddressID;
    private String _AddressText;
    private String _Notes;
    private String _StatusNameL;
    private String _StatusNameF;
    private Decimal _OrderAmount;
    private Decimal _OrderFees;
    

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private Int32 _PaymentType;
    private Int32 _PaymentID;

    public Int32 PaymentID
    {
        get
        {
            return _PaymentID;
        }

        set
        {
            _PaymentID = value;
            OnPropertyChanged();
        }
    }


    public Int32 PaymentType
    {
        get
        {
            return _PaymentType;
        }

        set
        {
            _PaymentType = value;
            OnPropertyChanged();
        }
    }

    public Int64 OrderID
    {
        get
        {
            return _OrderID;
        }

        set
        {
            _OrderID = value;
            OnPropertyChanged();
        }
    }

    public Int64 ClientID
    {
        get
        {
            return _ClientID;
        }

        set
        {
            _ClientID = value;
            OnPropertyChanged();
        }
    }

    public String OrderNo
    {
        get
        {
            return _OrderNo;
        }

        set
        {
            _OrderNo = value;
            OnPropertyChanged();
        }
    }

    public DateTime OrderDate
    {
        get
        {
            return _OrderDate;
        }

        set
        {
            _OrderDate = value;
            OnPropertyChanged();
        }
    }

    public Int32 StatusID
    {
        get
        {
            return _StatusID;
        }

        set
        {
            _StatusID = value;
            OnPropertyChanged();
        }
    }

    public DateTime DeliveryDate
    {
        get
        {
            return _DeliveryDate;
        }

        set
        {
            _DeliveryDate = value;
            OnPropertyChanged();
        }
    }

    public Int32 OrderType
    {
        get
        {
            return _OrderType;
        }

        set
        {
            _OrderType = value;
            OnPropertyChanged();
        }
    }

    public Int64 ClientAddressID
    {
        get
        {
            return _ClientAddressID;
        }

        set
        {
            _ClientAddressID = value;
            OnPropertyChanged();
        }
    }

    public String AddressText
    {
        get
        {
            return _AddressText;
        }

        set
        {
            _AddressText = value;
            OnPropertyChanged();
        }
    }

    public String Notes
    {
        get
        {
            return _Notes;
        }

        set
        {
            _Notes = value;
            OnPropertyChanged();
        }
    }

    public String StatusNameL
    {
        get
        {
            return _StatusNameL;
        }

        set
        {
            _StatusNameL = value;
            OnPropertyChanged();
        }
    }

    public String StatusNameF
    {
        get
        {
            return _StatusNameF;
        }

        set
        {
            _StatusNameF = value;
            OnPropertyChanged();
        }
    }


    public Decimal OrderAmount
    {
        get
        {
            return _OrderAmount;
        }

        set
        {
            _OrderAmount = value;
            OnPropertyChanged();
        }
    }
    public Decimal OrderFees
    {
        get
        {
            return _OrderFees;
        }

        set
        {
            _OrderFees = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// The auto-properties from here on raise no PropertyChanged. BranchID is nullable, so it can
    /// be absent as null, where the other ids default to 0.
    /// </summary>
    public int? BranchID { get; set; }
    public int DeliveryType { get; set; }
    public long PromoID { get; set; }
    public Decimal PromoDiscount { get; set; }
    public long VoucherID { get; set; }
    public Decimal VoucherDiscount { get; set; }
    

}

/// <summary>
/// One dated status entry for an order. It is plain data, except for the language-dependent
/// StatusName.
/// </summary>
public class Order_StatusTracking
{
    public Int64 OrderID { get; set; }
    public DateTime TransDate { get; set; }
    public Int32 StatusID { get; set; }
    public string StatusNameL { get; set; }
    public string StatusNameF { get; set; }
    [JsonIgnore]
    public string StatusName { get
        {
            // App.lang equal to 1 selects StatusNameF; every other value selects StatusNameL. The
            // result is null when the chosen field was never set.
            if (App.lang == 1)
                return StatusNameF;
            else
                return StatusNameL;
        }
    }

}


/// <summary>
/// A past order for display. IsVisible is its only notifying property; the other values are plain
/// auto-properties read when bound.
/// </summary>
public class My_Order_H:INotifyPropertyChanged
{
    private bool _IsVisible;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public bool IsVisible
    {
        get
        {
            return _IsVisible;
        }

        set
        {
            _IsVisible = value;
            OnPropertyChanged();
            // Rotation has no setter, so IsVisible raises its change. Visible gives 0 and hidden
            // gives 90.
            this.OnPropertyChanged("Rotation");

        }
    }

    public double Rotation { get { return IsVisible ? 0 : 90; } }
    public Int64 OrderID { get; set; }
    public Int64 ClientID { get; set; }
    public String OrderNo { get; set; }
    public DateTime OrderDate { get; set; }
    public Int32 StatusID { get; set; }
    public DateTime DeliveryDate { get; set; }
    public Int32 OrderType { get; set; }
    public String AddressText { get; set; }
    public String Notes { get; set; }
    public Decimal OrderAmount { get; set; }
    public Decimal OrderTax { get; set; }
    public Decimal OrderFees { get; set; }

    public Decimal PromoDiscount { get; set; }
    public Decimal VoucherDiscount { get; set; }

    public String StatusNameL { get; set; }
    public String StatusNameF { get; set; }
    public string Mobile { get; set; }
    [JsonIgnore]
    public string OrderNetAmtStr
    {
        get
        {
            // Adds only OrderAmount and OrderFees; for example, 10.5 + 1.0 is formatted from 11.5.
            // OrderTax, PromoDiscount and VoucherDiscount are not part of this sum.
            return Utils.Price(OrderAmount+ OrderFees);
        }
    }
    [JsonIgnore]
    public string OrderAmountStr
    {
        get
        {
            return Utils.Price(OrderAmount);
        }
    }
    [JsonIgnore]
    public string OrderFeesStr
    {
        get
        {
            // OrderType 2 shows a label instead of an amount: the Arabic label when App.lang is
            // not 1, and "Pickup" when it is. Every other OrderType formats OrderFees through
            // Utils.Price.
            if (OrderType == 2)
            {
                if (App.lang != 1)
                    return "استلام";
                else
                    return "Pickup";
            }
            else
                return Utils.Price(OrderFees);
        }
    }
    /// <summary>
    /// Stays null until assigned, since nothing here creates the collection.
    /// </summary>
    public ObservableCollection<My_Order_D> lstDetails { get; set; }

    [JsonIgnore]
    public string StatusName
    {
        get
        {
            if (App.lang == 1)
                return StatusNameF;
            else
                return StatusNameL;
        }
    }

}
/// <summary>
/// One line of a past order. ItemName picks ItemNameF when App.lang is 1 and ItemNameL otherwise,
/// the same rule as StatusName.
/// </summary>
public class My_Order_D
{
    public Int64 OrderID { get; set; }
    public Int64 OrderDID { get; set; }
    public Int64 ItemID { get; set; }
    public Decimal ItemPrice { get; set; }
    public Int32 Qty { get; set; }
    public string ItemCode { get; set; }
    
    public string ItemNameL { get; set; }
    public string ItemNameF { get; set; }

    [JsonIgnore]
    public string ItemName
    {
        get
        {
            if (App.lang == 1)
                return ItemNameF;
            else
                return ItemNameL;
        }

    }


}
/// <summary>
/// A history record of an order, with its timestamp and the user who made the change. Every setter
/// raises PropertyChanged for its own name only.
/// </summary>
public class Order_History : INotifyPropertyChanged
{
    private Int64 _OrderID;
    private Int64 _ClientID;
    private String _OrderNo;
    private DateTime _OrderDate;
    private Int32 _StatusID;
    private DateTime _DeliveryDate;
    private Int32 _OrderType;
    private Int64 _ClientAddressID;
    private String _AddressText;
    private String _Notes;
    private DateTime _TS;
    private DateTime _TransDate;
    private Int32 _TransUserID;
    private String _TransUserName;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Int64 OrderID
    {
        get
        {
            return _OrderID;
        }

        set
        {
            _OrderID = value;
            OnPropertyChanged();
        }
    }

    public Int64 ClientID
    {
        get
        {
            return _ClientID;
        }

        set
        {
            _ClientID = value;
            OnPropertyChanged();
        }
    }

    public String OrderNo
    {
        get
        {
            return _OrderNo;
        }

        set
        {
            _OrderNo = value;
            OnPropertyChanged();
        }
    }

    public DateTime OrderDate
    {
        get
        {
            return _OrderDate;
        }

        set
        {
            _OrderDate = value;
            OnPropertyChanged();
        }
    }

    public Int32 StatusID
    {
        get
        {
            return _StatusID;
        }

        set
        {
            _StatusID = value;
            OnPropertyChanged();
        }
    }

    public DateTime DeliveryDate
    {
        get
        {
            return _DeliveryDate;
        }

        set
        {
            _DeliveryDate = value;
            OnPropertyChanged();
        }
    }

    public Int32 OrderType
    {
        get
        {
            return _OrderType;
        }

        set
        {
            _OrderType = value;
            OnPropertyChanged();
        }
    }

    public Int64 ClientAddressID
    {
        get
        {
            return _ClientAddressID;
        }

        set
        {
            _ClientAddressID = value;
            OnPropertyChanged();
        }
    }

    public String AddressText
    {
        get
        {
            return _AddressText;
        }

        set
        {
            _AddressText = value;
            OnPropertyChanged();
        }
    }

    public String Notes
    {
        get
        {
            return _Notes;
        }

        set
        {
            _Notes = value;
            OnPropertyChanged();
        }
    }

    public DateTime TS
    {
        get
        {
            return _TS;
        }

        set
        {
            _TS = value;
            OnPropertyChanged();
        }
    }

    public DateTime TransDate
    {
        get
        {
            return _TransDate;
        }

        set
        {
            _TransDate = value;
            OnPropertyChanged();
        }
    }

    public Int32 TransUserID
    {
        get
        {
            return _TransUserID;
        }

        set
        {
            _TransUserID = value;
            OnPropertyChanged();
        }
    }

    public String TransUserName
    {
        get
        {
            return _TransUserName;
        }

        set
        {
            _TransUserName = value;
            OnPropertyChanged();
        }
    }
}

/// <summary>
/// A status id with two name fields. Unlike the display classes, it has no App.lang switch, so
/// callers choose a name field themselves.
/// </summary>
public class Order_Status : INotifyPropertyChanged
{
    private Int32 _StatusID;
    private String _StatusNameL;
    private String _StatusNameF;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Int32 StatusID
    {
        get
        {
            return _StatusID;
        }

        set
        {
            _StatusID = value;
            OnPropertyChanged();
        }
    }

    public String StatusNameL
    {
        get
        {
            return _StatusNameL;
        }

        set
        {
            _StatusNameL = value;
            OnPropertyChanged();
        }
    }

    public String StatusNameF
    {
        get
        {
            return _StatusNameF;
        }

        set
        {
            _StatusNameF = value;
            OnPropertyChanged();
        }
    }

}

/// <summary>
/// A suggestion linked to an order and a client, with assignment, comment and user fields. Every
/// setter raises PropertyChanged for its own name only.
/// </summary>
public class Suggestion_Trans : INotifyPropertyChanged
{
    private Int64 _SuggestionID;
    private Int64 _OrderID;
    private String _SuggestionTitle;
    private String _SuggestionDesc;
    private DateTime _SuggestionDate;
    private Int32 _StatusID;
    private Int64 _ClientID;
    private Int32 _AssignedTo;
    private DateTime _AssignedTS;
    private String _Comment;
    private Int32 _TransUserID;
    private String _TransUserName;
    private DateTime _TS;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Int64 SuggestionID
    {
        get
        {
            return _SuggestionID;
        }

        set
        {
            _SuggestionID = value;
            OnPropertyChanged();
        }
    }

    public Int64 OrderID
    {
        get
        {
            return _OrderID;
        }

        set
        {
            _OrderID = value;
            OnPropertyChanged();
        }
    }

    public String SuggestionTitle
    {
        get
        {
            return _SuggestionTitle;
        }

        set
        {
            _SuggestionTitle = value;
            OnPropertyChanged();
        }
    }

    public String SuggestionDesc
    {
        get
        {
            return _SuggestionDesc;
        }

        set
        {
            _SuggestionDesc = value;
            OnPropertyChanged();
        }
    }

    public DateTime SuggestionDate
    {
        get
        {
            return _SuggestionDate;
        }

        set
        {
            _SuggestionDate = value;
            OnPropertyChanged();
        }
    }

    public Int32 StatusID
    {
        get
        {
            return _StatusID;
        }

        set
        {
            _StatusID = value;
            OnPropertyChanged();
        }
    }

    public Int64 ClientID
    {
        get
        {
            return _ClientID;
        }

        set
        {
            _ClientID = value;
            OnPropertyChanged();
        }
    }

    public Int32 AssignedTo
    {
        get
        {
            return _AssignedTo;
        }

        set
        {
            _AssignedTo = value;
            OnPropertyChanged();
        }
    }

    public DateTime AssignedTS
    {
        get
        {
            return _AssignedTS;
        }

        set
        {
            _AssignedTS = value;
            OnPropertyChanged();
        }
    }

    public String Comment
    {
        get
        {
            return _Comment;
        }

        set
        {
            _Comment = value;
            OnPropertyChanged();
        }
    }

    public Int32 TransUserID
    {
        get
        {
            return _TransUserID;
        }

        set
        {
            _TransUserID = value;
            OnPropertyChanged();
        }
    }

    public String TransUserName
    {
        get
        {
            return _TransUserName;
        }

        set
        {
            _TransUserName = value;
            OnPropertyChanged();
        }
    }

    public DateTime TS
    {
        get
        {
            return _TS;
        }

        set
        {
            _TS = value;
            OnPropertyChanged();
        }
    }
}

/// <summary>
/// Line of a past order as PgPopOrderDetails lists it.
/// </summary>
public class Order_D_Rate
{
    public string ItemNameF { get; set; }
    public string ItemNameL { get; set; }
    /// <summary>
    /// ItemPrice and Qty are stored as given; nothing here multiplies or rounds them, unlike
    /// Order_D.
    /// </summary>
    public Decimal ItemPrice { get; set; }
    public Int32 Qty { get; set; }
}
